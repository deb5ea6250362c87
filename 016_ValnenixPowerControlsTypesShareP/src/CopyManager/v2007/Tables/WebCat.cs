/*
 * Holds the single WebCat column name, Category, as a constant.
 */
namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables
{
    public class WebCat
    {
        public const string CATEGORY = "Category";

        private WebCat()
        {
        }
    }
}
