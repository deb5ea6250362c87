/*
 * Holds UserInfo column names, each with the tp_ prefix, as string constants. The class's only
 * constructor is private, so callers use the constants alone.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class UserInfo
    {

        public const string TP_ID = "tp_ID";

        public const string TP_SYSTEM_ID = "tp_SystemID";

        public const string TP_LOGIN = "tp_Login";

        public const string TP_EMAIL = "tp_Email";

        public const string TP_TITLE = "tp_Title";

        public const string TP_IS_ACTIVE = "tp_IsActive";

        public const string TP_NOTES = "tp_Notes";

        public const string TP_DOMAIN_GROUP = "tp_DomainGroup";

        private UserInfo()
        {
        }
    }
}
