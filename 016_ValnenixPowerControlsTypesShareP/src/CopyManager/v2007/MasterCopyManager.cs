/*
 * Coordinates copying one source object (a site, list, folder or a set of items read from a
 * content database) into a target reached through a web-service data provider. The constructor
 * resolves the target first and then the source, loads users and groups from both sides, and opens
 * a temporary manifest cache. The Copy*ToTarget entry methods hand the work to per-object copy
 * managers that are built with this instance, then pass each finished package builder to
 * SendPackage. Before a package is sent, its group identities and owners are remapped onto target
 * principals, and the service's warnings and errors become progress events. The class also holds
 * the shared caches and helpers the child managers use: path rebasing, lookup list URLs, document
 * stream extraction and master page renaming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Xml;
using Valnenix.Controls;
using Valnenix.Diagnostics;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
using System.Web;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    /// <summary>
    /// Copy manager class
    /// </summary>
    ///
    internal class MasterCopyManager: IDisposable
    {
        ReadOnlyCollection<string> pagesRegexLookups;
        /// <summary>
        /// Polled by CheckForCancel. When this is null, cancellation is never detected.
        /// </summary>
        AsyncOperationInfo asyncOperationInfo;
        /// <summary>
        /// Receives every status report: service errors, missing target locations, and the
        /// ProcessStatusException results caught by the Copy*ToTarget methods.
        /// </summary>
        ICopyManagerProviderProgress progressProvider;
        /// <summary>
        /// Replaced whenever ResetSourceSite, ResetSourceList or ResetSourceItem runs, so it always
        /// belongs to the source object that was set most recently.
        /// </summary>
        ISharePointCopyDataProvider sourceDataProvider;
        /// <summary>
        /// Set by SetupTargetDataProvider. It is passed into every SourceListInfo this class
        /// builds, which is why the target has to be processed before the source.
        /// </summary>
        ISharePointWSDataProvider targetDataProvider;
        Service.Types.TargetInformation targetInformation;
        Service.Types.CopyOptions copyOptions;

        //source and target information
        SourceListInfo sourceListInfo;
        /// <summary>
        /// Built only when the target is a list, or a folder or item through its parent list. It
        /// stays null for site and site-collection targets. ContentTypeAllowedInTarget reads it
        /// without a null check.
        /// </summary>
        TargetListInfo targetListInfo;
        PowerControlsObjectType originalSourceObjectType;
        PowerControlsObjectType originalTargetObjectType;

        /// <summary>
        /// The site collection and web of the current source object. They scope the queries for
        /// users, groups, meeting workspaces and lookup lists.
        /// </summary>
        Guid sourceSiteID;
        Guid sourceWebID;

        /// <summary>
        /// The number of packages successfully sent to the service.
        /// </summary>
        int sentPackageCount;

        /// <summary>
        /// Starts as the URL from the options. ProcessTargetObject overwrites it, together with its
        /// decoded absolute path, when the target is a list, folder, item or site. A
        /// site-collection target keeps the value from the options.
        /// </summary>
        string targetSiteCollectionUrl;
        string targetSiteCollectionUrlAbsolutePath;

        /// <summary>
        /// PathExistsOnTarget and IsSiteCollectionCopy treat Copied and BeingCopied alike.
        /// AlreadyExisted comes from the ExistingTargetSiteCollection option and stops
        /// CopySiteToTarget from switching the status to BeingCopied.
        /// </summary>
        internal enum SiteCollectionCopyStatusEnum
        {
            Unknown = 0,
            AlreadyExisted,
            Copied,
            BeingCopied
        }
        
        SiteCollectionCopyStatusEnum siteCollectionCopyStatus;
        /// <summary>
        /// Decided once in the constructor after both sides are known. Because it is readonly,
        /// later provider resets do not recompute it.
        /// </summary>
        private readonly bool isCopyFrom2007To2010Exp;
        /// <summary>
        /// Names compared without case in UpdateMasterPageNameFor2010ExpCompatibility. A master
        /// page that is not in this set is replaced by the default one.
        /// </summary>
        private readonly HashSet<string> supportedMasterPages;
        private SharePointListServerTemplate sourceSiteListTemplate = SharePointListServerTemplate.InvalidType;
        private HashSet<Guid> supportedWebParts = new HashSet<Guid>();

        /// <summary>
        /// Cleared by ResetSourceRecurringMeetingWorkspaceData and otherwise changed only through
        /// the RecurringMeetingInfo property.
        /// </summary>
        RecurringMeetingInfo recurringMeetingInfo;
        /// <summary>
        /// Instance IDs read from the source meeting workspace list, in reader order. It is null
        /// when the source web has no such list or the list has no instance rows.
        /// </summary>
        ReadOnlyCollection<int> sourceMeetingInstanceFolders;
        MeetingWorkspaceType sourceWorkspaceType;

        /// <summary>
        /// Filled only when the target reports web template id 2; otherwise it is null.
        /// </summary>
        ReadOnlyCollection<int> targetMeetingInstanceFolders;
        MeetingWorkspaceType targetWorkspaceType;

        /// <summary>
        /// These stay at -1 until ProcessSourceObject reads them from the source object. They feed
        /// the 2007-to-2010-Exp test in the constructor.
        /// </summary>
        private int sourceSiteProductVersion = -1;
        private int sourceSiteWebUiVersion = -1;
        /// <summary>
        /// Both default to v2010. They are overwritten by ProcessSourceObject and
        /// SetupTargetDataProvider respectively.
        /// </summary>
        private SharePointVersion sourceSharePointVersion = SharePointVersion.v2010;
        private SharePointVersion targetSharePointVersion = SharePointVersion.v2010;
        /// <summary>
        /// A single-entry cache for SetupSourceSiteCollectionInfo. lastSourceSiteCollectionIdLookup
        /// holds the site id that the web id and URL were read for.
        /// </summary>
        private Guid? lastSourceSiteCollectionWebId;
        private Guid? lastSourceSiteCollectionIdLookup;
        private string lastSourceSiteCollectionUrl = null;

        //information gathered as copy commences
        string originalSourceSitePath = String.Empty;
        /// <summary>
        /// Used by CopySiteToTarget only when the source site's LeafName is empty.
        /// </summary>
        string customLeafNameForSite = String.Empty;
        string originalTargetSitePath = String.Empty;

        string originalSourceSiteName = String.Empty;
        SharePointSiteWebTemplate sourceSiteWebTemplate = SharePointSiteWebTemplate.Unknown;

        /// <summary>
        /// Keyed by web id. RecordCopiedSite keeps the first record for a web and ignores any later
        /// one.
        /// </summary>
        Dictionary<Guid, CopiedSiteInformation> sitesCopied = new Dictionary<Guid, CopiedSiteInformation>();
        
        /// <summary>
        /// Cache for GetSourceWebUrl, keyed by web id alone. Webs that could not be resolved are
        /// cached as well, so their query is not repeated.
        /// </summary>
        Dictionary<Guid, string> sourceWebUrls = new Dictionary<Guid, string>();

        //added for integration with other services.
        List<Guid> featuresNotFoundOnTarget = new List<Guid>();

        /// <summary>
        /// Target principals are keyed by login or group name, ignoring case; source principals are
        /// keyed by numeric ID. Packages match the two sides by login for users and by title for
        /// groups, never by ID.
        /// </summary>
        Dictionary<string, SharePointWSUser> targetUsers = new Dictionary<string, SharePointWSUser>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, SharePointWSGroup> targetGroups = new Dictionary<string, SharePointWSGroup>(StringComparer.OrdinalIgnoreCase);
        Dictionary<int, SharePointUserInformation> sourceUsers = new Dictionary<int, SharePointUserInformation>();
        Dictionary<int, SharePointGroupInformation> sourceGroups = new Dictionary<int, SharePointGroupInformation>();
        /// <summary>
        /// Remembers DirNameLeafNamePathExists answers by the exact path string. Two spellings of
        /// the same path are therefore asked separately.
        /// </summary>
        Dictionary<string, bool> pathExistsCache = new Dictionary<string, bool>();

        /// <summary>
        /// Created for the target in the constructor over a new temporary .cache file, and released
        /// in Dispose.
        /// </summary>
        IManifestObjectCache cache = null;

        /// <summary>
        /// Constructor.  
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <param name="targetObject"></param>
        /// <param name="copyDataOptions"></param>
        /// <param name="iAsyncOperationInfo"></param>
        /// <param name="progressProvider"></param>
        internal MasterCopyManager(IPowerControlsObject sourceObject, IPowerControlsObject targetObject, CopyDataOptions copyDataOptions, ISupportAsyncOperationInfo iAsyncOperationInfo, ICopyManagerProviderProgress progressProvider)
        {
            // Order matters in the constructor. The target site-collection path is decoded before
            // ProcessTargetObject, so a site-collection target can take it as
            // originalTargetSitePath. The target provider must exist before ProcessSourceObject
            // builds SourceListInfo with it. Users, groups, source meeting data and the cache are
            // loaded only after both sides are set.
            this.pagesRegexLookups = copyDataOptions.PagesRegexLookups;
            this.supportedWebParts = copyDataOptions.SupportedWebParts;
            this.supportedMasterPages = copyDataOptions.SupportedMasterPages;
            this.copyOptions = copyDataOptions.CopyOptions;
            this.customLeafNameForSite = copyDataOptions.LeafName;
            this.asyncOperationInfo = iAsyncOperationInfo.AsyncOperationInfo;
            this.progressProvider = progressProvider;
            this.targetSiteCollectionUrl = copyDataOptions.TargetSiteCollectionUrl;

            if (!String.IsNullOrEmpty(targetSiteCollectionUrl))
            {
                Uri tempUri = new Uri(targetSiteCollectionUrl);
                targetSiteCollectionUrlAbsolutePath = HttpUtility.UrlDecode(tempUri.AbsolutePath);
            }

            // Marking the collection as already existing stops CopySiteToTarget from setting
            // BeingCopied. PathExistsOnTarget therefore keeps asking the target instead of
            // assuming every path exists.
            if (copyDataOptions.ExistingTargetSiteCollection)
            {
                siteCollectionCopyStatus = SiteCollectionCopyStatusEnum.AlreadyExisted;
            }

            //process the target information first so that the source can negotiate package format.
            ProcessTargetObject(targetObject);

            ProcessSourceObject(sourceObject);

            ResetUsersAndGroups();

            // ProcessSourceObject already resets this data for site sources. Calling it here also
            // covers list, folder and item sources, whose Reset* methods do not.
            ResetSourceRecurringMeetingWorkspaceData();

            this.cache = ExportPackageBuilderFactory.GetCache(targetInformation);
            Directory.CreateDirectory(SharePointStaticFunctions.TemporaryRootFolder);
            // Each instance gets a uniquely named file under the temporary root, which the line
            // above creates if it is missing.
            string fileName = Path.Combine(SharePointStaticFunctions.TemporaryRootFolder, Guid.NewGuid().ToString() + ".cache");
            this.cache.InitializeCache(true, fileName);

            //after processing the source and target object, figure out if this is a 2007 to 2010 Exp copy
            if ((SourceSharePointVersion == SharePointVersion.v2007 || (SourceSharePointVersion == SharePointVersion.v2010 && (sourceSiteProductVersion == 3 || sourceSiteWebUiVersion == 3)))
                && TargetSharePointVersion == SharePointVersion.v2013
                && TargetInformation.CompatibilityLevel == 14)
            {
                // Set when the source is v2007, or v2010 reporting product or web UI version 3,
                // and the target is v2013 reporting compatibility level 14. Other managers read it
                // through IsCopyFrom2007To2010Exp.
                this.isCopyFrom2007To2010Exp = true;
            }
            else
            {
                this.isCopyFrom2007To2010Exp = false;
            }
        }

        /// <summary>
        /// The finalizer passes false, so the cache is disposed only by an explicit Dispose call.
        /// </summary>
        ~MasterCopyManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        /// <summary>
        /// Repeated calls do nothing because of the disposed flag. The cache reference is nulled,
        /// so later reads of Cache see null rather than a disposed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.cache != null)
                    {
                        cache.Dispose();
                        this.cache = null;
                    }
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Reloads all four principal maps from both providers. It is called at construction, when
        /// the target provider changes, and when ResetSourceItem moves to another list; between
        /// those calls the maps are reused. Dictionary.Add throws on a duplicate key, so logins and
        /// group names (ignoring case) and IDs must be unique in what the providers return.
        /// </summary>
        internal void ResetUsersAndGroups()
        {
            this.targetUsers.Clear();
            this.targetGroups.Clear();
            this.sourceUsers.Clear();
            this.sourceGroups.Clear();

            // A null or empty list from the provider simply leaves the map empty.
            List<SharePointWSUser> targetUserList = this.targetDataProvider.GetSiteUsers();
            if (targetUserList != null && targetUserList.Count > 0)
            {
                foreach (SharePointWSUser u in targetUserList)
                {
                    this.targetUsers.Add(u.LoginName, u);
                }
            }

            List<SharePointWSGroup> targetGroupList = this.targetDataProvider.GetSiteGroups();
            if (targetGroupList != null && targetGroupList.Count > 0)
            {
                foreach (SharePointWSGroup g in targetGroupList)
                {
                    this.targetGroups.Add(g.Name, g);
                }
            }

            ICollection<SharePointUserInformation> sourceUserList;
            // Source principals are read for sourceSiteID only, so this must run after
            // ProcessSourceObject or a Reset* call has set that field.
            this.sourceDataProvider.GetAllUserInformation(sourceSiteID, out sourceUserList);
            if (sourceUserList != null && sourceUserList.Count > 0)
            {
                foreach (SharePointUserInformation u in sourceUserList)
                {
                    this.sourceUsers.Add(u.Id, u);
                }
            }

            ICollection<SharePointGroupInformation> sourceGroupList;
            this.sourceDataProvider.GetAllGroupInformation(sourceSiteID, out sourceGroupList);
            if (sourceGroupList != null && sourceGroupList.Count > 0)
            {
                foreach (SharePointGroupInformation g in sourceGroupList)
                {
                    this.sourceGroups.Add(g.ID, g);
                }
            }
        }

        /// <summary>
        /// Each factory passes this instance to the child manager it creates. That is how the
        /// children share providers, principal maps, caches and copy status.
        /// </summary>
        internal SiteCopyManager GetSiteCopyManager(SharePointSite sourceSite, SharePointWSSite targetSite, string targetDirName, string targetLeafName, string targetDisplayName)
        {
            SiteCopyManager retSiteCopyManager = new SiteCopyManager(this, sourceSite, targetSite, targetDirName, targetLeafName, targetDisplayName);
            return retSiteCopyManager;
        }

        internal ListCopyManager GetListCopyManager(SharePointList sourceList, string targetDirName, string targetWebRelativePath, SharePointWSSite targetSite)
        {
            ListCopyManager retListCopyManager = new ListCopyManager(this, sourceList, targetDirName, targetWebRelativePath, targetSite);
            return retListCopyManager;
        }

        internal FolderCopyManager GetFolderCopyManager(SharePointFolder sourceFolder, string targetDirName, string targetWebRelativePath, PowerControlsObjectType targetObjectType)
        {
            FolderCopyManager retFolderCopyManager =  new FolderCopyManager(this, sourceFolder, targetDirName, targetWebRelativePath, targetObjectType);
            return retFolderCopyManager;
        }

        internal ItemCopyManager GetItemCopyManager(SharePointItem sourceItem, string targetDirName, string targetWebRelativePath, PowerControlsObjectType targetObjectType)
        {
            ItemCopyManager retItemCopyManager =  new ItemCopyManager(this, sourceItem, targetDirName, targetWebRelativePath, targetObjectType);
            return retItemCopyManager;
        }
        /// <summary>
        /// Takes the source version, original object type and product/UI versions from whichever
        /// concrete type the object is, then delegates to the matching Reset* method. Folders are
        /// handled inline: they set the same fields ResetSourceList would, except the list
        /// template. Site sources also record the slash-prefixed path and leaf name used by
        /// OriginalSourceSitePath and OriginalNewTargetSiteDirLeafName.
        /// </summary>
        private void ProcessSourceObject(IPowerControlsObject sourceObject)
        {
            string methodName = "MasterCopyManager.ProcessSourceObject";
            Logger.MethodStart(methodName);
            try
            {
                SharePointSite ssite = sourceObject as SharePointSite;
                SharePointList slist = sourceObject as SharePointList;
                SharePointFolder sfolder = sourceObject as SharePointFolder;
                SharePointItem sitem = sourceObject as SharePointItem;


                if (ssite != null)
                {
                    this.sourceSharePointVersion = ssite.SharePointVersion;
                    originalSourceSitePath = SharePointStaticFunctions.PrependSlash(ssite.FullDirName);
                    originalSourceSiteName = ssite.LeafName;
                    originalSourceObjectType = PowerControlsObjectType.Site;
                    this.sourceSiteProductVersion = ssite.ProductVersion;
                    this.sourceSiteWebUiVersion = ssite.WebUIVersion;
                    ResetSourceSite(ssite);
                }
                else if (slist != null)
                {
                    this.sourceSharePointVersion = slist.SharePointVersion;
                    originalSourceObjectType = PowerControlsObjectType.List;
                    this.sourceSiteProductVersion = slist.ProductVersion;
                    this.sourceSiteWebUiVersion = slist.WebUIVersion;
                    ResetSourceList(slist);
                }
                else if (sfolder != null)
                {
                    this.sourceSharePointVersion = sfolder.SharePointVersion;
                    originalSourceObjectType = PowerControlsObjectType.Folder;
                    sourceSiteID = sfolder.SiteId;
                    sourceWebID = sfolder.WebId;
                    sourceSiteWebTemplate = sfolder.SiteWebTemplate;
                    sourceDataProvider = sfolder.GetCopyProvider();
                    this.sourceSiteProductVersion = sfolder.ProductVersion;
                    this.sourceSiteWebUiVersion = sfolder.WebUIVersion;
                    // sourceListInfo is built with the target provider, which ProcessTargetObject
                    // set earlier in the constructor.
                    sourceListInfo = new SourceListInfo(sfolder.ListId, sourceDataProvider, targetDataProvider, sfolder.SiteId, sfolder.WebId, sfolder.ListDirName, sfolder.ListServerTemplate, sfolder.SiteWebTemplate);
                }
                else if (sitem != null)
                {
                    this.sourceSharePointVersion = sitem.SharePointVersion;
                    originalSourceObjectType = PowerControlsObjectType.Item;
                    this.sourceSiteProductVersion = sitem.ProductVersion;
                    this.sourceSiteWebUiVersion = sitem.WebUIVersion;
                    ResetSourceItem(sitem);
                }
                else
                {
                    // Any other type, including null, is reported using its display name or the
                    // text "null".
                    SharePointStaticFunctions.LogAndThrow(methodName, string.Format("aourceObject not recognized: {0}",
                        sourceObject == null ? "null" : sourceObject.DisplayName), false);
                }

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Switching to a site source drops the list context, so OriginalSourceObjectType is no
        /// longer adjusted for hidden lists. It also reloads the source meeting workspace data for
        /// the new web. Users and groups are not reloaded here.
        /// </summary>
        internal void ResetSourceSite(SharePointSite sourceSite)
        {
            sourceSiteID = sourceSite.SiteId;
            sourceWebID = sourceSite.WebId;
            sourceSiteWebTemplate = sourceSite.WebTemplate;
            sourceDataProvider = sourceSite.GetCopyProvider();
            sourceListInfo = null;

            ResetSourceRecurringMeetingWorkspaceData();
        }

        /// <summary>
        /// Unlike ResetSourceSite and ResetSourceItem, this reloads neither meeting data nor users
        /// and groups. It also records the list's server template for SourceSiteListTemplate.
        /// </summary>
        internal void ResetSourceList(SharePointList sourceList)
        {
            sourceSiteID = sourceList.SiteId;
            sourceWebID = sourceList.WebId;
            sourceSiteWebTemplate = sourceList.SiteWebTemplate;
            sourceSiteListTemplate = sourceList.ListServerTemplate;
            sourceDataProvider = sourceList.GetCopyProvider();
            sourceListInfo = new SourceListInfo(sourceList.Id, sourceDataProvider, targetDataProvider, sourceSiteID, sourceList.WebId, sourceList.DirName, sourceList.ListServerTemplate, sourceList.SiteWebTemplate);
        }

        /// <summary>
        /// Called for each item by CopyItemsToTarget. An item from the list already loaded returns
        /// at once, keeping the current SourceListInfo and principal maps. An item from another
        /// list rebuilds the list info and reloads every user and group from both providers.
        /// </summary>
        internal void ResetSourceItem(SharePointItem sourceItem)
        {
            // For example, three items from one list cause at most one reload. Items that
            // alternate between two lists cause a reload at every switch.
            if (sourceListInfo != null && sourceListInfo.Id == sourceItem.ListId)
            {
                return;
            }
            sourceSiteID = sourceItem.SiteId;
            sourceWebID = sourceItem.WebId;
            sourceSiteWebTemplate = sourceItem.SiteWebTemplate;
            sourceDataProvider = sourceItem.GetCopyProvider();
            sourceListInfo = new SourceListInfo(sourceItem.ListId, sourceDataProvider, targetDataProvider, sourceItem.SiteId, sourceItem.WebId, sourceItem.ListDirName, sourceItem.ListServerTemplate, sourceItem.SiteWebTemplate);

            ResetUsersAndGroups();
        }

        /// <summary>
        /// If the cancel flag is set and nothing has been copied yet, this will return true.
        /// Note, that the flag may be set after something has already been sent to the service.
        /// We want to know if the user has cancelled and it was before anything has been sent.
        /// Callers should return immediately from that function if true is returned,
        /// Any package that has been built should NOT be sent to the service.
        /// </summary>
        internal bool CheckForCancelBeforeAnythingWasCopied(string func)
        {
            // Combines the cancel flag with sentPackageCount, which SendPackage raises only after
            // a successful send. Once one package has gone through, this returns false even when
            // the user has cancelled.
            return CheckForCancel(func) && this.sentPackageCount <= 0;
        }

        internal bool CheckForCancel(string func)
        {
            bool cancel = false;
            // Without async operation info, cancellation is never detected.
            if (asyncOperationInfo != null && asyncOperationInfo.Canceled)
            {
                Logger.Write(string.Format("{0} - User cancelled.", func), TraceLevel.Info);
                cancel = true;
            }

            return cancel;
        }

        /// <summary>
        /// Package has been processed, send through service.
        /// </summary>
        internal void SendPackage(IExportPackageBuilder builder)
        {
            string methodName = "MasterCopyManager.SendPackage";
            Logger.MethodStart(methodName);
            try
            {
                // A null builder returns at once. The finally block still logs the method end and
                // skips Cleanup.
                if (builder == null)
                {
                    return;
                }
                // Must run before SendToContentTransferService, so the package carries group
                // names, descriptions and owner IDs that match the target.
                ResolveGroupReferences(builder);

                Service.Types.ImportResult result = builder.SendToContentTransferService(this.targetDataProvider, this.copyOptions);
                // Warnings are always logged at Verbose level, whether or not they are also shown
                // in progress.
                foreach (Service.Types.ErrorInformation ei in result.Warnings)
                {
                    Logger.Write(string.Format("{0} - Warning from service: {1} Recommendation: {2}", methodName, ei.ErrorMessage, ei.Recommendation), TraceLevel.Verbose);
                }
                // One dictionary is shared by warnings, errors and fatal errors. The same object
                // ID with the same message therefore reaches progress only once per package.
                Dictionary<Guid, List<string>> errorsReported = new Dictionary<Guid, List<string>>();
                if (SharePointStaticFunctions.ShowWarningsInCopyProgress)
                {
                    ProcessErrorInformation(builder, result.Warnings, ref errorsReported);
                }
                ProcessErrorInformation(builder, result.Errors, ref errorsReported);
                ProcessErrorInformation(builder, result.FatalErrors, ref errorsReported);
                // Counted only after the service call and all error processing have succeeded. An
                // exception anywhere above leaves the count unchanged.
                this.sentPackageCount++;
            }
            catch (Exception e)
            {
                // If the user cancelled and no earlier package went through, progress receives the
                // UserCancelledOperationBeforeAnythingWasCopied status before the exception is
                // rethrown.
                if (CheckForCancelBeforeAnythingWasCopied(methodName))
                {
                    this.progressProvider.OnCopyUpdateProgress(string.Empty, string.Empty, Guid.Empty, PowerControlsObjectType.Undetermined, SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied);
                }
                // Every failure, including those from the service call or from error reporting,
                // leaves as a GenericError ProcessStatusException with InstanceAndDescendents
                // severity. The Copy*ToTarget callers catch this type and report it.
                throw new ProcessStatusException(SharePointProcessStatus.GenericError, ProcessStatusSeverity.InstanceAndDescendents, "Exception in MasterCopyManager.SendPackage: " + e.ToString(), null, new string[] { e.Message });
            }
            finally
            {
                Logger.MethodEnd(methodName);

                // Cleanup runs after both success and failure, so a builder must not be used again
                // after SendPackage.
                if (builder != null)
                {
                    builder.Cleanup();
                }
            }
        }

        /// <summary>
        /// Logs every entry at Error level, duplicates included, but reports to progress only the
        /// object-ID/message pairs not yet in errorsReported. Service object types map to local
        /// ones: File and ListItem become Item, Site becomes SiteCollection, Web becomes Site, and
        /// anything else stays Undetermined. The display name is the builder's manifest URL for the
        /// ID, or the ID itself when that URL is empty.
        /// </summary>
        private void ProcessErrorInformation(IExportPackageBuilder builder, List<Service.Types.ErrorInformation> errors, ref Dictionary<Guid, List<string>> errorsReported)
        {
            string methodName = "MasterCopyManager.ProcessErrorInformation";

            foreach (Service.Types.ErrorInformation ei in errors)
            {
                Logger.Write(string.Format("{0} - Error from service: {1} Recommendation: {2}", methodName, ei.ErrorMessage, ei.Recommendation), TraceLevel.Error);

                // Example: the errors (A, "x"), (A, "x"), (A, "y") produce two progress reports,
                // one for "x" and one for "y".
                if (!errorsReported.ContainsKey(ei.Id) || !errorsReported[ei.Id].Contains(ei.ErrorMessage))
                {
                    PowerControlsObjectType objectType = PowerControlsObjectType.Undetermined;
                    switch (ei.ObjectType)
                    {
                        case Service.Types.ObjectType.File:
                            objectType = PowerControlsObjectType.Item;
                            break;
                        case Service.Types.ObjectType.Folder:
                            objectType = PowerControlsObjectType.Folder;
                            break;
                        case Service.Types.ObjectType.List:
                            objectType = PowerControlsObjectType.List;
                            break;
                        case Service.Types.ObjectType.ListItem:
                            objectType = PowerControlsObjectType.Item;
                            break;
                        case Service.Types.ObjectType.Site:
                            objectType = PowerControlsObjectType.SiteCollection;
                            break;
                        case Service.Types.ObjectType.Web:
                            objectType = PowerControlsObjectType.Site;
                            break;
                    }

                    string objectName = builder.GetManifestObjectUrl(ei.Id);
                    if (String.IsNullOrEmpty(objectName))
                    {
                        objectName = ei.Id.ToString();
                    }
                    progressProvider.OnCopyUpdateProgress(objectName, String.Empty, ei.Id, objectType, SharePointProcessStatus.ServiceError, new string[] { ei.ErrorMessage });

                    if (!errorsReported.ContainsKey(ei.Id))
                    {
                        errorsReported.Add(ei.Id, new List<string>());
                    }
                    errorsReported[ei.Id].Add(ei.ErrorMessage);
                }
            }
        }
        /// <summary>
        /// Resolves a login to a source user ID through the source provider and adds that user. It
        /// returns null for an empty name or an unknown login. The returned value is always the
        /// source ID, even when the package takes the target user's details.
        /// </summary>
        internal int? AddUserToPackage(IExportPackageBuilder builder, string userName)
        {
            string methodName = "MasterCopyManager.AddUserToPackage";
            Logger.MethodStart(methodName);
            int? userId = null;
            try
            {
                if (!String.IsNullOrEmpty(userName))
                {
                    SharePointUserInformation sourceInfo = null;
                    sourceDataProvider.TryGetUserInformationByLogin(sourceSiteID, userName, out sourceInfo);
                    if (sourceInfo != null)
                    {
                        userId = sourceInfo.Id;
                        AddUserToPackage(builder, userId);
                    }
                }

                return userId;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds one source principal to the package at most once; the admin ID and IDs the builder
        /// already holds are skipped. If a target user has the same login, the package keeps the
        /// source ID but takes the target's SID, name, login, email, flags and domain-group status.
        /// Otherwise the source's own details are used: SystemId is Base64-encoded, and Deleted
        /// &gt; 0 marks the user as deleted. An ID missing from sourceUsers is only logged.
        /// </summary>
        internal void AddUserToPackage(IExportPackageBuilder builder, int? userId)
        {
            string methodName = "MasterCopyManager.AddUserToPackage";
            Logger.MethodStart(methodName);
            try
            {
                if (!userId.HasValue)
                {
                    return;
                }
                if (userId.Value == SharePointConstants.ADMIN_USER_ID)
                {
                    return;
                }
                if (builder.UserAdded(userId.Value))
                {
                    return;
                }

                SharePointUserInformation sourceUserInfo;
                if (this.sourceUsers.TryGetValue(userId.Value, out sourceUserInfo))
                {
                    // The match is by login, ignoring case, because targetUsers uses a
                    // case-insensitive comparer.
                    if (this.targetUsers.ContainsKey(sourceUserInfo.Login))
                    {
                        SharePointWSUser targetUserInfo = this.targetUsers[sourceUserInfo.Login];
                        builder.AddUser(targetUserInfo.Sid, sourceUserInfo.Id, targetUserInfo.Name, targetUserInfo.LoginName, targetUserInfo.Email, targetUserInfo.Flags, targetUserInfo.IsDomainGroup, false, null);
                    }
                    else
                    {
                        builder.AddUser(Convert.ToBase64String(sourceUserInfo.SystemId), sourceUserInfo.Id, sourceUserInfo.Title, sourceUserInfo.Login, sourceUserInfo.Email, sourceUserInfo.Flags, sourceUserInfo.DomainGroup, sourceUserInfo.Deleted > 0, sourceUserInfo.MobilePhone);
                    }
                }
                else
                {
                    Logger.Write(string.Format("{0} - Unable to locate user info for {1}", methodName, userId.Value), TraceLevel.Error);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        internal void AddGroupToPackage(IExportPackageBuilder builder, DataRow groupsRow)
        {
            string methodName = "MasterCopyManager.AddGroupToPackage";
            Logger.MethodStart(methodName);
            try
            {
                // Each column is converted with DbConvert. A column missing from the row makes the
                // DataRow indexer throw.
                AddGroupToPackage(builder, DbConvert.To<int>(groupsRow["ID"]), DbConvert.To<string>(groupsRow["Title"]), DbConvert.To<string>(groupsRow["Description"]), DbConvert.To<int>(groupsRow["Owner"]), DbConvert.To<bool>(groupsRow["OwnerIsUser"]), DbConvert.To<string>(groupsRow["RequestEmail"]), DbConvert.To<int>(groupsRow["Flags"]));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a group, then its owner. A user owner goes through AddUserToPackage. A group owner
        /// is added by recursion when sourceGroups knows it, and is skipped otherwise. The
        /// GroupAdded check at entry ends the recursion when an owner chain comes back to a group
        /// already passed to the builder.
        /// </summary>
        internal void AddGroupToPackage(IExportPackageBuilder builder, int id, string title, string description, int ownerId, bool ownerIsUser, string requestToJoinLeaveEmail, int flags)
        {
            string methodName = "MasterCopyManager.AddGroupToPackage";
            Logger.MethodStart(methodName);
            try
            {
                if (builder.GroupAdded(id))
                {
                    return;
                }
                builder.AddOrUpdateGroup(id, title, description, ownerId, ownerIsUser, requestToJoinLeaveEmail, flags);
                // Groups owned by admin or by themselves need no owner added. The id != ownerId
                // test also stops a self-owned group from recursing into itself.
                if ((ownerId != SharePointConstants.ADMIN_USER_ID) && (id != ownerId))
                {
                    if (ownerIsUser)
                    {
                        AddUserToPackage(builder, ownerId);
                    }
                    else
                    {
                        if (sourceGroups.ContainsKey(ownerId))
                        {
                            SharePointGroupInformation groupInfo = sourceGroups[ownerId];
                            AddGroupToPackage(builder, groupInfo.ID, groupInfo.Title, groupInfo.Description, groupInfo.Owner, groupInfo.OwnerIsUser, groupInfo.RequestEmail, groupInfo.Flags);
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Runs on every package before it is sent. First pass: each package group that is a known
        /// source group, and whose title exists on the target, is rewritten with the target group's
        /// name, description and owner, and the target ID is mapped to the package ID. Owners that
        /// are other groups are queued in groupsToUpdateList. Second pass: each queued owner is
        /// turned into a package ID, adding target-only owner groups under new IDs, until a full
        /// pass adds nothing.
        /// </summary>
        internal void ResolveGroupReferences(IExportPackageBuilder builder)
        {
            string methodName = "MasterCopyManager.ResolveGroupReferences";
            Logger.MethodStart(methodName);
            try
            {
                Dictionary<int, int> targetPrincipalIdMap = new Dictionary<int, int>();  // Map target group ids to source ids or new ids
                Dictionary<int, int> groupsToUpdateList = new Dictionary<int, int>();  // Map group id in target to package to group owner id or target user id

                // Groups missing from sourceGroups, or whose title has no target group, are left
                // exactly as the package holds them.
                foreach (int gid in builder.GetGroupIds())
                {
                    if (sourceGroups.ContainsKey(gid))
                    {
                        SharePointGroupInformation sourceGroupInfo = sourceGroups[gid];
                        if (targetGroups.ContainsKey(sourceGroupInfo.Title))
                        {
                            SharePointWSGroup targetGroupInfo = targetGroups[sourceGroupInfo.Title];
                            // A user owner other than admin is brought into the package under a
                            // package ID. An admin owner stays admin.
                            int ownerId = SharePointConstants.ADMIN_USER_ID;
                            if (targetGroupInfo.OwnerIsUser)
                            {
                                if (targetGroupInfo.OwnerID != SharePointConstants.ADMIN_USER_ID)
                                {
                                    ownerId = AddTargetUserToPackage(builder, targetPrincipalIdMap, targetGroupInfo.OwnerID);
                                }
                            }
                            else
                            {
                                // If group has different id than owner, id will need to be fixed up.
                                if (targetGroupInfo.ID != targetGroupInfo.OwnerID)
                                {
                                    // For now this is the target's owner ID. The second pass
                                    // overwrites it with the owner's package ID.
                                    ownerId = targetGroupInfo.OwnerID;
                                    groupsToUpdateList.Add(gid, targetGroupInfo.OwnerID);
                                }
                                else
                                {
                                    // A self-owned target group stays self-owned under its package
                                    // ID.
                                    ownerId = gid;
                                }
                            }
                            builder.AddOrUpdateGroup(gid, targetGroupInfo.Name, targetGroupInfo.Description, ownerId, targetGroupInfo.OwnerIsUser, null, 0);
                            // Records the target-to-package pairing, so the second pass and
                            // AddTargetUserToPackage resolve this target group to gid.
                            targetPrincipalIdMap.Add(targetGroupInfo.ID, gid);
                        }
                    }
                }
                // Worked example: package group 7 matches target group 12, which is owned by
                // target group 15, and the package has no group 15. Pass 1 maps 12→7 and queues
                // {7: 15}. In the loop, 15 is unmapped, so it receives the first free ID, say 9,
                // is added as group 9, is mapped 15→9 and is queued with its own owner, and the
                // loop restarts. On the next pass, 7's owner becomes 9 through the map, and 9's
                // owner is resolved the same way.
                bool update = true;
                while (update)
                {
                    update = false;
                    foreach (int targetGroupId in groupsToUpdateList.Keys)
                    {
                        int ownerIdTarget = groupsToUpdateList[targetGroupId];
                        int updatedOwnerId = -1;
                        if (targetPrincipalIdMap.ContainsKey(ownerIdTarget))
                        {
                            updatedOwnerId = targetPrincipalIdMap[ownerIdTarget];
                        }
                        else
                        {
                            // An owner group that is not mapped yet is looked up among the target
                            // groups by ID, then by name in the package. An owner already present
                            // under a package ID is reused.
                            SharePointWSGroup groupInfo = GetTargetGroupById(ownerIdTarget);
                            if (groupInfo != null)
                            {
                                int groupId = builder.GetGroupId(groupInfo.Name);
                                if (groupId >= 0)
                                {
                                    updatedOwnerId = groupId;
                                }
                                else
                                {
                                    //create the group in the source site and add to the map.
                                    int newId = GetNewIdForTargetPrincipalId(targetPrincipalIdMap);
                                    // The new ID is the lowest positive number not used by source
                                    // users, source groups or earlier new IDs. Mapping it straight
                                    // away stops the next GetNewIdForTargetPrincipalId call from
                                    // returning it again.
                                    targetPrincipalIdMap.Add(groupInfo.ID, newId);
                                    int ownerId = SharePointConstants.ADMIN_USER_ID;
                                    if (groupInfo.OwnerIsUser)
                                    {
                                        if (groupInfo.OwnerID != SharePointConstants.ADMIN_USER_ID)
                                        {
                                            ownerId = AddTargetUserToPackage(builder, targetPrincipalIdMap, groupInfo.OwnerID);
                                        }
                                    }
                                    else
                                    {
                                        // If group has different id than owner, id will need to be fixed up.
                                        if (groupInfo.ID != groupInfo.OwnerID)
                                        {
                                            // This is a target group ID for now. The entry queued
                                            // below makes a later pass overwrite it with a package
                                            // ID.
                                            ownerId = groupInfo.OwnerID;                                            
                                        }
                                        else
                                        {
                                            ownerId = targetGroupId;
                                        }
                                    }
                                    builder.AddOrUpdateGroup(newId, groupInfo.Name, groupInfo.Description, ownerId, groupInfo.OwnerIsUser, null, 0);

                                    // Add new id to continue looking for owner ids
                                    groupsToUpdateList.Add(newId, groupInfo.OwnerID);
                                    // Adding to groupsToUpdateList while enumerating its keys
                                    // would invalidate the enumerator. The pass therefore breaks
                                    // and the while loop starts a new one, in which entries
                                    // already handled are simply resolved again.
                                    update = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Owner isn't in target so set owner id to admin.
                                updatedOwnerId = SharePointConstants.ADMIN_USER_ID;
                            }
                        }

                        // Writes the resolved owner. Every branch that reaches this point has set
                        // updatedOwnerId, and an owner that is neither mapped nor found on the
                        // target becomes admin.
                        if (!(update))
                        {
                            // Update owner id which will cause the loop to continue.
                            builder.UpdateGroupOwnerId(targetGroupId, updatedOwnerId);
                        }
                        
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Rebases a source path onto a target base by replacing the leading baseSourceDirName,
        /// compared without case, with baseTargetDirName. Example: full "/sites/a/Docs/f1/f2", base
        /// "/sites/a/Docs", target base "/t/Lib": the remainder "/f1/f2" is trimmed to "f1/f2" and
        /// combined onto "/t/Lib". A path equal to the base returns the target base. A path outside
        /// the base throws InvalidOperationException.
        /// </summary>
        internal static string GetTargetSubFolderDirPath(string fullSourceDirName, string baseSourceDirName, string baseTargetDirName)
        {
            string methodName = "MasterCopyManager::GetTargetSubFolderDirPath";
            Logger.MethodStart(methodName);

            try
            {
                if (!fullSourceDirName.StartsWith(baseSourceDirName, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new InvalidOperationException(string.Format("The fullSourceDirName {0} must start with the baseSourceDirName {1}", fullSourceDirName, baseSourceDirName));
                }

                string retVal = baseTargetDirName;
                string subDir = fullSourceDirName.Substring(baseSourceDirName.Length);
                // Trimming both ends removes the joining slash and any trailing slash, so "/f1/"
                // becomes "f1".
                subDir = subDir.Trim('/');

                if (!String.IsNullOrEmpty(subDir))
                {
                    retVal = SharePointStaticFunctions.CombineSharePointPaths(retVal, subDir);
                }
                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Converts a link found in source content to its target form. The input comes back
        /// unchanged whenever it cannot be converted: a string that is neither an absolute nor a
        /// relative URI, an absolute URI with a scheme other than HTTP(S), a path not starting with
        /// "/" when the source base is "/", or a path outside baseSourceDirName. For HTTP(S) URLs
        /// the scheme and host are dropped, and only the path and query are rebased.
        /// </summary>
        internal static string ConvertSourcePathToTargetPath(string sourcePath, string baseSourceDirName, string baseTargetDirName)
        {
            string methodName = "MasterCopyManager::ConvertSourcePathToTargetPath";
            Logger.MethodStart(methodName, new Object [] { sourcePath, baseSourceDirName, baseTargetDirName} );
            
            string retVal = string.Empty;

            try
            {
                Uri uri = null;

                if (!Uri.TryCreate(sourcePath, UriKind.Absolute, out uri))
                {
                    if (!Uri.TryCreate(sourcePath, UriKind.Relative, out uri))
                    {
                        Logger.Write(string.Format("{0} - The Url is invalid. {1}", methodName, sourcePath), TraceLevel.Error);
                        retVal = sourcePath;
                        return retVal;
                    }
                }

                string urlToCheck = string.Empty;
                if (uri.IsAbsoluteUri)
                {
                    if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    {
                        Logger.Write(string.Format("{0} - Attempting to convert Url with '{1}' scheme. {2}", methodName, uri.Scheme, sourcePath), TraceLevel.Verbose);
                        urlToCheck = uri.PathAndQuery;
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Cannot convert Url with '{1}' scheme. {2}", methodName, uri.Scheme, sourcePath), TraceLevel.Warning);
                        retVal = sourcePath;
                        return retVal;
                    }
                }
                else
                {
                    // A relative URI is used as written, then given a leading slash, so
                    // "sites/a/x" is treated as "/sites/a/x".
                    urlToCheck = uri.ToString();
                }

                urlToCheck = SharePointStaticFunctions.PrependSlash(urlToCheck);

                // After PrependSlash every path starts with the root base "/". Without this test,
                // a page-relative link such as "x.aspx" would be rebased; such links and absolute
                // URLs are returned as given.
                if (!sourcePath.StartsWith("/") && String.Equals(baseSourceDirName, "/", StringComparison.InvariantCultureIgnoreCase))
                {
                    retVal = sourcePath;
                    return retVal;
                }

                if (!urlToCheck.StartsWith(baseSourceDirName, StringComparison.InvariantCultureIgnoreCase))
                {
                    Logger.Write(string.Format("{0} - Url points outside of the hierarchcy. {1}", methodName, sourcePath), TraceLevel.Warning);
                    retVal = sourcePath;
                    return retVal;
                }

                retVal = MasterCopyManager.GetTargetSubFolderDirPath(urlToCheck, baseSourceDirName, baseTargetDirName);

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName, retVal);
            }
        }

        /// <summary>
        /// Only Folder and Item change: inside a hidden list they become HiddenFolder and
        /// HiddenItem. Every other type, and any type in a visible list, is returned as given.
        /// </summary>
        internal static PowerControlsObjectType CheckForHiddenType(PowerControlsObjectType inputType, ListFlags.Flag parentListFlags)
        {
            PowerControlsObjectType retVal = inputType;
            if (inputType == PowerControlsObjectType.Folder || inputType == PowerControlsObjectType.Item)
            {
                if (ListFlags.HiddenList(parentListFlags))
                {
                    if (inputType == PowerControlsObjectType.Folder)
                    {
                        retVal = PowerControlsObjectType.HiddenFolder;
                    }
                    else if (inputType == PowerControlsObjectType.Item)
                    {
                        retVal = PowerControlsObjectType.HiddenItem;
                    }
                }
            }
            return retVal;
        }

        #region Set Target Data Provider and related data
        /// <summary>
        /// Asks the target once for its TargetInformation. The version is obtained by casting the
        /// reported major version number to SharePointVersion, which relies on the enum's values
        /// matching those numbers.
        /// </summary>
        private void SetupTargetDataProvider(ISharePointWSDataProvider targetDataProvider)
        {
            this.targetDataProvider = targetDataProvider;
            this.targetInformation = this.targetDataProvider.TargetInformation();
            this.targetSharePointVersion = (SharePointVersion)this.targetInformation.SharePointVersion.Major;
        }

        #endregion

        #region Reset Target Provider
        /// <summary>
        /// Switching the target provider reloads users and groups, so packages are matched against
        /// the new target. Meeting data and targetListInfo are not refreshed here.
        /// </summary>
        internal void ResetTargetDataProvider(ISharePointWSDataProvider targetDataProvider)
        {
            SetupTargetDataProvider(targetDataProvider);
            ResetUsersAndGroups();
        }

        /// <summary>
        /// Web template id 2 is treated as a meeting workspace; it counts as recurring only when
        /// the provider returns at least one meeting instance. Any other template gives OtherSite
        /// with null instance folders.
        /// </summary>
        internal void ResetTargetRecurringMeetingWorkspaceData()
        {
            //called when target web service changes or initially to get target meeting data
            MeetingWorkspaceType workspaceType = MeetingWorkspaceType.OtherSite;
            this.targetMeetingInstanceFolders = null;

            if (this.targetInformation.WebTemplateId == 2)
            {
                workspaceType = MeetingWorkspaceType.MeetingWorkspace;
                if (this.targetDataProvider != null)
                {
                    // Count is read directly, so GetMeetingInstances must return a collection
                    // rather than null.
                    this.targetMeetingInstanceFolders = this.targetDataProvider.GetMeetingInstances();
                    if (this.targetMeetingInstanceFolders.Count > 0)
                    {
                        workspaceType = MeetingWorkspaceType.MeetingWorkspaceWithRecurrence;
                    }
                }
            }
            this.targetWorkspaceType = workspaceType;
        }
        #endregion

        #region Source Recurring Meeting Information
        /// <summary>
        /// Reads only the first meeting workspace list row for the current source web. Its tp_ID
        /// selects the instance query, and GetMeetingWorkspaceTypeAndInstances then sets the type
        /// and the instance folders. With no provider, or no such list, the source stays OtherSite
        /// with no instances.
        /// </summary>
        private void ResetSourceRecurringMeetingWorkspaceData()
        {
            //called when source data provider changes or initially to get source meeting data

            this.sourceWorkspaceType = MeetingWorkspaceType.OtherSite;
            this.sourceMeetingInstanceFolders = null;
            this.recurringMeetingInfo = null;

            if (this.sourceDataProvider != null)
            {
                using (IDataReader GetMeetingWorkspaceListReader = this.sourceDataProvider.GetMeetingWorkspaceList(this.sourceSiteID, this.sourceWebID))
                {
                    if (GetMeetingWorkspaceListReader.Read())
                    {
                        Guid listId = DbConvert.To<Guid>(GetMeetingWorkspaceListReader["tp_ID"]);
                        using (IDataReader GetMeetingInstancesForMeetingWorkspaceListReader = this.SourceDataProvider.GetMeetingInstancesForMeetingWorkspaceList(sourceSiteID, listId))
                        {
                            // Passing true collects every instance ID into
                            // sourceMeetingInstanceFolders.
                            this.sourceWorkspaceType = GetMeetingWorkspaceTypeAndInstances(GetMeetingInstancesForMeetingWorkspaceListReader, true);
                        }
                    }
                }
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Returns true only for the library templates listed below. Every other template,
        /// including generic lists, gives false.
        /// </summary>
        internal static bool ListTypeRequiresInstanceFolders(SharePointListServerTemplate serverTemplate)
        {
            string methodName = "MasterCopyManager::ListTypeRequiresInstanceFolders";
            Logger.MethodStart(methodName);
            bool ret = false;

            switch (serverTemplate)
            {
                case SharePointListServerTemplate.DocumentLibrary: //this could be revised to not include a user library if it becomes a problem.
                case SharePointListServerTemplate.PictureLibrary: 
                case SharePointListServerTemplate.XMLForm: // master pages have the XMLForm type.
                case SharePointListServerTemplate.DataConnectionLibrary:
                case SharePointListServerTemplate.ReportLibrary:
                case SharePointListServerTemplate.SlideLibrary:
                case SharePointListServerTemplate.HomePageLibrary: // layouts pages have the HomePageLibrary type.
                    ret = true;
                    break;
            }
            Logger.MethodEnd(methodName);
            return ret;
        }

        /// <summary>
        /// Decides whether a source content type can go into the target list. A target list without
        /// content types accepts it only when both lists have the same server template. Otherwise
        /// some target content type must equal the source base ID or the item's own ID byte for
        /// byte. When checkAgainstTargetBaseType is set, it is also enough for
        /// ContainsContentTypeId to report the target ID as containing the base ID. Both
        /// targetListInfo and sourceListInfo must be set.
        /// </summary>
        internal bool ContentTypeAllowedInTarget(ContentTypeIdInfo contentTypeIdInfo, bool checkAgainstTargetBaseType = false)
        {
            string methodName = "MasterCopyManager.ContentTypeAllowedInTarget";
            Logger.MethodStart(methodName);
            bool retVal = false;
            try
            {
                if (targetListInfo.ContentTypes == null || targetListInfo.ContentTypes.Count == 0)
                {
                    //if there are no contenttypes in the list and the sourcelist and target list are the same template type go ahead and copy it
                    if (sourceListInfo.ServerTemplate == targetListInfo.ServerTemplate)
                    {
                        retVal = true;
                    }
                    return retVal;
                }

                //    first ensure that the base content type id is supported
                byte[] baseContentTypeId = contentTypeIdInfo.BaseContentTypeId;
                byte[] contentTypeId = contentTypeIdInfo.ContentTypeId;


                // The scan stops at the first matching target content type. The dictionary keys
                // are not consulted.
                foreach (KeyValuePair<string, ContentTypeIdInfo> kvpItem in targetListInfo.ContentTypes)
                {
                    byte[] targetId = kvpItem.Value.ContentTypeId;
                    if (targetId.SequenceEqual(baseContentTypeId) ||
                        targetId.SequenceEqual(contentTypeId) ||
                        (checkAgainstTargetBaseType && SharePointStaticFunctions.ContainsContentTypeId(targetId, baseContentTypeId)))
                    {
                        retVal = true;
                        break;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the list's folder path relative to its web by cutting the web URL's length off
        /// the front. For example, web "/sites/a" and list DirName "/sites/a/Lists/Tasks" give
        /// "/Lists/Tasks". The list's DirName must therefore begin with its web URL.
        /// </summary>
        internal string GetListsHiddenParentFolder(SharePointList sourceList)
        {
            string methodName = "MasterCopyManager.GetListsHiddenParentFolder";
            Logger.MethodStart(methodName);
            try
            {
                string webUrl = GetSourceWebUrl(sourceList.SiteId, sourceList.WebId);
                string parentListDir = SharePointStaticFunctions.PrependSlash(sourceList.DirName);

                string retVal = parentListDir.Substring(webUrl.Length);

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Both limits are exclusive: a DirName of exactly AllDocs.DIR_NAME_MAX_CHARS characters
        /// already fails. Either failure throws a DirNameLeafNameTooLong ProcessStatusException
        /// with InstanceAndDescendents severity.
        /// </summary>
        internal static void CheckPathLength(string dirName, string dirLeafName)
        {
            if (dirName.Length >= AllDocs.DIR_NAME_MAX_CHARS)
            {
                throw new ProcessStatusException(SharePointProcessStatus.DirNameLeafNameTooLong, ProcessStatusSeverity.InstanceAndDescendents,
                string.Format("Failed to copy to target '{0}'.  Target DirName exceeds {1} characters.", dirName, AllDocs.DIR_NAME_MAX_CHARS));
            }

            if (dirLeafName.Length >= SharePointStaticFunctions.SHARE_POINT_MAX_PATH)
            {
                throw new ProcessStatusException(SharePointProcessStatus.DirNameLeafNameTooLong, ProcessStatusSeverity.InstanceAndDescendents,
                string.Format("Failed to copy to target '{0}'.  DirName/LeafName combination exceeds {1} characters.", dirLeafName, SharePointStaticFunctions.SHARE_POINT_MAX_PATH));
            }
        }

        #endregion

        #region Copy from source to target
        /// <summary>
        /// For a site to a site or site collection
        /// </summary>
        internal void CopySiteToTarget(SharePointSite sourceSite, IPowerControlsObject targetObject)
        {
            // Chooses the target site and leaf name, builds one package for the whole site through
            // SiteCopyManager, and sends it unless the copy is cancelled. A ProcessStatusException
            // raised anywhere, including in SendPackage, is reported to progress for the source
            // site instead of propagating.
            string methodName = "MasterCopyManager.CopySiteToTarget";
            Logger.MethodStart(methodName);
            try
            {
                if (sourceSite == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a aite but the source is null.", false);
                }

                if (targetObject == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a site but the target is null.", false);
                }

                string targetLeafName = string.Empty;
                SharePointWSSite targetSite = null;
                // A site-collection target must expose exactly one top-level site. The copy goes
                // into that site itself, so the leaf name is empty.
                SharePointWSDataStore targetDataStore = targetObject as SharePointWSDataStore;
                if (targetDataStore != null)
                {
                    ReadOnlyCollection<IPowerControlsObject> children = targetDataStore.GetChildren(PowerControlsObjectTypes.Site);
                    if (children.Count != 1)
                    {
                        SharePointStaticFunctions.LogAndThrow(methodName, string.Format("Top-level site count is invalid ({0}) for site collection copy.", children.Count), false);
                    }
                    targetSite = children[0] as SharePointWSSite;
                    targetLeafName = string.Empty;
                    // An existing collection keeps AlreadyExisted. Otherwise BeingCopied makes
                    // PathExistsOnTarget answer true for every path without asking the target.
                    if (SiteCollectionCopyStatus != SiteCollectionCopyStatusEnum.AlreadyExisted)
                    {
                        siteCollectionCopyStatus = SiteCollectionCopyStatusEnum.BeingCopied;
                    }
                }
                else
                {
                    
                    targetSite = targetObject as SharePointWSSite;
                    if (targetSite != null)
                    {
                        // A missing target site is reported as TargetLocationDoesNotExist, and
                        // nothing is copied.
                        if (!targetSite.Exists)
                        {
                            progressProvider.OnCopyUpdateProgress(sourceSite.FullDirName, sourceSite.DisplayName, sourceSite.WebId, this.OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetSite.DirName });
                            return;
                        }
                        // A source with an empty leaf name takes the custom leaf name from the
                        // options when one was given. Otherwise the source leaf name is used, even
                        // when it is empty.
                        if (string.IsNullOrEmpty(sourceSite.LeafName) && !string.IsNullOrEmpty(customLeafNameForSite))
                        {
                            targetLeafName = customLeafNameForSite;
                        }
                        else
                        {
                            targetLeafName = sourceSite.LeafName;
                        }
                    }
                    else
                    {
                        SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a site but the target is not a SharePointWSSite or SharePointWSDataStore.", false);
                    }
                }

                // The site manager is disposed after sending. A cancelled copy still builds the
                // package but never sends it.
                using (SiteCopyManager siteCopyManager = GetSiteCopyManager(sourceSite, targetSite, targetSite.AbsolutePath, targetLeafName, targetSite.DisplayName))
                {
                    siteCopyManager.CopySite();
                    if (!CheckForCancel(methodName))
                    {
                        SendPackage(siteCopyManager.Builder);
                    }
                }
            }
            catch (ProcessStatusException pse)
            {
                progressProvider.OnCopyUpdateProgress(sourceSite.FullDirName, sourceSite.DisplayName, sourceSite.WebId, sourceSite.ObjectType, pse.Status, pse.MessageInserts, pse.AdditionalMessages);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copy a source list to a target list
        /// </summary>
        /// <param name="sourceList"></param>
        internal void CopyListToTarget(SharePointList sourceList, IPowerControlsObject targetObject)
        {
            string methodName = "MasterCopyManager.CopyListToTarget";
            Logger.MethodStart(methodName);
            try
            {
                if (sourceList == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a list but the source is null.", false);
                }
                SharePointWSSite targetSite = targetObject as SharePointWSSite;
                if (targetSite == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a list but the target is not a SharePointWSSite.", false);
                }
                // The list is copied under the target site's DirName combined with its LeafName,
                // with an empty web-relative path. Only a site target is accepted.
                string targetDirName = SharePointStaticFunctions.CombineSharePointPaths(targetSite.DirName, targetSite.LeafName);
                string targetWebRelativePath = string.Empty;
                if (!targetSite.Exists)
                {
                    progressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.LeafName, sourceList.Id, OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetDirName });
                    return;
                }
                using (ListCopyManager listCopyManager = GetListCopyManager(sourceList, targetDirName, targetWebRelativePath, targetSite))
                {
                    listCopyManager.CopyList();
                    // Cancellation only skips sending: the package built by CopyList is not sent.
                    if (!CheckForCancel(methodName))
                    {
                        SendPackage(listCopyManager.Builder);
                    }
                }
            }
            catch (ProcessStatusException pse)
            {
                progressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.DisplayName, sourceList.Id, sourceList.ObjectType, pse.Status, pse.MessageInserts, pse.AdditionalMessages);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copy folder to site/list/folder
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="targetObject"></param>
        internal void CopyFolderToTarget(SharePointFolder sourceFolder, IPowerControlsObject targetObject)
        {
            string methodName = "MasterCopyManager.CopyFolderToTarget";
            Logger.MethodStart(methodName);
            try
            {
                if (targetObject == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a folder but the target is null.", false);
                }
                string targetDirName = string.Empty; //absolute dirname for creating the folder
                string targetWebRelativePath = string.Empty; //WebRelative for manager to query
                PowerControlsObjectType targetType = PowerControlsObjectType.Undetermined;
                

                // A list or folder target supplies its absolute path and its folder path relative
                // to the web. A missing target is reported as TargetLocationDoesNotExist using the
                // source folder's names, and nothing is copied.
                SharePointWSFolder targetFolder = targetObject as SharePointWSFolder;
                SharePointWSList targetList = targetObject as SharePointWSList;
                if (targetList != null)
                {
                    targetDirName = targetList.AbsolutePath;
                    targetWebRelativePath = targetList.RelativeFolderPath;
                    targetType = PowerControlsObjectType.List;
                    if (!targetList.Exists)
                    {
                        progressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id, OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetDirName });
                        return;
                    }
                }
                else if (targetFolder != null)
                {
                    targetDirName = targetFolder.AbsolutePath;
                    targetWebRelativePath = targetFolder.RelativeFolderPath;
                    targetType = PowerControlsObjectType.Folder;
                    if (!targetFolder.Exists)
                    {
                        progressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id, OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetDirName });
                        return;
                    }
                }
                else
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy a folder but the target is not a SharePointWSFolder or SharePointWSList.", false);
                }

                // The target type tells FolderCopyManager whether its parent is a list or a
                // folder.
                FolderCopyManager folderCopyManager = GetFolderCopyManager(sourceFolder, targetDirName, targetWebRelativePath, targetType);
                folderCopyManager.CopyFolder();
                if (!CheckForCancel(methodName))
                {
                    SendPackage(folderCopyManager.Builder);
                }
            }
            catch (ProcessStatusException pse)
            {
                progressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.Id, sourceFolder.ObjectType, pse.Status, pse.MessageInserts, pse.AdditionalMessages);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies items one at a time, each in its own package. The target checks mirror
        /// CopyFolderToTarget, and a missing target is reported once, using the first item. A send
        /// failure for one item is reported and the loop moves on. The loop stops when an item's
        /// manager reports Abort or AllInstances severity, or when cancellation is seen after an
        /// item.
        /// </summary>
        internal void CopyItemsToTarget(List<SharePointItem> sourceItems, IPowerControlsObject targetObject)
        {
            string methodName = "MasterCopyManager.CopyItemsToTarget";
            Logger.MethodStart(methodName);
            try
            {
                if (sourceItems == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy items but the source is null.", false);
                }
                if (sourceItems.Count == 0)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy items but there are no items in the source.", false);
                }
                if (targetObject == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy items but the target is null.", false);
                }

                string targetDirName = string.Empty;  //abosolute dirname for creating the folder
                string targetWebRelativePath = string.Empty;  //WebRelative for manager to query
                SharePointWSFolder targetFolder = targetObject as SharePointWSFolder;
                SharePointWSList targetList = targetObject as SharePointWSList;
                PowerControlsObjectType targetType = PowerControlsObjectType.Undetermined;
                if (targetList != null)
                {

                    targetDirName = targetList.AbsolutePath;
                    targetWebRelativePath = targetList.RelativeFolderPath;
                    targetType = PowerControlsObjectType.List;
                    if (!targetList.Exists)
                    {
                        progressProvider.OnCopyUpdateProgress(sourceItems[0].DirName, sourceItems[0].LeafName, sourceItems[0].ItemId, this.OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetDirName });
                        return;
                    }
                }
                else if (targetFolder != null)
                {
                    targetDirName = targetFolder.AbsolutePath;
                    targetWebRelativePath = targetFolder.RelativeFolderPath;
                    targetType = PowerControlsObjectType.Folder;
                    if (!targetFolder.Exists)
                    {
                        progressProvider.OnCopyUpdateProgress(sourceItems[0].DirName, sourceItems[0].LeafName, sourceItems[0].ItemId, this.OriginalSourceObjectType, SharePointProcessStatus.TargetLocationDoesNotExist, new string[] { targetDirName });
                        return;
                    }
                }
                else
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy items but the target is not a SharePointWSFolder or SharePointWSList.", false);
                }

                foreach (SharePointItem item in sourceItems)
                {
                    // Switches the source context to the item's list. Users and groups reload only
                    // when the list changes.
                    ResetSourceItem(item);
                    using (ItemCopyManager itemCopyManager = GetItemCopyManager(item, targetDirName, targetWebRelativePath, targetType))
                    {
                        itemCopyManager.CopyItem();
                        try
                        {
                            SendPackage(itemCopyManager.Builder);
                        }
                        catch (ProcessStatusException pse)
                        {
                            this.progressProvider.OnCopyUpdateProgress(item.DirName, item.LeafName, item.ItemId, item.ObjectType, pse.Status, pse.MessageInserts, pse.AdditionalMessages);
                        }

                        // Checked after SendPackage, so the item that raised the severity has
                        // already had its package sent.
                        if (itemCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.Abort ||
                            itemCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.AllInstances)
                        {
                            return;
                        }
                    }
                    if (CheckForCancel(methodName))
                    {
                        return;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region DocStream related functions

        /// <summary>
        /// Extracts a document's stream into fullFilePath with the reader for the source version,
        /// and returns whether the file now holds data. Rows with HasStream of zero or less return
        /// false without touching the file. The v2007 reader always goes through
        /// WriteSourceDataToFile. For v2010 and later, a reader that sets hadDataInStream is taken
        /// as having filled the file itself, and no copy is made. Unsupported versions throw
        /// NotSupportedException.
        /// </summary>
        internal bool WriteDocumentToFile(DataRow allDocsRow, string fullFilePath)
        {
            string methodName = "MasterCopyManager.WriteDocumentToFile";
            Logger.MethodStart(methodName);

            try
            {
                if (DbConvert.To<int>(allDocsRow["HasStream"]) <= 0)
                {
                    return false;
                }
                bool hadDataInFile = false;
                bool hadDataInStream = false;
                bool hadDataInThumbnail = false;

                // These row values choose which version and level of the document the reader
                // loads.
                int UIVersion = DbConvert.To<int>(allDocsRow["UIVersion"]);
                bool isCurrentVersion = DbConvert.To<bool>(allDocsRow["IsCurrentVersion"]);
                Guid parentId = DbConvert.To<Guid>(allDocsRow["ParentId"]);
                Guid id = DbConvert.To<Guid>(allDocsRow["Id"]);
                Guid siteId = DbConvert.To<Guid>(allDocsRow["SiteId"]);
                byte level = DbConvert.To<byte>(allDocsRow["Level"]);

                switch (this.SourceSharePointVersion)
                {
                    case SharePointVersion.v2007:
                        using (ISharePointDataReader thumbnailReader = new SharePointDocStreamReader2007(true, UIVersion, isCurrentVersion, null, siteId, parentId, id, level, this.SourceDataProvider.GetSharePointItemDataProvider(), out hadDataInThumbnail))
                        {
                            // When no thumbnail data is flagged, hadDataInFile stays false and
                            // nothing is written.
                            if (hadDataInThumbnail)
                            {
                                hadDataInFile = WriteSourceDataToFile(thumbnailReader, fullFilePath);
                            }
                        }
                        break;
                    case SharePointVersion.v2010:
                        using (ISharePointDataReader thumbnailReader = new SharePointDocStreamReader2010(true, UIVersion, isCurrentVersion, null, siteId, parentId, id, level, this.SourceDataProvider.GetSharePointItemDataProvider(), fullFilePath, out hadDataInThumbnail, out hadDataInStream))
                        {
                            if (hadDataInThumbnail)
                            {
                                if (!hadDataInStream)
                                {
                                    hadDataInFile = WriteSourceDataToFile(thumbnailReader, fullFilePath);
                                }
                                else
                                {
                                    hadDataInFile = true;
                                }
                            }
                        }
                        break;
                    case SharePointVersion.v2013:
                        using (ISharePointDataReader thumbnailReader = new SharePointDocStreamReader2013(true, UIVersion, isCurrentVersion, null, siteId, parentId, id, level, this.SourceDataProvider.GetSharePointItemDataProvider(), fullFilePath, out hadDataInThumbnail, out hadDataInStream))
                        {
                            if (hadDataInThumbnail)
                            {
                                if (!hadDataInStream)
                                {
                                    hadDataInFile = WriteSourceDataToFile(thumbnailReader, fullFilePath);
                                }
                                else
                                {
                                    // no need to write to a file as since it already stored in the file.
                                    hadDataInFile = true;
                                }
                            }
                        }
                        break;
                    case SharePointVersion.v2016:
                    case SharePointVersion.v2019:
                    case SharePointVersion.vSubscriptionEdition:
                        using (ISharePointDataReader thumbnailReader = new SharePointDocStreamReader2016(true, UIVersion, isCurrentVersion, null, siteId, parentId, id, level, this.SourceDataProvider.GetSharePointItemDataProvider(), fullFilePath, out hadDataInThumbnail, out hadDataInStream))
                        {
                            if (hadDataInThumbnail)
                            {
                                if (!hadDataInStream)
                                {
                                    hadDataInFile = WriteSourceDataToFile(thumbnailReader, fullFilePath);
                                }
                                else
                                {
                                    hadDataInFile = true;
                                }
                            }
                        }
                        break;
                    default:
                        throw new NotSupportedException("Unsupported version of SharePoint");
                }

                return hadDataInFile;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies a reader into a file in 64 KB chunks, advancing the offset by the bytes actually
        /// read. The loop stops after the first short read, so a source of exactly 131072 bytes
        /// needs a third read that returns 0 bytes. It returns true once the stream is closed;
        /// exceptions propagate to the caller.
        /// </summary>
        internal static bool WriteSourceDataToFile(ISharePointDataReader sourceDataReader, string fullFilePath)
        {
            string methodName = "MasterCopyManager.WriteSourceDataToFile";
            Logger.MethodStart(methodName);
            bool retBool = false;
            try
            {
                // FileShare.None keeps other handles off the file while it is being written.
                using (FileStream fs = System.IO.File.Open(fullFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
                {
                    int actuallyRead = 0;
                    int bufferSize = SharePointConstants.CHUNK_SIZE; // write in 64Kb chunks
                    long offset = 0;
                    byte[] buffer = new byte[bufferSize];
                    do
                    {
                        sourceDataReader.ReadDataIntoBuffer(offset, bufferSize, buffer, out actuallyRead);
                        fs.Write(buffer, 0, actuallyRead);
                        offset += actuallyRead;
                    }
                    while (actuallyRead == bufferSize);
                    retBool = true;
                }

                return retBool;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Reads the whole source into one string, decoding each 64 KB buffer as UTF-8 with the
        /// same short-read stopping rule as the overload above. It then writes
        /// metaInfoUpdater.TransformContentInfo of that text, for dirname and leafname, to
        /// fullFilePath; StreamWriter creates the file or overwrites it.
        /// </summary>
        internal static bool WriteSourceDataToFile(ISharePointDataReader sourceDataReader, string fullFilePath, MetaInfoUpdater metaInfoUpdater, string dirname, string leafname)
        {
            string methodName = "MasterCopyManager.WriteSourceDataToFile";
            Logger.MethodStart(methodName);
            try
            {
                string endpointContents = string.Empty;
                int actuallyRead = 0;
                int bufferSize = SharePointConstants.CHUNK_SIZE; // 64KB chunks
                long offset = 0;
                byte[] buffer = new byte[bufferSize];
                do
                {
                    sourceDataReader.ReadDataIntoBuffer(offset, bufferSize, buffer, out actuallyRead);
                    offset += actuallyRead;
                    endpointContents += Encoding.UTF8.GetString(buffer, 0, actuallyRead);
                }
                while (actuallyRead == bufferSize);
                using (TextWriter tw = new StreamWriter(fullFilePath))
                {
                    string contentsToWrite = metaInfoUpdater.TransformContentInfo(endpointContents, dirname, leafname);
                    tw.Write(contentsToWrite);
                }

                return true;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Lookup Related Information
        /// <summary>
        /// Maps a lookup field's source list to its target folder URL, returning an empty string
        /// when the source list cannot be resolved. Lists flagged ROOTWEBONLY, and lists outside
        /// the source web, are rebased from the source site-collection URL onto the target
        /// site-collection path. Lists inside the web are rebased from the web URL onto
        /// targetDirName. Example: web "/sites/a/sub", list "/sites/a/sub/Lists/L" and target
        /// "/t/sub" give "/t/sub" combined with "Lists/L".
        /// </summary>
        internal string GetTargetLookupListUrl(Guid sourceSiteId, Guid sourceWebId, Guid lookupListId, string targetDirName)
        {
            string methodName = "MasterCopyManager.GetTargetLookupListUrl";
            Logger.MethodStart(methodName);

            try
            {
                string targetUrl = "";
                string sourceUrl = "";
                long sourceLookupListFlags = 0;
                if (GetSourceLookupListUrlAndFlags(sourceSiteId, sourceWebId, lookupListId, out sourceUrl, out sourceLookupListFlags))
                {
                    string sourceWebUrl = GetSourceWebUrl(sourceSiteId, sourceWebId);
                    string sourceSiteCollRelUrl = GetSourceSiteCollectionUrl(sourceSiteId);

                    // The stored long is cast to ListFlags.Flag, and ListFlags.IsBitSet tests it
                    // for ROOTWEBONLY.
                    bool allWebs = ListFlags.IsBitSet((ListFlags.Flag)sourceLookupListFlags, ListFlags.Flag.ROOTWEBONLY);

                    // A prefix test without case. A list in the site collection's root web, seen
                    // from a sub web, fails it and falls through to the site-collection branch.
                    bool startsOnWeb = sourceUrl.StartsWith(sourceWebUrl, StringComparison.InvariantCultureIgnoreCase);

                    if (allWebs)
                    {
                        targetUrl = GetTargetSubFolderDirPath(sourceUrl, sourceSiteCollRelUrl, this.TargetSiteCollectionUrlAbsolutePath); //to the site collection
                    }
                    else if (startsOnWeb)
                    {
                        targetUrl = GetTargetSubFolderDirPath(sourceUrl, sourceWebUrl, targetDirName); //to the source site
                    }
                    else
                    {
                        targetUrl = GetTargetSubFolderDirPath(sourceUrl, sourceSiteCollRelUrl, this.TargetSiteCollectionUrlAbsolutePath); //to the site collection
                    }
                }

                return targetUrl;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Looks for the list in the given web, then in the site collection's root web if it is not
        /// there, and builds "/" + DirName + LeafName of its root folder. It returns false, with an
        /// empty path and zero flags, when neither web has the list or its root folder row is
        /// missing.
        /// </summary>
        private bool GetSourceLookupListUrlAndFlags(Guid siteId, Guid webId, Guid listId, out string sourceRelativePath, out long sourceLookupListFlags)
        {
            string methodName = "MasterCopyManager.GetSourceLookupListUrlAndFlags";
            try
            {
                bool retVal = false;

                Logger.MethodStart(methodName, siteId, webId, listId);
                sourceRelativePath = "";
                sourceLookupListFlags = 0;

                DataTable listTable = null;

                listTable = this.sourceDataProvider.GetAllListsForList(siteId, webId, listId);

                if (listTable == null || listTable.Rows.Count == 0)
                {
                    Guid? siteCollectionWebId = this.GetSourceSiteCollectionWebId(siteId);

                    if (siteCollectionWebId.HasValue)
                    {
                        listTable = this.sourceDataProvider.GetAllListsForList(siteId, siteCollectionWebId.Value, listId);
                    }
                    else
                    {
                        Logger.Write(String.Format("{0} - Attempted to get lookuplist data for site collection webid, but was unable to retrieve siteCollectionWebId", methodName), TraceLevel.Error);
                    }
                }

                // using accepts a null table. Whichever lookup supplied the table, it is disposed
                // here.
                using (listTable)
                {
                    if (listTable != null && listTable.Rows.Count > 0)
                    {
                        sourceLookupListFlags = DbConvert.To<long>(listTable.Rows[0]["tp_Flags"]);
                        Guid rootFolderId = DbConvert.To<Guid>(listTable.Rows[0]["tp_RootFolder"]);
                        using (IDataReader RootFolderReader = sourceDataProvider.GetRootFolder(siteId, rootFolderId))
                        {
                            if (RootFolderReader.Read())
                            {
                                string dirname = DbConvert.To<string>(RootFolderReader["DirName"]);
                                string leafname = DbConvert.To<string>(RootFolderReader["LeafName"]);

                                sourceRelativePath = SharePointStaticFunctions.CombineSharePointPaths(new object[] {
                                    "/", 
                                    dirname, 
                                    leafname});
                                retVal = true;
                            }
                        }
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - No source listTable was retieved for web or site collection level lookup lists.  Target lookup list URL will be empty", methodName), TraceLevel.Error);
                    }
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Reads the web part columns shared by the version-specific copy code. The four optional
        /// columns fall back to empty strings or null when the row's table lacks them, but
        /// tp_ContentTypeId and both property columns must exist. Null or empty blobs become null.
        /// Otherwise the properties become Base64 text, and the content type ID becomes a string
        /// through ConvertByteArrayToString.
        /// </summary>
        internal void SetupCommonWebPartsVariables(DataRow webPartsRow, 
            out string webPartIdProperty, 
            out string assembly, 
            out string tpClass,
            out string allUsersProperties, 
            out string perUserProperties, 
            out Guid? solutionId,
            out string contentTypeIdString)
        {
            webPartIdProperty = "";
            assembly = "";
            tpClass = "";
            allUsersProperties = null;
            perUserProperties = null;
            solutionId = null;

            if (webPartsRow.Table.Columns.Contains("tp_WebPartIdProperty"))
            {
                webPartIdProperty = DbConvert.To<string>(webPartsRow["tp_WebPartIdProperty"]);
            }
            if (webPartsRow.Table.Columns.Contains("tp_SolutionId"))
            {
                solutionId = DbConvert.ToNullable<Guid>(webPartsRow["tp_SolutionId"]);
            }
            if (webPartsRow.Table.Columns.Contains("tp_Assembly"))
            {
                assembly = DbConvert.To<string>(webPartsRow["tp_Assembly"]);
            }
            if (webPartsRow.Table.Columns.Contains("tp_Class"))
            {
                tpClass = DbConvert.To<string>(webPartsRow["tp_Class"]);
            }
            byte[] ctearray = DbConvert.To<byte[]>(webPartsRow["tp_ContentTypeId"]);
            contentTypeIdString = null;
            if (ctearray != null)
            {
                if (ctearray.Length != 0)
                {
                    contentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(ctearray);
                }
            }

            byte[] aup = DbConvert.To<byte[]>(webPartsRow["tp_AllUsersProperties"]);
            if (aup != null)
            {
                if (aup.Length != 0)
                {
                    allUsersProperties = Convert.ToBase64String(aup);
                }
            }

            byte[] pup = DbConvert.To<byte[]>(webPartsRow["tp_PerUserProperties"]);
            if (pup != null)
            {
                if (pup.Length != 0)
                {
                    perUserProperties = Convert.ToBase64String(pup);
                }
            }
        }

        /// <summary>
        /// Keyed by web id. An empty dictionary returns false without a lookup.
        /// </summary>
        internal bool IsSiteCopied(Guid id)
        {
            if (sitesCopied == null || sitesCopied.Count == 0)
            {
                return false;
            }
            return sitesCopied.ContainsKey(id);
        }

        internal CopiedSiteInformation GetCopiedSite(Guid webId)
        {
            if (sitesCopied != null && sitesCopied.ContainsKey(webId))
            {
                return sitesCopied[webId];
            }
            return null;
        }

        /// <summary>
        /// While a site collection is being created or copied, every path returns true. Otherwise
        /// the path is split at its last '/' into a dirname (with leading slashes removed) and a
        /// leafname, and the target provider is asked once per exact path string. Example:
        /// "/Lists/Docs/F1" checks dirname "Lists/Docs" and leafname "F1"; "Docs" checks an empty
        /// dirname. Provider exceptions are logged and give false, and that answer is not cached.
        /// </summary>
        internal bool PathExistsOnTarget(string path)
        {
            string methodName = "MasterCopyManager.PathExistsOnTarget";
            Logger.MethodStart(methodName);
            try
            {
                if (siteCollectionCopyStatus == SiteCollectionCopyStatusEnum.Copied || siteCollectionCopyStatus == SiteCollectionCopyStatusEnum.BeingCopied)
                {
                    return true;
                }
                if (pathExistsCache.ContainsKey(path))
                {
                    return pathExistsCache[path];
                }
                bool retVal = false;
                int locOfLastForSlash = path.LastIndexOf('/');
                string dirnameToCheck = path;
                string leafnameToCheck = path;
                if (locOfLastForSlash != -1)
                {
                    //We've got a folder inside another object that needs to be checked.   
                    //The part that will be the leafname starts after the last '/'.   The part that would be the dirname starts before the last '/'.
                    leafnameToCheck = path.Substring(locOfLastForSlash + 1, path.Length - locOfLastForSlash - 1);
                    dirnameToCheck = path.Substring(0, locOfLastForSlash);
                }
                else
                {
                    dirnameToCheck = string.Empty;
                }

                dirnameToCheck = dirnameToCheck.TrimStart('/');
                int? id = null;

                if (this.TargetDataProvider.DirNameLeafNamePathExists(dirnameToCheck, leafnameToCheck, out id))
                {
                    retVal = true;
                }
                if (!pathExistsCache.ContainsKey(path))
                {
                    pathExistsCache.Add(path, retVal);
                }
                return retVal;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("{0} - TargetDataProvider.DirNameLeafNamePathExists threw the following exception '{1}'"
                    , methodName, ex.Message), TraceLevel.Verbose);
                return false;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// A second record for the same web id is logged and ignored, so the first
        /// CopiedSiteInformation is kept.
        /// </summary>
        internal void RecordCopiedSite(CopiedSiteInformation copiedSiteInformation)
        {
            if (sitesCopied.ContainsKey(copiedSiteInformation.WebId))
            {
                Logger.Write(string.Format("MasterCopyManager.AddCopiedObject - Dictionary already contains record for ID '{0}' with value '{1}'.", copiedSiteInformation.WebId, sitesCopied[copiedSiteInformation.WebId]), TraceLevel.Warning);
                return;
            }

            sitesCopied.Add(copiedSiteInformation.WebId, copiedSiteInformation);
        }

        /// <summary>
        /// True only when the copy started from a site and the given id has a record in
        /// sitesCopied.
        /// </summary>
        internal bool IsNewSiteCollectionCopy(Guid siteId)
        {
            string methodName = "MasterCopyManager.IsNewSiteCollectionCopy";
            Logger.MethodStart(methodName);
            try
            {
                bool retVal = false;
                if (this.OriginalSourceObjectType == PowerControlsObjectType.Site)
                {
                    if (IsSiteCopied(siteId))
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Both getters first fill the one-entry cache through SetupSourceSiteCollectionInfo.
        /// Asking about another site id replaces the cached entry.
        /// </summary>
        internal string GetSourceSiteCollectionUrl(Guid siteId)
        {
            string methodName = "MasterCopyManager.GetSourceSiteCollectionUrl";
            Logger.MethodStart(methodName);

            try
            {
                SetupSourceSiteCollectionInfo(siteId);
                return this.lastSourceSiteCollectionUrl;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        internal Guid? GetSourceSiteCollectionWebId(Guid siteId)
        {
            string methodName = "MasterCopyManager.GetSourceSiteCollectionWebId";
            Logger.MethodStart(methodName);

            try
            {
                SetupSourceSiteCollectionInfo(siteId);
                return this.lastSourceSiteCollectionWebId;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Looks up the root-level web of a site collection once per site id. When the query
        /// returns exactly one row, its slash-prefixed FullUrl and its Id are stored. Any other row
        /// count leaves the URL null, but the site id is still recorded, so later calls for that id
        /// return without querying again.
        /// </summary>
        private void SetupSourceSiteCollectionInfo(Guid siteId)
        {
            string methodName = "MasterCopyManager.SetupSourceSiteCollectionInfo";
            Logger.MethodStart(methodName);

            try
            {
                if (this.lastSourceSiteCollectionIdLookup.HasValue && this.lastSourceSiteCollectionIdLookup.Value == siteId)
                {
                    return;
                }
                else
                {
                    this.lastSourceSiteCollectionIdLookup = null;
                    this.lastSourceSiteCollectionUrl = null;
                    this.lastSourceSiteCollectionWebId = null;
                }

                using (DataTable siteChildren = this.SourceDataProvider.GetRootLevelSite(siteId))
                {
                    if (siteChildren != null && siteChildren.Rows.Count == 1)
                    {
                        this.lastSourceSiteCollectionUrl = DbConvert.To<string>(siteChildren.Rows[0]["FullUrl"]);
                        this.lastSourceSiteCollectionWebId = DbConvert.To<Guid>(siteChildren.Rows[0]["Id"]);
                        this.lastSourceSiteCollectionUrl = SharePointStaticFunctions.PrependSlash(this.lastSourceSiteCollectionUrl);
                    }
                }
                this.lastSourceSiteCollectionIdLookup = siteId;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Caches by web id alone. A web that is not returned as exactly one row is cached too,
        /// built from an empty URL, so the query is not repeated.
        /// </summary>
        internal string GetSourceWebUrl(Guid siteId, Guid webId)
        {
            string methodName = "MasterCopyManager.GetSourceWebUrl";
            Logger.MethodStart(methodName);

            try
            {
                string retVal = string.Empty;
                if (this.sourceWebUrls.ContainsKey(webId))
                {
                    retVal = this.sourceWebUrls[webId];
                }
                else
                {
                    using (DataTable siteChildren = this.SourceDataProvider.GetWebsForSite(siteId, webId))
                    {
                        if (siteChildren != null && siteChildren.Rows.Count == 1)
                        {
                            retVal = DbConvert.To<string>(siteChildren.Rows[0]["FullUrl"]);
                        }
                    }
                    retVal = SharePointStaticFunctions.PrependSlash(retVal);
                    this.sourceWebUrls.Add(webId, retVal);
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }


        }

        /// <summary>
        /// Only values with a .master extension change. mwsdefault.master becomes
        /// mwsdefaultv4.master; a name found in supportedMasterPages (ignoring case) is kept with
        /// the set's casing; anything else becomes v4.master, and that change is logged. The text
        /// up to the last separator is kept: "/a/b/custom.master" with separator "/" becomes
        /// "/a/b/v4.master" when custom.master is unsupported. With the default empty separator,
        /// only the new file name is returned. Any exception, for example a separator missing from
        /// field, returns field unchanged.
        /// </summary>
        internal string UpdateMasterPageNameFor2010ExpCompatibility(string field, string separator = "")
        {
            string methodName = "MasterCopyManager.UpdateMasterPageNameFor2010ExpCompatibility";
            Logger.MethodStart(methodName);

            try
            {
                if (!String.IsNullOrEmpty(field) && Path.GetExtension(field).Equals(".master", StringComparison.InvariantCultureIgnoreCase))
                {
                    // default master page 
                    string defaultMaster = "v4.master";
                    string originalMasterPage = Path.GetFileName(field);

                    // identify master page compatible in SP2013 
                    string replacement = null;
                    if (originalMasterPage.Equals("mwsdefault.master", StringComparison.InvariantCultureIgnoreCase))
                    {
                        replacement = "mwsdefaultv4.master";
                    }
                    else replacement = this.supportedMasterPages.Where(x => x.Equals(originalMasterPage, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                    // if there is no supported master page then change the master page to default master
                    int separatorPosition = separator != string.Empty ? field.LastIndexOf(separator) : 0;
                    string masterPage = field.Substring(0, separatorPosition) + separator + (replacement ?? defaultMaster);

                    // verifying if there is change of master page in 2013
                    if (replacement == null)
                    {
                        Logger.Write(string.Format("Master page was forced from {0} to {1}", originalMasterPage, defaultMaster), TraceLevel.Info);
                    }
                    return masterPage;
                }
                else return field;
            }
            catch
            {
                return field;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Recognises the target as a folder, list, site, site collection (data store) or item, and
        /// takes its provider and original type. Folders and items work through their parent list.
        /// When a list is known, it is refreshed and becomes targetListInfo, and the
        /// site-collection URL and decoded path are taken from it; a site target supplies them
        /// directly. A site-collection target keeps the URLs from the options and uses the decoded
        /// path as originalTargetSitePath.
        /// </summary>
        private void ProcessTargetObject(IPowerControlsObject targetObject)
        {
            SharePointWSList targetList = null;
            SharePointWSFolder targetFolder = targetObject as SharePointWSFolder;
            SharePointWSList  tlist = targetObject as SharePointWSList;
            SharePointWSItem targetItem = targetObject as SharePointWSItem;
            SharePointWSSite tsite = targetObject as SharePointWSSite;
            SharePointWSDataStore targetDataStore = targetObject as SharePointWSDataStore;
            ISharePointWSDataProvider targetDataProvider = null;

            if (targetFolder != null)
            {
                targetList = targetFolder.ParentList;
                targetDataProvider = targetFolder.TargetDataProvider;
                originalTargetObjectType = PowerControlsObjectType.Folder;
            }
            else if (tlist != null)
            {
                targetList = tlist;
                targetDataProvider = tlist.TargetDataProvider;
                originalTargetObjectType = PowerControlsObjectType.List;
            }
            else if (tsite != null)
            {
                targetList = null;
                targetDataProvider = tsite.TargetDataProvider;
                originalTargetSitePath = SharePointStaticFunctions.PrependSlash(tsite.AbsolutePath);
                originalTargetObjectType = PowerControlsObjectType.Site;
            }
            else if (targetDataStore != null)
            {
                targetList = null;
                targetDataProvider = targetDataStore.TargetDataProvider;
                originalTargetSitePath = targetSiteCollectionUrlAbsolutePath;
                originalTargetObjectType = PowerControlsObjectType.SiteCollection;
            }
            else if (targetItem != null)
            {
                targetList = targetItem.ParentList;
                targetDataProvider = targetItem.TargetDataProvider;
                originalTargetObjectType = PowerControlsObjectType.Item;
            }

            if (targetList != null)
            {
                //The refresh is necessary when verifying the users are still up-to-date within the list
                // If not refreshed, the targetList.AuthorId & targetList.EditorId are invalid.  
                targetList.Refresh();

                targetSiteCollectionUrl = targetList.SiteCollectionUrl;
                Uri tempUri = new Uri(targetSiteCollectionUrl);
                targetSiteCollectionUrlAbsolutePath = HttpUtility.UrlDecode(tempUri.AbsolutePath);
                this.targetListInfo = new TargetListInfo(targetList);
            }
            else if (tsite != null)
            {
                targetSiteCollectionUrl = tsite.SiteCollectionUrl;
                Uri tempUri = new Uri(targetSiteCollectionUrl);
                targetSiteCollectionUrlAbsolutePath = HttpUtility.UrlDecode(tempUri.AbsolutePath);
            }

            // Installing the provider also reads TargetInformation, which
            // ResetTargetRecurringMeetingWorkspaceData needs for the web template id.
            SetupTargetDataProvider(targetDataProvider);
            this.ResetTargetRecurringMeetingWorkspaceData();
        }

        /// <summary>
        /// The type depends only on the first row. No rows means a plain meeting workspace; a first
        /// instance ID of 1 also means plain; any other first ID means a recurring workspace. With
        /// getInstances set, every ID including the first is collected in reader order; otherwise
        /// sourceMeetingInstanceFolders stays null.
        /// </summary>
        private MeetingWorkspaceType GetMeetingWorkspaceTypeAndInstances(IDataReader GetMeetingInstancesForMeetingWorkspaceListReader, bool getInstances)
        {
            this.sourceMeetingInstanceFolders = null;
            MeetingWorkspaceType subwebType;
            if (GetMeetingInstancesForMeetingWorkspaceListReader.Read())
            {
                int instanceId = DbConvert.To<int>(GetMeetingInstancesForMeetingWorkspaceListReader["tp_InstanceID"]);

                if (instanceId == 1)
                {
                    subwebType = MeetingWorkspaceType.MeetingWorkspace;
                }
                else
                {
                    subwebType = MeetingWorkspaceType.MeetingWorkspaceWithRecurrence;
                }

                if (getInstances)
                {
                    List<int> instances = new List<int>();
                    instances.Add(instanceId); 

                    while (GetMeetingInstancesForMeetingWorkspaceListReader.Read())
                    {
                        instanceId = DbConvert.To<int>(GetMeetingInstancesForMeetingWorkspaceListReader["tp_InstanceID"]);
                        instances.Add(instanceId);
                    }

                    this.sourceMeetingInstanceFolders = instances.AsReadOnly();
                }
            }
            else
            {
                subwebType = MeetingWorkspaceType.MeetingWorkspace;
            }

            return subwebType;
        }

        /// <summary>
        /// Returns the package ID that stands for a target user. An already mapped user returns its
        /// mapped ID, and a user missing from targetUsers falls back to admin. If a source user
        /// with the same login is already in the package, its source ID is reused without entering
        /// the map. Otherwise the target user is added under the next free ID, which is recorded in
        /// the map first so later lookups agree.
        /// </summary>
        private int AddTargetUserToPackage(IExportPackageBuilder builder, Dictionary<int, int> targetPrincipalIdMap, int targetUserId)
        {
            if (targetPrincipalIdMap.ContainsKey(targetUserId))
            {
                return targetPrincipalIdMap[targetUserId];
            }

            SharePointWSUser targetUser = GetTargetUserById(targetUserId);
            if (targetUser == null)
            {
                return SharePointConstants.ADMIN_USER_ID;
            }

            SharePointUserInformation sourceUserInfo = GetSourceUserByLogin(targetUser.LoginName);

            if (sourceUserInfo != null && builder.UserAdded(sourceUserInfo.Id))
            {
                return sourceUserInfo.Id;
            }

            int newSourcePrincipalId = GetNewIdForTargetPrincipalId(targetPrincipalIdMap);
            targetPrincipalIdMap.Add(targetUserId, newSourcePrincipalId);
            builder.AddUser(targetUser.Sid, newSourcePrincipalId, targetUser.Name, targetUser.LoginName, targetUser.Email, targetUser.Flags, targetUser.IsDomainGroup, false, null);

            return newSourcePrincipalId;
        }

        /// <summary>
        /// A linear scan with a case-insensitive comparison, matching how targetUsers is keyed.
        /// </summary>
        private SharePointUserInformation GetSourceUserByLogin(string login)
        {
            foreach (SharePointUserInformation userInfo in this.sourceUsers.Values)
            {
                if (string.Compare(userInfo.Login, login, true) == 0)
                {
                    return userInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The target maps are keyed by name, so a lookup by numeric ID scans every value, and the
        /// first match wins.
        /// </summary>
        private SharePointWSUser GetTargetUserById(int id)
        {
            foreach (SharePointWSUser userInfo in this.targetUsers.Values)
            {
                if (userInfo.ID == id)
                {
                    return userInfo;
                }
            }

            return null;
        }

        private SharePointWSGroup GetTargetGroupById(int id)
        {
            foreach (SharePointWSGroup groupInfo in this.targetGroups.Values)
            {
                if (groupInfo.ID == id)
                {
                    return groupInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the smallest positive integer that is not a source user ID, not a source group
        /// ID and not already a value in the map. Example: source users {1, 2, 3}, groups {5} and
        /// map values {4} give 6.
        /// </summary>
        private int GetNewIdForTargetPrincipalId(Dictionary<int, int> targetPrincipalIdMap)
        {
            int id = 1;
            while (this.sourceUsers.ContainsKey(id) || this.sourceGroups.ContainsKey(id) || targetPrincipalIdMap.ContainsValue(id))
            {
                id++;
            }

            return id;
        }

        #endregion

        #region Public Properties
        internal Guid SourceSiteID
        {
            get
            {
                return this.sourceSiteID;
            }
        }
        internal Guid SourceWebID
        {
            get
            {
                return this.sourceWebID;
            }
        }

        internal string TargetSiteCollectionUrl
        {
            get
            {
                return this.targetSiteCollectionUrl;
            }
        }

        internal string TargetSiteCollectionUrlAbsolutePath
        {
            get
            {
                return this.targetSiteCollectionUrlAbsolutePath;
            }
        }

        public SharePointSiteWebTemplate SourceSiteWebTemplate
        {
            get
            {
                return this.sourceSiteWebTemplate;
            }
        }

        internal SharePointSiteWebTemplate TargetSiteWebTemplate
        {
            get
            {
                // A direct cast of the target's web template id, not checked against the enum's
                // defined values.
                return (SharePointSiteWebTemplate)this.targetInformation.WebTemplateId;
            }
        }

        internal SharePointListServerTemplate SourceSiteListTemplate
        {
            get
            {
                return this.sourceSiteListTemplate;
            }
        }

        internal SourceListInfo SourceListInfo
        {
            get
            {
                return this.sourceListInfo;
            }
        }

        internal XmlNode SourceListFields
        {
            get
            {
                // Not cached: every read calls ProcessFields again, passing this manager.
                return this.sourceListInfo.ProcessFields(this);
            }
        }

        internal TargetListInfo TargetListInfo
        {
            get
            {
                return this.targetListInfo;
            }
            set
            {
                targetListInfo = value;
            }
        }

        internal Service.Types.CopyOptions CopyOptions
        {
            get
            {
                return this.copyOptions;
            }
        }

        internal ISharePointCopyDataProvider SourceDataProvider
        {
            get
            {
                return this.sourceDataProvider;
            }
        }

        internal ISharePointWSDataProvider TargetDataProvider
        {
            get
            {
                return this.targetDataProvider;
            }
        }

        internal Service.Types.TargetInformation TargetInformation
        {
            get
            {
                return this.targetInformation;
            }
        }

        internal SharePointVersion TargetSharePointVersion
        {
            get
            {
                return targetSharePointVersion;
            }
        }

        internal SharePointVersion SourceSharePointVersion
        {
            get
            {
                return sourceSharePointVersion;
            }
        }

        internal ICopyManagerProviderProgress ProgressProvider
        {
            get 
            {
                return this.progressProvider;
            }
        }

        
        /// <summary>
        /// With source list context, a Folder or Item in a hidden list reads as HiddenFolder or
        /// HiddenItem.
        /// </summary>
        internal PowerControlsObjectType OriginalSourceObjectType
        {
            get 
            {
                if (this.sourceListInfo != null)
                {
                    return CheckForHiddenType(this.originalSourceObjectType, this.sourceListInfo.Flags);
                }
                else
                {
                    return this.originalSourceObjectType;
                }
            } 
        }

        /// <summary>
        /// Applies the same hidden-list adjustment, using the target list's flags.
        /// </summary>
        internal PowerControlsObjectType OriginalTargetObjectType
        {
            get 
            { 
                if (this.targetListInfo != null)
                {
                    return CheckForHiddenType(this.originalTargetObjectType, this.targetListInfo.Flags);
                }
                else
                {
                    return this.originalTargetObjectType;
                }
            }
        }

        /// <summary>
        /// Collection of web pats to process using regular expressions
        /// </summary>
        internal ReadOnlyCollection<string> PagesRegexLookups
        {
            get { return this.pagesRegexLookups; }
        }

        /// <summary>
        /// List of Web Part IDs fopr the supported web parts
        /// </summary>
        internal HashSet<Guid> SupportedWebParts
        {
            get { return this.supportedWebParts; }
        }

        internal MeetingWorkspaceType SourceWorkspaceType
        {
            get
            {
                return this.sourceWorkspaceType;
            }
        }

        internal ReadOnlyCollection<int> SourceMeetingInstanceFolders
        {
            get
            {
                return this.sourceMeetingInstanceFolders;
            }
        }

        internal MeetingWorkspaceType TargetWorkspaceType
        {
            get
            {
                return this.targetWorkspaceType;
            }
        }

        internal ReadOnlyCollection<int> TargetMeetingInstanceFolders
        {
            get
            {
                return this.targetMeetingInstanceFolders;
            }
        }

        internal RecurringMeetingInfo RecurringMeetingInfo
        {
            get
            {
                return this.recurringMeetingInfo;
            }
            set
            {
                this.recurringMeetingInfo = value;
            }
        }

        internal SiteCollectionCopyStatusEnum SiteCollectionCopyStatus
        {
            get
            {
                return siteCollectionCopyStatus;
            }
            set
            {
                siteCollectionCopyStatus = value;
            }
        }


        internal string OriginalSourceSitePath
        {
            get
            {
                return this.originalSourceSitePath;
            }
        }

        internal string OriginalSourceSiteName
        {
            get
            {
                return this.originalSourceSiteName;
            }
        }

        internal string OriginalTargetSitePath
        {
            get
            {
                return this.originalTargetSitePath;
            }
        }

        /// <summary>
        /// For a site-collection target, the new site is the collection's root path itself.
        /// Otherwise it is the target site path combined with the source site's leaf name.
        /// </summary>
        internal string OriginalNewTargetSiteDirLeafName
        {
            get
            {
                if (this.originalTargetObjectType == PowerControlsObjectType.SiteCollection)
                {
                    return this.originalTargetSitePath;
                }
                return SharePointStaticFunctions.CombineSharePointPaths(this.originalTargetSitePath, this.originalSourceSiteName);
            }
        }

        internal List<Guid> FeaturesNotFoundOnTarget
        {
            get
            {
                return this.featuresNotFoundOnTarget;
            }
        }

        internal IManifestObjectCache Cache
        {
            get
            {
                return this.cache;
            }
        }
        #endregion

        internal Dictionary<int, SharePointGroupInformation> SourceGroups
        {
            get
            {
                return this.sourceGroups;
            }
        }

        internal bool IsCopyFrom2007To2010Exp
        {
            get
            {
                return isCopyFrom2007To2010Exp;
            }
        }

        /// <summary>
        /// True while the site-collection status is Copied or BeingCopied; AlreadyExisted and
        /// Unknown give false.
        /// </summary>
        internal bool IsSiteCollectionCopy
        {
            get
            {
                bool retval = false;
                switch (siteCollectionCopyStatus)
                {
                    case SiteCollectionCopyStatusEnum.Copied:
                    case SiteCollectionCopyStatusEnum.BeingCopied:
                        retval = true;
                        break;
                }
                return retval;

            }
        }
    }
}
