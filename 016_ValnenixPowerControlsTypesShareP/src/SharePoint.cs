/*
 * Wraps one SharePoint site reached through an ISharePointWSDataProvider web-service provider, and
 * adds small helpers for hex strings, chunked text reading, license-dialog results and mapping
 * build numbers to SharePoint versions. SharePointWSSite answers tree queries for child sites,
 * lists, counts and allowed operations by asking its provider. It hands each child its own key,
 * site-collection data, lookup threshold and a display path built from its own. Child sites get a
 * provider from GetSiteDataProvider, while child lists share this site's provider. VersionResolver
 * builds VersionRange values per version and checks the finer major-16 ranges before falling back
 * to the major number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Node for one web-service site in the object tree. Its fields are set once in the constructor
    /// and only read afterwards, so each child it creates inherits a fixed snapshot of the key,
    /// site-collection URL, id and lookup threshold.
    /// </summary>
    public class SharePointWSSite : IPowerControlsObject
    {
        /// <summary>
        /// Every provider call goes through this field. Child lists reuse it, while child sites get
        /// their own provider from GetSiteDataProvider.
        /// </summary>
        private ISharePointWSDataProvider sharePointWSDataStoreDataProvider;
        private Uri siteUrl;
        private string key;
        private string title;
        private string siteCollectionUrl;
        private Guid siteCollectionId;
        /// <summary>
        /// Path of the parent chain; children get this value joined to DisplayName with the
        /// platform directory separator.
        /// </summary>
        private string displayPath;
        /// <summary>
        /// The initializer is always replaced by the constructor argument; the value is only passed
        /// on unchanged to every child list and child site.
        /// </summary>
        private int lookupFieldThreshold = 8;

        /// <summary>
        /// Checks its arguments in order (url, provider, key, site-collection url, site-collection
        /// id), logs an error line and throws on the first one that fails, so nothing is stored for
        /// an invalid call. displayPath and lookupFieldThreshold are not checked.
        /// </summary>
        public SharePointWSSite(
            Uri siteUrl,
            string title,
            ISharePointWSDataProvider sharePointWSDataStoreDataProvider,
            string key,
            string siteCollectionUrl,
            Guid siteCollectionId,
            string displayPath,
            int lookupFieldThreshold)
        {
            string functionName = "SharePointWSSite.SharePointWSSite";

            Logger.MethodStart(functionName, new object[] { siteUrl, sharePointWSDataStoreDataProvider, key });

            try
            {
                if (siteUrl == null)
                {
                    Logger.Write("siteUrl == null", TraceLevel.Error);
                    throw new ArgumentNullException("siteUrl is null.");
                }

                if (sharePointWSDataStoreDataProvider == null)
                {
                    Logger.Write("sharePointWSDataStoreDataProvider == null", TraceLevel.Error);
                    throw new ArgumentNullException("Data provider is null.");
                }

                if (String.IsNullOrEmpty(key))
                {
                    Logger.Write("key == null", TraceLevel.Error);
                    throw new ArgumentNullException("key is null.");
                }

                if (String.IsNullOrEmpty(siteCollectionUrl))
                {
                    Logger.Write("siteCollectionUrl == null", TraceLevel.Error);
                    throw new ArgumentNullException("siteCollectionUrl is null.");
                }

                // Guid.Empty counts as missing here, in the same way that an empty string counts
                // as missing for the key and the site-collection url.
                if (siteCollectionId == Guid.Empty)
                {
                    Logger.Write("siteCollectionId == Guid.Empty", TraceLevel.Error);
                    throw new ArgumentNullException("siteCollectionId is Guid.Empty.");
                }

                this.sharePointWSDataStoreDataProvider = sharePointWSDataStoreDataProvider;

                this.siteUrl = siteUrl;

                //Use "title" of the site
                if (title != String.Empty)
                {
                    this.title = title;
                }
                //Default to the name of the site-url
                else
                {
                    this.title = siteUrl.Segments[siteUrl.Segments.Length - 1];
                }

                this.key = key;
                this.siteCollectionUrl = siteCollectionUrl;
                this.siteCollectionId = siteCollectionId;
                this.displayPath = displayPath;
                this.lookupFieldThreshold = lookupFieldThreshold;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Passes the Guid's default string form to the name-based overload, so the provider gets
        /// the id text where it would otherwise get a list name.
        /// </summary>
        public SharePointWSList GetList(Guid listId)
        {
            string functionName = "SharePointWSSite.GetList";

            Logger.MethodStart(functionName, new object[] { listId });

            try
            {
                return GetList(listId.ToString());
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the provider's SOAP fault carries one specific
        /// error code; callers must therefore check for null. All other SOAP faults are logged and
        /// rethrown.
        /// </summary>
        public SharePointWSList GetList(string listName)
        {
            string functionName = "SharePointWSSite.GetList";

            Logger.MethodStart(functionName, new object[] { listName });

            try
            {
                XmlNode listMetadata;

                try
                {
                    listMetadata = sharePointWSDataStoreDataProvider.GetList(listName);
                }
                catch (System.Web.Services.Protocols.SoapException ex)
                {
                    Logger.Write(string.Format("{0} - GetList failed: {1}", functionName, ex.Message));

                    // The fault detail is scanned for an "errorcode" child (name compared
                    // case-insensitively), and only its first text child is compared with the
                    // code.
                    if (ex.Detail != null)
                    foreach (XmlNode node in ex.Detail.ChildNodes)
                    {
                        if (node.Name.Equals("errorcode", StringComparison.OrdinalIgnoreCase))
                        {
                            if (node.ChildNodes.Count > 0 &&
                                node.FirstChild.Value.Equals("0x82000006", StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }
                        }
                    }

                    // Any SOAP fault that does not carry that code reaches this point and is
                    // rethrown with its original stack.
                    throw;
                }

                // The new list shares this site's provider and gets a display path of this site's
                // DisplayPath, the separator and its title, e.g. "Root" and "Team" give
                // "Root\Team" on Windows.
                return new SharePointWSList(this.siteUrl, listMetadata, this.sharePointWSDataStoreDataProvider, this.key, this.siteCollectionUrl, this.siteCollectionId, String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName), this.lookupFieldThreshold);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Counts the nodes returned by GetSiteCount one by one. An unauthorized (401) response is
        /// only logged and the count reached so far is returned, normally 0; every other
        /// WebException propagates.
        /// </summary>
        private int GetChildSiteCount(DoWorkEventArgs args)
        {
            string functionName = "SharePointWSSite.GetChildSiteCount";

            Logger.MethodStart(functionName, new object[] { args });

            try
            {
                int count = 0;

                try
                {
                    foreach (XmlNode siteElement in sharePointWSDataStoreDataProvider.GetSiteCount())
                    {
                        count++;
                    }

                    Logger.Write("Total sites: " + count.ToString());
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Logger.Write(functionName + " Not authorized to connect to a list/subsite of: '" + DisplayName + "'.");
                    }
                    else
                    {
                        throw;
                    }
                }

                return count;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Unlike the site count, the provider returns the list count directly. A 401 response
        /// still yields 0 with a log line and no exception.
        /// </summary>
        private int GetChildListCount(DoWorkEventArgs args)
        {
            string functionName = "SharePointWSSite.GetChildListCount";

            Logger.MethodStart(functionName, new object[] { args });

            try
            {
                int count = 0;

                try
                {
                    count = sharePointWSDataStoreDataProvider.GetListCount();
                }
                catch (WebException ex)
                {
                    if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        Logger.Write(functionName + " Not authorized to connect to a list/subsite of: '" + DisplayName + "'.");
                    }
                    else
                    {
                        throw;
                    }
                }

                return count;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        #region ISharePointObject members

        public Uri Url
        {
            get { return this.siteUrl; }
        }

        public string SiteCollectionUrl
        {
            get { return this.siteCollectionUrl; }
        }

        public Guid SiteCollectionId
        {
            get { return this.siteCollectionId; }
        }

        #endregion

        #region ISharePointItemDataProvider Members

        public ISharePointWSDataProvider TargetDataProvider
        {
            get { return sharePointWSDataStoreDataProvider; }
        }

        #endregion

        #region IPowerControlsObject Members

        public string DirName
        {
            get
            {
                StringBuilder builder = new StringBuilder();

                for (int i = 0; i < this.siteUrl.Segments.Length - 1; i++)
                {
                    builder.Append(this.siteUrl.Segments[i]);
                }

                // Trimming '/' from both ends removes the leading root segment "/" and the
                // trailing slash of the last joined segment.
                return HttpUtility.UrlDecode(builder.ToString().Trim(new char[] { '/' }));
            }
        }

        /// <summary>
        /// Decoded last URL segment; a URL ending in "/" keeps that slash, e.g. "sub/".
        /// </summary>
        public string LeafName
        {
            get { return HttpUtility.UrlDecode(this.siteUrl.Segments[this.siteUrl.Segments.Length - 1]); }
        }

        /// <summary>
        /// Does a live provider call on every read. Any exception at all is logged and turned into
        /// false, so the caller cannot tell a missing site from a failed connection.
        /// </summary>
        public virtual bool Exists
        {
            get
            {
                bool exists = false;

                try
                {
                    TargetDataProvider.GetSite();

                    exists = true;
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("{0} - Unable to get site: {1}", "SharePointWSSite.Exists", ex.Message), TraceLevel.Error);
                }

                return exists;
            }
        }

        public string AbsolutePath
        {
            get { return HttpUtility.UrlDecode(this.Url.AbsolutePath); }
        }

        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds child sites when Site is set, and lists when Subsite or List is set; sites come
        /// first in the result. Any WebException, authorized or not, makes the whole call return
        /// null with no partial result, and only a 401 is logged.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string functionName = "SharePointWSSite.GetChildren";

            Logger.MethodStart(functionName, new object[] { types, args });

            try
            {
                List<IPowerControlsObject> pcObjects = new List<IPowerControlsObject>();

                if ((types & PowerControlsObjectTypes.Site) != 0)
                {
                    List<IPowerControlsObject> sharePointWSSites = new List<IPowerControlsObject>();

                    XmlNodeList siteNodes = sharePointWSDataStoreDataProvider.GetSites();

                    foreach (XmlNode siteElement in siteNodes)
                    {
                        // Each site node must carry "Url" and "Title" attributes; the Url must be
                        // absolute for the Uri constructor.
                        Uri childSiteUri = new Uri(siteElement.Attributes["Url"].Value);

                        string title = siteElement.Attributes["Title"].Value;

                        ISharePointWSDataProvider sharePointWSDataStoreDataProviderSub;

                        // Each child site gets its own provider built for its URL, so calls on the
                        // child go to the child's address.
                        sharePointWSDataStoreDataProviderSub = sharePointWSDataStoreDataProvider.GetSiteDataProvider(childSiteUri);

                        SharePointWSSite sharePointWSSite = new SharePointWSSite(childSiteUri, title, sharePointWSDataStoreDataProviderSub, this.key, this.siteCollectionUrl, this.siteCollectionId, String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName), this.lookupFieldThreshold);

                        sharePointWSSites.Add(sharePointWSSite);
                    }

                    pcObjects.AddRange(sharePointWSSites.AsReadOnly());
                }

                // The lists call is made once even when both Subsite and List are requested, and
                // both kinds come from the same node set.
                if ((types & PowerControlsObjectTypes.Subsite) != 0 || (types & PowerControlsObjectTypes.List) != 0)
                {
                    List<IPowerControlsObject> sharePointWSLists = new List<IPowerControlsObject>();

                    XmlNode listNodes = sharePointWSDataStoreDataProvider.GetLists();

                    foreach (XmlNode listElement in listNodes)
                    {
                        // The Hidden attribute decides the kind: "True" lists are returned only
                        // for Subsite and all others only for List. The exact text "True" is
                        // compared case-sensitively, and every list node must carry the attribute.
                        if ((listElement.Attributes["Hidden"].Value == "True" && (types & PowerControlsObjectTypes.Subsite) != 0) ||
                        (listElement.Attributes["Hidden"].Value != "True" && (types & PowerControlsObjectTypes.List) != 0))
                        {
                            SharePointWSList sharePointWSList = new SharePointWSList(this.siteUrl, listElement, this.sharePointWSDataStoreDataProvider, this.key, this.siteCollectionUrl, this.siteCollectionId, String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName), this.lookupFieldThreshold);

                            sharePointWSLists.Add(sharePointWSList);
                        }
                    }

                    pcObjects.AddRange(sharePointWSLists.AsReadOnly());
                }

                return pcObjects.AsReadOnly();
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                {
                    Logger.Write(functionName + " Not authorized to connect to a list/subsite of: '" + DisplayName + "'.");
                }

                return null;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        public virtual ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        /// <summary>
        /// Sums the site count and the list count for the Site and List flags only. Subsite and
        /// HiddenList flags add nothing here, though GetChildren returns hidden lists for Subsite.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string functionName = "SharePointWSSite.GetChildCount";

            Logger.MethodStart(functionName, new object[] { types, args });

            try
            {
                int count = 0;

                if ((types & PowerControlsObjectTypes.Site) != 0)
                {
                    count += GetChildSiteCount(args);
                }

                if ((types & PowerControlsObjectTypes.List) != 0)
                {
                    count += GetChildListCount(args);
                }

                Logger.Write(functionName + " count: " + count.ToString());

                return count;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return GetChildCount(types, null);
        }

        /// <summary>
        /// Delete and Paste are granted whenever they are requested, whatever pcObjects holds. Copy
        /// is granted only for exactly one object of type List or Site. For example, Copy|Delete
        /// with two lists gives Delete only.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            string functionName = "SharePointWSSite.GetOperationsAllowed";

            Logger.MethodStart(functionName, new object[] { operations, pcObjects });

            try
            {
                // Null is rejected even though only the Copy check reads the list.
                if (pcObjects == null)
                {
                    Logger.Write("pcObjects == null", TraceLevel.Error);
                    throw new ArgumentNullException("pcObjects");
                }

                Operations opsAllowed = 0;

                if ((operations & Operations.Delete) > 0)
                {
                    opsAllowed |= Operations.Delete;
                }

                if ((operations & Operations.Copy) > 0)
                {
                    if (pcObjects.Count == 1)
                    {
                        if (pcObjects[0].ObjectType == PowerControlsObjectType.List)
                        {
                            opsAllowed |= Operations.Copy;
                        }
                        else if (pcObjects[0].ObjectType == PowerControlsObjectType.Site)
                        {
                            opsAllowed |= Operations.Copy;
                        }
                    }
                }

                if ((operations & Operations.Paste) > 0)
                {
                    opsAllowed |= Operations.Paste;
                }

                return opsAllowed;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Wraps the single object in a one-element list, so Copy can be granted when that object
        /// is a List or a Site.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return GetOperationsAllowed(operations, new List<IPowerControlsObject>(new IPowerControlsObject[] { pcObject }));
        }

        /// <summary>
        /// Passes an empty list, so Copy is never granted through this overload while Delete and
        /// Paste still are.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations)
        {
            return GetOperationsAllowed(operations, new List<IPowerControlsObject>());
        }

        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            throw new NotSupportedException();
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            throw new NotSupportedException();
        }

        public void CloseItemGet()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds the sub-sites, lists and hidden lists (which GetChildren gives for Subsite) and what
        /// they hold, as the content-database site does.
        /// </summary>
        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            // The level is raised before the check, so with maxLevel 2 and a first call at level 0
            // only this site's direct children are counted; maxLevel 1 counts nothing and null
            // means no limit.
            currentLevel++;
            if (maxLevel.HasValue && currentLevel >= maxLevel.Value)
            {
                return;
            }

            if ((types & PowerControlsObjectTypes.Site) == PowerControlsObjectTypes.Site)
            {
                int sites = AddChildCounts(PowerControlsObjectTypes.Site, maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                counts.NumberOfSites += sites;
            }

            if ((types & PowerControlsObjectTypes.List) == PowerControlsObjectTypes.List)
            {
                int lists = AddChildCounts(PowerControlsObjectTypes.List, maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                counts.NumberOfLists += lists;
            }

            if ((types & PowerControlsObjectTypes.HiddenList) == PowerControlsObjectTypes.HiddenList)
            {
                // Hidden lists are fetched with the Subsite flag because GetChildren maps that
                // flag to lists whose Hidden attribute is "True".
                int hiddenLists = AddChildCounts(PowerControlsObjectTypes.Subsite, maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                counts.NumberOfHiddenLists += hiddenLists;
            }
        }

        /// <summary>
        /// Fetches one kind of child and makes each child add its own nested counts into the same
        /// counts object, recursing at the already raised level. It returns the number of direct
        /// children so the caller can add it to the matching total.
        /// </summary>
        private int AddChildCounts(PowerControlsObjectTypes childTypes, int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            // GetChildren(types) passes null event args, so this walk runs without any
            // background-worker arguments.
            ReadOnlyCollection<IPowerControlsObject> children = GetChildren(childTypes);
            foreach (IPowerControlsObject child in children)
            {
                child.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
            }

            return children.Count;
        }

        public string DisplayName
        {
            get { return this.title; }
        }

        public PowerControlsObjectType ObjectType
        {
            get { return PowerControlsObjectType.Site; }
        }

        public IPowerControlsList List
        {
            get { return null; }
        }

        public string DisplayPath
        {
            get { return this.displayPath; }
        }

        public string Key
        {
            get { return this.key; }
        }
        #endregion

        public Controls.AsyncOperationInfo AsyncOperationInfo
        {
            // The provider must also implement ISupportAsyncOperationInfo; otherwise the cast
            // throws InvalidCastException on both get and set.
            get { return ((Controls.ISupportAsyncOperationInfo)sharePointWSDataStoreDataProvider).AsyncOperationInfo; }
            set { ((Controls.ISupportAsyncOperationInfo)sharePointWSDataStoreDataProvider).AsyncOperationInfo = value; }
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Convert the byte-array to a hex-string (stupid slow, there is no "separator"-option).
        /// </summary>
        /// <param name="source">The byte-data</param>
        /// <returns>Returns a continous hex-string</returns>
        public static string ByteArrayToHexString(this byte[] source)
        {
            // BitConverter writes bytes as dash-separated uppercase pairs, e.g. { 0x0A, 0xFF }
            // gives "0A-FF", and removing the dashes gives "0AFF".
            return BitConverter.ToString(source).Replace("-", "");
        }

        /// <summary>
        /// Convert a continous hex-string to a byte-array.
        /// </summary>
        /// <param name="str">String to convert to a byte-array</param>
        /// <returns>Returns the resulting byte array</returns>
        public static byte[] HexStringToByteArray(this string str)
        {
            //Trim 0x off there is one.
            if (str.StartsWith("0x") || str.StartsWith("0X"))
            {
                // Only a leading prefix is removed; "0x0AFF" becomes "0AFF", which parses to {
                // 0x0A, 0xFF }.
                str = str.Remove(0, 2);
            }

            // length of the string is devided by 2; although this only works for "continous"-hexstrings...
            byte[] retVal = new byte[str.Length / 2];

            // An odd-length string drops its last character because the length is halved with
            // integer division, e.g. "ABC" gives one byte 0xAB. A non-hex pair makes byte.Parse
            // throw FormatException.
            for (int i = 0; i < retVal.Length; i++)
            {
                // retVal[i] = "hexstringtobyteconversion"(takes 2 characters each pass)
                retVal[i] = byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return retVal;
        }

        /// <summary>
        /// Replace the string, ignring whether the old string casing
        /// </summary>
        /// <param name="str">String to replace in</param>
        /// <param name="oldValue">String to be replaced</param>
        /// <param name="newValue">String replacement</param>
        /// <param name="options">The options used to ignore casing/etc</param>
        /// <returns>Returns the new string</returns>
        public static string Replace(this string str, string oldValue, string newValue, RegexOptions options)
        {
            // Regex.Escape makes oldValue match literally, but newValue is not escaped, so "$"
            // sequences in it are read as regex substitution patterns. The options decide matters
            // such as case sensitivity, e.g. RegexOptions.IgnoreCase.
            return Regex.Replace(str, Regex.Escape(oldValue), newValue, options);
        }
    }

    public static class TextReaderExtension
    {
        /// <summary>
        /// Number of characters requested per read; it also sets the size of the temporary char
        /// array made on each call.
        /// </summary>
        private const int _chunkSize = 16384;

        /// <summary>
        /// Try to read a chunck of data from the stream
        /// </summary>
        /// <param name="textReader">Text Reader instance</param>
        /// <param name="buffer">Buffer to store the data</param>
        /// <returns>Returns true if there is something to be read, false if nothing can be read</returns>
        public static bool TryToReadBlock(this TextReader textReader, out string buffer)
        {
            char[] tempchars = new char[_chunkSize];

            // ReadBlock keeps reading until the chunk is full or the reader ends, so a short read
            // means the end was reached. For example, 40000 characters arrive as 16384, 16384 and
            // 7232, and then a fourth call reads 0.
            int bytesRead = textReader.ReadBlock(tempchars, 0, _chunkSize);

            buffer = new string(tempchars, 0, bytesRead);

            // At end of input the buffer is an empty string and false is returned, which ends a
            // while-loop over this method.
            return bytesRead > 0;
        }
    }

    /// <summary>
    /// Holds the result of handling an unlicensed database, and is read-only to outside code
    /// because both setters are private. The default constructor means no dialog was shown and the
    /// license file did not change.
    /// </summary>
    public class UnlicensedDBHandleResult
    {
        public bool LicenseFileHasChanged { get; private set; }

        public DialogResult LicenseInfoDialogResult { get; private set; }

        public UnlicensedDBHandleResult()
        {
            this.LicenseInfoDialogResult = DialogResult.None;
            this.LicenseFileHasChanged = false;
        }

        public UnlicensedDBHandleResult(bool licenseFileHasChanged, DialogResult dialogResult)
        {
            this.LicenseFileHasChanged = licenseFileHasChanged;
            this.LicenseInfoDialogResult = dialogResult;
        }
    }

    /// <summary>
    /// Maps SharePoint versions to build-number ranges and back. The 2016, 2019 and Subscription
    /// Edition ranges share major 16 and are split only by build number: 2016 runs to 16.0.9999,
    /// 2019 from 16.0.10000 to 16.0.13999, and Subscription Edition from 16.0.14000.
    /// </summary>
    public class VersionResolver
    {
        public VersionRange GetSPBuildVersionsRange(SharePointVersion version)
        {
            // A version with no case keeps this default range, whose Min and Max both read as new
            // Version() (0.0), so a build with a positive major number never falls inside it.
            VersionRange range = new VersionRange();
            switch(version)
            {
                case SharePointVersion.v2007:
                    range = new VersionRange("12.0.0.0", "12.9999.9999.9999");
                    break;

                case SharePointVersion.v2010:
                    range = new VersionRange("14.0.0.0", "14.9999.9999.9999");
                    break;

                case SharePointVersion.v2013:
                    range = new VersionRange("15.0.0.0", "15.9999.9999.9999");
                    break;

                case SharePointVersion.v2016:
                    range = new VersionRange("16.0.0.0", "16.0.9999.9999");
                    break;

                case SharePointVersion.v2019:
                    range = new VersionRange("16.0.10000.0", "16.0.13999.99999");
                    break;

                case SharePointVersion.vSubscriptionEdition:
                    range = new VersionRange("16.0.14000.0", "16.99999.99999.99999");
                    break;
            }

            return range;
        }

        /// <summary>
        /// The 2019 and Subscription Edition ranges are checked first because major 16 alone cannot
        /// tell them from 2016. For example, 16.0.10337.12109 gives v2019 and 16.0.14326.20450
        /// gives vSubscriptionEdition. A build such as 16.0.4351.1000 or 15.0.4420.1017 falls
        /// through to the enum value whose number equals the major version.
        /// </summary>
        public SharePointVersion GetSPVersionForBuild(Version ver)
        {
            SharePointVersion version = SharePointVersion.vUnknown;

            // For SP 2019 take the building number which is a more fine grain
            if (this.GetSPBuildVersionsRange(SharePointVersion.v2019).IsValueWithinRange(ver) == true)
                version = SharePointVersion.v2019;
            // for sP SE take the building number 
            else if (this.GetSPBuildVersionsRange(SharePointVersion.vSubscriptionEdition).IsValueWithinRange(ver) == true)
                version = SharePointVersion.vSubscriptionEdition;
            // For other version of SP rely on the major version
            else
                version = (SharePointVersion)ver.Major;

            return version;
            
        } 
    }

    /// <summary>
    /// Inclusive version interval built from two version strings. Because it is a struct, a default
    /// instance has null bounds, and the properties read those bounds as 0.0.
    /// </summary>
    public struct VersionRange
    {
        private Version minVersion;
        private Version maxVersion;

        /// <summary>
        /// A null bound, as in a default struct, reads as a new 0.0 Version instead of null, so
        /// comparisons never see a null bound.
        /// </summary>
        public Version Min
        {
            get
            {
                if (minVersion != null)
                    return minVersion;
                else
                    return new Version();
            }
        }

        public Version Max
        {
            get
            {
                if (maxVersion != null)
                    return maxVersion;
                else
                    return new Version();
            }
        }

        /// <summary>
        /// Both strings are parsed by the Version constructor, which throws on malformed text, so a
        /// bad range fails at construction.
        /// </summary>
        public VersionRange(string minNumber, string numberMax)
        {
            this.minVersion = new Version(minNumber);
            this.maxVersion = new Version(numberMax);
        }

        public bool IsValueWithinRange(Version versionToCheck)
        {
            return versionToCheck >= this.Min && versionToCheck <= this.Max;
        }
    }
}
