using System;
using System.Xml;
using Valnenix.Controls;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// Reaches one web (site) of a collaboration server through its SOAP web services; the XML
    /// returned is the services' own result node.
    /// </summary>
    public partial interface ISharePointWSDataProvider : IDisposable, ISupportAsyncOperationInfo
    {
        /// <summary>The web itself (Webs.GetWeb): attributes Url, Title, Id.</summary>
        XmlNode GetSite();

        /// <summary>The top web of the site collection (attribute Url).</summary>
        XmlNode GetRootLevelSite();

        /// <summary>The direct sub-webs (attributes Url, Title).</summary>
        XmlNodeList GetSites();

        /// <summary>Every web below this one, one child node each.</summary>
        XmlNode GetSiteCount();

        /// <summary>The list collection (Lists.GetListCollection), one List node per list.</summary>
        XmlNode GetLists();

        int GetListCount();

        /// <summary>One list's schema (Lists.GetList) by title or id.</summary>
        XmlNode GetList(string listName);

        /// <summary>The content type ids of a list.</summary>
        string[] GetContentTypes(string listName);

        /// <summary>A CAML query on a list (Lists.GetListItems).</summary>
        XmlNode GetFolderCount(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webId);

        /// <summary>The attachment URLs of a list item (Lists.GetAttachmentCollection).</summary>
        XmlNode GetAttachments(string listName, string listItemId);

        /// <summary>Saves the file at url to the local path.</summary>
        void DownloadFile(string url, string path);

        /// <summary>The site collection that holds url (Site.GetSiteUrl).</summary>
        void GetSiteUrl(string url, out string siteUrl, out Guid siteCollectionId);

        /// <summary>A provider for another web, with the same credentials.</summary>
        ISharePointWSDataProvider GetSiteDataProvider(Uri siteUrl);
    }
}
