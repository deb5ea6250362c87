/*
 * Represents one SharePoint web whose data comes from an ISharePointSiteDataProvider, and turns
 * that provider's rows into site and list objects. The constructor checks the ids, provider and
 * display path, then works out the display name, parent directory and leaf name from the full URL
 * path. The query methods pass this object's siteId, webId, key and provider to every child they
 * build. They build each child through the two abstract factory methods, so a subclass decides the
 * concrete site and list types. Content type definitions are loaded into a dictionary on first
 * lookup and reused after that.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Data;
using System.ComponentModel;
using System.IO;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Abstract base for a site node. Subclasses supply the factory methods and the capability
    /// flags, such as CanHaveUIVersion, that decide which columns are read for child sites.
    /// </summary>
    public abstract class SharePointSite : IPowerControlsObject, IPowerControlsSharePointPaste, IPowerControlsSharePointCopy, IPlatformVersion, ISharePointVersion
    {
        /// <summary>
        /// Raw title as passed to the constructor; may be empty, unlike displayName, which falls
        /// back to the last path segment.
        /// </summary>
        protected string title = String.Empty;
        protected string displayName = String.Empty;
        /// <summary>
        /// Full URL path of the web. The constructor splits it at its last '/' into dirName and
        /// leafName.
        /// </summary>
        protected string fullDirName = String.Empty;
        /// <summary>
        /// Everything before the last '/' of fullDirName. Stays empty when the path has no slash.
        /// </summary>
        protected string dirName = String.Empty;
        protected string leafName = String.Empty;
        /// <summary>
        /// Constructor guarantees this and siteId are never Guid.Empty.
        /// </summary>
        protected Guid webId = Guid.Empty;
        protected Guid siteId = Guid.Empty;
        protected SharePointSiteWebTemplate webTemplate = SharePointSiteWebTemplate.Unknown;
        /// <summary>
        /// Path of the parent in the display tree. Children get this plus the separator plus
        /// displayName as their own display path.
        /// </summary>
        protected string displayPath = String.Empty;
        protected string key;  // OK to be empty
        /// <summary>
        /// Shared with every child site and used to obtain list, copy and paste providers. The
        /// constructor rejects null.
        /// </summary>
        protected ISharePointSiteDataProvider dataProvider = null;
        protected Guid? parentWebId = null;
        /// <summary>
        /// Default only; the constructor always overwrites it with its languageId argument.
        /// </summary>
        protected int languageId = 1033;
        /// <summary>
        /// -1 is the value Provisioned treats as "not provisioned"; any other value, including
        /// values read from rows, counts as provisioned.
        /// </summary>
        protected int provisionConfig = -1;
        /// <summary>
        /// Nothing in this class assigns it, so the virtual PlatformVersion returns an empty string
        /// unless a subclass sets the field or overrides the property.
        /// </summary>
        protected string platformVersion = string.Empty;
        protected int productVersion = -1;
        protected int webUiVersion = -1;
        /// <summary>
        /// Null means either not loaded yet or the last load failed, so CacheContentTypeDefinitions
        /// will try again. Keys are lower-cased content type ids.
        /// </summary>
        protected Dictionary<string, string> contentTypeDefinitions = null; // map holding content type definitions

        /// <summary>
        /// Validates the arguments before assigning anything, so an exception leaves no half-built
        /// object. Each failed check is logged at Error level first. The title and fullDirName
        /// arguments are not checked here.
        /// </summary>
        public SharePointSite(
            string title, string fullDirName, string displayPath, 
            Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, 
            ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId,
            int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            string theFunction = "SharePointSite::SharePointSite";
            Logger.MethodStart(theFunction, new object[] { title, webId, siteId, dataProvider });

            if (Guid.Empty == webId)
            {
                Logger.Write("webId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("webId cannot be empty.");
            }
            if (Guid.Empty == siteId)
            {
                Logger.Write("siteId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("siteId cannot be empty.");
            }
            if (null == dataProvider)
            {
                Logger.Write("dataProvider == null", TraceLevel.Error);
                throw new ArgumentNullException("dataProvider");
            }
            if (String.IsNullOrEmpty(displayPath))
            {
                Logger.Write("displayPath is null or empty.", TraceLevel.Error);
                throw new ArgumentException("displayPath is not null or empty.");
            }
            // An empty key is allowed; only null is rejected, because the key is copied into every
            // child site and list.
            if (null == key)
            {
                Logger.Write("key == null", TraceLevel.Error);
                throw new ArgumentException("key cannot be null", "key");
            }

            this.title = title;
            this.displayName = title;  // this may be an empty string.
            this.fullDirName = fullDirName;

            // When no title is given, the display name becomes the last path segment. For example,
            // fullDirName "sites/team/sub" gives "sub", and a path with no slash is used whole.
            if (String.IsNullOrEmpty(this.displayName))
            {
                int i;

                i = this.fullDirName.LastIndexOf('/');
                if (i < 0)
                {
                    i = 0;
                }
                else
                {
                    // LastIndexOf returns the slash's own index, so without +1 the display name
                    // would start with '/'.
                    i += 1;  // move past the slash
                }
                this.displayName = this.fullDirName.Substring(i);
            }

            this.displayPath = displayPath;
            this.webId = webId;
            this.siteId = siteId;
            this.webTemplate = webTemplate;
            this.dataProvider = dataProvider;
            this.key = key;
            this.parentWebId = parentWebId;
            this.languageId = languageId;
            this.provisionConfig = provisionConfig;
            this.productVersion = productVersion;
            this.webUiVersion = webUiVersion;

            // create the dirName and leafName.
            if (!String.IsNullOrEmpty(this.fullDirName))
            {
                int i;

                // For "sites/team/sub" the last '/' is at index 10, so i = 11. That gives leafName
                // "sub" (length 14 - 11 = 3) and dirName "sites/team" (Substring(0, 10)). With no
                // slash, i = 0: the whole path becomes leafName and dirName stays empty.
                i = this.fullDirName.LastIndexOf('/') + 1;
                this.leafName = this.fullDirName.Substring(i, this.fullDirName.Length - i);
                if (i > 0)
                {
                    this.dirName = this.fullDirName.Substring(0, i - 1);
                }
            }

            Logger.MethodEnd(theFunction);
        }

        /// <summary>
        /// Factory that subclasses implement to return their concrete site type. CreateSite,
        /// GetChildSite and GetChildSites use it for every child web, so each child is built by the
        /// same constructor checks.
        /// </summary>
        protected abstract SharePointSite CreateSharePointSiteInstance(
            string title,
            string fullDirName, string displayPath, 
            Guid webId, Guid siteId, 
            SharePointSiteWebTemplate webTemplate, 
            ISharePointSiteDataProvider dataProvider,
            string key, // OK to be empty
            Guid? parentWebId,
            int languageId,
            int provisionConfig,
            int productVersion,
            int webUiVersion);

        /// <summary>
        /// Factory for list nodes, used by GetHiddenLists, GetChildList, GetListById and
        /// GetChildLists. The hiddenList argument is true only from GetHiddenLists, or from
        /// GetListById when the HIDDENLIST flag bit is set.
        /// </summary>
        protected abstract SharePointList CreateSharePointListInstance(
            string title, Guid id, Guid siteId, 
            Guid webId, Guid rootFolderId,
            string displayPath, 
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, 
            SharePointSiteWebTemplate siteWebTemplate,
            ISharePointListDataProvider dataProvider,
            string key, // OK to be empty
            bool hiddenList,
            int productVersion,
            int webUiVersion);

        /// <summary>
        /// Site-collection scope: passes Guid.Empty as the web id and siteId as the third argument,
        /// where GetEventReceivers passes webId twice. MethodEnd is logged before the provider
        /// call, so the log does not cover the query itself. The caller owns the returned reader
        /// and must dispose it.
        /// </summary>
        public IDataReader GetSiteEventReceivers()
        {
            string theFunction = "SharePointSite::GetSiteEventReceivers";
            Logger.MethodStart(theFunction);

            Logger.MethodEnd(theFunction);

            return (this.dataProvider.GetEventReceivers(this.siteId, Guid.Empty, this.siteId));
        }
        /// <summary>
        /// Web scope for this site: the current webId is passed as both the second and third
        /// argument.
        /// </summary>
        public IDataReader GetEventReceivers()
        {
            string theFunction = "SharePointSite::GetEventReceivers";
            Logger.MethodStart(theFunction);

            Logger.MethodEnd(theFunction);

            return (this.dataProvider.GetEventReceivers(this.siteId, this.webId, this.webId));
        }

        /// <summary>
        /// Asks for resources of this site collection and web, with Guid.Empty as the third
        /// argument. The caller must dispose the reader.
        /// </summary>
        public IDataReader GetSiteResources()
        {
            string theFunction = "SharePointSite::GetResources";
            Logger.MethodStart(theFunction);

            Logger.MethodEnd(theFunction);

            return (this.dataProvider.GetSiteResources(this.siteId, this.webId, Guid.Empty));
        }

        /// <summary>
        /// Capability flags a subclass answers for its platform. Only CanHaveUIVersion is read in
        /// this class.
        /// </summary>
        public abstract bool CanHaveResources { get ; }
        public abstract bool CanHaveEventReceiverRemoteUrl { get; }
        public abstract SharePointVersion SharePointVersion { get; }
        public abstract bool CanHaveFeatureVersion { get; }
        public abstract bool CanHaveUIVersion { get; }

        /// <summary>
        /// Properties are fetched for this site collection and web. The caller disposes the
        /// returned reader.
        /// </summary>
        public IDataReader GetSiteProperties()
        {
            string theFunction = "SharePointSite::GetSiteProperties";
            Logger.MethodStart(theFunction);

            Logger.MethodEnd(theFunction);

            return (this.dataProvider.GetProperties(this.siteId, this.webId));
        }

        /// <summary>
        /// The try/finally makes MethodEnd get logged even when the provider throws. The filter
        /// list is forwarded unchanged.
        /// </summary>
        public List<string> GetUserCBANames(List<string> userInfoServerFilters)
        {
            string theFunction = "SharePointSite::GetUserCBANames";
            Logger.MethodStart(theFunction);

            try
            {
                return this.dataProvider.GetUserCBANames(this.siteId, userInfoServerFilters);
            }
            finally
            {
                Logger.MethodEnd(theFunction);
            }
        }

        public HashSet<string> GetUserLoginDomainNames(StringCollection userInfoServerFilters)
        {
            string theFunction = "SharePointSite::GetUserLoginDomainNames";
            Logger.MethodStart(theFunction);

            HashSet<string> userDomains = new HashSet<string>();

            // The using block disposes the reader after all rows are read. MethodEnd is logged
            // only after that.
            using (IDataReader valnenixReader = this.dataProvider.GetAllUserInfo(this.siteId))
            {
                while (valnenixReader.Read())
                {
                    string domainUser = DbConvert.To<string>(valnenixReader["tp_Login"]);

                    if (!string.IsNullOrEmpty(domainUser))
                    {
                        string[] temp = domainUser.Split('\\');

                        if (null != temp
                            && 2 == temp.Length
                            && !string.IsNullOrEmpty(temp[0])
                            && !userInfoServerFilters.Contains(temp[0])
                            && !userDomains.Contains(temp[0]))
                        {
                            userDomains.Add(temp[0]);
                        }
                    }
                }
            }
            Logger.MethodEnd(theFunction);

            return userDomains;
        }

        /// <summary>
        /// Builds a site node from caller-supplied values without querying the provider. sitePath
        /// is used as both fullDirName and displayPath, so an empty sitePath makes the constructor
        /// throw. If displayName is empty, the node's display name comes from the last segment of
        /// sitePath. The node shares this site's data provider.
        /// </summary>
        public SharePointSite CreateSite(string displayName, string sitePath, Guid siteId, Guid webId, SharePointSiteWebTemplate webTemplate, string key, Guid parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            string theFunction = "SharePointSite::CreateSite";
            Logger.MethodStart(theFunction);

            SharePointSite siteNode;

            // Path.Combine(this.FullDirName, displayName) will not work here, because we need the Full url, not just the site name
            siteNode = this.CreateSharePointSiteInstance(displayName, sitePath, sitePath, webId, siteId, webTemplate, this.dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);

            Logger.MethodEnd(theFunction);

            return siteNode;
        }

        public string Title
        {
            get { return this.title; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
        }

        public Guid WebId
        {
            get { return this.webId; }
        }

        public Guid SiteId
        {
            get { return this.siteId; }
        }

        public string FullDirName
        {
            get { return this.fullDirName; }
        }

        public string DirName
        {
            get { return this.dirName; }
        }

        public string LeafName
        {
            get { return this.leafName; }
        }

        /// <summary>
        /// Always Site for this type, whatever the template.
        /// </summary>
        public PowerControlsObjectType ObjectType
        {
            get { return PowerControlsObjectType.Site; }
        }

        public SharePointSiteWebTemplate WebTemplate
        {
            get { return this.webTemplate; }
        }

        public Guid? ParentWebId
        {
            get { return this.parentWebId; }
        }

        public int LanguageId
        {
            get { return this.languageId;  }
        }

        /// <summary>
        /// True whenever provisionConfig is anything other than -1.
        /// </summary>
        public bool Provisioned
        {
            get { return this.provisionConfig != -1; }
        }

        /// <summary>
        /// Always returns null for a site node.
        /// </summary>
        public IPowerControlsList List
        {
            get { return null; }
        }

        public string DisplayPath
        {
            get { return this.displayPath; }
        }

        /// <summary>
        /// Inherited unchanged by every child built here, so a whole tree carries the same key.
        /// </summary>
        public string Key
        {
            get { return this.key; }
        }

        #region Hidden lists
        /// <summary>
        /// Returns the hidden lists of this web, oldest first. Each row becomes a list node with
        /// hiddenList forced to true, the web id of this site, and a display path of DisplayPath +
        /// separator + DisplayName. A null or empty table is reported through Logger.Fail and
        /// yields an empty collection rather than null.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetHiddenLists()
        {
            string theFunction = "SharePointSite::GetHiddenLists";
            Logger.MethodStart(theFunction);

            ISharePointListDataProvider listDataProvider = this.dataProvider.GetSharePointListDataProvider();
            List<IPowerControlsObject> hiddenListsArray = new List<IPowerControlsObject>();
            //we need to ensure the list is sorted with the earliest created list first.
            using (DataTable datatable = this.dataProvider.GetHiddenLists(this.siteId, this.webId))
            {
                if (datatable == null || datatable.Rows.Count == 0)
                {
                    Logger.Fail(String.Format("{0} - couldn't get the hidden lists for Site '{1}'", theFunction, this.fullDirName),false);
                }
                else
                {
                    //order by tp_created ASC 
                    string sortExpression = "tp_Created ASC";
                    // Select with an empty filter returns every row, ordered by the sort
                    // expression.
                    DataRow[] hiddenListsInfo = datatable.Select(string.Empty, sortExpression);
                    string theDisplayPath = string.Format("{0}{1}{2}", DisplayPath, Path.DirectorySeparatorChar, DisplayName);
                    SharePointList appList;

                    // go through all the lists in the site
                    foreach (DataRow dataRow in hiddenListsInfo)
                    {
                        Guid id = DbConvert.To<Guid>(dataRow["tp_ID"]);
                        string title = DbConvert.To<string>(dataRow["tp_Title"]);
                        Guid rootFolderId = DbConvert.To<Guid>(dataRow["tp_RootFolder"]);
                        // Both columns may be NULL. A missing template falls back to
                        // NoListTemplate, and missing flags become 0 when cast below.
                        int? tempListServerTemplate = DbConvert.ToNullable<int>(dataRow["tp_ServerTemplate"]);
                        long? tempListFlags = DbConvert.ToNullable<long>(dataRow["tp_Flags"]);
                        SharePointListServerTemplate listServerTemplate = SharePointListServerTemplate.NoListTemplate;

                        if (tempListServerTemplate != null)
                        {
                            // Enum.Parse accepts the number's string form. A number with no named
                            // member still parses to that numeric enum value rather than throwing.
                            listServerTemplate = (SharePointListServerTemplate)Enum.Parse(typeof(SharePointListServerTemplate), tempListServerTemplate.Value.ToString());
                        }

                        appList = this.CreateSharePointListInstance(title, id, this.siteId, this.webId, rootFolderId, theDisplayPath, (ListFlags.Flag)(tempListFlags ?? 0), listServerTemplate, this.webTemplate, listDataProvider, this.key, true, this.productVersion, this.webUiVersion);
                        hiddenListsArray.Add(appList);
                        Logger.Write(String.Format("Added list '{0}'.  ListID: {1}  WebID: {2}", title, id.ToString("B"), this.webId.ToString("B")));
                    }
                }
                // Also runs after the Fail branch, so an empty table logs both messages.
                if(hiddenListsArray.Count == 0)
                {
                    Logger.Write(String.Format("No hidden lists found.  WebID: {0}", this.webId.ToString("B")));
                }
            }

            Logger.MethodEnd(theFunction);

            return hiddenListsArray.AsReadOnly();
        }
        #endregion

        /// <summary>
        /// Looks up one child web by id through the provider, which is given this site collection,
        /// the requested web and this web as the parent. Only the first row is used. If there is no
        /// row, the method logs "not found" and returns null instead of throwing. The args
        /// parameter is only logged.
        /// </summary>
        public SharePointSite GetChildSite(Guid webId, DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildSite";
            Logger.MethodStart(theFunction, new object[] { webId, args });
            SharePointSite siteNode = null;

            if (Guid.Empty == webId)
            {
                Logger.Write("webId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("webId cannot be empty.");
            }
            using (IDataReader valnenixReader = this.dataProvider.GetSite(this.siteId, webId, this.webId))
            {

                if (valnenixReader.Read())
                {
                    Guid id = DbConvert.To<Guid>(valnenixReader["Id"]);
                    // The child's site collection id comes from the row, not from this.siteId, and
                    // is passed on to the new node.
                    Guid siteId = DbConvert.To<Guid>(valnenixReader["SiteId"]);
                    string title = DbConvert.To<string>(valnenixReader["Title"]);
                    string siteFullUrl = DbConvert.To<string>(valnenixReader["FullUrl"]);
                    int tempWebTemplate = DbConvert.To<int>(valnenixReader["WebTemplate"]);
                    Guid? parentWebId = DbConvert.ToNullable<Guid>(valnenixReader["ParentWebId"]);
                    SharePointSiteWebTemplate webTemplate = (SharePointSiteWebTemplate)Enum.Parse(typeof(SharePointSiteWebTemplate), tempWebTemplate.ToString());
                    int languageId = DbConvert.To<int>(valnenixReader["Language"]);
                    // ProvisionConfig and ProductVersion are read as short and widened to int.
                    // UIVersion is read as a byte only on platforms where CanHaveUIVersion is
                    // true; otherwise webUiVersion just mirrors productVersion.
                    int provisionConfig = DbConvert.To<short>(valnenixReader["ProvisionConfig"]);
                    int productVersion = DbConvert.To<short>(valnenixReader["ProductVersion"]);
                    int webUiVersion = productVersion;
                    if (this.CanHaveUIVersion)
                    {
                        webUiVersion = DbConvert.To<byte>(valnenixReader["UIVersion"]);
                    }
                    // The child's fullDirName is its FullUrl, and its display path is this site's
                    // path plus this site's display name. For example, DisplayPath "A" and
                    // DisplayName "Team" give "A\Team" where the separator is '\'.
                    siteNode = this.CreateSharePointSiteInstance(title, siteFullUrl, String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName), id, siteId, webTemplate, this.dataProvider, this.key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
                    Logger.Write(String.Format("Found site '{0}'.  WebID: {1}  ParentWebID: {2}", title, id.ToString("B"), this.webId.ToString("B")));
                }
            }
            if (null == siteNode)
            {
                Logger.Write(String.Format("Site not found.  WebID: {0}  ParentWebID: {1}", webId.ToString("B"), this.webId.ToString("B")));
            }

            Logger.MethodEnd(theFunction);

            return siteNode;
        }
        /// <summary>
        /// Convenience overload that passes no DoWorkEventArgs.
        /// </summary>
        public SharePointSite GetChildSite(Guid webId)
        {
            return (this.GetChildSite(webId, null));
        }
        /// <summary>
        /// Fetches one list of this web by id. The list's web id is taken from the row's tp_WebId,
        /// not from this.webId. hiddenList is always false here, whatever the flags say. Returns
        /// null and logs when no row is found. An empty listId throws before any query.
        /// </summary>
        public SharePointList GetChildList(Guid listId, DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildList";
            Logger.MethodStart(theFunction, new object[] { listId, args });
            SharePointList listNode = null;

            if (Guid.Empty == listId)
            {
                throw new ArgumentException("listId cannot be an empty guid", "listId");
            }

            using (IDataReader valnenixReader = this.dataProvider.GetList(this.siteId, this.webId, listId))
            {

                if (valnenixReader.Read())
                {
                    // The list provider is fetched only when a row exists, so a miss makes no
                    // extra provider call.
                    ISharePointListDataProvider listDataProvider = this.dataProvider.GetSharePointListDataProvider();

                    // get the data
                    Guid rootWebId = DbConvert.To<Guid>(valnenixReader["tp_WebId"]);
                    Guid id = DbConvert.To<Guid>(valnenixReader["tp_ID"]);
                    string title = DbConvert.To<string>(valnenixReader["tp_Title"]);
                    Guid rootFolderId = DbConvert.To<Guid>(valnenixReader["tp_RootFolder"]);
                    int? tempListServerTemplate = DbConvert.ToNullable<int>(valnenixReader["tp_ServerTemplate"]);
                    long? tempListFlags = DbConvert.ToNullable<long>(valnenixReader["tp_Flags"]);
                    SharePointListServerTemplate listServerTemplate = SharePointListServerTemplate.NoListTemplate;

                    if (tempListServerTemplate != null)
                    {
                        listServerTemplate = (SharePointListServerTemplate)Enum.Parse(typeof(SharePointListServerTemplate), tempListServerTemplate.Value.ToString());
                    }

                    // Lists sit one level below this site in the display tree, so their path is
                    // DisplayPath + separator + DisplayName.
                    string theDisplayPath = String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName);
                    listNode = this.CreateSharePointListInstance(
                        title,
                        id,
                        this.siteId,
                        rootWebId,
                        rootFolderId,
                        theDisplayPath,
                        (ListFlags.Flag)(tempListFlags ?? 0),
                        listServerTemplate,
                        this.webTemplate,
                        listDataProvider,
                        this.key,
                        false,
                        this.productVersion,
                        this.webUiVersion);
                    Logger.Write(String.Format("Found list '{0}'.  ListID: {1}  WebID: {2}", title, id.ToString("B"), webId.ToString("B")));
                }
            }
            if (null == listNode)
            {
                Logger.Write(String.Format("List not found.  ListID: {0}  WebID: {1}", listId.ToString("B"), webId.ToString("B")));
            }

            Logger.MethodEnd(theFunction);

            return (listNode);
        }
        public SharePointList GetChildList(Guid listId)
        {
            return (this.GetChildList(listId, null));
        }

        /// <summary>
        /// Looks a list up by site collection and list id only; no web id goes to the provider, so
        /// the list may belong to any web in the collection. Unlike GetChildList, hiddenList is
        /// taken from the HIDDENLIST bit of tp_Flags. When tp_Flags is NULL, hidden is false and
        /// the flags become 0. The log lines show this.webId, not the list's own web.
        /// </summary>
        public SharePointList GetListById(Guid listId)
        {
            string theFunction = "SharePointSite::GetListById";
            Logger.MethodStart(theFunction, new object[] { listId });
            SharePointList listNode = null;

            if (Guid.Empty == listId)
            {
                throw new ArgumentException("listId cannot be an empty guid", "listId");
            }

            using (IDataReader valnenixReader = this.dataProvider.GetListById(this.siteId, listId))
            {

                if (valnenixReader.Read())
                {
                    ISharePointListDataProvider listDataProvider = this.dataProvider.GetSharePointListDataProvider();

                    // get the data
                    Guid rootWebId = DbConvert.To<Guid>(valnenixReader["tp_WebId"]);
                    Guid id = DbConvert.To<Guid>(valnenixReader["tp_ID"]);
                    string title = DbConvert.To<string>(valnenixReader["tp_Title"]);
                    Guid rootFolderId = DbConvert.To<Guid>(valnenixReader["tp_RootFolder"]);
                    int? tempListServerTemplate = DbConvert.ToNullable<int>(valnenixReader["tp_ServerTemplate"]);
                    long? tempListFlags = DbConvert.ToNullable<long>(valnenixReader["tp_Flags"]);
                    // The null check comes first because IsBitSet needs a value. A NULL flags
                    // column therefore means "not hidden".
                    bool hiddenList = tempListFlags != null && (ListFlags.IsBitSet((ListFlags.Flag)tempListFlags.Value, ListFlags.Flag.HIDDENLIST));
                    SharePointListServerTemplate listServerTemplate = SharePointListServerTemplate.NoListTemplate;

                    if (tempListServerTemplate != null)
                    {
                        listServerTemplate = (SharePointListServerTemplate)Enum.Parse(typeof(SharePointListServerTemplate), tempListServerTemplate.Value.ToString());
                    }

                    string theDisplayPath = String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName);
                    listNode = this.CreateSharePointListInstance(
                        title,
                        id,
                        this.siteId,
                        rootWebId,
                        rootFolderId,
                        theDisplayPath,
                        (ListFlags.Flag)(tempListFlags ?? 0),
                        listServerTemplate,
                        this.webTemplate,
                        listDataProvider,
                        this.key,
                        hiddenList,
                        this.productVersion,
                        this.webUiVersion);
                    Logger.Write(String.Format("Found list '{0}'.  ListID: {1}  WebID: {2}", title, id.ToString("B"), webId.ToString("B")));
                }
            }

            if (null == listNode)
            {
                Logger.Write(String.Format("List not found.  ListID: {0}  WebID: {1}", listId.ToString("B"), webId.ToString("B")));
            }

            Logger.MethodEnd(theFunction);

            return (listNode);
        }

        /// <summary>
        /// Uses the siteId argument, not this site's id, to find the root web of that collection,
        /// and returns its FullUrl. Returns an empty string when no row is found. Logging shows
        /// this.webId as the parent id.
        /// </summary>
        public string GetRootLevelSiteFullUrl(Guid siteId)
        {
            string theFunction = "SharePointSite::GetRootLevelSiteFullUrl";
            Logger.MethodStart(theFunction, new object[] { siteId });
            string siteFullUrl = "";

            if (Guid.Empty == siteId)
            {
                Logger.Write("siteId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("siteId cannot be empty.");
            }
            using (IDataReader valnenixReader = this.dataProvider.GetRootLevelSite(siteId))
            {

                if (valnenixReader.Read())
                {
                    Guid id = DbConvert.To<Guid>(valnenixReader["Id"]);
                    string title = DbConvert.To<string>(valnenixReader["Title"]);
                    siteFullUrl = DbConvert.To<string>(valnenixReader["FullUrl"]);

                    Logger.Write(String.Format("Found site '{0}'.  WebID: {1}  ParentWebID: {2}", title, id.ToString("B"), this.webId.ToString("B")));
                }
            }
            Logger.MethodEnd(theFunction);

            return siteFullUrl;
        }

        /// <summary>
        /// True when the provider returns at least one row for the directory/leaf pair. No site or
        /// web id is passed, and the arguments are forwarded without checks.
        /// </summary>
        public bool DirNameLeafNamePathExists(string dirName, string leafname)
        {
            string theFunction = "SharePointSite::DirNameLeafNamePathExists";
            Logger.MethodStart(theFunction, new object[] { dirName, leafname });
            bool found = false;

            using (IDataReader valnenixReader = this.dataProvider.GetItemsByFolderPath(dirName, leafname))
            {
                if (valnenixReader.Read())
                {
                    found = true;
                }
            }
            Logger.MethodEnd(theFunction);

            return found;
        }

        /// <summary>
        /// Returns null when the provider offers no copy provider, so callers must handle null.
        /// theClass and this web's full path are forwarded, and the caller owns the returned table.
        /// The finally block logs MethodEnd on both return paths.
        /// </summary>
        public DataTable GetContentTypes(int theClass)
        {
            string theFunction = "SharePointSite.GetContentTypes";
            Logger.MethodStart(theFunction);

            try
            {
                ISharePointCopyDataProvider cdp = this.dataProvider.GetSharePointCopyDataProvider();

                if (null != cdp)
                {
                    return cdp.GetContentTypesForSite(this.siteId, theClass, this.fullDirName);
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                Logger.MethodEnd(theFunction);
            }
        }

        /// <summary>
        /// Lower-cases the id so lookups match the lower-cased keys the cache stores. The cache is
        /// filled on demand first. Returns null both when the id is unknown and when the cache
        /// could not be built.
        /// </summary>
        public string GetContentTypeDefinition(string contentTypeId)
        {
            string theFunction = "SharePointSite.GetContentTypeDefinition";
            Logger.MethodStart(theFunction);

            try
            {
                string id = contentTypeId.ToLower();
                this.CacheContentTypeDefinitions();
                if (null != this.contentTypeDefinitions && this.contentTypeDefinitions.ContainsKey(id))
                {
                    return this.contentTypeDefinitions[id];
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                Logger.MethodEnd(theFunction);
            }
        }

        /// <summary>
        /// Fills contentTypeDefinitions once per instance, mapping each lower-cased content type id
        /// string to its definition. It does nothing while the field is non-null, and leaves it
        /// null when there is no copy provider. If the field is still null, the next
        /// GetContentTypeDefinition call tries again.
        /// </summary>
        private void CacheContentTypeDefinitions()
        {
            string theFunction = "SharePointSite.CacheContentTypeDefinitions";
            Logger.MethodStart(theFunction);

            try
            {
                if (null == this.contentTypeDefinitions)
                {
                    ISharePointCopyDataProvider cdp = this.dataProvider.GetSharePointCopyDataProvider();

                    if (null != cdp)
                    {
                        try
                        {
                            // The second argument 1 is passed as given to the provider.
                            using (DataTable dt = cdp.GetContentTypeDefinitionsForSite(this.siteId, 1))
                            {

                                // The dictionary is assigned before the loop, so a failure partway
                                // through would leave a partial map. The catch below resets it for
                                // that reason.
                                this.contentTypeDefinitions = new Dictionary<string, string>();
                                foreach (DataRow dr in dt.Rows)
                                {
                                    string def = DbConvert.To<string>(dr["Definition"]);
                                    string contentTypeId = SharePointStaticFunctions.ConvertByteArrayToString(DbConvert.To<byte[]>(dr["ContentTypeId"]));
                                    // Dictionary.Add throws if two rows give the same lower-cased
                                    // id. The catch then discards the whole cache rather than
                                    // keeping some of the entries.
                                    this.contentTypeDefinitions.Add(contentTypeId.ToLower(), def);

                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Without this reset a partial dictionary would stay non-null, and the
                            // cache would never be rebuilt for this instance.
                            this.contentTypeDefinitions = null;
                            Logger.Write(String.Format("{0} - Unable to process content type definitions: {1}",
                                theFunction, ex.Message),
                              System.Diagnostics.TraceLevel.Error);
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(theFunction);
            }

        }

        /// <summary>
        /// Virtual so a subclass can report its own platform version instead of the field's value.
        /// </summary>
        public virtual string PlatformVersion
        {
            get
            {
                return this.platformVersion;
            }
        }

        public int ProductVersion
        {
            get { return this.productVersion; }
        }

        public int WebUIVersion
        {
            get { return this.webUiVersion; }
        }

        /// <summary>
        /// Reads the site collection row for this siteId and resolves its OwnerId to user details
        /// through the copy provider. A row count other than one goes to Logger.Fail. A failed user
        /// lookup, like any count other than one, ends in a null return.
        /// </summary>
        public SharePointUserInformation GetSiteCollectionOwnerInformation()
        {
            string theFunction = "SharePointSite.GetSiteCollectionOwnerInformation";
            Logger.MethodStart(theFunction);

            ISharePointCopyDataProvider cdp = this.dataProvider.GetSharePointCopyDataProvider();

            using (DataTable siteData = cdp.GetSitesForSite(this.siteId))
            {
                if (siteData.Rows.Count == 1)
                {
                    SharePointUserInformation userInfo = null;
                    int ownerId = DbConvert.To<int>(siteData.Rows[0]["OwnerId"]);
                    if (cdp.TryGetUserInformation(this.siteId, ownerId, out userInfo))
                    {
                        return userInfo;
                    }
                }
                else
                {
                    Logger.Fail(String.Format("{0} - GetSitesForSite returned more than one row.  SiteId = '{1}'",
                        theFunction, this.siteId),
                      false);
                }
            }

            Logger.MethodEnd(theFunction);

            return null;
        }

        /// <summary>
        /// Builds a node for every child web the provider returns for this site and web. Each row
        /// is mapped the same way as in GetChildSite. The shared display path is computed once,
        /// outside the loop. Returns an empty collection when there are no rows. The args parameter
        /// is only logged.
        /// </summary>
        private ReadOnlyCollection<IPowerControlsObject> GetChildSites(DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildSites";
            Logger.MethodStart(theFunction, new object[] { args });
            List<IPowerControlsObject> sitesArray = new List<IPowerControlsObject>();

            using (IDataReader valnenixReader = this.dataProvider.GetSites(this.siteId, this.webId))
            {
                string theDisplayPath = String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName);

                while (valnenixReader.Read())
                {
                    Guid id = DbConvert.To<Guid>(valnenixReader["Id"]);
                    Guid siteId = DbConvert.To<Guid>(valnenixReader["SiteId"]);
                    string title = DbConvert.To<string>(valnenixReader["Title"]);
                    string siteFullUrl = DbConvert.To<string>(valnenixReader["FullUrl"]);
                    int tempWebTemplate = DbConvert.To<int>(valnenixReader["WebTemplate"]);
                    Guid? parentWebId = DbConvert.ToNullable<Guid>(valnenixReader["ParentWebId"]);
                    SharePointSiteWebTemplate webTemplate = (SharePointSiteWebTemplate)Enum.Parse(typeof(SharePointSiteWebTemplate), tempWebTemplate.ToString());
                    int languageId = DbConvert.To<int>(valnenixReader["Language"]);
                    int provisionConfig = DbConvert.To<short>(valnenixReader["ProvisionConfig"]);
                    int productVersion = DbConvert.To<short>(valnenixReader["ProductVersion"]);
                    int webUiVersion = productVersion;
                    if (this.CanHaveUIVersion)
                    {
                        webUiVersion = DbConvert.To<byte>(valnenixReader["UIVersion"]);
                    }
                    SharePointSite siteNode = this.CreateSharePointSiteInstance(title, siteFullUrl, theDisplayPath, id, siteId, webTemplate, this.dataProvider, this.key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
                    sitesArray.Add(siteNode);
                    Logger.Write(String.Format("Added site '{0}'.  WebID: {1}  ParentWebID: {2}", title, id.ToString("B"), this.webId.ToString("B")));
                }
            }
            if (sitesArray.Count == 0)
            {
                Logger.Write(String.Format("No sites found.  ParentWebID: {0}", this.webId.ToString("B")));
            }

            Logger.MethodEnd(theFunction);

            return sitesArray.AsReadOnly();
        }

        /// <summary>
        /// Asks the provider for a count without building any site objects, so it is cheaper than
        /// GetChildSites(...).Count.
        /// </summary>
        private int GetChildSiteCount(DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildSiteCount";
            Logger.MethodStart(theFunction, new object[] { args });

            int count = this.dataProvider.GetSiteCount(this.siteId, this.webId);
            Logger.Write(String.Format(CultureInfo.InvariantCulture, "Total sites: {0}", count));

            Logger.MethodEnd(theFunction);

            return count;
        }

        /// <summary>
        /// Builds a node for each list row the provider returns for this web, with hiddenList false
        /// and this web's id. Template and flag columns are handled as in GetHiddenLists. Hidden
        /// lists come separately from GetHiddenLists.
        /// </summary>
        private ReadOnlyCollection<IPowerControlsObject> GetChildLists(DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildLists";
            Logger.MethodStart(theFunction, new object[] { args });
            List<IPowerControlsObject> listsArray = new List<IPowerControlsObject>();

            using (IDataReader valnenixReader = this.dataProvider.GetLists(this.siteId, this.webId))
            {
                ISharePointListDataProvider listDataProvider = this.dataProvider.GetSharePointListDataProvider();
                string theDisplayPath = String.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName);

                while (valnenixReader.Read())
                {
                    Guid id = DbConvert.To<Guid>(valnenixReader["tp_ID"]);
                    string title = DbConvert.To<string>(valnenixReader["tp_Title"]);
                    Guid rootFolderId = DbConvert.To<Guid>(valnenixReader["tp_RootFolder"]);
                    int? tempListServerTemplate = DbConvert.ToNullable<int>(valnenixReader["tp_ServerTemplate"]);
                    long? tempListFlags = DbConvert.ToNullable<long>(valnenixReader["tp_Flags"]);
                    SharePointListServerTemplate listServerTemplate = SharePointListServerTemplate.NoListTemplate;

                    if (tempListServerTemplate != null)
                    {
                        listServerTemplate = (SharePointListServerTemplate)Enum.Parse(typeof(SharePointListServerTemplate), tempListServerTemplate.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    SharePointList listNode = this.CreateSharePointListInstance(title, id, this.siteId, this.webId, rootFolderId, theDisplayPath, (ListFlags.Flag)(tempListFlags ?? 0), listServerTemplate, this.webTemplate, listDataProvider, this.key, false, this.productVersion, this.webUiVersion);
                    listsArray.Add(listNode);
                    string message = "Added list '{0}'.  ListID: {1}  WebID: {2}";
                    Logger.Write(String.Format(CultureInfo.InvariantCulture, message, title, id.ToString("B"), this.webId.ToString("B")));
                }
            }
            if (listsArray.Count == 0)
            {
                Logger.Write(String.Format("No lists found.  WebID: {0}", this.webId.ToString("B")));
            }

            Logger.MethodEnd(theFunction);

            return listsArray.AsReadOnly();
        }

        /// <summary>
        /// Count query only; no list objects are built.
        /// </summary>
        private int GetChildListCount(DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildListCount";
            Logger.MethodStart(theFunction, new object[] { args });

            int count = this.dataProvider.GetListCount(this.siteId, this.webId);
            Logger.Write(String.Format(CultureInfo.InvariantCulture, "Total lists: {0}", count));

            Logger.MethodEnd(theFunction);

            return count;
        }

        /// <summary>
        /// Walks the tree and adds site, list and hidden list totals into counts, which is shared
        /// by reference through the recursion. currentLevel is incremented before the depth test.
        /// With maxLevel 2 starting at 0, this site becomes level 1 and counts its children. Each
        /// child then becomes level 2, fails 2 &lt; 2 and adds nothing, so maxLevel 1 counts
        /// nothing at all. A null maxLevel means no depth limit.
        /// </summary>
        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            currentLevel++;
            if (!maxLevel.HasValue || currentLevel < maxLevel.Value)
            {
                // The mask comparison checks the Site bit alone, so several kinds can be requested
                // at once. Full child objects are built here because each one must recurse.
                if (PowerControlsObjectTypes.Site == (types & PowerControlsObjectTypes.Site))
                {
                    ReadOnlyCollection<IPowerControlsObject> sites = this.GetChildren(PowerControlsObjectTypes.Site);
                    counts.NumberOfSites += sites.Count;
                    foreach (IPowerControlsObject site in sites)
                    {
                        site.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                    }
                }
                if (PowerControlsObjectTypes.List == (types & PowerControlsObjectTypes.List))
                {
                    ReadOnlyCollection<IPowerControlsObject> lists = this.GetChildren(PowerControlsObjectTypes.List);
                    counts.NumberOfLists += lists.Count;
                    foreach (IPowerControlsObject list in lists)
                    {
                        list.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                    }
                }
                if (PowerControlsObjectTypes.HiddenList == (types & PowerControlsObjectTypes.HiddenList))
                {
                    ReadOnlyCollection<IPowerControlsObject> hiddenLists = this.GetHiddenLists();
                    counts.NumberOfHiddenLists += hiddenLists.Count;
                    foreach (IPowerControlsObject hiddenList in hiddenLists)
                    {
                        hiddenList.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                    }
                }
            }
        }

        /// <summary>
        /// Always throws NotSupportedException after logging; a site has no entry id here.
        /// </summary>
        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            Logger.Write("NotImplementedException - SharePointSite::GetEntryId()", TraceLevel.Error);
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Gathers children in a fixed order: sites first, then lists, then hidden lists, each
        /// included when its flag bit is set. A types value with none of the three bits gives an
        /// empty collection.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildren";
            Logger.MethodStart(theFunction, new object[] { types, args });
            List<IPowerControlsObject> children = new List<IPowerControlsObject>();

            if ((types & PowerControlsObjectTypes.Site) != 0)
            {
                children.AddRange(this.GetChildSites(args));
            }
            if ((types & PowerControlsObjectTypes.List) != 0)
            {
                children.AddRange(this.GetChildLists(args));
            }
            if ((types & PowerControlsObjectTypes.HiddenList) != 0)
            {
                children.AddRange(this.GetHiddenLists());
            }

            Logger.MethodEnd(theFunction);

            return children.AsReadOnly();
        }

        /// <summary>
        /// Convenience overload that passes no DoWorkEventArgs.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return (this.GetChildren(types, null));
        }

        /// <summary>
        /// Adds up the counts for the requested kinds. Sites and lists use provider count queries,
        /// but hidden lists are counted by building every hidden list node through GetHiddenLists.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            string theFunction = "SharePointSite::GetChildCount";
            Logger.MethodStart(theFunction, new object[] { types, args });
            int count = 0;

            if ((types & PowerControlsObjectTypes.Site) != 0)
            {
                count += this.GetChildSiteCount(args);
            }
            if ((types & PowerControlsObjectTypes.List) != 0)
            {
                count += this.GetChildListCount(args);
            }
            if ((types & PowerControlsObjectTypes.HiddenList) != 0)
            {
                count += this.GetHiddenLists().Count;
            }

            Logger.MethodEnd(theFunction, count);

            return count;
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return (this.GetChildCount(types, null));
        }

        /// <summary>
        /// Narrows the requested operations to those this site allows. Copy and Export pass
        /// whenever they are requested. Paste passes only when exactly one object is given and it
        /// is a List or a Site. For example, Copy|Paste with two objects returns just Copy. A null
        /// pcObjects throws before anything is evaluated.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            string theFunction = "SharePointSite::GetOperationsAllowed";
            Logger.MethodStart(theFunction, new object[] { operations, pcObjects });

            if (null == pcObjects)
            {
                Logger.Write("pcObjects == null", TraceLevel.Error);
                throw new ArgumentNullException("pcObjects");
            }

            Operations allowed = 0;

            if ((operations & Operations.Copy) > 0)
            {
                allowed |= Operations.Copy;
            }
            if ((operations & Operations.Paste) > 0 && pcObjects.Count == 1)
            {
                if (pcObjects[0].ObjectType == PowerControlsObjectType.List)
                {
                    allowed |= Operations.Paste;
                }
                else if (pcObjects[0].ObjectType == PowerControlsObjectType.Site)
                {
                    allowed |= Operations.Paste;
                }
            }
            if ((operations & Operations.Export) > 0)
            {
                allowed |= Operations.Export;
            }

            Logger.MethodEnd(theFunction, allowed);

            return allowed;
        }

        /// <summary>
        /// Wraps the single object in a one-element list so the list overload applies the
        /// count-of-one rule.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return (this.GetOperationsAllowed(operations, new List<IPowerControlsObject>(new IPowerControlsObject[] { pcObject })));
        }

        /// <summary>
        /// An empty list means Paste is never granted by this overload.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations)
        {
            return (this.GetOperationsAllowed(operations, new List<IPowerControlsObject>()));
        }

        /// <summary>
        /// includeDiscussionFolderAsItem is ignored. The call goes straight to GetNextItem, so
        /// enumeration ends at once.
        /// </summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            return this.GetNextItem(out childObject);
        }

        /// <summary>
        /// A site exposes no items through this enumeration: always null and false.
        /// </summary>
        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            childObject = null;
            return false;
        }

        /// <summary>
        /// Nothing to release, since GetFirstItem and GetNextItem open no state.
        /// </summary>
        public void CloseItemGet()
        {
        }

        /// <summary>
        /// Fetched from the site's provider on each call rather than cached.
        /// </summary>
        public ISharePointPasteDataProvider GetPasteProvider()
        {
            return this.dataProvider.GetSharePointPasteDataProvider();
        }

        /// <summary>
        /// Same provider call that GetContentTypes and the content type cache use; elsewhere in
        /// this class a null result is treated as "no copy support".
        /// </summary>
        public ISharePointCopyDataProvider GetCopyProvider()
        {
            return this.dataProvider.GetSharePointCopyDataProvider();
        }
    }
}
