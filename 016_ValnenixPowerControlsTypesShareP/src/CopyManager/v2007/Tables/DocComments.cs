namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class DocComments
    {
        public const string ELEMENT_NAME = "Comment";

        /// <summary>
        /// Comment identifier.
        /// </summary>
        public const string ID = "Id";

        /// <summary>
        /// Comment text itself.
        /// </summary>
        public const string TEXT = "Text";

        /// <summary>
        /// If this is a reply to some comment this field points to the parent comment Id.
        /// </summary>
        public const string PARENT_ID = "ParentId";

        /// <summary>
        /// The Id of the user who posted this comment.
        /// Can be obtained from UserInfo table.
        /// </summary>
        public const string USER_ID = "UserId";

        /// <summary>
        /// The date and time when this comment was added.
        /// </summary>
        public const string CREATED = "Created";

        /// <summary>
        /// A version of the document this comment was added to.
        /// </summary>
        public const string UI_VERSION = "UIVersion";

        /// <summary>
        /// Last editor.
        /// </summary>
        public const string MODIFIED_BY = "ModifiedBy";

        /// <summary>
        /// The date this comment was last editied.
        /// </summary>
        public const string MODIFIED_DATE = "ModifiedDate";

        /// <summary>
        /// Path to the document this comment was added to.
        /// </summary>
        public const string LOCATION = "Location";

        private DocComments()
        {
        }
    }

    public class GroupMembership
    {
        /// <summary>
        /// The site collection that contains this site group's member.
        /// </summary>
        public const string SITE_ID = "SiteId";

        /// <summary>
        /// The Id of the site group.
        /// </summary>
        public const string GROUP_ID = "GroupId";

        /// <summary>
        /// The Id of the user who is the site group's member.
        /// </summary>
        public const string MEMBER_ID = "MemberId";

        private GroupMembership()
        {
        }
    }

    public class ImmedSubscriptions
    {
        /// <summary>
        /// The ID of the alert. Use to identify the corresponding alert in other tables.
        /// </summary>
        public const string ID = "Id";

        /// <summary>
        /// The globally unique ID of the site collection.
        /// </summary>
        public const string SITE_ID = "SiteId";

        /// <summary>
        /// The frequency of change notification required by the user.
        /// </summary>
        public const string NOTIFY_FREQ = "NotifyFreq";

        /// <summary>
        /// The time that occurred most recently for which an alert is sent to the user.
        /// </summary>
        public const string NOTIFY_TIME = "NotifyTime";

        /// <summary>
        /// The time that occurred most recently for which an alert is sent to the user, 
        /// formatted in UTC.
        /// </summary>
        public const string NOTIFY_TIME_UTC = "NotifyTimeUTC";

        /// <summary>
        /// The site collection ID of the alert. Used with ListId and ItemID to indicate 
        /// the alert-target.
        /// </summary>
        public const string WEB_ID = "WebId";

        /// <summary>
        /// The GUID for the list from which the alert template is taken. <br/>
        /// The list-item collection is the focus of the alert.
        /// </summary>
        public const string LIST_ID = "ListId";

        /// <summary>
        /// The integer ID of the list item in its list, identifying the list-item that is the 
        /// focus of the alert.
        /// </summary>
        public const string ITEM_ID = "ItemId";

        /// <summary>
        /// The type of events that are to be blocked from being sent to the user's e-mail as 
        /// change notifications.
        /// </summary>
        public const string EVENT_TYPE = "EventType";

        /// <summary>
        /// The user ID for an alert recipient in the site collection to which the alert-target 
        /// belongs.
        /// </summary>
        public const string USER_ID = "UserId";

        /// <summary>
        /// The e-mail address of the alert's recipient.
        /// </summary>
        public const string USER_EMAIL = "UserEmail";

        /// <summary>
        /// The URL of the site collection containing the alert target.
        /// </summary>
        public const string SITE_URL = "SiteUrl";

        /// <summary>
        /// The URL of the Web for the alert.
        /// </summary>
        public const string WEB_URL = "WebUrl";

        /// <summary>
        /// The title of the Web for the alert.
        /// </summary>
        public const string WEB_TITLE = "WebTitle";

        /// <summary>
        /// The language ID of the site for which the alert is configured.
        /// </summary>
        public const string WEB_LANGUAGE = "WebLanguage";

        public const string WEB_LOCALE = "WebLocale";

        public const string WEB_TIME_ZONE = "WebTimeZone";

        public const string WEB_TIME_24 = "WebTime24";

        public const string WEB_CALENDAR_TYPE = "WebCalendarType";

        public const string WEB_ADJUST_HJR_DAYS = "WebAdjustHijriDays";

        /// <summary>
        /// The URL of the list for the alert.
        /// </summary>
        public const string LIST_URL = "ListUrl";

        public const string LIST_TILE = "ListTitle";

        /// <summary>
        /// The base type of the list for the alert.
        /// </summary>
        public const string LIST_BASE_TYPE = "ListBaseType";

        public const string LIST_SERVER_TEMPLATE = "ListServerTemplate";

        public const string ALERT_TITLE = "AlertTitle";

        /// <summary>
        /// The type ID for the alert, indicating the scope of sending notifications.
        /// </summary>
        public const string ALERT_TYPE = "AlertType";

        public const string ALERT_TEMPLATE_NAME = "AlertTemplateName";

        /// <summary>
        /// The template of filter for the alert results.
        /// </summary>
        public const string ALERT_FILTER = "AlertFilter";

        public const string BINARY_FILTER = "BinaryFilter";

        public const string PROPERTIES = "Properties";

        public const string STATUS = "Status";

        public const string ITEM_DOC_ID = "ItemDocId";

        /// <summary>
        /// Flag indicates if this alert was marked for deletion
        /// </summary>
        public const string DELETED = "Deleted";
        private ImmedSubscriptions()
        {
        }
    }

    public class SchedSubscriptions
    {
        public const string ID = "Id";

        public const string SITE_ID = "SiteId";

        public const string NOTIFY_FREQ = "NotifyFreq";

        public const string NOTIFY_TIME = "NotifyTime";

        public const string NOTIFY_TIME_UTC = "NotifyTimeUTC";

        public const string WEB_ID = "WebId";

        public const string LIST_ID = "ListId";

        public const string ITEM_ID = "ItemId";

        public const string EVENT_TYPE = "EventType";

        public const string USER_ID = "UserId";

        public const string USER_EMAIL = "UserEmail";

        public const string SITE_URL = "SiteUrl";

        public const string WEB_URL = "WebUrl";

        public const string WEB_TITLE = "WebTitle";

        public const string WEB_LANGUAGE = "WebLanguage";

        public const string WEB_LOCALE = "WebLocale";

        public const string WEB_TIME_ZONE = "WebTimeZone";

        public const string WEB_TIME_24 = "WebTime24";

        public const string WEB_CALENDAR_TYPE = "WebCalendarType";

        public const string WEB_ADJUST_HJR_DAYS = "WebAdjustHijriDays";

        public const string LIST_URL = "ListUrl";

        public const string LIST_TILE = "ListTitle";

        public const string LIST_BASE_TYPE = "ListBaseType";

        public const string LIST_SERVER_TEMPLATE = "ListServerTemplate";

        public const string ALERT_TITLE = "AlertTitle";

        public const string ALERT_TYPE = "AlertType";

        public const string ALERT_TEMPLATE_NAME = "AlertTemplateName";

        public const string ALERT_FILTER = "AlertFilter";

        public const string BINARY_FILTER = "BinaryFilter";

        public const string PROPERTIES = "Properties";

        public const string STATUS = "Status";

        public const string ITEM_DOC_ID = "ItemDocId";

        /// <summary>
        /// Flag indicates if this alert was marked for deletion
        /// </summary>
        public const string DELETED = "Deleted";
        private SchedSubscriptions()
        {
        }
    }

    public class Workflow
    {
        public const string ITEM_GUID = "ItemGUID";

        private Workflow()
        {
        }
    }
}
