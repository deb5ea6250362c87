/*
 * Names the bits of a view flag value as a [Flags] long enum, so combined values print as
 * comma-separated member names, and provides one helper to test bits.
 */
namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{
    using System;

    public class ViewFlags
    {
        [Flags]
        public enum Flag : long
        {
            None = 0x000000000000,
            HtmlView = 0x000000000001,
            FPModified = 0x000000000002,
            TabularView = 0x000000000004,
            HiddenView = 0x000000000008,
            HackLockWeb = 0x000000000010,
            ReadOnlyView = 0x000000000020,
            FailIfEmpty = 0x000000000040,
            FreeForm = 0x000000000080,
            FileDialog = 0x000000000100,
            Unused2 = 0x000000000200,
            AggregateView = 0x000000000400,
            GridView = 0x000000000800,
            RecursiveView = 0x000000001000,
            RecurrenceView = 0x000000002000,
            ContributorInModeratedView = 0x000000004000,
            ModeratorInModeratedView = 0x000000008000,
            ThreadedView = 0x000000010000,
            ChartView = 0x000000020000,
            PersonalView = 0x000000040000,
            CalendarView = 0x000000080000,
            DefaultForm = 0x000000100000,
            FilesOnly = 0x000000200000,
            OrderedView = 0x000000400000,
            MobileView = 0x000000800000,
            ModileDefaultView = 0x000001000000,
            IncludeVersions = 0x000002000000,
            GanttView = 0x000004000000,
            IncludeRootFolder = 0x000008000000,
            DefaultViewForContentType = 0x000010000000,
            ApprovedItemsView = 0x000020000000,
            UseClientIntegrationRightOnlyView = 0x000040000000,
            Unused3 = 0x000080000000,
        }

        /// <summary>
        /// Requires every bit of the mask. FreeForm | CalendarView is 0x80080, and testing
        /// CalendarView gives 0x80080 &amp; 0x80000 = 0x80000, which is true. Testing FreeForm |
        /// HtmlView (0x81) gives 0x80, which is false. A bit of None always returns true.
        /// </summary>
        public static bool IsBitSet(Flag flags, Flag bit)
        {
            return (flags & bit) == bit;
        }
    }
}
