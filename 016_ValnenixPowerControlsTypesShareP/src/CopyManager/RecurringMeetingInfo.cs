namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    internal class RecurringMeetingInfo
    {
        //  The MasterSeriesItemId of a recurring meeting instance will not match the source item id.
        //  Must build a lookup (it is not available through an API call) using a key of STSCalendarInfo.ID 
        //  and a value of Web.Url.

        //  Need both CalendarListPath and CalendarListName as is can change between source and target.

        private string sourceSTSCalendarInfo;
        private string sourceCalendarListPath;
        private string sourceCalendarListName;
        private string targetSTSCalendarInfo;
        private string targetCalendarListPath;
        private string targetCalendarListName;

        internal RecurringMeetingInfo(string sourceSTSCalendarInfo, string sourceCalendarListPath, string sourceCalendarListName, string targetSTSCalendarInfo, string targetCalendarListPath, string TargetCalendarListName)
        {
            this.sourceSTSCalendarInfo = sourceSTSCalendarInfo;
            this.sourceCalendarListPath = sourceCalendarListPath;
            this.sourceCalendarListName = sourceCalendarListName;
            this.targetSTSCalendarInfo = targetSTSCalendarInfo;
            this.targetCalendarListPath = targetCalendarListPath;
            this.targetCalendarListName = TargetCalendarListName;
        }

        internal string SourceSTSCalendarInfo
        {
            get { return this.sourceSTSCalendarInfo; }
            set { this.sourceSTSCalendarInfo = value; }
        }

        internal string TargetSTSCalendarInfo
        {
            get { return this.targetSTSCalendarInfo; }
            set { this.targetSTSCalendarInfo = value; }
        }

        internal string SourceCalendarListPath
        {
            get { return this.sourceCalendarListPath; }
            set { this.sourceCalendarListPath = value; }
        }

        internal string TargetCalendarListPath
        {
            get { return this.targetCalendarListPath; }
            set { this.targetCalendarListPath = value; }
        }

        internal string SourceCalendarListName
        {
            get { return this.sourceCalendarListName; }
            set { this.sourceCalendarListName = value; }
        }

        internal string TargetCalendarListName
        {
            get { return this.targetCalendarListName; }
            set { this.targetCalendarListName = value; }
        }
    }
}
