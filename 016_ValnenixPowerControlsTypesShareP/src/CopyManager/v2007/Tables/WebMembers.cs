/*
 * Holds the single WebMembers column name, UserId, as a constant.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class WebMembers
    {
        public const string USER_ID = "UserId";

        private WebMembers()
        {
        }
    }
}
