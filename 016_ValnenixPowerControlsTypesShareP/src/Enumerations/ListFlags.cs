/*
 * Names SharePoint list flag bits as two 64-bit enums and offers predicates that read single bits
 * from them. Each named predicate goes through IsBitSet. The Enable, Allow and RequestAccess
 * helpers negate a "disabled" or "denied" bit, so a cleared bit means the feature is on.
 */
namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{
    public class ListFlags
    {
        /// <summary>
        /// Each member other than InvalidType and None is a single bit, and several sit above bit
        /// 31, so stored flags must be kept as long. 0x80000000 (HASCONTENTTYPEORDER) is a positive
        /// long value here, not a sign bit.
        /// </summary>
        public enum Flag : long
        {
            /// <summary>
            /// -1 has all 64 bits set, so IsBitSet(InvalidType, bit) returns true for any bit.
            /// </summary>
            InvalidType = -1,
            None = 0x0000,
            ORDEREDLIST = 0x00000001,
            PUBLICLIST = 0x00000002,
            UNDELETABLELIST = 0x00000004,
            DISABLEATTACHMENTS = 0x00000008,
            CATALOGLIST = 0x00000010,
            MULTIPLEMTGDATALIST = 0x00000020,
            ENABLEASSIGNTOEMAIL = 0x00000040,
            VERSIONINGENABLED = 0x00000080,
            HIDDENLIST = 0x00000100,
            REQUESTACCESSDENIED = 0x00000200,
            MODERATEDLIST = 0x00000400,
            ALLOWMULTIVOTE = 0x00000800,
            USEFORCEDDISPLAY = 0x00001000,
            DONTSAVEINTEMPLATE = 0x00002000,
            ROOTWEBONLY = 0x00004000,
            MUSTSAVEROOTFILES = 0x00008000,
            EMAILINSERTSENABLED = 0x00010000,
            PRIVATELIST = 0x00020000,
            FORCECHECKOUT = 0x00040000,
            MINORVERSIONENABLED = 0x00080000,
            MINORAUTHOR = 0x00100000,
            MINORAPPROVER = 0x00200000,
            ENABLECONTENTTYPES = 0x00400000,
            FIELDSCHEMAMODIFIED = 0x00800000,
            ENABLETHUMBNAILS = 0x01000000,
            ALLOWEVERYONEVIEWITEMS = 0x02000000,
            WORKFLOWSASSOCIATED = 0x04000000,
            DISABLEDEPLOYWITHDEPENDENTLIST = 0x08000000,
            DEFAULTITEMOPEN = 0x10000000,
            DISABLEFOLDERS = 0x20000000,
            RESTRICTEDTEMPLATELIST = 0x40000000,
            HASCONTENTTYPEORDER = 0x80000000,
            DISABLEDEPLOYINGLIST = 0x100000000,
            CACHESCHEMA = 0x200000000,
            IGNORESEALEDATTR = 0x400000000,
            NOCRAWL = 0x800000000,
            ALWAYSINCLUDECONTENT = 0x1000000000,
            DISALLOWCONTENTTYPES = 0x2000000000,
            SYNDICATIONDISABLED = 0x4000000000,
            IRMENABLED = 0x8000000000,
            IRMEXPIRE = 0x10000000000,
            IRMREJECT = 0x20000000000,
            ENABLEPEOPLESELECTOR = 0x80000000000,
            HASVALIDATION = 0x100000000000,
            ENABLERESOURCESELECTOR = 0x200000000000,
            HASEXTERNALDATASOURCE = 0x400000000000,
            PRESERVEEMPTYVALUES = 0x800000000000,
            HASLISTSCOPEDUSERCUSTOMACTIONS = 0x1000000000000,
            EXCLUDEFROMOFFLINECLIENT = 0x2000000000000,
            ENFORCEDATAVALIDATION = 0x4000000000000,
            DEFAULTITEMOPENUSELISTSETTING = 0x8000000000000,
            ISAPPLICATIONLIST = 0x10000000000000,
            DISABLEGRIDEDITING = 0x20000000000000,
            BROWSERFILEHANDLINGSTRICT = 0x40000000000000,
            NAVIGATEFORFORMSPAGES = 0x80000000000000,
            STRICTTYPECOERCION = 0x100000000000000,
            EVERENABLEDDRAFT = 0x200000000000000,
            NEEDUPDATESITECLIENTTAG = 0x400000000000000,
            READONLYUI = 0x800000000000000,
            INCLUDEDINMYFILESSCOPE = 0x2000000000000000,
            ENABLEMANAGEDINDEXES = 0x4000000000000000,
        }

        /// <summary>
        /// A separate unsigned bit set whose values overlap numerically with Flag (PARSERDISABLED
        /// and ORDEREDLIST are both 1), so values from the two enums must not be mixed.
        /// </summary>
        public enum Flag2 : ulong
        {
            None = 0x0000,
            PARSERDISABLED = 0x0000000001,
            CRAWLNONDEFAULTVIEWS = 0x0000000002,
            FILESAVEPOSTPROCESSINGENABLED = 0x0000000008,
        }

        /// <summary>
        /// True only when every bit of the mask is present. For example, flags 0x88 with bit 0x80
        /// gives 0x80 == 0x80, which is true. A bit of None always yields true, because flags &amp;
        /// 0 is 0.
        /// </summary>
        public static bool IsBitSet(Flag flags, ListFlags.Flag bit)
        {
            return (flags & bit) == bit;
        }

        public static bool IsBitSet(Flag2 flags, ListFlags.Flag2 bit)
        {
            return (flags & bit) == bit;
        }

        public static bool NonSeriesList(Flag flags)
        {
            // The result is simply whether MULTIPLEMTGDATALIST (0x20) is set.
            bool isMtgDtl = IsBitSet(flags, Flag.MULTIPLEMTGDATALIST);
            return isMtgDtl;
        }

        public static bool VersioningEnabled(Flag flags)
        {
            return IsBitSet(flags, Flag.VERSIONINGENABLED);
        }

        public static bool HiddenList(Flag flags)
        {
            return IsBitSet(flags, Flag.HIDDENLIST);
        }

        public static bool MinorVersioningEnabled(Flag flags)
        {
            return IsBitSet(flags, Flag.MINORVERSIONENABLED);
        }

        public static bool EnableAttachments(Flag flags)
        {
            // Inverted test: flags 0x88 has DISABLEATTACHMENTS (0x8) set, so this returns false,
            // while 0x80 returns true.
            return !IsBitSet(flags, Flag.DISABLEATTACHMENTS);
        }

        public static bool EnableFolderCreation(Flag flags)
        {
            return !IsBitSet(flags, Flag.DISABLEFOLDERS);
        }

        public static bool AllowDeletion(Flag flags)
        {
            return !IsBitSet(flags, Flag.UNDELETABLELIST);
        }

        public static bool RequestAccessEnabled(Flag flags)
        {
            return !IsBitSet(flags, Flag.REQUESTACCESSDENIED);
        }

        public static bool EnableDeployWithDependentList(Flag flags)
        {
            return !IsBitSet(flags, Flag.DISABLEDEPLOYWITHDEPENDENTLIST);
        }

        public static bool EnableSyndication(Flag flags)
        {
            // SYNDICATIONDISABLED is 0x4000000000, above 32 bits, so flags narrowed to int before
            // reaching here would always report syndication as enabled.
            return !IsBitSet(flags, Flag.SYNDICATIONDISABLED);
        }


    }
}
