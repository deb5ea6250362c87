/*
 * Wraps a set of content-database data providers so the stored databases of a SharePoint farm can
 * be browsed, counted and searched, and their remote blob stores sized and configured. Open builds
 * one provider per content database through SharePointDataStoreDataProvider, and must succeed
 * before most other members, which check the opened and disposed flags first. Many members use
 * only the provider at index 0, while site listing, child-site lookup, counting and blob-store
 * configuration walk every provider in order. Search drives a breadth-first walk over a scope list
 * that grows as containers are expanded, while a pending queue holds the file items found inside
 * each container. Derived classes supply how site rows become site objects and how counts are
 * taken per provider.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Globalization;
    using Valnenix.Controls;
    using Valnenix.Data;
    using Valnenix.Data.SharePoint;
    using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
    using Valnenix.PowerControls.Types.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.Search_classes;

    using Diagnostics = Valnenix.Diagnostics;

    /// <summary>Provides access to a SharePoint data store.</summary>
    public abstract class SharePointDataStore : IPowerControlsDataStore, ISearchProvider, IRBSDataStore, IDisposable, IPowerControlsObject, ISupportAsyncOperationInfo
    {
        #region Data

        #region Fields

        #region Protected

        //  static strings --------------------------
        public static string ourSTR_SHAREPOINT_COLUMN_TITLE;    //  eg. "Title"

        //  instance data ---------------------------
        protected DataStoreType dataStoreType;
        /// <summary>
        /// Copied from the discovery provider in Open and returned by DataStoreAccessMode.
        /// </summary>
        protected DataStoreAccessMode dataStoreAccessMode;

        /// <summary>
        /// One provider per content database, filled by Open and disposed by Dispose(true); several
        /// members treat index 0 as the configuration database or the only source of owners,
        /// properties and version.
        /// </summary>
        protected List<ISharePointContentDatabaseDataProvider> dataProviders;

        /// <summary>
        /// Set by Open only when at least one content database provider was returned, and cleared
        /// by Close; GetChildren, GetChildCount and the site lookups refuse to run while it is
        /// false.
        /// </summary>
        protected bool opened;

        /// <summary>
        /// Once set by Dispose(bool), every guarded member throws ObjectDisposedException, and
        /// repeated Dispose calls do nothing.
        /// </summary>
        protected bool disposed;

        #region Explicit properties

        /// <summary>
        /// Passed to every SharePointContentDatabase built by GetContentDatabases; set through the
        /// Key property.
        /// </summary>
        protected string key;

        #endregion Explicit properties

        /// <summary>
        /// Id returned by AsyncOperationInfo.AddProgress in GetChildCounts and passed back to
        /// ReportProgress for each content database counted.
        /// </summary>
        protected int countContentsId;
        protected SearchProgressUpdateDelegate myProgressUpdate;

        /// <summary>
        /// File items found while expanding a container in ProcessPCObject; GetNextItemForScope
        /// hands these out one at a time, oldest first, before it moves to the next scope entry.
        /// </summary>
        protected List<SearchItemInfo> myPendingItems;

        /// <summary>
        /// Cache filled on the first GetContentTypesForSearching call that is not cancelled; later
        /// calls return it without going back to the databases.
        /// </summary>
        protected List<string> _contentTypesForSearch;

        /// <summary>
        /// Reset to zero at the start of each Search and raised once per item tested; unlike the
        /// caller's itemsTestedSoFar it never carries over between calls, so SearchProgress
        /// reflects only the current search.
        /// </summary>
        protected int myItemsCheckedSoFar;

        /// <summary>
        /// Keeps the builder passed to Open; it is stored before the opened flag is decided, so it
        /// is set even when no content databases were found.
        /// </summary>
        protected DbConnectionStringBuilder connectionStringBuilder = null;

        #endregion Protected

        #region Private

        /// <summary>List of all sites, subsites, etc. that need to be seen</summary>
        private List<SearchItemInfo> mySearchScope;

        /// <summary>Sites, subsites, etc. that was passed in to the Search() method.  This member needs to be kept separate from mySearchScope so that the search can be performed more than once without incorrect results.</summary>
        private List<SearchItemInfo> myStartingSearchScope;

        /// <summary>
        /// Position in mySearchScope of the entry being expanded; GetFirstItemForScope sets it to
        /// -1 so the first increment in GetNextItemForScope lands on entry 0.
        /// </summary>
        private int mySearchScopeIterationIndex;

        #endregion Private

        #endregion Fields

        #region Properties

        #region Implementation

        #region Protected

        /// <summary>
        /// Taken from the discovery provider in Open; stays empty until then.
        /// </summary>
        protected String displayName = String.Empty;
        protected String fullDisplayName = String.Empty;

        #endregion Protected

        /// <summary>
        /// Holds the AsyncOperationInfo exposed by the property of the same name, which Open
        /// forwards to the discovery provider and GetProperties forwards to each blob-store
        /// provider so cancellation reaches them.
        /// </summary>
        protected AsyncOperationProgressProvider myAsyncOperationProvider = new AsyncOperationProgressProvider();

        #endregion Implementation

        #endregion Properties

        #endregion Data

        #region Construction and destruction

        #region Construction

        /// <summary>Constructs this instance.</summary>
        public SharePointDataStore()
        {
        }

        #endregion Construction

        #region Destruction

        /// <summary>Ensures that resources are freed and other cleanup operations are performed when the garbage collector reclaims the instance.</summary>
        ~SharePointDataStore()
        {
            // Do not re-create Dispose clean-up code here.
            //
            Dispose(false);
        }

        #endregion Destruction

        #endregion Construction and destruction

        #region Methods

        #region Interface

        #region ISearchProvider Members

        /// <summary>
        /// Tests every file item reachable from Scope against the criteria and adds the matches to
        /// searchResults. itemsTestedSoFar is shared across calls and only ever grows, while
        /// myItemsCheckedSoFar restarts at zero. Returns false when a progress update asks to stop
        /// or when any exception occurs, and true when the scope is used up. The search state lists
        /// are emptied in the finally block on every exit, so the same instance can search again
        /// with the same Scope.
        /// </summary>
        public bool Search(SearchCriteria criteria, ISearchResults searchResults, ref int itemsTestedSoFar, SearchProgressUpdateDelegate progressUpdate, Object asyncOperationInfo)
        {
            const string METHOD_NAME = "SharePointDataStore::Search";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            //  Make sure the column title static variable is set
            if (String.IsNullOrEmpty(ourSTR_SHAREPOINT_COLUMN_TITLE)) {
                // Checked before anything else because each match reads its title through this
                // column name, and an unset name would only fail once the first match is found.
                throw new InvalidOperationException("'ourSTR_SHAREPOINT_COLUMN_TITLE' has not been set.");
            }

            myItemsCheckedSoFar = 0;

            // Direct cast: a criteria object of any other type throws InvalidCastException here,
            // before the try block, so the finally cleanup does not run for it.
            SharePointSearchCriteria sharePointSearchCriteria = (SharePointSearchCriteria)criteria;

            this.myProgressUpdate = progressUpdate;

            SearchItemInfo sii;

            // Starts from the counts the caller already holds, so progress reported to
            // progressUpdate continues from earlier searches rather than restarting at zero.
            SearchProgressInfo searchProgressInfo = new SearchProgressInfo(progressUpdate, itemsTestedSoFar, searchResults.Count, asyncOperationInfo);

            try {
                // GetFirstItemForScope copies the starting scope and yields the first step; a
                // false result means an empty scope and the loop body never runs.
                if (GetFirstItemForScope(sharePointSearchCriteria, searchProgressInfo, out sii)) {
                    do {
                        // Checked on every step, including container steps where sii is null, so a
                        // cancel request is noticed even while large folders are being expanded.
                        if (!searchProgressInfo.UpdateProgress(SearchProgress)) {
                            Diagnostics.Logger.MethodEnd(METHOD_NAME + " : aborted.");
                            return false;
                        }

                        // A null item marks a step where a container was expanded rather than a
                        // file returned; it tests nothing and only refreshes the counts below.
                        if (null != sii) {
                            SharePointItem sharePointItem = sii.PowerControlsObject as SharePointItem;

                            ++itemsTestedSoFar;
                            ++myItemsCheckedSoFar;

                            if (SharePointSearcher.MatchItem(sharePointItem, sharePointSearchCriteria)) {
                                //  output the item path and title in the status pane
                                sii.SetFieldValues(sharePointItem.DisplayPath, SharePointSearcher.GetPropertyByDisplayNameForItem(sharePointItem, ourSTR_SHAREPOINT_COLUMN_TITLE).ToString());

                                //  add the found sharepoint item to searchResults
                                searchResults.AddFoundItem(sii);
                            }
                            else {
                                // Only the local reference is dropped; the SearchItemInfo in the
                                // pending list was already removed by GetNextItemForScope.
                                sharePointItem = null;
                            }
                        }

                        // The loop ends when GetNextItemForScope returns false, which covers both
                        // an exhausted scope and a cancel reported while ProcessPCObject was
                        // expanding a container; in both cases Search goes on to return true.
                        searchProgressInfo.UpdateValues(itemsTestedSoFar, searchResults.Count);
                    } while (GetNextItemForScope(sharePointSearchCriteria, searchProgressInfo, out sii));
                }
            }
            catch (Exception ex) {
                // Any exception thrown while walking the scope is logged here and turned into a
                // false return; the finally block below still clears the search state.
                Diagnostics.Logger.MethodEnd(String.Format("{0} failed: {1}. Clearing up search results.", METHOD_NAME, ex.Message));

                return false;
            }
            finally {
                //  clear all the collections
                mySearchScope.Clear();
                // TrimExcess after Clear releases the list storage, which can be large after
                // expanding many folders.
                mySearchScope.TrimExcess();

                myPendingItems.Clear();
                myPendingItems.TrimExcess();
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME + " : finished.");

            return true;
        }

        #endregion ISearchProvider Members

        #endregion Interface

        #region Implementation

        #region Protected

        /// <summary>
        /// Hook for updating the content database dataProviders; currently no update is performed.
        /// </summary>
        public void UpdateContentDatabaseProviders()
        {
            // Only writes the start and end log entries; GetContentDatabases calls it before
            // building its list.
            const string METHOD_NAME = "SharePointDataStore::UpdateContentDatabaseProviders";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
        }

        /// <summary>
        /// This method is used at the start of the cache color coding to get all the sites from the sitemap.
        /// If the sitemap is not updated there is nothing in the sitemap, therefore the sweep cache process
        /// will not check any colors.
        /// </summary>
        /// <returns></returns>
        public IDataReader GetSiteMapSites()
        {
            // Returns the sitemap reader from the provider at index 0, or null when no provider
            // exists; the caller owns the reader and must dispose it.
            const string METHOD_NAME = "SharePointDataStore::GetSiteMapSites";
            Diagnostics.Logger.MethodStart(METHOD_NAME);

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            IDataReader dr = null;

            ISharePointContentDatabaseDataProvider dataProvider = GetConfigContentDatabaseDataProvider();
            if (dataProvider != null) {
                //  call sitemap sites stored proc
                dr = dataProvider.GetSiteMapSites();
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);

            return dr;
        }

        /// <summary>Gets the Guid of the site collection that a site belongs to.</summary>
        /// <param name="sitePath">Path of site to search for. (e.g. "/dir/subdir")</param>
        /// <param name="applicationId">Id of the web application the site belongs to.</param>
        public Guid? GetSiteCollectionDatabaseId(string sitePath, Guid applicationId)
        {
            // Looks the site up in the sitemap of the provider at index 0 and returns the
            // DatabaseId of the first matching row, or null when there is no provider or no row. A
            // path without a leading slash is prefixed first, so "dir/subdir" is searched as
            // "/dir/subdir".
            const string METHOD_NAME = "SharePointDataStore::ParentSiteExists";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            Guid? result = null;

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            ISharePointContentDatabaseDataProvider configContentDbProvider = GetConfigContentDatabaseDataProvider();
            if (configContentDbProvider != null) {
                if (!sitePath.StartsWith("/")) {
                    sitePath = "/" + sitePath;
                }

                using (IDataReader dr = configContentDbProvider.GetSiteFromSiteMap(sitePath, applicationId)) {
                    if (dr.Read()) {
                        result = DbConvert.To<Guid>(dr["DatabaseId"]);
                    }
                }
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);

            return result;
        }

        /// <summary>Returns a single child site for the specified webId and from the first content database that contains it.</summary>
        /// <param name="siteId">Unique id of the site collection.</param>
        /// <param name="webId">Unique id of webId. This is NOT the Guid of the site collection.</param>
        /// <param name="args">DoWorkEventArgs (optional) used for the async task framework</param>
        public SharePointSite GetChildSite(Guid siteId, Guid webId, DoWorkEventArgs args)
        {
            // Asks each content database in turn for the web and returns the first site built from
            // its reader, or null after logging when none has it. Each reader is disposed before
            // the next provider is tried. Only webId is checked for Guid.Empty; siteId is passed
            // through unchecked.
            const string METHOD_NAME = "SharePointDataStore::GetChildSite";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { webId, args });

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            if (webId == Guid.Empty) {
                Diagnostics.Logger.Write("webId == Guid.Empty", TraceLevel.Error);
                throw new ArgumentException("webId cannot be empty.");
            }

            SharePointSite childSite = null;

            foreach (ISharePointContentDatabaseDataProvider dataProvider in dataProviders) {
                using (IDataReader dr = dataProvider.GetSite(siteId, webId)) {
                    // Relies on the derived CreateSiteFromDataReader returning null when the
                    // reader holds no row, since null is what moves the loop on to the next
                    // content database.
                    childSite = CreateSiteFromDataReader(dataProvider, dr);

                    if (childSite != null) {
                        break;
                    }
                }
            }

            //  if content is not read
            if (childSite == null) {
                Diagnostics.Logger.Write(String.Format("Site not found.  WebID: {0}", webId.ToString("B")));
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
            return childSite;
        }

        /// <summary>
        /// Same lookup without a background-worker argument.
        /// </summary>
        public SharePointSite GetChildSite(Guid siteId, Guid webId)
        {
            return GetChildSite(siteId, webId, null);
        }

        /// <summary>
        /// This method returns all the sharepoint tables in the database.
        /// </summary>
        /// <returns></returns>
        public System.Collections.ObjectModel.ReadOnlyCollection<string> Tables()
        {
            // Lists the tables of the first content database as "owner.name" strings built with
            // the invariant culture. The owners are read into a dictionary first because each
            // table row carries only an owner id, nsid, that has to be turned into a name.
            const string METHOD_NAME = "SharePointDataStore.Tables";
            Diagnostics.Logger.MethodStart(METHOD_NAME);

            try {
                List<string> tables = new List<string>();

                // Regrettably while we can have multiple content databases in any given web application only the first one
                // has the owners information in it and therefore we can only ask here.  Ideally we would need to stop
                // multiple content DBs from being viewed at the same time :  that won't be supported in sp2007 version
                // it may just simply work if wasn't for this!

                // The owners can be listed in 2 ways within these names:
                //  owner    already set by the admins           (then this query won't find it!)
                //  ownerid  index to the UserInfo table
                // Because we can't differentiate between the 2 as yet in the parser this query needs to pre-load
                // the owners list so that it can retrieve the Owner name before it matches the table to the Onwer.

                // prepare query text
                Dictionary<int, string> owners = new Dictionary<int, string>();
                using (IDataReader dr0 = dataProviders[0].GetOwners()) //  get 0th here - 2007 assumption
                {
                    while (dr0.Read()) {
                        // Only rows whose class column holds 50 are kept as owners; Dictionary.Add
                        // throws if two such rows share an id.
                        switch (DbConvert.To<byte>(dr0["class"])) {
                            case 50:
                                owners.Add(DbConvert.To<int>(dr0["id"]), DbConvert.To<string>(dr0["name"]));
                                break;
                            default:
                                break;
                        }
                    }
                }

                // iterate around and get the tables
                using (IDataReader dr1 = dataProviders[0].GetTables()) //  get 0th here - 2007 assumption
                {
                    while (dr1.Read()) {
                        byte[] two_bytes = new byte[2];
                        // Reads the first two bytes of the type column into a fixed buffer so the
                        // test below compares raw characters without converting the column to a
                        // string.
                        dr1.GetBytes(dr1.GetOrdinal("type"), 0, two_bytes, 0, 2);
                        // Only rows whose type is the character 'U' followed by a space are
                        // listed; every other row is skipped.
                        if (two_bytes[0] == (byte)'U' && two_bytes[1] == (byte)' ') {
                            tables.Add(
                                    String.Format(CultureInfo.InvariantCulture, "{0}.{1}"
                                        , owners[DbConvert.To<int>(dr1["nsid"])]
                                        , DbConvert.To<string>(dr1["name"])
                                    )
                                );
                        }
                    }
                }

                return tables.AsReadOnly();
            }
            finally {
                Diagnostics.Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>Returns the Ids of deleted site collections. The default implementation returns an empty HashSet.</summary>
        /// <param name="dataProvider">The data provider to get the deleted site collection Ids from.</param>
        /// <returns></returns>
        protected virtual HashSet<Guid> GetDeletedSiteCollectionIds(ISharePointContentDatabaseDataProvider dataProvider)
        {
            // Returns a new empty set, so by default no site collection is filtered out as
            // deleted; derived stores can override it to supply ids for GetChildSites to skip.
            return new HashSet<Guid>();
        }

        /// <summary>
        /// With disposing true it closes the store, disposes every content database provider and
        /// drops the list; from the finalizer (false) it only marks the instance disposed, since
        /// the providers may already have been finalized. Both paths set disposed, so a second call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed) {
                if (disposing) {
                    Close();

                    if (dataProviders != null) {
                        foreach (ISharePointContentDatabaseDataProvider dataProvider in dataProviders) {
                            dataProvider.Dispose();
                        }

                        dataProviders = null;
                    }
                }

                disposed = true;
            }
        }

        #endregion Protected

        #region Private

        /// <summary>Gets configuration content database providers. There may be more than one if the sharepoint installation is in farm configuration.</summary>
        /// <remarks>Only reference the first one at this point (SharePoint 3.0 version).</remarks>
        /// <returns></returns>
        private ISharePointContentDatabaseDataProvider GetConfigContentDatabaseDataProvider()
        {
            // Returns the provider at index 0, or null when Open has not filled the list or found
            // no content databases; GetSiteMapSites and GetSiteCollectionDatabaseId use it as the
            // source of sitemap data.
            const string METHOD_NAME = "SharePointDataStore::GetConfigContentDatabaseDataProvider";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            ISharePointContentDatabaseDataProvider dataProvider = null;

            if (dataProviders != null && dataProviders.Count > 0) {
                dataProvider = dataProviders[0];
            }

            //  if content is not read
            if (dataProvider == null) {
                Diagnostics.Logger.Write("ISharePointContentDatabaseDataProvider not found.  WebID: {0}");
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
            return dataProvider;
        }

        private ReadOnlyCollection<IPowerControlsObject> GetContentDatabases(DoWorkEventArgs args)
        {
            // Wraps each provider in a SharePointContentDatabase that carries its display name,
            // this store's name and key, and the application and database ids. Each provider must
            // be the concrete SharePointContentDatabaseDataProvider type, because the cast throws
            // otherwise.
            const string METHOD_NAME = "SharePointDataStore::GetContentDatabases";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { args });

            UpdateContentDatabaseProviders();

            List<IPowerControlsObject> contentDatabases = new List<IPowerControlsObject>();

            foreach (ISharePointContentDatabaseDataProvider dataProvider in dataProviders) {
                //  can't think of another way to do this
                SharePointContentDatabaseDataProvider realDataProv = (SharePointContentDatabaseDataProvider)dataProvider;

                contentDatabases.Add(
                    (IPowerControlsObject)new SharePointContentDatabase(realDataProv.DisplayName, DisplayName, key, realDataProv.ApplicationId, realDataProv.ContentDatabaseId, dataProvider) { Store = this }
                );
            }

            if (contentDatabases.Count == 0) {
                Diagnostics.Logger.Write("No contentDatabases found.");
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);

            return contentDatabases.AsReadOnly();
        }

        /// <summary>
        /// Returns null by default, which GetChildSites reads as no unsupported site collections
        /// for that provider.
        /// </summary>
        protected virtual HashSet<Guid> GetGuidsOfUnsupportedSitesForProvider(ISharePointContentDatabaseDataProvider dataProvider)
        {
            return null;
        }

        /// <summary>
        /// Builds one site from the reader's current row; GetChildSite expects null when the reader
        /// has no matching row.
        /// </summary>
        protected abstract SharePointSite CreateSiteFromDataReader(ISharePointContentDatabaseDataProvider dataProvider, IDataReader dr);

        /// <summary>
        /// Called by GetChildSites once per site row that passed the deleted and unsupported
        /// filters, with the reader still on that row; implementations append the resulting sites
        /// to the shared list.
        /// </summary>
        protected abstract void CreateChildSitesFromDataReader(List<IPowerControlsObject> sites, ISharePointContentDatabaseDataProvider dataProvider, IDataReader dr, ISharePointSiteDataProvider siteDataProvider);

        /// <summary>Adds the site of a site row of a content database, built with the classes of this store's version.</summary>
        internal void AddSite(List<IPowerControlsObject> sites, ISharePointContentDatabaseDataProvider dataProvider, IDataReader dr)
        {
            CreateChildSitesFromDataReader(sites, dataProvider, dr, dataProvider.GetSharePointSiteDataProvider());
        }

        protected abstract SharePointSite CreateSite(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion);

        /// <summary>Gets all of the first level sites in this data store.</summary>
        /// <param name="args">Background worker argument.</param>
        /// <returns>Sites in this data store.</returns>
        private ReadOnlyCollection<IPowerControlsObject> GetChildSites(DoWorkEventArgs args)
        {
            // Reads the site rows of every content database, skips site collections that
            // GetDeletedSiteCollectionIds or GetGuidsOfUnsupportedSitesForProvider return for that
            // provider, and lets the derived class turn the remaining rows into site objects. The
            // order of the result follows provider order, then reader order.
            const string METHODNAME = "SharePointDataStore::GetChildSites";
            Diagnostics.Logger.MethodStart(METHODNAME, new object[] { args });

            List<IPowerControlsObject> sites = new List<IPowerControlsObject>();

            foreach (ISharePointContentDatabaseDataProvider dataProvider in dataProviders) {
                try {
                    //  Get the deleted site collections
                    HashSet<Guid> deletedSiteCollectionIds = GetDeletedSiteCollectionIds(dataProvider);

                    using (IDataReader dr = dataProvider.GetSites()) {
                        // Taken once per provider, before the rows are read, so the lookup costs
                        // one query per content database rather than one per row.
                        HashSet<Guid> guidsOfNonSupportedSites = GetGuidsOfUnsupportedSitesForProvider(dataProvider);

                        // One site data provider per content database, shared by every site
                        // created from that database's rows.
                        ISharePointSiteDataProvider siteDataProvider = dataProvider.GetSharePointSiteDataProvider();

                        bool inDeletedSiteCollections = false;
                        while (dr.Read()) {
                            Guid siteId = DbConvert.To<Guid>(dr["SiteId"]);

                            //  Check that this site is not in the list of deleted site collection Ids
                            inDeletedSiteCollections = deletedSiteCollectionIds.Contains(siteId);

                            //  If the siteid is unsupported
                            bool isUnsupportedSite = guidsOfNonSupportedSites == null ? false : guidsOfNonSupportedSites.Contains(siteId);

                            if (isUnsupportedSite || inDeletedSiteCollections) {
                                Diagnostics.Logger.Write(String.Format("{0} - Ignoring site {1} because it is deleted or it is not supported", METHODNAME, siteId), TraceLevel.Info);
                            }
                            else {
                                CreateChildSitesFromDataReader(sites, dataProvider, dr, siteDataProvider);
                            }
                        }
                    }
                }
                catch (SqlException ex) {
                    Diagnostics.Logger.Write(String.Format("Caught {0} error from SQL.", ex.Number));
                    // Error number 208 only makes this content database contribute no sites,
                    // logged as the webs table being unreadable; any other SQL error stops the
                    // whole listing.
                    if (208 == ex.Number) {
                        Diagnostics.Logger.Write(String.Format("Ignoring data provider because unable to read webs table."));
                    }
                    else {
                        //  if for any other reason the web table can't be read 
                        throw;
                    }
                }
            }

            if (sites.Count == 0) {
                Diagnostics.Logger.Write("No sites found.");
            }

            Diagnostics.Logger.MethodEnd(METHODNAME);

            return sites.AsReadOnly();
        }

        /// <summary>Gets the count of all of the first level sites in this data store.</summary>
        /// <param name="args">Background worker argument.</param>
        /// <returns>Sites in this data store.</returns>
        private int GetChildSiteCount(DoWorkEventArgs args)
        {
            const string METHOD_NAME = "SharePointDataStore::GetChildSiteCount";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { args });

            // Builds the full site list and counts it, so this costs as much as GetChildSites and
            // applies the same deleted and unsupported filters.
            int count = GetChildSites(args).Count;
            Diagnostics.Logger.Write("Total sites: " + count.ToString());

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
            return count;
        }

        /// <summary>Closes this item. Surely not necessary for a datastore.</summary>
        private void Close()
        {
            // Clears the search state and the opened flag but leaves dataProviders alone;
            // Dispose(true) disposes the providers after calling this.
            myStartingSearchScope = null;
            mySearchScope = null;
            myPendingItems = null;

            opened = false;
        }

        private bool GetFirstItemForScope(SharePointSearchCriteria criteria, SearchProgressInfo progress, out SearchItemInfo item)
        {
            // A fresh copy of the starting scope, because expanding containers appends to
            // mySearchScope and the caller's Scope list must stay as given for the next search.
            this.mySearchScope = new List<SearchItemInfo>(this.myStartingSearchScope);

            myPendingItems = new List<SearchItemInfo>();

            this.mySearchScopeIterationIndex = -1;

            return GetNextItemForScope(criteria, progress, out item);
        }

        /// <summary>
        /// Returns one step of the walk: a queued file from myPendingItems if any, otherwise the
        /// next scope entry. Containers (Store, Site, List, Folder) are expanded by ProcessPCObject
        /// and yield a null item; a File entry is yielded as is; any other type yields null and
        /// keeps going. Returns false when the scope is used up or when ProcessPCObject reports a
        /// stop.
        /// </summary>
        private bool GetNextItemForScope(SharePointSearchCriteria criteria, SearchProgressInfo progress, out SearchItemInfo item)
        {
            if (this.myPendingItems.Count > 0) {
                item = this.myPendingItems[0];
                // Taking the pending items from the front keeps them in the order ProcessPCObject
                // found them.
                this.myPendingItems.RemoveAt(0);
                return true;
            }

            ++this.mySearchScopeIterationIndex;

            // mySearchScope.Count is read on every call because ProcessPCObject may have appended
            // child containers since the last call, so new entries are visited in later steps.
            if (this.mySearchScopeIterationIndex < this.mySearchScope.Count) {
                SearchItemInfo searchItem = this.mySearchScope[this.mySearchScopeIterationIndex];

                switch (searchItem.PowerControlsObject.ObjectType) {
                    case PowerControlsObjectType.Store:
                    case PowerControlsObjectType.Site:
                    case PowerControlsObjectType.List:
                    case PowerControlsObjectType.Folder:
                        item = null;
                        return ProcessPCObject(this.mySearchScope[this.mySearchScopeIterationIndex].PowerControlsObject, this.mySearchScope[this.mySearchScopeIterationIndex].SourceNumber, criteria.IncludeSubfolders, progress);

                    case PowerControlsObjectType.File:
                        item = searchItem;
                        return true;

                    default:
                        item = null;
                        return true;
                }
            }

            item = null;
            return false;
        }

        private bool PCObjectIsAlreadyInScope(IPowerControlsObject pcoWeWantToAddToScope)
        {
            // A linear scan using SharePointSearcher.PCObjectsAreTheSame, so an object reached
            // both as a starting entry and as a child of another entry is expanded only once.
            foreach (SearchItemInfo sii in this.mySearchScope) {
                if (SharePointSearcher.PCObjectsAreTheSame(sii.PowerControlsObject, pcoWeWantToAddToScope)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expands one container. When includeFolders is true its child containers are appended to
        /// the end of mySearchScope, which makes the walk breadth first. Its items are then
        /// enumerated, files are queued in myPendingItems, and other items are disposed at once.
        /// Returns false as soon as a progress update asks to stop, and CloseItemGet always runs,
        /// even on that early return or an exception.
        /// </summary>
        private bool ProcessPCObject(IPowerControlsObject pcObject, int sourceNumber, bool includeFolders, SearchProgressInfo progress)
        {
            if (includeFolders) {
                // The child type mask is passed as an unchecked cast of the literal -225, used
                // exactly as given.
                foreach (IPowerControlsObject childObject in pcObject.GetChildren(unchecked((PowerControlsObjectTypes)(-225)))) {
                    if (!PCObjectIsAlreadyInScope(childObject)) {
                        this.mySearchScope.Add(new SearchItemInfo(childObject, sourceNumber));
                    }

                    if (!progress.UpdateProgress(this.SearchProgress)) {
                        return false;
                    }
                }
            }

            IPowerControlsObject childObj;

            try {
                if (this.GetFirstItemBasedOnObjectType(out childObj, pcObject)) {
                    do {
                        if (childObj.ObjectType == PowerControlsObjectType.File) {
                            SearchItemInfo searchItem = new SearchItemInfo(childObj, sourceNumber);
                            this.myPendingItems.Add(searchItem);
                        }
                        else {
                            // Non-file items are not searched, so any IDisposable among them is
                            // released here instead of staying alive until the search ends.
                            IDisposable d = childObj as IDisposable;

                            if (null != d) {
                                d.Dispose();
                            }

                            childObj = null;
                        }

                        if (!progress.UpdateProgress(this.SearchProgress)) {
                            return false;
                        }
                    } while (this.GetNextItemBasedOnObjectType(out childObj, pcObject));
                }
            }
            finally {
                pcObject.CloseItemGet();
            }

            return true;
        }

        /// <summary>
        /// Lists are enumerated through their search-specific GetFirstItemForSearch; other
        /// containers use GetFirstItem, and both are asked to include discussion folders as items.
        /// </summary>
        private bool GetFirstItemBasedOnObjectType(out IPowerControlsObject obj, IPowerControlsObject pcObject)
        {
            if (pcObject.ObjectType == PowerControlsObjectType.List) {
                return ((SharePointList)pcObject).GetFirstItemForSearch(out obj, true);
            }
            else {
                return pcObject.GetFirstItem(out obj, true);
            }
        }

        /// <summary>
        /// Must pair with GetFirstItemBasedOnObjectType for the same object, so that a list started
        /// with GetFirstItemForSearch is continued with GetNextItemForSearch.
        /// </summary>
        private bool GetNextItemBasedOnObjectType(out IPowerControlsObject obj, IPowerControlsObject pcObject)
        {
            if (pcObject.ObjectType == PowerControlsObjectType.List) {
                return ((SharePointList)pcObject).GetNextItemForSearch(out obj);
            }
            else {
                return pcObject.GetNextItem(out obj);
            }
        }

        #endregion Private

        #endregion Implementation

        #endregion Methods

        #region Properties

        #region Attribute get / get

        /// <summary>Gets user defined name of the object.</summary>
        /// <exception cref="System.ObjectDisposedException">Thrown if property get is called after <c>IDisposable.Dispose</c> has been called.</exception>
        public String DisplayName
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return displayName;
            }
        }

        /// <summary>Gets full identification name of the object.</summary>
        /// <exception cref="System.ObjectDisposedException">Thrown if property get is called after <c>IDisposable.Dispose</c> has been called.</exception>
        public String FullDisplayName
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return fullDisplayName;
            }
        }

        public DataStoreType DataStoreType
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return dataStoreType;
            }
        }

        public DataStoreAccessMode DataStoreAccessMode
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return dataStoreAccessMode;
            }
        }

        /// <summary>
        /// Asks only the provider at index 0 whether it has a remote blob store provider; an
        /// ERBSException raised while finding out is logged and read as false rather than passed
        /// on.
        /// </summary>
        public bool HasRbsProviders
        {
            get
            {
                bool hasFileRbsProviders = false;

                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                try {
                    hasFileRbsProviders = dataProviders[0].RBSProvider != null;
                }
                catch (Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem.ERBSException ex) {
                    Valnenix.Diagnostics.Logger.Write(string.Format("SharePointDataStore.HasFileRbsProviders - RBS error - probably an unsupported RBS provider, RBS is not enabled on the DB, or the user skipped RBS configuration {0}", ex.Message));
                    hasFileRbsProviders = false;
                }

                return hasFileRbsProviders;
            }
        }

        #endregion Attribute get / get

        #region Explicit properties get / set

        public string Key
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return key;
            }
            set
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                key = value;
            }
        }

        #endregion Explicit properties get / set

        public SharePointDatabaseVersion Version
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                // Read from the provider at index 0 on every get, not cached.
                return dataProviders[0].GetSharePointVersion();
            }
        }

        /// <summary>
        /// Rough search progress figure. Example: iteration index 2, 5 items checked, 4 scope
        /// entries and 3 pending files give (2 + 5 × 100) / (4 + 3 + 5) = 502 / 12, which integer
        /// division makes 41.
        /// </summary>
        private short SearchProgress
        {
            get
            {
                int calc = this.mySearchScope.Count + this.myPendingItems.Count + this.myItemsCheckedSoFar;
                return (short)((this.mySearchScopeIterationIndex + (this.myItemsCheckedSoFar * 100)) / calc);
            }
        }

        #endregion Properties

        #region IRBSDataStore Members

        /// <summary>
        /// Offers blob-store configuration to each content database in turn and stops at the first
        /// that reports Successful. Otherwise the result is Unsuccessful if any provider failed,
        /// and Skipped if all of them skipped. RBSCommonSupport.ClearCommandLineOptions runs on
        /// every exit, including the early return and exceptions.
        /// </summary>
        public RBSCommonSupport.RBSConfigurationResult ConfigureRBSProviders(IRBSConfiguratorUIHelper rbsConfigurationUIHelper)
        {
            RBSCommonSupport.RBSConfigurationResult result = RBSCommonSupport.RBSConfigurationResult.Skipped;

            try
            {
                foreach (ISharePointContentDatabaseDataProvider dataProvider in this.dataProviders)
                {
                    switch (dataProvider.ConfigureRBSProvider(rbsConfigurationUIHelper))
                    {
                        case RBSCommonSupport.RBSConfigurationResult.Successful:
                            return RBSCommonSupport.RBSConfigurationResult.Successful;

                        case RBSCommonSupport.RBSConfigurationResult.Unsuccessful:
                            result = RBSCommonSupport.RBSConfigurationResult.Unsuccessful;
                            break;
                    }
                }
            }
            finally
            {
                RBSCommonSupport.ClearCommandLineOptions();
            }

            return result;
        }

        #endregion IRBSDataStore Members

        #region IPowerControlsDataStore Members

        public void Open(DbConnectionStringBuilder connectionStringBuilder)
        {
            this.Open(connectionStringBuilder, null);
        }

        /// <summary>
        /// Discovers the content databases behind the connection and keeps their providers. Throws
        /// if the store is disposed, already open, or given no builder. When no content databases
        /// are found the names, type and access mode are still recorded, but opened stays false, so
        /// Open may be called again.
        /// </summary>
        public void Open(DbConnectionStringBuilder connectionStringBuilder, EvaluatorContainer evaluators)
        {
            const string METHOD_NAME = "SharePointDataStore::Open";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (opened) {
                Diagnostics.Logger.Write("this.opened", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is already open.");
            }

            if (connectionStringBuilder == null) {
                Diagnostics.Logger.Write("connectionStringBuilder == null", TraceLevel.Error);
                throw new ArgumentNullException("connectionStringBuilder");
            }

            SharePointDataStoreDataProvider dataProvider = new SharePointDataStoreDataProvider();

            if (null != dataProvider) {
                // Set before discovery so cancellation and progress reporting also apply while the
                // content databases are being found.
                dataProvider.AsyncOperationInfo = this.AsyncOperationInfo;
            }

            //  get them into an array
            Valnenix.Data.SharePoint.CommandProviders.CommandFile[] commandFiles = ConfigurationHelper.GetCommandFiles();
            ReadOnlyCollection<Valnenix.Data.SharePoint.ISharePointContentDatabaseDataProvider> contentDbDataProviders = dataProvider.GetContentDatabases(connectionStringBuilder, commandFiles, evaluators);

            if (contentDbDataProviders.Count == 0) {
                Diagnostics.Logger.Write("No contentDbDataProviders were returned.", TraceLevel.Error);
            }

            //  set the local datastoreproperties
            this.connectionStringBuilder = connectionStringBuilder;
            this.displayName = dataProvider.DisplayName;
            this.fullDisplayName = dataProvider.FullDisplayName;
            this.dataStoreType = dataProvider.DataStoreType;
            this.dataStoreAccessMode = dataProvider.DataStoreAccessMode;

            this.dataProviders = new List<ISharePointContentDatabaseDataProvider>(contentDbDataProviders);
            this.dataProviders.TrimExcess();

            this.opened = contentDbDataProviders.Count > 0;

            Diagnostics.Logger.Write("Opened data store:");
            Diagnostics.Logger.Write(String.Format("  Display Name: {0}", this.displayName));
            Diagnostics.Logger.Write(String.Format("  Full Display Name: {0}", this.fullDisplayName));
            Diagnostics.Logger.Write(String.Format("  Data Store Type: {0}", this.dataStoreType));
            Diagnostics.Logger.Write(String.Format("  Access Mode: {0}", this.dataStoreAccessMode));
            Diagnostics.Logger.Write(String.Format("  Total Data Providers: {0}", this.dataProviders.Count));

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
        }

        public IPowerControlsDataStoreProperties GetProperties()
        {
            // Excludes the size-on-disk flag from All, so the default call never walks the blob
            // stores.
            return this.GetProperties(DataStoreProperties.All & ~DataStoreProperties.CalculateSizeOnDisk);
        }

        /// <summary>
        /// Returns the properties of the provider at index 0, with the total size of its remote
        /// blob stores added when CalculateSizeOnDisk is requested and that provider has a blob
        /// store provider. Returns null if cancelled part-way through the blob stores.
        /// </summary>
        public IPowerControlsDataStoreProperties GetProperties(DataStoreProperties flags)
        {
            const string METHOD_NAME = "SharePointDataStore::GetProperties";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                Diagnostics.Logger.MethodEnd(METHOD_NAME);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if ((null == this.dataProviders) || ((0 > this.dataProviders.Count))) {
                Diagnostics.Logger.MethodEnd(METHOD_NAME, "No data providers.");
                throw new InvalidOperationException();
            }

            IPowerControlsDataStoreProperties result = null;

            if ((flags & DataStoreProperties.CalculateSizeOnDisk) == DataStoreProperties.CalculateSizeOnDisk) {
                ulong sizeOfFilesOnDiskForRbs = 0;

                if (this.HasRbsProviders) {
                    ISharePointItemDataProvider itemDataProvider = this.dataProviders[0] as ISharePointItemDataProvider;
                    // The id -1 is passed to GetBlobStoresRow as given; each returned row names
                    // one blob store by id and type.
                    using (IDataReader dr = itemDataProvider.GetBlobStoresRow((short)-1)) {
                        int blobStoreIdOrdinal = dr.GetOrdinal("blob_store_id");
                        int blobStoreTypeOrdinal = dr.GetOrdinal("blob_store_type");

                        string blobStoreType = "";

                        while (dr.Read()) {
                            if ((null != this.AsyncOperationInfo) && (this.AsyncOperationInfo.Canceled)) {
                                Diagnostics.Logger.MethodEnd(METHOD_NAME, (object)null);
                                return null;
                            }

                            short blobStoreId = dr.GetInt16(blobStoreIdOrdinal);
                            blobStoreType = dr.GetString(blobStoreTypeOrdinal);

                            SharePointRBSDatabaseDataProvider databaseDataProvider = new SharePointRBSDatabaseDataProvider(this.dataProviders[0], itemDataProvider, blobStoreId);
                            databaseDataProvider.AsyncOperationInfo = this.AsyncOperationInfo;

                            try {
                                // A store whose size lookup raises ERBSException is logged and
                                // adds nothing, so the total covers only the stores that could be
                                // read.
                                sizeOfFilesOnDiskForRbs += itemDataProvider.RBSProvider.GetRBSSizeForBlobStore(databaseDataProvider, blobStoreType, this.dataProviders[0] as Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.IRBSPoolsReaderProvider);
                            }
                            catch (Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem.ERBSException ex) {
                                Valnenix.Diagnostics.Logger.Write(string.Format("{0} - RBS error - probably an unsupported RBS provider, RBS is not enabled on the DB, or the user skipped RBS configuration {1}", METHOD_NAME, ex.Message));
                            }

                            // Checked again after each store, so a cancel that arrives during a
                            // slow size lookup stops the loop before the next store is sized.
                            if ((null != this.AsyncOperationInfo) && (this.AsyncOperationInfo.Canceled)) {
                                Diagnostics.Logger.MethodEnd(METHOD_NAME, (object)null);
                                return null;
                            }
                        }
                    }
                }

                result = new SharePointDataStoreProperties(this.dataProviders[0].GetProperties(), sizeOfFilesOnDiskForRbs);
            }
            else {
                result = new SharePointDataStoreProperties(this.dataProviders[0].GetProperties());
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);

            return result;
        }

        /// <summary>
        /// Adds up the counts of every content database through the derived
        /// GetChildCountsForDataProvider. It reports one progress step per database when an
        /// AsyncOperationInfo is set. CheckHold runs before each Canceled test, and a cancel before
        /// or after a database returns null rather than a partial total.
        /// </summary>
        public PowerControlsObjectCounts GetChildCounts()
        {
            const string METHOD_NAME = "SharePointDataStore::GetChildCounts";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                Diagnostics.Logger.MethodEnd(METHOD_NAME);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if ((null == this.dataProviders) || ((0 > this.dataProviders.Count))) {
                Diagnostics.Logger.MethodEnd(METHOD_NAME, "No data providers.");
                throw new InvalidOperationException();
            }

            if (null != this.AsyncOperationInfo) {
                this.countContentsId = this.AsyncOperationInfo.AddProgress(typeof(SharePointDataStore).FullName + "." + "CountingContents", 1, 0, true, ProgressStageType.Undefined);
            }

            PowerControlsObjectCounts result = new PowerControlsObjectCounts();

            foreach (ISharePointContentDatabaseDataProvider cdb in dataProviders) {
                if (null != this.AsyncOperationInfo) {
                    this.AsyncOperationInfo.CheckHold();

                    if (this.AsyncOperationInfo.Canceled) {
                        Diagnostics.Logger.MethodEnd(METHOD_NAME, "user canceled");
                        return null;
                    }

                    this.AsyncOperationInfo.ReportProgress(countContentsId, null, 1);
                }

                //  GetCounts is only called during scanning - SearchFile can't be called at the same time
                PowerControlsObjectCounts counts = this.GetChildCountsForDataProvider(cdb, null);

                if (null != this.AsyncOperationInfo) {
                    this.AsyncOperationInfo.CheckHold();

                    if (this.AsyncOperationInfo.Canceled) {
                        Diagnostics.Logger.MethodEnd(METHOD_NAME, "user canceled");
                        return null;
                    }
                }

                result.Add(counts);
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);

            return result;
        }

        protected abstract PowerControlsObjectCounts GetChildCountsForDataProvider(ISharePointContentDatabaseDataProvider provider, List<string> contentTypes);

        #endregion IPowerControlsDataStore Members

        #region IDisposable Members

        /// <summary>
        /// Disposes the providers and suppresses the finalizer, whose Dispose(false) would then
        /// have nothing left to do.
        /// </summary>
        public void Dispose()
        {
            // Do not re-create Dispose clean-up code here.
            //
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region IPowerControlsObject Members

        /// <summary>
        /// Adds this store's sites to counts and lets each site add its own descendants, stopping
        /// at maxLevel. The level is raised before the check, so with currentLevel 0 and maxLevel 1
        /// the test 1 &lt; 1 fails and nothing is counted. With maxLevel 2 the sites are counted
        /// and each is called with currentLevel 1. A null maxLevel means no depth limit.
        /// </summary>
        public void GetPowerControlsObjectCounts(Int32? maxLevel, Int32 currentLevel, PowerControlsObjectTypes types, Boolean includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            const string METHOD_NAME = "SharePointDataStore::GetPowerControlsObjectCounts";

            Diagnostics.Logger.MethodStart(METHOD_NAME);

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            ++currentLevel;

            if ((!maxLevel.HasValue) || (currentLevel < maxLevel.Value)) {
                if ((PowerControlsObjectTypes.Site & types) == PowerControlsObjectTypes.Site) {
                    // Counting goes through the full site list, so it has the same cost and
                    // filtering as GetChildSites.
                    ReadOnlyCollection<IPowerControlsObject> sites = GetChildren(PowerControlsObjectTypes.Site);
                    counts.NumberOfSites += sites.Count;
                    foreach (IPowerControlsObject site in sites) {
                        site.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                    }
                }
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
        }

        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            Diagnostics.Logger.Write("NotImplementedException - SharePointDataStore::GetEntryId()", TraceLevel.Error);
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns sites when any Site bit is set in types, and otherwise content databases only
        /// when every Content bit is set; a mask asking for both gets only sites, and any other
        /// mask gets an empty list.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            const string METHOD_NAME = "SharePointDataStore::GetChildren";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { types, args });

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            List<IPowerControlsObject> childObjects = new List<IPowerControlsObject>();

            if ((PowerControlsObjectTypes.Site & types) != 0) {
                childObjects.AddRange(GetChildSites(args));
            }
            else if ((PowerControlsObjectTypes.Content & types) == PowerControlsObjectTypes.Content) {
                childObjects.AddRange(GetContentDatabases(args));
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME);
            return childObjects.AsReadOnly();
        }

        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return this.GetChildren(types, null);
        }

        /// <summary>
        /// Only sites are counted; any other bits in types add nothing, so the result is 0 when
        /// Site is not requested.
        /// </summary>
        public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
        {
            const string METHOD_NAME = "SharePointDataStore::GetChildCount";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { types, args });

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            int count = 0;

            if ((PowerControlsObjectTypes.Site & types) != 0) {
                count += GetChildSiteCount(args);
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME, count);
            return count;
        }

        public int GetChildCount(PowerControlsObjectTypes types)
        {
            return this.GetChildCount(types, null);
        }

        /// <summary>
        /// Grants Properties only when it is asked for and exactly one site is passed, and grants
        /// Configure whenever it is asked for; every other requested operation is left out of the
        /// result.
        /// </summary>
        public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
        {
            const string METHOD_NAME = "SharePointDataStore::GetOperationsAllowed";

            Diagnostics.Logger.MethodStart(METHOD_NAME, new object[] { operations, pcObjects });

            if (disposed) {
                Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore");
            }

            if (!opened) {
                Diagnostics.Logger.Write("this.opened == false", TraceLevel.Error);
                throw new InvalidOperationException("Data Store is not open.");
            }

            if (pcObjects == null) {
                Diagnostics.Logger.Write("pcObjects == null", TraceLevel.Error);
                throw new ArgumentNullException("pcObjects");
            }

            Operations result = 0;

            if (((Operations.Properties & operations) > 0) && (pcObjects.Count == 1) && (pcObjects[0].ObjectType == PowerControlsObjectType.Site)) {
                result |= Operations.Properties;
            }

            if ((Operations.Configure & operations) > 0) {
                result |= Operations.Configure;
            }

            Diagnostics.Logger.MethodEnd(METHOD_NAME, result);

            return result;
        }

        public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
        {
            return this.GetOperationsAllowed(operations, new List<IPowerControlsObject> { pcObject });
        }

        public Operations GetOperationsAllowed(Operations operations)
        {
            // The empty list means Properties can never be granted through this overload.
            return this.GetOperationsAllowed(operations, new List<IPowerControlsObject>());
        }

        public PowerControlsObjectType ObjectType
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return PowerControlsObjectType.Store;
            }
        }

        public IPowerControlsList List
        {
            get { return null; }
        }

        public String DisplayPath
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return String.Empty;
            }
        }

        #endregion IPowerControlsObject Members

        #region ISupportAsyncOperationInfo Members

        public Valnenix.Controls.AsyncOperationInfo AsyncOperationInfo
        {
            get
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                return myAsyncOperationProvider.AsyncOperationInfo;
            }
            set
            {
                if (disposed) {
                    Diagnostics.Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointDataStore");
                }

                myAsyncOperationProvider.AsyncOperationInfo = value;
            }
        }

        #endregion ISupportAsyncOperationInfo Members

        #region ISearchProvider Members

        /// <summary>
        /// The caller sets the starting scope before Search; GetFirstItemForScope copies it, so the
        /// list itself is not changed by a search.
        /// </summary>
        public List<SearchItemInfo> Scope { get { return this.myStartingSearchScope; } set { this.myStartingSearchScope = value; } }

        #endregion ISearchProvider Members

        #region IPowerControlsObject Members

        /// <summary>
        /// Collects the content types of every content database by calling
        /// GetChildCountsForDataProvider with a list to fill. The list starts with room for 1000
        /// entries and is trimmed once complete. The result is cached only when the work was not
        /// cancelled, so a cancelled first call hands back what it collected and leaves the cache empty
        /// for the next try.
        /// </summary>
        public ReadOnlyCollection<string> GetContentTypesForSearching()
        {
            const string METHODNAME = "SharePointDataStore.GetContentTypeForSearching";
            Diagnostics.Logger.MethodStart(METHODNAME);

            List<string> alsTypes = this._contentTypesForSearch;
            if (alsTypes == null) {
                alsTypes = new List<string>(1000);

                foreach (ISharePointContentDatabaseDataProvider dataProvider in this.dataProviders) {
                    this.GetChildCountsForDataProvider(dataProvider, alsTypes);
                }

                if ((null == this.AsyncOperationInfo) || (!this.AsyncOperationInfo.Canceled)) {
                    alsTypes.TrimExcess();
                    this._contentTypesForSearch = alsTypes;
                }
            }

            Diagnostics.Logger.MethodEnd(METHODNAME);

            return alsTypes.AsReadOnly();
        }

        /// <summary>
        /// The store has no items of its own, so GetFirstItem and GetNextItem both report none;
        /// when a store is in a search scope ProcessPCObject adds only its children and queues no
        /// files.
        /// </summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            return this.GetNextItem(out childObject);
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            childObject = null;
            return false;
        }

        /// <summary>
        /// Nothing to release, since the store's item enumeration never opens anything.
        /// </summary>
        public void CloseItemGet()
        {
        }

        #endregion IPowerControlsObject Members
    }
}
