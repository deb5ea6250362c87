/*
 * Reads a SharePoint 2007 content database through its data providers and turns its rows into site
 * objects and object counts. The constructor copies the store's descriptive fields from a
 * store-level provider and holds the content database providers. The counting method reads five
 * record sets in a fixed order: webs, lists, root folders, folders and items. Each stage keeps
 * only rows whose site collection, web or folder was accepted by an earlier stage. Three virtual
 * hooks let a subclass narrow which site collections and item rows count and supply a web UI
 * version. The site-building methods read one Webs row each and hand the values to CreateSite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    internal class SharePointDataStore2007 : SharePointDataStore
    {
        /// <summary>
        /// Takes the descriptive fields from the store-level provider and keeps its own copy of the
        /// content database providers, so later changes to the passed collection do not reach this
        /// store.
        /// </summary>
        internal SharePointDataStore2007(SharePointDataStoreDataProvider sharePointDataStoreDataProvider, DbConnectionStringBuilder connectionStringBuilder, ReadOnlyCollection<ISharePointContentDatabaseDataProvider> contentDbDataProviders)
			:base ()
        {
            string methodName = "SharePointDataStore2007::SharePointDataStore2007";
            Logger.MethodStart(methodName, connectionStringBuilder);

            // Raises ObjectDisposedException when the inherited disposed flag is already set at
            // construction time.
            if (disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointDataStore2007");
            }

            if (connectionStringBuilder == null)
            {
                Logger.Write("connectionStringBuilder == null", TraceLevel.Error);
                throw new ArgumentNullException("connectionStringBuilder");
            }

            this.connectionStringBuilder = connectionStringBuilder;
                        
            this.displayName = sharePointDataStoreDataProvider.DisplayName;
            this.fullDisplayName = sharePointDataStoreDataProvider.FullDisplayName;
            this.dataStoreType = sharePointDataStoreDataProvider.DataStoreType;
            this.dataStoreAccessMode = sharePointDataStoreDataProvider.DataStoreAccessMode;
            // The list is a private copy, and TrimExcess makes its capacity match the provider
            // count, since nothing in this class adds to it afterwards.
            this.dataProviders = new List<ISharePointContentDatabaseDataProvider>(contentDbDataProviders);
            this.dataProviders.TrimExcess();

            // The store counts as opened only when at least one content database provider was
            // supplied. An empty collection still builds the object, but it stays unopened.
            this.opened = contentDbDataProviders.Count > 0;

            Logger.Write("Opened data store:");
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "  Display Name: {0}", this.displayName));
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "  Full Display Name: {0}", this.fullDisplayName));
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "  Data Store Type: {0}", this.dataStoreType));
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "  Access Mode: {0}", this.dataStoreAccessMode));
            Logger.Write(string.Format(CultureInfo.InvariantCulture, "  Total Data Providers: {0}", this.dataProviders.Count));

            Logger.MethodEnd(methodName);
        }

		/// <summary>
		/// Sets none of the fields that the other constructor fills, so they keep whatever defaults
		/// the base class gives them.
		/// </summary>
		internal SharePointDataStore2007() 
		{
		}

        /// <summary>
        /// Counts the webs, lists, folders and items of one content database by streaming its
        /// record sets in order, each stage filtered by the id sets built before it. Before every
        /// row it honours a hold and returns null on cancel, so callers must treat null as
        /// "canceled", not as zero counts. When contentTypes is not null, it must already be
        /// sorted, because distinct content type strings are inserted into it in sorted position.
        /// </summary>
        protected override PowerControlsObjectCounts GetChildCountsForDataProvider(ISharePointContentDatabaseDataProvider provider, List<string> contentTypes)
        {
            string methodName = "SharePointDataStore2007::GetChildCountsForDataProvider";

            // Counts root webs plus the nested webs that lead up to a kept root web, and becomes
            // NumberOfSites.
            int numNestWebsRootFldrFound = 0;
            int numListsFound = 0;
            int numFldrsFound = 0;
            int numItemsFound = 0;

            // Per site collection, the paths of kept list root folders and of folders under them.
            // An item is counted only if its directory is one of these paths.
            Dictionary<Guid, HashSet<string>> webDirNames = new Dictionary<Guid, HashSet<string>>();
            // Per site collection, a map from nested web id to parent web id, later walked upward
            // to find each nested web's root web.
            Dictionary<Guid, Dictionary<Guid, Guid>> parentWebList = new Dictionary<Guid, Dictionary<Guid, Guid>>();
            // Per site collection, the ids of webs whose ParentWebId is null.
            Dictionary<Guid, HashSet<Guid>> rootWebList = new Dictionary<Guid, HashSet<Guid>>();
            // Nested webs that were kept, keyed by web id. Lists are later matched against these
            // keys.
            Dictionary<Guid, Guid> selectedChildWebList = new Dictionary<Guid, Guid>();
            // Site collections that keep at least one web. The root folder, folder and item stages
            // skip every other site collection.
            HashSet<Guid> selectedSiteIdList = new HashSet<Guid>();

            using (IDataReader reader = provider.GetAllSites())
            {
                Int32 id;
                Int32 langParentWebId;
                Int32 siteId;
                // Ordinals are looked up once, before the loop, so each row is read by index
                // rather than by column name.
                id = reader.GetOrdinal("Id");
                langParentWebId = reader.GetOrdinal("ParentWebId");
                siteId = reader.GetOrdinal("SiteId");
                
                while (reader.Read())
                {
                    if (AsyncOperationInfo != null)
                    {
                        // CheckHold comes before the Canceled test, so a paused operation blocks
                        // here and is tested for cancel only once it resumes.
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    Guid siteGuid;
                    siteGuid = reader.GetGuid(siteId);
                    //If langParentWebId is Null, this is a parent web or a root web
                    if (reader.IsDBNull(langParentWebId))
                    {
                        if (!rootWebList.ContainsKey(siteGuid))
                        {
                            rootWebList.Add(siteGuid, new HashSet<Guid>());
                        }

                        rootWebList[siteGuid].Add(reader.GetGuid(id));
                    }
                    else   //If the langParentWebId has valid data, then this is nested web
                    {
                        if (!parentWebList.ContainsKey(siteGuid))
                        {
                            parentWebList.Add(siteGuid, new Dictionary<Guid, Guid>());
                        }

                        // Dictionary.Add throws ArgumentException if the same web id appears twice
                        // within one site collection.
                        parentWebList[siteGuid].Add(reader.GetGuid(id), reader.GetGuid(langParentWebId));
                    }

                }
            }
            //At this point, we have a list of root webs, by SiteID, and a list of nested webs
            //(with their ParentWebID) by siteID.

            rootWebList = PrepareSetOfValidSiteCollections(provider, rootWebList);

            //Add all root sites.
            foreach (KeyValuePair<Guid, HashSet<Guid>> siteid in rootWebList)
            {
                // Every root web of a kept site collection is counted, so a collection with two
                // null-parent webs adds 2.
                numNestWebsRootFldrFound = numNestWebsRootFldrFound + siteid.Value.Count;
                if (!selectedSiteIdList.Contains(siteid.Key)) {
                    selectedSiteIdList.Add(siteid.Key);
                }
            }

            //Now we need to check the nested webs site ids have valid root webs.
            foreach (KeyValuePair<Guid, Dictionary<Guid, Guid>> siteId in parentWebList)
            {
                //check each dictionary entry
                foreach (KeyValuePair<Guid, Guid> childWebId in siteId.Value)
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    if (parentWebList.ContainsKey(siteId.Key) && rootWebList.ContainsKey(siteId.Key))
                    {
                        Guid parentWebGuid = childWebId.Value;
                        // Walks up the parent chain until it reaches an id that has no entry in
                        // the nested map, which is the root web. For example, with C→B and B→A,
                        // where A has a null parent, C starts at B, moves to A, and stops there.
                        // The loop ends only if the chain has no cycle.
                        while (parentWebList[siteId.Key].ContainsKey(parentWebGuid))
                        {
                            parentWebGuid = parentWebList[siteId.Key][parentWebGuid];
                        }

                        //now that we have the root web, see if the selected rootwebs includes the siteid.
                        if (rootWebList[siteId.Key].Contains(parentWebGuid))
                        {
                            numNestWebsRootFldrFound++;
                            // Stores child id to direct parent id. Only the keys are used later,
                            // to match lists to kept nested webs. A web id seen in two site
                            // collections would make Add throw.
                            selectedChildWebList.Add(childWebId.Key, childWebId.Value);
                            if (!selectedSiteIdList.Contains(siteId.Key))
                            {
                                selectedSiteIdList.Add(siteId.Key);
                            }
                        }
                    }
                }
            }

            // The nested-web map is not needed after this point, so it is cleared and released
            // before the larger list and folder sets are built.
            parentWebList.Clear();
            parentWebList = null;

            //Filter Lists.
            Dictionary<Guid, Guid> webIdListRootFolders = new Dictionary<Guid, Guid>();
            using (IDataReader reader = provider.GetAllLists())
            {
                Int32 langWebId;
                Int32 langRootFldr;
                langWebId = reader.GetOrdinal("tp_WebId");
                langRootFldr = reader.GetOrdinal("tp_RootFolder");

                while (reader.Read())
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();

                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    Guid webId = reader.GetGuid(langWebId);
                    bool include = false;
                    
                    // A list is kept when its web is a kept nested web or any root web of a kept
                    // site collection. For root webs every collection's set is scanned, because
                    // the list row's site id is not read here.
                    if (selectedChildWebList.ContainsKey(webId))
                    {
                        include = true;
                    }
                    else
                    {
                        foreach (KeyValuePair<Guid, HashSet<Guid>> rootSite in rootWebList)
                        {
                            if (rootSite.Value.Contains(webId))
                            {
                                include = true;
                            }
                        }
                    }

                    if (include)
                    {
                        // A root folder id that appears on two kept lists would make Add throw
                        // ArgumentException.
                        webIdListRootFolders.Add(reader.GetGuid(langRootFldr), reader.GetGuid(langWebId));
                        numListsFound++;    
                    }
                }
            }
            
            //Filter on Sites that are root folders.
            Dictionary<Guid, HashSet<Guid>> selectedRootList = new Dictionary<Guid, HashSet<Guid>>();

            using (IDataReader reader = provider.GetRootFolders())
            {
                int id;
                int siteId;
                int dirNameId;
                int leafNameId;

                id = reader.GetOrdinal("Id");
                siteId = reader.GetOrdinal("SiteId");
                dirNameId = reader.GetOrdinal("DirName");
                leafNameId = reader.GetOrdinal("LeafName");

                while (reader.Read())
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    Guid folderId = reader.GetGuid(id);
                    Guid siteGuid = reader.GetGuid(siteId);

                    // A folder counts as a list root only if its site collection is selected and
                    // it is the root folder of a kept list. Other root folders are ignored.
                    if (selectedSiteIdList.Contains(siteGuid))
                    {
                        if (webIdListRootFolders.ContainsKey(folderId))
                        {
                            // The path is "DirName/LeafName", or just LeafName when DirName is
                            // null or empty. For example, DirName "sites/a" with LeafName
                            // "Lists/Tasks" gives "sites/a/Lists/Tasks". This is the form that
                            // item directories are compared against.
                            string folderPath = string.Empty;
                            string dirNameStr = string.Empty;
                            if (!reader.IsDBNull(dirNameId))
                            {
                                dirNameStr = reader.GetString(dirNameId);
                            }

                            // LeafName is read without a null check, so the column is expected to
                            // hold a value on every root folder row.
                            string leafNameStr = reader.GetString(leafNameId);

                            if (string.IsNullOrEmpty(dirNameStr))
                            {
                                folderPath = string.Format(
                                    CultureInfo.InvariantCulture,
                                    "{0}",
                                    leafNameStr);
                            }
                            else
                            {
                                folderPath = string.Format(
                                    CultureInfo.InvariantCulture,
                                    "{0}/{1}",
                                    dirNameStr,
                                    leafNameStr);
                            }

                            // Records the root folder per site collection. The folder stage uses
                            // this set to decide whether a folder's topmost ancestor is a kept
                            // list root.
                            if (!selectedRootList.ContainsKey(siteGuid)) {
                                selectedRootList.Add(siteGuid, new HashSet<Guid>());
                            }

                            if (!selectedRootList[siteGuid].Contains(folderId)) {
                                selectedRootList[siteGuid].Add(folderId);
                            }

                            if (!webDirNames.ContainsKey(siteGuid))
                            {
                                webDirNames.Add(siteGuid, new HashSet<string>());
                            }

                            if (!webDirNames[siteGuid].Contains(folderPath))
                            {
                                webDirNames[siteGuid].Add(folderPath);   
                            }
                        }
                    }
                }
            }

            // Per site collection, folder id to parent folder id, used to find each folder's
            // topmost ancestor.
            Dictionary<Guid, Dictionary<Guid, Guid>> parentFolderList = new Dictionary<Guid, Dictionary<Guid, Guid>>();
            // Per site collection, folder id to its "DirName/LeafName" path, so a folder found
            // under a kept root can add its path to webDirNames.
            Dictionary<Guid, Dictionary<Guid, string>> folderDirName = new Dictionary<Guid, Dictionary<Guid, string>>();

            using (IDataReader reader = provider.GetFolders())
            {
                int id;
                int dirNameId;
                int leafNameId;
                int parentId;
                int siteId;

                id = reader.GetOrdinal("Id");
                dirNameId = reader.GetOrdinal("DirName");
                leafNameId = reader.GetOrdinal("LeafName");
                parentId = reader.GetOrdinal("ParentId");
                siteId = reader.GetOrdinal("SiteId");

                while (reader.Read())
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    Guid siteGuid = reader.GetGuid(siteId);
                    if (selectedSiteIdList.Contains(siteGuid))
                    {
                        if (!parentFolderList.ContainsKey(siteGuid))
                        {
                            parentFolderList.Add(siteGuid, new Dictionary<Guid, Guid>());
                        }

                        Guid folderId = reader.GetGuid(id);
                        // Every folder of a selected site collection is recorded, kept or not,
                        // because the upward walk below needs the whole parent chain. A duplicate
                        // folder id within one collection makes Add throw.
                        parentFolderList[siteGuid].Add(folderId, reader.GetGuid(parentId));

                        string folderPath = string.Empty;
                        string dirNameStr = string.Empty;
                        if (!reader.IsDBNull(dirNameId))
                        {
                            dirNameStr = reader.GetString(dirNameId);
                        }

                        string leafNameStr = reader.GetString(leafNameId);

                        if (string.IsNullOrEmpty(dirNameStr))
                        {
                            folderPath = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0}",
                                leafNameStr);
                        }
                        else
                        {
                            folderPath = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0}/{1}",
                                dirNameStr,
                                leafNameStr);
                        }

                        if (!folderDirName.ContainsKey(siteGuid))
                        {
                            folderDirName.Add(siteGuid, new Dictionary<Guid, string>());
                        }

                        folderDirName[siteGuid].Add(folderId, folderPath);
                    }
                }
            }

            foreach (KeyValuePair<Guid, Dictionary<Guid, Guid>> siteId in parentFolderList)
            {
                foreach (KeyValuePair<Guid, Guid> parentGuid in siteId.Value)
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }

                    Guid thisLevelParent = parentGuid.Value;
                    // Climbs parent links until it reaches an id with no folder row. That id is
                    // treated as the folder's top. For example, with X→Y and Y→R, where R has no
                    // entry, X starts at Y, moves to R, and stops. X counts only if R is a
                    // selected root folder of this site collection.
                    while (siteId.Value.ContainsKey(thisLevelParent))
                    {
                        thisLevelParent = siteId.Value[thisLevelParent];
                    }

                    if (selectedRootList.ContainsKey(siteId.Key) && selectedRootList[siteId.Key].Contains(thisLevelParent))
                    {
                        if (!webDirNames.ContainsKey(siteId.Key))
                        {
                            webDirNames.Add(siteId.Key, new HashSet<string>());
                        }

                        // HashSet.Add ignores a path that is already present. The folder count
                        // still goes up for each folder row that passes, so NumberOfFolders counts
                        // folder ids, not distinct paths.
                        webDirNames[siteId.Key].Add(folderDirName[siteId.Key][parentGuid.Key]);   
                        numFldrsFound++;
                    }
                }
            }

            using (IDataReader reader = provider.GetAllItems())
            {
                int dirNameId;
                int leafNameId;
                int idId;
                int contentTypeId;
                int siteId;
                
                // tp_ContentType is the string that is collected into contentTypes. The binary
                // tp_ContentTypeId column, read by name below, decides whether a row is a folder
                // or a discussion.
                dirNameId = reader.GetOrdinal("tp_DirName");
                leafNameId = reader.GetOrdinal("tp_LeafName");
                idId = reader.GetOrdinal("tp_ID");
                contentTypeId = reader.GetOrdinal("tp_ContentType");
                siteId = reader.GetOrdinal("tp_SiteId");

                while (reader.Read())
                {
                    if (AsyncOperationInfo != null)
                    {
                        AsyncOperationInfo.CheckHold();
                        if (AsyncOperationInfo.Canceled)
                        {
                            Logger.MethodEnd(methodName, "user canceled");
                            return null;
                        }
                    }
                            // Item rows with a null directory are skipped entirely. Such rows are
                            // neither counted nor checked against a site collection.
                            if (!reader.IsDBNull(dirNameId))
                        {
                            string dirName = reader.GetString(dirNameId);
                            string leafName = reader.GetString(leafNameId);
                            Guid siteGuid = reader.GetGuid(siteId);

                            // Besides the site collection check, the IsSideValid hook can reject a
                            // row. The default accepts every row.
                            if (selectedSiteIdList.Contains(siteGuid) && IsSideValid(reader, selectedSiteIdList))
                            {
                                byte[] contentTypeIdBytes = DbConvert.To<byte[]>(reader["tp_ContentTypeId"]);

                                // Folder rows are left out of the item count, except rows that
                                // also carry the discussion content type. A discussion thread is
                                // both a folder and an item.
                                if (!SharePointStaticFunctions.ContainsContentTypeId(contentTypeIdBytes, ContentTypeIds.FOLDER_CONTENT_TYPE_ID) ||
                                    SharePointStaticFunctions.ContainsContentTypeId(contentTypeIdBytes, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
                                {
                                    // The item's directory must be a kept list root or a folder
                                    // path found under one. Items outside kept lists are not
                                    // counted.
                                    if (webDirNames.ContainsKey(siteGuid) && webDirNames[siteGuid].Contains(dirName))
                                    {
                                        string fullItemName = SharePointStaticFunctions.CombineSharePointPaths(dirName, leafName);

                                        // Excludes rows whose own full path is itself a known
                                        // folder path, so a folder is not counted again as an
                                        // item. Discussion rows are counted anyway.
                                        if ((!webDirNames[siteGuid].Contains(fullItemName) || SharePointStaticFunctions.ContainsContentTypeId(contentTypeIdBytes, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID)))
                                        {
                                            numItemsFound++;

                                            if ((contentTypes != null) && (!reader.IsDBNull(contentTypeId)))
                                            {
                                                string contentTypeIdString = reader.GetString(contentTypeId);
                                                // BinarySearch with the default string comparer
                                                // returns the bitwise complement of the insertion
                                                // index when the value is missing. For example, in
                                                // ["a","c"] a search for "b" returns ~1, and ~pos
                                                // inserts at index 1, keeping the list sorted and
                                                // free of duplicates.
                                                int pos = contentTypes.BinarySearch(contentTypeIdString);

                                                if (pos < 0)
                                                {
                                                    contentTypes.Insert(~pos, contentTypeIdString);
                                                }
                                            }
                                        }
                                             
                                    }
                                }
                            }
                        }
                }
            }

            // Sites combines root webs and the nested webs that lead to them. Lists, folders and
            // items are the kept rows counted in their own stages.
            return new PowerControlsObjectCounts
            {
                NumberOfSites = numNestWebsRootFldrFound,
                NumberOfLists = numListsFound,
                NumberOfFolders = numFldrsFound,
                NumberOfItems = numItemsFound
            };
        }

        /// <summary>The site collections (site id -> root web ids) that are counted; all of them by default.</summary>
        protected virtual Dictionary<Guid, HashSet<Guid>> PrepareSetOfValidSiteCollections(ISharePointContentDatabaseDataProvider provider, Dictionary<Guid, HashSet<Guid>> sitesToValidate)
        {
            // Returns the very dictionary it was given, so by default every site collection that
            // has a root web stays in the count.
            return sitesToValidate;
        }

        /// <summary>Whether the item row of the reader belongs to a counted site collection; true by default.</summary>
        protected virtual bool IsSideValid(IDataReader readerToGetSiteIdToCheck, HashSet<Guid> validSiteIds)
        {
            return true;
        }

        /// <summary>The web UI version of a Webs row; 2007 has none and uses the product version.</summary>
        protected virtual int GetWebUiVersion(IDataRecord dr, int productVersion)
        {
            // The value is passed to CreateSite as webUiVersion for every site this class builds.
            return productVersion;
        }

        /// <summary>
        /// Advances the reader by one row and builds a site only from that row. If there is no row
        /// it returns null, so the caller must handle a missing site.
        /// </summary>
        protected override SharePointSite CreateSiteFromDataReader(ISharePointContentDatabaseDataProvider dataProvider, IDataReader dr)
        {
            SharePointSite site = null;

            if (dr.Read())
            {
                // The site-level provider is taken from the content database provider once per
                // site and stored on the site object.
                ISharePointSiteDataProvider siteDataProvider = dataProvider.GetSharePointSiteDataProvider();
                
                Guid webId = DbConvert.To<Guid>(dr["Id"]);
                Guid siteId = DbConvert.To<Guid>(dr["SiteId"]);
                string title = DbConvert.To<string>(dr["Title"]);
                string dirName = DbConvert.To<string>(dr["FullUrl"]);
                int webTemplate = DbConvert.To<int>(dr["WebTemplate"]);
                Guid? parentWebId = DbConvert.ToNullable<Guid>(dr["ParentWebId"]);
                
                // Enum.Parse accepts the numeric text of WebTemplate and yields that value even
                // when it has no named member, so any template number becomes an enum value.
                SharePointSiteWebTemplate webTemplateEnum = (SharePointSiteWebTemplate)Enum.Parse(typeof(SharePointSiteWebTemplate), webTemplate.ToString(CultureInfo.InvariantCulture));
                int languageId = DbConvert.To<int>(dr["Language"]);
                // ProvisionConfig and ProductVersion are read as 16-bit values and widened to int
                // before being passed on.
                int provisionConfig = DbConvert.To<Int16>(dr["ProvisionConfig"]);
                int productVersion = DbConvert.To<Int16>(dr["ProductVersion"]);

                // Passes the store's DisplayName as the display path and the inherited key, so
                // every site from this store shares both.
                site = this.CreateSite(title, dirName, DisplayName, webId, siteId, webTemplateEnum, siteDataProvider, key, parentWebId, languageId, provisionConfig, productVersion, GetWebUiVersion(dr, productVersion));

                string logText = "Found site '{0}'.  WebID: {1}";
                Logger.Write(string.Format(CultureInfo.InvariantCulture, logText, title, webId.ToString("B")));
            }

            return site;
        }

        /// <summary>
        /// Does not call Read, so the caller must already have positioned the reader on a Webs row.
        /// A site is appended to the caller's list, except when the lookup below rules it out.
        /// </summary>
        protected override void CreateChildSitesFromDataReader(List<IPowerControlsObject> sites, ISharePointContentDatabaseDataProvider dataProvider, IDataReader dr, ISharePointSiteDataProvider siteDataProvider)
        {
            Guid webId = DbConvert.To<Guid>(dr["Id"]);
            Guid siteId = DbConvert.To<Guid>(dr["SiteId"]);
            string title = DbConvert.To<string>(dr["Title"]);
            string dirName = DbConvert.To<string>(dr["FullUrl"]);
            int webTemplate = DbConvert.To<int>(dr["WebTemplate"]);
            Guid? parentWebId = DbConvert.ToNullable<Guid>(dr["ParentWebId"]);
            SharePointSiteWebTemplate webTemplateEnum = (SharePointSiteWebTemplate)Enum.Parse(typeof(SharePointSiteWebTemplate), webTemplate.ToString(CultureInfo.InvariantCulture));
            int languageId = DbConvert.To<int>(dr["Language"]);
            int provisionConfig = DbConvert.To<Int16>(dr["ProvisionConfig"]);
            int productVersion = DbConvert.To<Int16>(dr["ProductVersion"]);

            bool IsExtractorAvailable = true;
            // Only for this store type, the site's full URL is looked up as a site collection
            // database. A site whose URL resolves to no database id is left out of the list.
            if (this.dataStoreType == DataStoreType.EBSSharepoint)
            {
                string dirNameWithSlash = dirName;
                // A leading slash is added when it is missing, so "sites/a" is looked up as
                // "/sites/a".
                if (!dirNameWithSlash.StartsWith("/", StringComparison.OrdinalIgnoreCase))
                {
                    dirNameWithSlash = "/" + dirNameWithSlash;
                }

                SharePointContentDatabaseDataProvider spCdbDataProvider = dataProvider as SharePointContentDatabaseDataProvider;
                // When the provider is not a SharePointContentDatabaseDataProvider, no application
                // id is available, no lookup is made, and the site is added.
                if (spCdbDataProvider != null)
                {
                    Guid? guid = GetSiteCollectionDatabaseId(dirNameWithSlash, spCdbDataProvider.ApplicationId);
                    if (!guid.HasValue)
                    {
                        IsExtractorAvailable = false;
                    }
                }
            }
            if (IsExtractorAvailable)
            {
                SharePointSite newRow = this.CreateSite(title, dirName, DisplayName, webId, siteId, webTemplateEnum, siteDataProvider, key, parentWebId, languageId, provisionConfig, productVersion, GetWebUiVersion(dr, productVersion));
                sites.Add(newRow);
            }

            string logText = "Added site '{0}'.  WebID: {1}";
            // The log line is written for every row, including rows that were not added to the
            // list.
            Logger.Write(string.Format(CultureInfo.InvariantCulture, logText, title, webId.ToString("B")));

        }

        protected override SharePointSite CreateSite(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            // Always builds a SharePointSite2007 for this store version.
            return new SharePointSite2007(
                title,
                fullDirName,
                displayPath,
                webId,
                siteId,
                webTemplate,
                dataProvider,
                key,
                parentWebId,
                languageId,
                provisionConfig,
                productVersion);
        }
    }
}
