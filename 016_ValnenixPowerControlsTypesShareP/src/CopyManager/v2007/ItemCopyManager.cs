/*
 * Builds an import package for one item or document read from a source content database so that it
 * can be loaded into a target list. CopyItem is the only entry point. It runs the compatibility
 * checks, which throw ProcessStatusException, and classifies the item from its content type. It
 * then prepares path-rewrite maps and hands off to CopyDocumentItem or CopyListItem. Those two
 * feed a package builder with field values, users, lookups, content types, versions, web parts,
 * attachments, permissions and event receivers. GetFieldValueMappings runs once for the current
 * version and once for each older version, and calls DetermineValue and GetNewLinkItemValue to
 * rewrite lookup, user and URL values. The outcome reaches callers through the inherited process
 * status fields, the progress provider and Builder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Data.SqlLib;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    /// <summary>
    /// Holds per-item state that CopyItem sets up and changes as it goes: leafName,
    /// targetWebRelativePath, the special type flags, the rewrite maps and builder. One instance
    /// therefore serves a single copy of a single source item. Dispose releases the source item's
    /// cached copy data but leaves Builder in place.
    /// </summary>
    internal class ItemCopyManager : BaseCopyManager, IDisposable
    {
        /// <summary>
        /// Package built by CopyItem. It stays null when building failed, and the finally block in
        /// CopyItem clears it again when the outcome has Abort or InstanceAndDescendents severity.
        /// </summary>
        private IExportItemBase builder = null;
        private SharePointItem sourceItem = null;        
        /// <summary>
        /// Either Document or Item. SetupItemTypeInfoFromContentType chooses it from whether the
        /// source has a stream or a setup path, and it decides whether CopyDocumentItem or
        /// CopyListItem builds the package.
        /// </summary>
        private ItemCopyType itemType;
        /// <summary>
        /// One category taken from the content type id or the source list template.
        /// SetupAllUserDataValueMap uses it to choose which rewrite rules to build, and
        /// DetermineValue only rewrites URL fields while it is None.
        /// </summary>
        private SpecialItemTypes specialItemType = SpecialItemTypes.None;
        /// <summary>
        /// Flags combination. KpiItem and PortalSitesItem are OR-ed in, so an item can carry
        /// several of them. Any link or KPI flag sends field values through GetNewLinkItemValue
        /// instead of allUserDataValueMap.
        /// </summary>
        private SpecialLinkItemTypes specialLinkItemType = SpecialLinkItemTypes.None;
        /// <summary>
        /// Created only for page-type items whose contents need updating. While it is set, document
        /// streams and MetaInfo of every version are transformed before they are written, instead
        /// of being copied verbatim.
        /// </summary>
        private MetaInfoUpdater pagesMetaInfoUpdater;
        /// <summary>
        /// Source column to field mappings, loaded once in the constructor. GetFieldValueMappings
        /// and SetupKpiItemViewName iterate over them for every version.
        /// </summary>
        private List<FieldColumn> fieldColumns;
        /// <summary>
        /// Source-to-target replacements applied to ordinary field values. It stays null for item
        /// types that need none, and GetFieldValueMappings then passes values through unchanged.
        /// </summary>
        private AllUserDataValueMap allUserDataValueMap;
        protected bool disposed;
        /// <summary>
        /// Target file name. It starts as the source leaf name and may be replaced by a unique name
        /// when the user chooses Rename, or by the master-page compatibility name.
        /// </summary>
        private string leafName = string.Empty;
        /// <summary>
        /// Source web prefix, resolved once. Link rewriting tests it with StartsWith before the
        /// site-collection prefix, so a link inside the web maps to the target parent web and not
        /// to the target site collection root.
        /// </summary>
        private string sourceWebUrl = string.Empty;
        private string sourceRootSiteUrl = string.Empty;
        /// <summary>
        /// Rewritten DataSource path of a KPI item, kept so that the ViewGuid field can later
        /// resolve a view on the target. ViewGuid is only remapped when DataSource has already been
        /// processed earlier in the field order.
        /// </summary>
        private string kpiItemDataSource = string.Empty;
        /// <summary>
        /// Original source path of a link URL or KPI DataSource, with a leading slash.
        /// LinkPointsWithinSitePackage compares it with the original source site path.
        /// </summary>
        private string linkItemUrlOrDataSourceOrig = string.Empty;
        /// <summary>
        /// Name of the view a KPI item refers to. SetupKpiItemViewName fills it from the item's
        /// fields or from the source web part table, and GetNewLinkItemValue uses it to find the
        /// matching view on the target.
        /// </summary>
        private string kpiItemViewName = string.Empty;
        /// <summary>
        /// When false, duplicate and recycle-bin checks and most progress notifications are
        /// skipped. A few warnings are sent regardless: KPI view problems, link-rewrite failures,
        /// the survey notice and the records-center notice.
        /// </summary>
        private bool trackProgress = true;

        #region ItemCopyManager

        /// <summary>
        /// Resolves the source web and site-collection URLs and the field column mappings up front.
        /// The master copy manager must already know the source site and web of this item, because
        /// every later rewrite compares against these URLs.
        /// </summary>
        internal ItemCopyManager(
            MasterCopyManager masterCopyManager,
            SharePointItem sourceItem,
            string targetDirName,
            string targetWebRelativePath,
            PowerControlsObjectType targetObjectType)
            : base(masterCopyManager, targetDirName, targetWebRelativePath, targetObjectType)
        {
            this.sourceItem = sourceItem;
            this.sourceWebUrl = this.masterCopyManager.GetSourceWebUrl(this.sourceItem.SiteId, this.sourceItem.WebId);
            this.sourceRootSiteUrl = this.masterCopyManager.GetSourceSiteCollectionUrl(this.sourceItem.SiteId);
            this.leafName = sourceItem.LeafName;
            this.fieldColumns = sourceItem.GetFieldsColumnMappings();
        }

        #endregion

        #region ~ItemCopyManager

        /// <summary>
        /// Finalizer path. Dispose(false) only sets the disposed flag and leaves managed references
        /// alone, because they may already have been finalized.
        /// </summary>
        ~ItemCopyManager()
        {
            Dispose(false);
        }

        #endregion

        #region ItemType

        /// <summary>
        /// Object type used in progress reports. It becomes a hidden variant when the source list
        /// flags say so, and falls back to plain Item when no source list information is loaded.
        /// </summary>
        private PowerControlsObjectType ItemType
        {
            get
            {
                if (this.masterCopyManager.SourceListInfo == null)
                {
                    return PowerControlsObjectType.Item;
                }

                return MasterCopyManager.CheckForHiddenType(
                    PowerControlsObjectType.Item,
                    this.masterCopyManager.SourceListInfo.Flags);
            }
        }

        #endregion

        #region SourceDirLeafName

        /// <summary>
        /// Full source path of the item, used in log and error messages.
        /// </summary>
        internal string SourceDirLeafName
        {
            get
            {
                return SharePointStaticFunctions.CombineSharePointPaths(this.sourceItem.DirName, this.sourceItem.LeafName);
            }
        }

        #endregion

        #region LeafName

        internal string LeafName
        {
            get
            {
                return this.leafName;
            }
        }

        #endregion

        #region NewDirLeafName

        /// <summary>
        /// Target path that CopyItem checks against the path-length limit before any rename.
        /// CreateUniqueDocumentName trims renamed names against the same limit by itself.
        /// </summary>
        internal string NewDirLeafName
        {
            get
            {
                return SharePointStaticFunctions.CombineSharePointPaths(this.targetDirName, this.leafName);
            }
        }

        #endregion

        #region Builder

        internal IExportItemBase Builder
        {
            get
            {
                return this.builder;
            }
        }

        #endregion

        #region IsMasterPageCopy

        /// <summary>
        /// Reads SourceListInfo without a null check. It is used only from CopyDocumentItem, which
        /// runs after CopyItem has already relied on SourceListInfo being loaded.
        /// </summary>
        internal bool IsMasterPageCopy
        {
            get
            {
                return (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.MasterPageCatalog);
            }
        }

        #endregion

        #region WriteDocumentToFile

        /// <summary>
        /// Writes one version's stream to fullFilePath and returns true when content was written or
        /// when the reader reports it as previously published. For page types with an updater, the
        /// reader gets no target path and MasterCopyManager.WriteSourceDataToFile transforms the
        /// content through the updater while writing it. Otherwise the path is handed to the
        /// reader, and a previouslyPublished result returns true without a second write. It returns
        /// false when the reader reports that no data exists for the requested version.
        /// </summary>
        protected bool WriteDocumentToFile(string fullFilePath, int? version, bool isCurrentVersion, byte level)
        {
            string thisMethod = "ItemCopyManager.WriteDocumentToFile";
            Logger.MethodStart(thisMethod);
            try
            {
                bool retVal = false;
                bool exists = false;
                bool previouslyPublished = false;
                string fullFilePathToPassToGetDocStreamReader = null;

                // Both conditions are needed. A page type without an updater needs no rewriting,
                // so it takes the plain path like any other document.
                bool isPageTypeCopy = this.IsPageTypeCopy() && this.pagesMetaInfoUpdater != null;
                if(isPageTypeCopy)
                {
                    // pass null so we don't write the data to the file. Instead, we are going to manipulate it
                    // and then write the updated stream to the file
                    fullFilePathToPassToGetDocStreamReader = null;
                }
                else
                {
                    fullFilePathToPassToGetDocStreamReader = fullFilePath;
                }

                // The reader is disposed at the end of the using block whatever the outcome.
                // exists and previouslyPublished are only meaningful after this call returns.
                using (ISharePointDataReader sdr = this.sourceItem.GetDocStreamReader(version, isCurrentVersion, level, fullFilePathToPassToGetDocStreamReader, out exists, out previouslyPublished))
                {
                    if (exists)
                    {
                        if (isPageTypeCopy)
                        {
                            retVal = MasterCopyManager.WriteSourceDataToFile(sdr, fullFilePath, pagesMetaInfoUpdater, sourceItem.DirName, sourceItem.LeafName);
                        }
                        else
                        {
                            // For plain documents, previouslyPublished short-circuits the write
                            // and counts as success.
                            if (previouslyPublished)
                            {
                                retVal = true;
                            }
                            else
                            {
                                retVal = MasterCopyManager.WriteSourceDataToFile(sdr, fullFilePath);
                            }
                        }
                    }
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region WriteAttachmentToFile

        /// <summary>
        /// Same contract as WriteDocumentToFile, for the attachment named sourceLeafName. It
        /// returns true when the data exists and is either reported as previously published or
        /// written to fullFilePath here, and false when the reader reports nothing for that name.
        /// Attachments are never transformed.
        /// </summary>
        protected bool WriteAttachmentToFile(string fullFilePath, string sourceLeafName)
        {
            string thisMethod = "ItemCopyManager.WriteAttachmentToFile";
            Logger.MethodStart(thisMethod);
            try
            {
                bool retVal = false;
                bool exists = false;
                bool previouslyPublished = false;

                using (ISharePointDataReader rw = this.sourceItem.GetAttachmentReader(sourceLeafName, fullFilePath, out exists, out previouslyPublished))
                {
                    if (exists && previouslyPublished)
                    {
                        retVal = true;
                    }
                    else
                    {
                        if (exists)
                        {
                            retVal = MasterCopyManager.WriteSourceDataToFile(rw, fullFilePath);
                        }
                    }
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Guarded by the disposed flag, so repeated calls do nothing. Only the managed branch
        /// clears the source item's cached data and drops the maps and updater. builder is left
        /// alone, so a finished package can still be read after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.sourceItem != null)
                    {
                        this.sourceItem.Clear();
                    }
                    this.sourceItem = null;
                    this.pagesMetaInfoUpdater = null;
                    this.fieldColumns = null;
                    this.allUserDataValueMap = null;
                }
    
                this.disposed = true;
            }
        }

        #endregion 

        #region CopyItem

        /// <summary>
        /// Default entry point, with duplicate handling and progress reporting enabled.
        /// </summary>
        internal void CopyItem()
        {
            CopyItem(true);
        }

        /// <summary>
        /// Runs all checks, classifies the item, then builds and compiles the package. The checks
        /// run in a fixed order and the first one that fails decides the reported status. Every
        /// failure is caught here and stored in processStatus, processStatusSeverity and the
        /// message fields instead of propagating, so callers must inspect those fields and Builder.
        /// An unexpected exception becomes GenericError with Abort severity.
        /// </summary>
        internal void CopyItem(bool trackProgress)
        {
            string thisMethod = "ItemCopyManager.CopyItem";
            Logger.MethodStart(thisMethod);
            try
            {
                // Stored first because CopyDocumentItem, CopyListItem, GetNewLinkItemValue and
                // CopyWebPartsForItem all read this field instead of taking a parameter.
                this.trackProgress = trackProgress;
                if (this.trackProgress)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceItem.DirName,
                        this.sourceItem.LeafName,
                        this.sourceItem.ItemId,
                        this.ItemType,
                        SharePointProcessStatus.CopyBegin);
                }

                // The version and authentication checks throw with InstanceAndDescendents
                // severity. That severity also makes the finally block discard any builder.
                this.SourceTargetVersionCheck();

                this.SourceTargetAuthenticationCheck();

                // Only reports a notice for record libraries. It never stops the copy.
                this.BlockEditCheck();

                // Source and target lists must share a base type. A mismatch fails only this
                // instance, and builder is still null at this point anyway.
                if (this.masterCopyManager.SourceListInfo.BaseType != this.masterCopyManager.TargetListInfo.BaseType)
                {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.ContentTypeNotSupported,
                        ProcessStatusSeverity.Instance);
                }

                // Only acts when the source is a survey and the target list already exists.
                this.CheckForTargetSurveyQuestions();

                // Parsed once here and passed to SetupItemTypeInfoFromContentType.
                // CopyDocumentItem parses the same id again for its own content type handling.
                ContentTypeIdInfo sourceItemContentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(this.sourceItem.ContentTypeId);
                // Evaluated now but enforced only after the type setup. A disallowed content type
                // that also hits one of the specific checks below is therefore reported with that
                // specific status instead.
                bool contentTypeAllowedOnTarget = this.masterCopyManager.ContentTypeAllowedInTarget(sourceItemContentTypeIdInfo, false);

                // The root of a discussion thread cannot be copied as a plain item, whatever the
                // target is.
                if (SharePointStaticFunctions.ContainsContentTypeId(this.sourceItem.ContentTypeId, ContentTypeIds.DISCUSSION_CONTENT_TYPE_ID))
                {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.DiscussionRootCopyAsItemNotAllowed,
                        ProcessStatusSeverity.Instance);
                }

                // A text box list target is accepted only while it holds no items, so a second
                // copy into it fails with TextBoxListContainsData.
                if (this.masterCopyManager.TargetListInfo.ServerTemplate == SharePointListServerTemplate.TextBox)
                {
                    if (this.masterCopyManager.TargetListInfo.GetChildCount(PowerControlsObjectTypes.Item) > 0)
                    {
                        throw new ProcessStatusException(
                            SharePointProcessStatus.TextBoxListContainsData,
                            ProcessStatusSeverity.Instance);
                    }
                }

                // Skipped when a whole web is being copied. Otherwise CheckNonSeriesList may
                // throw, and it may also extend targetWebRelativePath with the hidden meeting
                // folder, so it must run before the builders read that path.
                if (this.masterCopyManager.OriginalSourceObjectType != PowerControlsObjectType.Web)
                {
                    this.CheckNonSeriesList();
                }

                // Workflow task and workflow history items are refused together with their
                // descendants.
                if (SharePointStaticFunctions.ContainsContentTypeId(this.sourceItem.ContentTypeId, ContentTypeIds.WORKFLOW_TASK_CONTENT_TYPE_ID))
                {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.WorkflowTaskNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents);
                }

                if (SharePointStaticFunctions.ContainsContentTypeId(this.sourceItem.ContentTypeId, ContentTypeIds.WORKFLOW_HISTORY_CONTENT_TYPE_ID))
                {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.ItemTypeNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents);
                }

                // Sets itemType, specialItemType and specialLinkItemType, which the rewrite map
                // setup and both builders depend on, so it must come before them.
                if(!this.SetupItemTypeInfoFromContentType(sourceItemContentTypeIdInfo))
                {
                    Logger.Write(
                        string.Format(
                            "{0} - Failed to copy item {1}.  Unsupported content type {2}",
                            thisMethod,
                            this.SourceDirLeafName,
                            SharePointStaticFunctions.ConvertByteArrayToString(sourceItemContentTypeIdInfo.ContentTypeId)));

                    throw new ProcessStatusException(
                        SharePointProcessStatus.ItemTypeNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents);
                }

                // Enforced here so that a content type that is not allowed fails with
                // InstanceAndDescendents severity after the item type has been accepted.
                if (!contentTypeAllowedOnTarget)
                {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.ContentTypeNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents);
                }

                // Must follow the type setup, because the rules it builds depend on
                // specialItemType, and it may also create pagesMetaInfoUpdater for page types.
                this.SetupAllUserDataValueMap();

                // Checks the path length before any rename. CreateUniqueDocumentName keeps renamed
                // names within the same maximum by itself.
                MasterCopyManager.CheckPathLength(this.targetDirName, this.NewDirLeafName);

                // Items with a stream or a setup path go to the document builder, and everything
                // else goes to the list item builder.
                if (this.itemType == ItemCopyType.Document)
                {
                    this.builder = this.CopyDocumentItem();
                }
                else
                {
                    this.builder = this.CopyListItem();
                }

                // Reached only when a builder was returned without an exception, so a failed item
                // is never compiled.
                this.builder.CompilePackage();
            }
            catch (ProcessStatusException psEx)
            {
                // Expected refusals such as duplicates or unsupported types are logged at verbose
                // level only. Their status and message inserts are then copied into the inherited
                // fields for the final report.
                Logger.Write(string.Format("{0} - ProcessStatusException '{1}' creating item {2}. Message={3}",
                    thisMethod, psEx.Status, SourceDirLeafName, (string.IsNullOrEmpty(psEx.Message) ? "none" : psEx.Message)), System.Diagnostics.TraceLevel.Verbose);
                this.processStatus = psEx.Status;
                this.processStatusSeverity = psEx.Severity;
                this.processErrorMessages = psEx.AdditionalMessages;
                this.processErrorInserts = psEx.MessageInserts;
            }
            catch (Exception ex)
            {
                // Anything else is logged as a failure and mapped to GenericError with Abort
                // severity.
                Logger.Fail(string.Format("{0} - Exception creating item {1}: {2}", thisMethod, SourceDirLeafName, ex), false);
                this.processStatus = SharePointProcessStatus.GenericError;
                this.processStatusSeverity = ProcessStatusSeverity.Abort;
            }
            finally
            {
                if (this.trackProgress)
                {
                    // The closing report carries whatever status the inherited fields hold at this
                    // point, including the messages and inserts from a caught refusal.
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                            this.sourceItem.DirName,
                            this.sourceItem.LeafName,
                            this.sourceItem.ItemId,
                            this.ItemType,
                            processStatus, processErrorInserts, processErrorMessages);
                }

                //Only keep builder if we don't want to abort
                if (processStatusSeverity == ProcessStatusSeverity.Abort || processStatusSeverity == ProcessStatusSeverity.InstanceAndDescendents)
                {
                    builder = null;
                }

                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region TargetListExists

        /// <summary>
        /// Scans the target's list collection linearly and compares each ID attribute
        /// case-insensitively with the source GUID wrapped in braces. For example, a source id
        /// 1A2B…F0 is searched for as '{1a2b…f0}'. GetLists is called on every invocation, and
        /// every returned node is expected to carry an ID attribute.
        /// </summary>
        internal bool TargetListExists(Guid sourceListId)
        {
            string thisMethod = "ItemCopyManager.TargetListExists";
            Logger.MethodStart(thisMethod);
          
            try
            {
                bool exists = false;
                string searchStr = "{" + sourceListId.ToString().ToLower() + "}";
                foreach (XmlNode list in this.masterCopyManager.TargetDataProvider.GetLists())
                {
                    if (list.Attributes["ID"].Value.ToLower() == searchStr)
                    {
                        exists = true;
                        break;
                    }
                }

                return exists;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region CopyDocumentItem

        /// <summary>
        /// Builds a document package in a fixed order. It resolves a name conflict, collects field
        /// values, users, lookups and the setup-path user, and adjusts MetaInfo and master-page
        /// names. It then creates the builder and adds web parts, users, lookup data, content type,
        /// the current stream, older versions, comments and item permissions. Missing file streams
        /// and RBS errors become ProcessStatusException with InstanceAndDescendents severity. Other
        /// exceptions are logged and rethrown for CopyItem to record.
        /// </summary>
        private IExportItemBase CopyDocumentItem()
        {
            string thisMethod = "ItemCopyManager.CopyDocumentItem";
            Logger.MethodStart(thisMethod);

            IExportDocumentPackageBuilder builder = null;
            try
            {
                // Conflict handling only runs while progress is tracked, because it asks the
                // progress provider for the user's decision.
                if (this.trackProgress)
                {
                    if (this.masterCopyManager.TargetListInfo.ListItemExists(targetDirName, sourceItem.LeafName))
                    {
                        CopyErrorActions action = this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                            this.sourceItem.DirName,
                            this.sourceItem.LeafName,
                            this.sourceItem.ItemId,
                            this.ItemType,
                            SharePointProcessStatus.DuplicateObject);
                        // Rename picks a free name in the same folder, Continue skips only this
                        // instance, and Cancel aborts the whole operation. Any other answer falls
                        // through and the copy keeps the existing name.
                        if (action == CopyErrorActions.Rename)
                        {
                            this.leafName = this.CreateUniqueDocumentName(this.sourceItem.LeafName);
                        }
                        else if (action == CopyErrorActions.Continue)
                        {
                            throw new ProcessStatusException(
                                SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied,
                                ProcessStatusSeverity.Instance);
                        }
                        else if (action == CopyErrorActions.Cancel)
                        {
                            throw new ProcessStatusException(
                                SharePointProcessStatus.UserCancelledOperation,
                                ProcessStatusSeverity.Abort);
                        }
                    }
                }

                ContentTypeIdInfo sourceItemContentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(this.sourceItem.ContentTypeId);

                // A missing author or editor falls back to the administrator id constant, so the
                // package always names a user for both.
                int? authorId = sourceItem.AuthorId;
                int? editorId = sourceItem.EditorId;

                if (!authorId.HasValue)
                {
                    authorId = SharePointConstants.ADMIN_USER_ID;
                }
                if (!editorId.HasValue)
                {
                    editorId = SharePointConstants.ADMIN_USER_ID;
                }

                Dictionary<string, string> fieldValues;
                List<int> userIds;
                List<LookupListMapType> lookupListMap;
                // Reads the current version's values. userIds and lookupListMap collect the user
                // and lookup references those values contain, which must be packaged alongside
                // them.
                this.GetFieldValueMappings(this.sourceItem.UIVersion, out fieldValues, out userIds, out lookupListMap);

                int? setupPathUserId = null;
                // The setup-path user is stored as a login, so it is resolved to a source user id.
                // If the lookup finds nothing, the id stays null and AddUserToPackage receives
                // null further down.
                if (!string.IsNullOrEmpty(this.sourceItem.SetupPathUser))
                {
                    SharePointUserInformation userInfo = null;
                    this.masterCopyManager.SourceDataProvider.TryGetUserInformationByLogin(this.sourceItem.SiteId, this.sourceItem.SetupPathUser, out userInfo);
                    if (userInfo != null)
                    {
                        setupPathUserId = userInfo.Id;
                    }
                }

                string metaInfoToUse = this.sourceItem.MetaInfo;
                // For page types with an updater, master-page and web paths inside MetaInfo are
                // rewritten for the target folder and the possibly renamed leaf name.
                if (this.IsPageTypeCopy() && this.pagesMetaInfoUpdater != null)
                {
                    metaInfoToUse = this.pagesMetaInfoUpdater.TransformContentInfo(metaInfoToUse, this.targetDirName, this.leafName);
                }

                string setupPathToUse = this.sourceItem.SetupPath;
                // Runs only for master-page catalog copies that need the experience update and
                // when automatic updates are allowed. It changes leafName after the conflict
                // check, so the package carries the updated name.
                if (this.IsMasterPageCopy && masterCopyManager.IsCopyFrom2007To2010Exp && SharePointStaticFunctions.AllowAutoMasterPageUpdate)
                {
                    this.leafName = masterCopyManager.UpdateMasterPageNameFor2010ExpCompatibility(this.leafName, "");
                    setupPathToUse = masterCopyManager.UpdateMasterPageNameFor2010ExpCompatibility(setupPathToUse, "\\");
                    // Applied after the name update, so a default master page that was renamed to
                    // v4.master gets its template path mapped as well.
                    setupPathToUse = this.FixDefaultMasterPageSetupPath(setupPathToUse);
                }

                List<TargetLinkInfo> targetLinks = this.sourceItem.GetTargetLinks();

                // Takes this.leafName, so a rename or master-page update above is carried into the
                // package. The negated HasStream flag and the setup path tell the builder whether
                // the document has content of its own.
                builder = ExportPackageBuilderFactory.GetExportDocumentPackageBuilder(
                    this.masterCopyManager.TargetInformation,
                    this.temporaryFolder,
                    this.masterCopyManager.TargetSiteCollectionUrl,
                    this.masterCopyManager.TargetListInfo.ParentWebUrl,
                    this.sourceItem.ItemId,
                    this.sourceItem.WebId,
                    this.sourceItem.ListId,
                    this.sourceItem.ParentId,
                    this.targetWebRelativePath,
                    this.sourceItem.Id,
                    this.leafName,
                    this.sourceItem.CheckinComment,
                    authorId,
                    editorId,
                    this.sourceItem.ContentTypeId,
                    metaInfoToUse,
                    this.sourceItem.UIVersionString,
                    !this.sourceItem.HasStream,
                    setupPathToUse,
                    this.sourceItem.SetupPathVersion,
                    setupPathUserId,
                    this.masterCopyManager.SourceListFields,
                    fieldValues,
                    targetLinks,
                    this.sourceItem.Created,
                    this.sourceItem.Modified,
                    (ModerationStatusType)this.sourceItem.ModerationStatus,
                    this.masterCopyManager.Cache);

                //webparts
                this.CopyWebPartsForItem(builder, this.sourceItem.UIVersionString, this.sourceItem.UIVersion, this.sourceItem.Level);

                //field users
                this.masterCopyManager.AddUserToPackage(builder, authorId);
                // The author and editor are added even when they fell back to the administrator
                // id.
                this.masterCopyManager.AddUserToPackage(builder, editorId);
                
                // Adds every user referenced by user fields of the current version.
                foreach (int userId in userIds)
                {
                    this.masterCopyManager.AddUserToPackage(builder, userId);
                }

                //setpathuser
                this.masterCopyManager.AddUserToPackage(builder, setupPathUserId);

                // Adds a lookup list map entry and a lookup item for every reference collected
                // from the current version.
                this.AddLookupListMapData(lookupListMap, builder);

                //content type
                this.AddContentType(builder, sourceItemContentTypeIdInfo);


                //file
                if (this.sourceItem.HasStream)
                {
                    // Only documents with a stored stream get a content file. It passes no version
                    // number together with the source's own IsCurrentVersion flag and level, and
                    // the builder's InitialFilePath is where the data goes.
                    this.WriteDocumentToFile(
                        builder.InitialFilePath,
                        null,
                        this.sourceItem.IsCurrentVersion,
                        this.sourceItem.Level);
                }

                // Older versions are added after the current one, and each gets its own file entry
                // and web parts.
                this.AddVersions(builder, setupPathUserId);

                // Comments are packaged only when the copy data includes a non-empty DocComments
                // table.
                if (sourceItem.CopyInfo.ContainsKey("DocComments") && sourceItem.CopyInfo["DocComments"].Rows.Count > 0)
                {
                    this.AddComments(builder);
                }

                //Doc Security
                if (!this.masterCopyManager.IsSiteCopied(sourceItem.WebId))
                {
                    // Target URL of the item, built from the parent web, the target relative path
                    // and the target leaf name.
                    string fullUrlTargetItem = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetListInfo.ParentWebUrl, this.targetWebRelativePath, this.leafName);
                    this.AddCustomPermissions(builder,
                    this.sourceItem.SiteId,
                    this.sourceItem.WebId,
                    this.sourceItem.ItemId,
                    this.sourceItem.DirName,
                    this.sourceItem.LeafName,
                    CustomPermsScopeType.ItemAndFolder,
                    fullUrlTargetItem);
                }
            }
            catch(ProcessStatusException psEx)
            {
                Logger.Write(string.Format("{0} - ProcessStatusException '{1}'. Message={2}",
                    thisMethod, psEx.Status, (string.IsNullOrEmpty(psEx.Message) ? "none" : psEx.Message)), System.Diagnostics.TraceLevel.Verbose);
                throw;
            }
            catch (SqlLibMissingFileStreamFileException sqlLibMissingFileStreamFileEx)
            {
                Logger.Write(string.Format("{0} - Missing filestream exception: {1}", thisMethod, sqlLibMissingFileStreamFileEx.FileName), 
                    System.Diagnostics.TraceLevel.Error);
                // Maps a missing file stream to FileStreamNotFound so that the item and its
                // descendants are reported and skipped.
                throw new ProcessStatusException(SharePointProcessStatus.FileStreamNotFound, ProcessStatusSeverity.InstanceAndDescendents);
            }
            catch (ERBSIOError erbsIOEx)
            {
                Logger.Write(string.Format("{0} - An error occurred opening the file: '{1}': '{2}'", thisMethod, erbsIOEx.BlobStreamIdentifier, erbsIOEx.Error),
                    System.Diagnostics.TraceLevel.Error);
                // I/O and initialisation errors from remote blob storage are both reported as
                // RBSAccessError.
                throw new ProcessStatusException(SharePointProcessStatus.RBSAccessError, ProcessStatusSeverity.InstanceAndDescendents);

            }
            catch (ERBSException erbsEx)
            {
                Logger.Write(string.Format("{0} - RBS initialisation error: {1}", thisMethod, erbsEx.RBSDiagnosticsMessage));
                throw new ProcessStatusException(SharePointProcessStatus.RBSAccessError, ProcessStatusSeverity.InstanceAndDescendents);
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception creating the document {1}: {2}", thisMethod, SourceDirLeafName, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }

            return builder;
        } 

        #endregion

        #region AddContentType

        /// <summary>
        /// Acts only when the original copy source is a site collection, folder, list instance or
        /// single item. It first tries the source list's content types with a template path fixed
        /// by FixDocumentTemplatePath. If that fails, it searches for the closest target content
        /// type. When the source definition exists and the source base id is at least as long as
        /// the match, the content type is added again with the fixed path. Otherwise the item is
        /// pointed at the matched target id.
        /// </summary>
        private void AddContentType(IExportDocumentPackageBuilder documentBuilder,
            ContentTypeIdInfo sourceItemContentTypeIdInfo)
        {
            string thisMethod = "ItemCopyManager.AddContentType";
            Logger.MethodStart(thisMethod);

            try
            {
                if ((masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.SiteCollection)                    
                    || (masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.Folder)
                    || (masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.ListInstance)
                    || (masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.Item))
                {
                    //Check for content types defined at the list level
                    string setupPathOverRide = this.FixDocumentTemplatePath(
                        this.sourceItem.DirName,
                        this.sourceItem.LeafName,
                        this.sourceItem.ItemId,
                        this.ItemType,
                        this.masterCopyManager.SourceListInfo.ContentTypes);
                    if (!documentBuilder.AddContentTypeFromListOfContentTypes(this.sourceItem.ContentTypeId, setupPathOverRide))
                    {
                        byte[] targetMatchingContentTypeId = null;
                        ContentTypeIdInfo targetMatchingContentTypeInfo = null;

                        // Content type ids are hierarchical, and a child id extends its parent's
                        // id, so comparing lengths tells whether the source type is at least as
                        // specific as the target match. For example, a 2-byte base id against a
                        // 2-byte match keeps the source type.
                        int baseContentTypeLength = sourceItemContentTypeIdInfo.BaseContentTypeId.GetLength(0);

                        int targetContentTypeLen = 0;
                        bool foundMatch = this.FindMatchingTargetContentTypeId(
                            sourceItemContentTypeIdInfo,
                            ref targetMatchingContentTypeInfo,
                            ref targetMatchingContentTypeId);
                        
                        if (foundMatch)
                        {
                            // Without a match this stays 0, so any non-empty source definition
                            // wins the length comparison.
                            targetContentTypeLen = (targetMatchingContentTypeId == null) 
                                ? 0 
                                : targetMatchingContentTypeId.GetLength(0);
                        }

                        using (DataTable ctDT = masterCopyManager.SourceDataProvider.GetContentTypeInformation(
                            this.sourceItem.SiteId, 
                            1,
                            sourceItemContentTypeIdInfo.BaseContentTypeId))
                        {
                            if ((ctDT != null) && (ctDT.Rows.Count > 0))
                            {
                                // Definition only decides whether this branch applies. The path
                                // passed on is recomputed by FixDocumentTemplatePath, the same way
                                // as in the first attempt.
                                setupPathOverRide = DbConvert.To<string>(ctDT.Rows[0]["Definition"]);
                                if ((!string.IsNullOrEmpty(setupPathOverRide)) && (baseContentTypeLength >= targetContentTypeLen))
                                {
                                    setupPathOverRide = this.FixDocumentTemplatePath(
                                        this.sourceItem.DirName,
                                        this.sourceItem.LeafName,
                                        this.sourceItem.ItemId,
                                        this.ItemType,
                                        this.masterCopyManager.SourceListInfo.ContentTypes);
                                    documentBuilder.AddContentTypeFromListOfContentTypes(this.sourceItem.ContentTypeId, setupPathOverRide);
                                }
                                else if (foundMatch)
                                {
                                    byte[] contentTypeID = null;

                                    // Takes the most specific id the match has: the list-level id,
                                    // then the content type id, then the base id.
                                    if (targetMatchingContentTypeInfo.ListContentTypeId != null)
                                    {
                                        contentTypeID = targetMatchingContentTypeInfo.ListContentTypeId; 
                                    }
                                    else if (targetMatchingContentTypeInfo.ContentTypeId != null)
                                    {
                                        contentTypeID = targetMatchingContentTypeInfo.ContentTypeId; 
                                    }
                                    else
                                    {
                                        contentTypeID = targetMatchingContentTypeInfo.BaseContentTypeId; 
                                    }

                                    documentBuilder.SetItemContentTypeId(contentTypeID);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region SetupKpiItemViewName

        /// <summary>
        /// For KPI items, reads the view GUID and view name from the fields whose display names are
        /// 'ViewGuid' and 'ViewName'. When no name is stored but a GUID is, the name is read from
        /// the source web part row with that id. The name in kpiItemViewName is later used to find
        /// the matching view on the target. The method runs at the start of every
        /// GetFieldValueMappings pass.
        /// </summary>
        private void SetupKpiItemViewName(int? uiVersion)
        {
            string thisMethod = "ItemCopyManager.SetupKpiItemViewName";
            Logger.MethodStart(thisMethod);

            try
            {
                if (IsKpiItemCopy())
                {
                    Guid? viewGuid = null;

                    //Check ddwrt fields for viewGuid and viewName
                    foreach (FieldColumn fieldCol in this.fieldColumns)
                    {
                        if (fieldCol.DisplayName == "ViewGuid")
                        {
                            string viewGuidValue = null;
                            // With a version number, the GUID comes from that version's copy data
                            // and DBNull counts as absent. Without one, the current field value is
                            // used.
                            if (uiVersion != null)
                            {
                                object objectValue;
                                this.sourceItem.GetFieldValueFromCopyData(fieldCol.Name, (int)uiVersion, out objectValue);
                                if (!(objectValue is DBNull))
                                {
                                    viewGuidValue = (string)objectValue;
                                }
                            }
                            else
                            {
                                viewGuidValue = this.sourceItem.GetFieldValueObject(fieldCol.Name).ToString();
                            }

                            if(!string.IsNullOrEmpty(viewGuidValue))
                            {
                                // A malformed GUID string throws FormatException. This call sits
                                // outside the per-column handler, so the exception reaches
                                // CopyItem's generic handler.
                                viewGuid = new Guid(viewGuidValue.ToString());
                            }
                        }
                        else if (fieldCol.DisplayName == "ViewName")
                        {
                            // ViewName is always read from the current item, whichever version is
                            // being processed.
                            kpiItemViewName = this.sourceItem.GetFieldValueObject(fieldCol.Name).ToString();
                        }
                    }

                    // Looks up the name by GUID only when no view name was found in the fields.
                    if (string.IsNullOrEmpty(kpiItemViewName) && viewGuid != null)
                    {
                        using (DataTable xspWebParts = this.masterCopyManager.SourceDataProvider.GetWebPartsByWebPartId(
                            this.sourceItem.SiteId,
                            (Guid)viewGuid))
                        {
                            if (xspWebParts != null && xspWebParts.Rows.Count > 0)
                            {
                                kpiItemViewName = DbConvert.To<string>(xspWebParts.Rows[0]["tp_DisplayName"]);
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region GetNewLinkItemValue

        /// <summary>
        /// Rewrites a field value for link, KPI and user-information items, keyed on the field's
        /// display name. URL, DetailLink and DataSource paths are mapped from the source web or
        /// site collection to the target. ViewGuid becomes the id of the target view found from the
        /// remembered DataSource. Embedded source URLs in 'About me' and 'Notes' rich text are
        /// replaced. Warnings for http paths and dangling links are raised at most once per pass
        /// through the ref flags. Any exception is logged as a warning and reported as a dangling
        /// link, and the value computed so far is returned.
        /// </summary>
        private object GetNewLinkItemValue(string fieldName, object fieldValue, int uiVersion, 
            ref bool linkWarningDisplayed, ref bool httpWarningDisplayed)
        {
            string thisMethod = "ItemCopyManager.GetNewLinkItemValue";
            Logger.MethodStart(thisMethod);
            object returnValue = fieldValue;

            try
            {
                bool httpPath = false;
                if (fieldName == "URL" || fieldName == "DetailLink" || fieldName == "DataSource")
                {
                    string fieldValueString = fieldValue as string;
                    string fieldValueStringForLinkItemUrlOrDataSourceOrig = fieldValue as string;     

                    // Values without a slash, such as plain names, are not treated as paths and
                    // are returned unchanged.
                    if(!string.IsNullOrEmpty(fieldValueString) && fieldValueString.Contains("/"))
                    {
                        // Encoded spaces are decoded first so that an encoded path can still match
                        // the source URL prefixes.
                        fieldValueString = fieldValueString.Replace("%20", " ");

                        if(fieldValueString.StartsWith("http"))
                        {
                            if (this.trackProgress && !httpWarningDisplayed)
                            {
                                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                    this.sourceItem.DirName,
                                    this.sourceItem.LeafName, 
                                    this.sourceItem.ItemId,
                                    this.ItemType,
                                    SharePointProcessStatus.ItemContainsHttpPath,
                                    uiVersion);
                            }

                            httpPath = true;
                            httpWarningDisplayed = true;

                            if(this.IsLinkItemCopy())
                            {
                                return fieldValueString;
                            }

                            Uri sourceHttpUri = new Uri(fieldValueString);
                            fieldValueString = System.Web.HttpUtility.UrlDecode(sourceHttpUri.AbsolutePath);      
                            fieldValueStringForLinkItemUrlOrDataSourceOrig = fieldValueString;
                        }

                        bool found = false;
                        // For example, with sourceWebUrl '/sites/a/web' and the value
                        // '/sites/a/web/Lists/x', the rest '/Lists/x' is appended to the target
                        // parent web URL.
                        if(fieldValueString.StartsWith(this.sourceWebUrl))
                        {
                            string relativeWebPath = fieldValueString.Substring(this.sourceWebUrl.Length);
                            fieldValueString = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetListInfo.ParentWebUrl, relativeWebPath);
                            found = true;
                        }
                        else if (fieldValueString.StartsWith(this.sourceRootSiteUrl))
                        {
                            string relativePath = fieldValueString.Substring(this.sourceRootSiteUrl.Length);
                            fieldValueString = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath, relativePath);
                            found = true;
                        }

                        // The original path is kept only when one of the prefixes matched, so that
                        // LinkPointsWithinSitePackage can later test whether the link stays inside
                        // the copied content.
                        if (found)
                        {
                            fieldValueString = SharePointStaticFunctions.PrependSlash(fieldValueString);
                            if (fieldName == "DataSource" && this.IsKpiItemCopy())
                            {
                                //save for dealing with viewname later
                                kpiItemDataSource = fieldValueString;
                                linkItemUrlOrDataSourceOrig = SharePointStaticFunctions.PrependSlash(fieldValueStringForLinkItemUrlOrDataSourceOrig);
                            }
                            else if (fieldName == "URL" && this.IsLinkItemCopy())
                            {
                                linkItemUrlOrDataSourceOrig = SharePointStaticFunctions.PrependSlash(fieldValueStringForLinkItemUrlOrDataSourceOrig);
                            }

                            if (httpPath)
                            {
                                fieldValueString = this.GetNewHttpPath() +
                                                   fieldValueString;
                            }

                            returnValue = fieldValueString;
                        }

                        // Only server-relative values are checked, and only once per pass. A link
                        // that LinkPointsWithinSitePackage places inside the copied content is not
                        // reported. A value that matched no prefix is checked as it stands.
                        if (fieldValueString.StartsWith("/")
                            && !linkWarningDisplayed
                            && !this.masterCopyManager.PathExistsOnTarget(fieldValueString)
                            && !this.LinkPointsWithinSitePackage())
                        {
                            linkWarningDisplayed = true;
                            if (this.trackProgress)
                            {
                                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                    this.sourceItem.DirName,
                                    this.sourceItem.LeafName,
                                    this.sourceItem.ItemId,
                                    this.ItemType,
                                    SharePointProcessStatus.ItemLinkPointerDoesNotExist, uiVersion);
                            }
                        }
                    }
                }
                else if (fieldName == "ViewGuid" && !string.IsNullOrEmpty(kpiItemDataSource))
                {
                    // Needs kpiItemDataSource from an earlier DataSource field. A page URL is
                    // trimmed to its folder, for example '/sites/t/Lists/K/AllItems.aspx' becomes
                    // '/sites/t/Lists/K', before the view lookup.
                    if (kpiItemDataSource.EndsWith(".aspx"))
                    {
                        int lastIndexOfSlash = kpiItemDataSource.LastIndexOf('/');
                        kpiItemDataSource = kpiItemDataSource.Substring(0, lastIndexOfSlash);
                    }

                    // Inside the copied content, the source GUID is left unchanged and a
                    // dangling-link warning is raised once, even when progress tracking is off.
                    if (LinkPointsWithinSitePackage())
                    {
                        if (!linkWarningDisplayed)
                        {
                            this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                this.sourceItem.DirName,
                                this.sourceItem.LeafName,
                                this.sourceItem.ItemId,
                                this.ItemType,
                                SharePointProcessStatus.ItemLinkPointerDoesNotExist, uiVersion);
                        }

                        linkWarningDisplayed = true;
                    }
                    else
                    {
                        // The value becomes the Guid returned by GetViewName for the remembered
                        // view name. It is later turned into text with ToString.
                        returnValue = this.masterCopyManager.TargetDataProvider.GetViewName(kpiItemDataSource, this.kpiItemViewName);
                    }
                }
                else if (fieldName == "About me" || fieldName == "Notes")
                {     
                    // Replaces each occurrence of either source prefix only where it starts the
                    // text or follows a quote, '=' or a space, so that only attribute values and
                    // standalone URLs change. For example, href="/sites/a/web/doc" becomes
                    // href="<target parent web>/doc".
                    string fieldValueString = fieldValue as string;

                    //repair paths in the url
                    int ii = 0;
                    while(true)
                    {
                        // The web prefix is searched first, and the site-collection prefix is
                        // searched only when no further web prefix occurs.
                        int idx = fieldValueString.IndexOf(this.sourceWebUrl, ii);
                        if(idx == -1)
                        {
                            idx = fieldValueString.IndexOf(this.sourceRootSiteUrl, ii);
                        }
                        if (idx == -1)
                        {
                            break;
                        }

                        if(idx == 0 || fieldValueString[idx-1] == '"' || fieldValueString[idx - 1] == '=' || fieldValueString[idx - 1] == ' ')
                        {
                            if (fieldValueString.Substring(idx).StartsWith(this.sourceWebUrl))
                            {
                                fieldValueString = fieldValueString.Remove(idx, this.sourceWebUrl.Length);
                                fieldValueString = fieldValueString.Insert(idx, this.masterCopyManager.TargetListInfo.ParentWebUrl);
                            }
                            else if (fieldValueString.Substring(idx).StartsWith(this.sourceRootSiteUrl))
                            {
                                fieldValueString = fieldValueString.Remove(idx, this.sourceRootSiteUrl.Length);
                                fieldValueString = fieldValueString.Insert(idx, this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath);
                            }
                        }

                        // The search resumes one character after the start of the match, so the
                        // same occurrence is not found again.
                        ii = idx+1;
                    }

                    returnValue = fieldValueString;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("{0} - Failed when trying to get new path or viewGuid - {1}", thisMethod, ex.Message), System.Diagnostics.TraceLevel.Warning);
                if (!linkWarningDisplayed)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceItem.DirName,
                        this.sourceItem.LeafName,
                        this.sourceItem.ItemId,
                        this.ItemType,
                        SharePointProcessStatus.ItemLinkPointerDoesNotExist, uiVersion);
                }
                linkWarningDisplayed = true;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }

            return returnValue;
        }

        /// <summary>
        /// True when the whole site collection has already been copied, or when a web is being
        /// copied and the remembered original link path lies under the original source site path.
        /// </summary>
        private bool LinkPointsWithinSitePackage()
        {
            return masterCopyManager.SiteCollectionCopyStatus == MasterCopyManager.SiteCollectionCopyStatusEnum.Copied
                || (masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.Web
                   && linkItemUrlOrDataSourceOrig.StartsWith(this.masterCopyManager.OriginalSourceSitePath));
        }

        #endregion

        #region FindMatchingTargetContentTypeId

        /// <summary>
        /// Makes three passes over the target list's content types, from most to least specific:
        /// exact list content type id, then content type id, then base id. The first hit in the
        /// earliest pass wins and sets both ref values. With no hit, both are null and false is
        /// returned. When a pass has several matches, the dictionary's enumeration order decides
        /// between them.
        /// </summary>
        private bool FindMatchingTargetContentTypeId(ContentTypeIdInfo sourceItemContentTypeIdInfo,
            ref ContentTypeIdInfo targetMatchingContentTypeInfo,
            ref byte[] targetMatchingContentTypeId)
        {
            string thisMethod = "ItemCopyManager.FindMatchingTargetContentTypeId";
            Logger.MethodStart(thisMethod);

            targetMatchingContentTypeId = null;
            targetMatchingContentTypeInfo = null;
            try
            {
                //Check for specific type
                foreach (KeyValuePair<string, ContentTypeIdInfo> kvp in masterCopyManager.TargetListInfo.ContentTypes)
                {
                    if (SharePointStaticFunctions.EqualByteArrays(
                        sourceItemContentTypeIdInfo.ListContentTypeId,
                        kvp.Value.ListContentTypeId))
                    {
                        targetMatchingContentTypeInfo = kvp.Value;
                        targetMatchingContentTypeId = kvp.Value.ListContentTypeId;
                        return true;
                    }
                }

                //Check for custom types that derive from OOTB types
                foreach (KeyValuePair<string, ContentTypeIdInfo> kvp in masterCopyManager.TargetListInfo.ContentTypes)
                {
                    if (SharePointStaticFunctions.EqualByteArrays(
                        sourceItemContentTypeIdInfo.ContentTypeId,
                        kvp.Value.ContentTypeId))
                    {
                        targetMatchingContentTypeInfo = kvp.Value;
                        targetMatchingContentTypeId = kvp.Value.ContentTypeId;
                        return true;
                    }
                }

                //Check for base types
                foreach (KeyValuePair<string, ContentTypeIdInfo> kvp in masterCopyManager.TargetListInfo.ContentTypes)
                {
                    if (SharePointStaticFunctions.EqualByteArrays(
                        sourceItemContentTypeIdInfo.BaseContentTypeId,
                        kvp.Value.BaseContentTypeId))
                    {
                        targetMatchingContentTypeInfo = kvp.Value;
                        targetMatchingContentTypeId = kvp.Value.BaseContentTypeId;
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region CopyListItem

        /// <summary>
        /// Builds a package for an item without content. It resolves duplicates by item GUID and,
        /// when the target is the source list itself, also checks the recycle bin. It then collects
        /// field values, creates the builder and adds thread index, instance id, users, lookups,
        /// content type, versions, permissions, event receivers and attachments. All exceptions are
        /// logged and rethrown for CopyItem to record.
        /// </summary>
        private IExportItemBase CopyListItem()
        {
            string thisMethod = "ItemCopyManager.CopyListItem";
            Logger.MethodStart(thisMethod);

            IExportItemPackageBuilder builder = null;
            try
            {
                Guid itemId = sourceItem.ItemId;

                if (this.trackProgress)
                {
                    // Duplicates are detected by item GUID, not by name. Rename gives the copy a
                    // fresh GUID, and Continue uses InstanceAndDescendents severity, which makes
                    // CopyItem drop the builder.
                    if (this.masterCopyManager.TargetListInfo.ListItemExists(itemId))
                    {
                        CopyErrorActions action = this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                            this.sourceItem.DirName,
                            this.sourceItem.LeafName,
                            this.sourceItem.ItemId,
                            this.ItemType,
                            SharePointProcessStatus.DuplicateObject);
                        if (action == CopyErrorActions.Rename)
                        {
                            itemId = System.Guid.NewGuid();
                        }
                        else if (action == CopyErrorActions.Continue)
                        {
                            throw new ProcessStatusException(
                                SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied,
                                ProcessStatusSeverity.InstanceAndDescendents);
                        }
                        else if (action == CopyErrorActions.Cancel)
                        {
                            throw new ProcessStatusException(
                                SharePointProcessStatus.UserCancelledOperation,
                                ProcessStatusSeverity.Abort);
                        }
                    }
                    else if (this.trackProgress && 
                        this.masterCopyManager.TargetSharePointVersion == SharePointVersion.v2007
                        && this.masterCopyManager.TargetListInfo.Exists 
                        && this.masterCopyManager.TargetListInfo.ListId == this.sourceItem.ListId
                        && this.masterCopyManager.TargetListInfo.WebId == this.sourceItem.WebId
                        && this.masterCopyManager.TargetListInfo.SiteId == this.sourceItem.SiteId)
                    {
                        // Reached only for a v2007 target that is the very list the item came
                        // from, matched by list, web and site ids. A recycled item at the same
                        // path is treated as a duplicate, and the user is asked what to do.
                        Service.Types.RecycleBinItem itemInRecycleBin = this.masterCopyManager.TargetDataProvider.CheckRecycleBinForItem(sourceItem.DirName, sourceItem.LeafName, Service.Types.SPXSPRecycleBinItemType.Item);
                        if(itemInRecycleBin != null)
                        {
                            CopyErrorActions action = this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                this.sourceItem.DirName,
                                this.sourceItem.LeafName,
                                this.sourceItem.ItemId,
                                this.ItemType,
                                SharePointProcessStatus.DuplicateRecycleBinObject);
                            if (action == CopyErrorActions.Rename)
                            {
                                itemId = System.Guid.NewGuid();
                            }
                            else if (action == CopyErrorActions.Continue)
                            {
                                throw new ProcessStatusException(
                                    SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied,
                                    ProcessStatusSeverity.InstanceAndDescendents);
                            }
                            else if (action == CopyErrorActions.Cancel)
                            {
                                throw new ProcessStatusException(
                                    SharePointProcessStatus.UserCancelledOperation,
                                    ProcessStatusSeverity.Abort);
                            }
                            else if (action == CopyErrorActions.Overwrite)                            
                            {
                                // Overwrite purges the recycled item first. A failed delete is
                                // only logged, and the copy goes on with the original id.
                                if (!this.masterCopyManager.TargetDataProvider.DeleteRecycleBinItem(itemInRecycleBin.ID))
                                {
                                    Logger.Write(string.Format("{0} - Failed to delete recycle bin item {1} {2}.", thisMethod, sourceItem.DirName, sourceItem.LeafName), System.Diagnostics.TraceLevel.Error);
                                }
                            }                            
                        }
                        else
                        {
                            // When no recycled item matches, the same path is queried with the
                            // SubWeb item type. A hit logs a warning and assigns a new GUID
                            // without asking the user.
                            Service.Types.RecycleBinItem folderInRecycleBin = this.masterCopyManager.TargetDataProvider.CheckRecycleBinForItem(sourceItem.DirName, sourceItem.LeafName, Service.Types.SPXSPRecycleBinItemType.SubWeb);
                            if (folderInRecycleBin != null)
                            {
                                Logger.Write(string.Format("{0} - Parent folder of item found in recycle bin: {1} {2}. Generating new id.", thisMethod, folderInRecycleBin.DirName, folderInRecycleBin.LeafName), System.Diagnostics.TraceLevel.Warning);
                                itemId = System.Guid.NewGuid();
                            }
                        }
                    }
                }

                // Reports only a notice for draft survey responses. The item is still copied.
                this.CheckNonCompletedSurveyItem();

                // May throw for messages copied straight into a discussion board root. The result
                // later decides whether the thread index is packaged.
                bool isDiscussionBoard = CheckIfDiscussionBoardItem();

                int? authorId = sourceItem.AuthorId;
                int? editorId = sourceItem.EditorId;

                if (!authorId.HasValue)
                {
                    authorId = SharePointConstants.ADMIN_USER_ID;
                }
                if (!editorId.HasValue)
                {
                    editorId = SharePointConstants.ADMIN_USER_ID;
                }

                Dictionary<string, string> fieldValues;
                List<int> userIds;
                List<LookupListMapType> lookupListMap;
                this.GetFieldValueMappings(this.sourceItem.UIVersion, out fieldValues, out userIds, out lookupListMap);

                string appAssignedGroupPrincipalName = null;
                // Only for user-information list items that are groups in the source. The group's
                // principal name is taken from the packaged nvarchar1 value.
                if (IsUserInformationListItemCopy() &&
                    masterCopyManager.SourceGroups.ContainsKey(sourceItem.Id))
                {
                    appAssignedGroupPrincipalName = fieldValues["nvarchar1"];
                }

                // Uses itemId, which is a fresh GUID after a rename, and an empty target link
                // list.
                builder =  ExportPackageBuilderFactory.GetExportItemPackageBuilder(
                    this.masterCopyManager.TargetInformation,
                    this.temporaryFolder,
                    this.masterCopyManager.TargetSiteCollectionUrl,
                    this.masterCopyManager.TargetListInfo.ParentWebUrl,
                    this.sourceItem.WebId,
                    this.sourceItem.ListId,
                    this.sourceItem.ParentId,
                    this.targetWebRelativePath,
                    this.sourceItem.Id,
                    this.sourceItem.LeafName,
                    itemId,
                    authorId,
                    editorId,
                    this.sourceItem.ContentTypeId,
                    this.sourceItem.UIVersionString,
                    this.masterCopyManager.SourceListFields,
                    fieldValues,
                    new List<TargetLinkInfo>(),
                    this.sourceItem.Created,
                    this.sourceItem.Modified,
                    (ModerationStatusType)this.sourceItem.ModerationStatus,
                    appAssignedGroupPrincipalName,
                    this.masterCopyManager.Cache
                    );

                // The thread index keeps a message's position in its discussion thread and is set
                // only for message content types.
                if(isDiscussionBoard)
                {
                    builder.SetThreadIndex(sourceItem.ThreadIndex);
                }

                if (this.sourceItem.InstanceId != null)
                {
                    // An instance id is written when the web is copied as a whole. It is also
                    // written for an instance above 1 copied into the root of a non-series list in
                    // a recurring meeting workspace, when that list type has no instance folders.
                    bool updateInstanceId = false;
                    if (this.masterCopyManager.IsSiteCopied(sourceItem.WebId))
                    {
                        updateInstanceId = true;
                    }
                    else if ((int)this.sourceItem.InstanceId > 1 && 
                        this.masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence &&
                        this.targetObjectType == PowerControlsObjectType.List &&
                        ListFlags.NonSeriesList(this.masterCopyManager.TargetListInfo.Flags) &&
                        !MasterCopyManager.ListTypeRequiresInstanceFolders(this.masterCopyManager.TargetListInfo.ServerTemplate))
                    {
                        updateInstanceId = true;
                    }

                    if (updateInstanceId)
                    {
                        // Added by a fixed field id, with the source instance number as text.
                        builder.AddField(null, "InstanceID", "50a54da4-1528-4e67-954a-e2d24f1e9efb", this.sourceItem.InstanceId.Value.ToString());
                    }
                }

                //field users
                this.masterCopyManager.AddUserToPackage(builder, authorId);
                this.masterCopyManager.AddUserToPackage(builder, editorId);

                foreach (int userId in userIds)
                {
                    this.masterCopyManager.AddUserToPackage(builder, userId);
                }

                this.AddLookupListMapData(lookupListMap, builder);

                //content type
                if (!builder.AddContentTypeFromListOfContentTypes(this.sourceItem.ContentTypeId, this.masterCopyManager.SourceListInfo.ContentTypes))
                {
                    // Reached when the source list's content types gave no match. The fallback is
                    // the same as AddContentType, except that it is not limited by the original
                    // source type and passes the raw Definition as the template path.
                    ContentTypeIdInfo sourceItemContentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(this.sourceItem.ContentTypeId);

                    byte[] targetMatchingContentTypeId = null;
                    ContentTypeIdInfo targetMatchingContentTypeInfo = null;

                    int baseContentTypeLength = sourceItemContentTypeIdInfo.BaseContentTypeId.GetLength(0);
                    int targetContentTypeLen = 0;

                    bool foundMatch = this.FindMatchingTargetContentTypeId(
                        sourceItemContentTypeIdInfo,
                        ref targetMatchingContentTypeInfo,
                        ref targetMatchingContentTypeId);

                    if (foundMatch)
                    {
                        // Without a match this stays 0, so a non-empty source definition always
                        // wins the comparison below.
                        targetContentTypeLen = (targetMatchingContentTypeId == null) 
                            ? 0 
                            : targetMatchingContentTypeId.GetLength(0);
                    }

                    using (DataTable ctDT = masterCopyManager.SourceDataProvider.GetContentTypeInformation(
                        this.sourceItem.SiteId,
                        1,
                        sourceItemContentTypeIdInfo.BaseContentTypeId))
                    {
                        if ((ctDT != null) && (ctDT.Rows.Count > 0))
                        {
                            string setupPathOverRide = DbConvert.To<string>(ctDT.Rows[0]["Definition"]);
                            if ((!string.IsNullOrEmpty(setupPathOverRide)) && (baseContentTypeLength >= targetContentTypeLen))
                            {
                                builder.AddContentTypeFromListOfContentTypes(this.sourceItem.ContentTypeId, setupPathOverRide);
                            }
                            else if (foundMatch)
                            {
                                byte[] contentTypeID = null;

                                // Takes the most specific id the match has: list-level, then
                                // content type, then base id.
                                if (targetMatchingContentTypeInfo.ListContentTypeId != null)
                                {
                                    contentTypeID = targetMatchingContentTypeInfo.ListContentTypeId; 
                                }
                                else if (targetMatchingContentTypeInfo.ContentTypeId != null)
                                {
                                    contentTypeID = targetMatchingContentTypeInfo.ContentTypeId;
                                }
                                else
                                {
                                    contentTypeID = targetMatchingContentTypeInfo.BaseContentTypeId;
                                }

                                builder.SetItemContentTypeId(contentTypeID);
                            }
                        }
                    }
                }

                // Items have no setup-path user, so null is passed. Versions are added only when
                // the target list has versioning enabled.
                this.AddVersions(builder, null);

                //Item Security
                if (!this.masterCopyManager.IsSiteCopied(sourceItem.WebId))
                {
                    string fullUrlTargetItem = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetListInfo.ParentWebUrl, this.targetWebRelativePath, this.sourceItem.LeafName);
                    this.AddCustomPermissions(builder,
                        this.sourceItem.SiteId,
                        this.sourceItem.WebId,
                        this.sourceItem.ItemId,
                        this.sourceItem.DirName,
                        this.sourceItem.LeafName,
                        CustomPermsScopeType.ItemAndFolder,
                        fullUrlTargetItem);
                }

                // Event receivers are copied only for list items. The document path does not call
                // this method.
                this.AddEventReceivers(builder);

                if (sourceItem.CopyInfo.ContainsKey("Attachments") && sourceItem.CopyInfo["Attachments"].Rows.Count > 0)
                {
                    // Attachments are never silently dropped. If the target list does not allow
                    // them, the whole item fails with Instance severity.
                    if (!ListFlags.EnableAttachments(this.masterCopyManager.TargetListInfo.Flags))
                    {
                        throw new ProcessStatusException(SharePointProcessStatus.ListDoesNotSupportAttachments,
                            ProcessStatusSeverity.Instance, string.Format(
                            "Copying of item {0} failed  because the target list doesn't support attachments.",
                            SourceDirLeafName));
                    }

                    foreach (DataRow attachRow in sourceItem.CopyInfo["Attachments"].Rows)
                    {
                        string attachLeafName = DbConvert.To<string>(attachRow["LeafName"]);
                        // Places the attachment under the attachments folder, then a folder named
                        // after the item's integer id, then the attachment leaf name, all inside
                        // the target folder.
                        string absolutePath = SharePointStaticFunctions.CombineSharePointPaths(this.targetDirName, SharePointConstants.ATTACHMENTS_FOLDER_NAME, sourceItem.Id, attachLeafName);
                        // The item's author is passed as both creator and modifier, with the
                        // source timestamps. The builder returns the file path that receives the
                        // attachment data.
                        string fullAttachPath = builder.AddAttachment(
                            attachLeafName,
                            absolutePath,
                            (int)authorId,
                            (int)authorId,
                            null,
                            DbConvert.To<DateTime>(attachRow["TimeCreated"]),
                            DbConvert.To<DateTime>(attachRow["TimeLastModified"]));
                        if (!WriteAttachmentToFile(fullAttachPath, attachLeafName))
                        {
                            throw new ProcessStatusException(SharePointProcessStatus.GenericError,
                                ProcessStatusSeverity.Instance, string.Format(
                                "Copying of item {0} failed because attachment {1} could not be written.",
                                SourceDirLeafName, attachLeafName));
                        }
                    }
                }
            }
            catch (ProcessStatusException psEx)
            {
                Logger.Write(string.Format("{0} - ProcessStatusException '{1}'. Message={2}",
                    thisMethod, psEx.Status, (string.IsNullOrEmpty(psEx.Message) ? "none" : psEx.Message)), System.Diagnostics.TraceLevel.Verbose);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception creating the item {1}: {2}", thisMethod, SourceDirLeafName, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }

            return builder;
        } 

        #endregion

        #region AddLookupListMapData

        /// <summary>
        /// Handles each lookup reference in turn. It reads the referenced row from the source list
        /// by ordinal, finds its document row to get a GUID and leaf name, and then records the
        /// target lookup list URL and the item in the package. A v2007 source is searched by dir
        /// and leaf name, and other versions by document id. When the row or document cannot be
        /// found, a placeholder with an empty URL, Guid.Empty and an empty name keeps the ordinal
        /// in the package.
        /// </summary>
        private void AddLookupListMapData(List<LookupListMapType> lookupListMap, IExportPackageBuilder builder)
        {
            string thisMethod = "ItemCopyManager.AddLookupListMapData";
            Logger.MethodStart(thisMethod);

            try
            {
                //retrieve lookupListMap and add it to package
                foreach (LookupListMapType llMapType in lookupListMap)
                {
                    Guid? lookupItemId = null;
                    string leafname = string.Empty;
                    string fieldsString = this.sourceItem.GetAllUserDataColumnNamesString();

                    // Reads the referenced row with the same column list as this item, using the
                    // reference's list id and ordinal.
                    using (DataTable itemDataTable = this.masterCopyManager.SourceDataProvider.GetAllUserDataForItem(
                                                                               fieldsString,
                                                                               this.sourceItem.SiteId,
                                                                               llMapType.listId,
                                                                               llMapType.ordinal))
                    {
                        if (itemDataTable != null && itemDataTable.Rows.Count > 0)
                        {
                            DataTable docDataTable = null;
                            if (this.masterCopyManager.SourceSharePointVersion == SharePointVersion.v2007)
                            {
                                docDataTable = this.masterCopyManager.SourceDataProvider.GetAllDocsForItem(
                                    this.sourceItem.SiteId,
                                    DbConvert.To<string>(itemDataTable.Rows[0]["tp_DirName"]),
                                    DbConvert.To<string>(itemDataTable.Rows[0]["tp_LeafName"]));
                            }
                            else
                            {
                                docDataTable = this.masterCopyManager.SourceDataProvider.GetAllDocsById(
                                    this.sourceItem.SiteId,
                                    DbConvert.To<Guid>(itemDataTable.Rows[0]["tp_DocId"]));
                            }
                            // Disposes whichever table the version-specific query returned. A null
                            // table is allowed here.
                            using ( docDataTable )
                            {
                                if (docDataTable != null && docDataTable.Rows.Count > 0)
                                {
                                    // Only the first row of the default view is used when several
                                    // documents match.
                                    lookupItemId = DbConvert.To<Guid>(docDataTable.DefaultView[0]["Id"]);
                                    leafname = DbConvert.To<string>(docDataTable.DefaultView[0]["LeafName"]);
                                }
                            }
                        }
                    }

                    
                    string targetLookupListUrl = this.masterCopyManager.GetTargetLookupListUrl(this.sourceItem.SiteId, this.sourceItem.WebId, llMapType.listId, this.masterCopyManager.TargetListInfo.ParentWebUrl);
                    // A map entry is written for every reference, including repeats and
                    // placeholders.
                    builder.AddLookupListMapToFile(llMapType.listId, targetLookupListUrl, false);

                    if (lookupItemId != null)
                    {
                        builder.AddLookupItem(llMapType.listId, targetLookupListUrl, false, llMapType.ordinal, (Guid)lookupItemId, leafname);
                    }
                    else
                    {
                        builder.AddLookupItem(llMapType.listId, string.Empty, false, llMapType.ordinal, Guid.Empty, string.Empty);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region IsPageTypeCopy

        /// <summary>
        /// Page types get stream and MetaInfo rewriting through pagesMetaInfoUpdater.
        /// </summary>
        private bool IsPageTypeCopy()
        {
            return (SpecialItemTypes.PageType == this.specialItemType);
        }

        #endregion

        #region IsLinkItemCopy

        /// <summary>
        /// Items from portal-site lists are handled exactly like link items.
        /// </summary>
        private bool IsLinkItemCopy()
        {
            return ((this.specialLinkItemType & SpecialLinkItemTypes.LinkItem) == SpecialLinkItemTypes.LinkItem
                || (this.specialLinkItemType & SpecialLinkItemTypes.PortalSitesItem) == SpecialLinkItemTypes.PortalSitesItem);
        }

        #endregion

        #region IsKpiItemCopy

        /// <summary>
        /// KPI items get DataSource and ViewGuid rewriting.
        /// </summary>
        private bool IsKpiItemCopy()
        {
            return ((this.specialLinkItemType & SpecialLinkItemTypes.KpiItem) == SpecialLinkItemTypes.KpiItem);
        }

        #endregion

        #region IsUserInformationListItemCopy

        /// <summary>
        /// Decided by the source item's list template, not by its content type.
        /// </summary>
        private bool IsUserInformationListItemCopy()
        {
            return (this.sourceItem.ListServerTemplate == SharePointListServerTemplate.UserInformation);
        }

        #endregion

        #region SetupAllUserDataValueMap

        /// <summary>
        /// Chooses the rewrite rules for ordinary field values from specialItemType. Page types
        /// whose contents need updating map master-page catalog paths and web paths, and also get
        /// pagesMetaInfoUpdater. Meeting series map calendar information or parent paths. Calendar
        /// and microfeed items map the web prefix. Design catalog items also map the theme catalog.
        /// Any other type leaves the map null.
        /// </summary>
        private void SetupAllUserDataValueMap()
        {
            string thisMethod = "ItemCopyManager.SetupAllUserDataValueMap";
            Logger.MethodStart(thisMethod);
            try
            {
                string sourceSite = this.masterCopyManager.GetSourceSiteCollectionUrl(this.sourceItem.SiteId);
                string sourceWeb = this.masterCopyManager.GetSourceWebUrl(this.sourceItem.SiteId, this.sourceItem.WebId);
                // Target parent web path with a leading slash. It is used as the replacement for
                // the source web prefix.
                string sourceWebRelative = SharePointStaticFunctions.PrependSlash(this.masterCopyManager.TargetListInfo.ParentWebUrl);

                if (this.IsPageTypeCopy())
                {
                    // Expects the copy data to hold an AllDocs table with at least one row, and
                    // builds the rules only when that row says the contents need updating.
                    if (MetaInfoUpdater.PageTypeContentsNeedUpdating(this.sourceItem.CopyInfo["AllDocs"].Rows[0]))
                    {
                        this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                        // For example, a source site '/sites/a' gives
                        // '/sites/a/_catalogs/masterpage', mapped to the same catalog under the
                        // target site collection.
                        string oldMasterUrlPath = SharePointStaticFunctions.CombineSharePointPaths(sourceSite, "_catalogs/masterpage");
                        string newMasterUrlPath = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath, "_catalogs/masterpage");
                        newMasterUrlPath = SharePointStaticFunctions.PrependSlash(newMasterUrlPath);
                        oldMasterUrlPath = SharePointStaticFunctions.PrependSlash(oldMasterUrlPath);

                        this.allUserDataValueMap.AddValue(oldMasterUrlPath, newMasterUrlPath, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                        this.allUserDataValueMap.AddValue(sourceWeb, sourceWebRelative, AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml);
                        this.allUserDataValueMap.TopLevelSourceSiteDir = sourceSite;
                        this.allUserDataValueMap.TopLevelTargetSiteDir = this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath;

                        pagesMetaInfoUpdater = new MetaInfoUpdater(this.masterCopyManager,
                            this.sourceItem.SiteId,
                            this.sourceItem.ItemId);
                        pagesMetaInfoUpdater.TargetListContentTypeIds = this.masterCopyManager.TargetListInfo.ContentTypes;
                        // The updater gets its own map holding only the web rule. Master-page
                        // paths reach it separately through OldMasterUrlPath and NewMasterUrlPath.
                        pagesMetaInfoUpdater.AllUserDataValueMapForMetaInfo = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                        pagesMetaInfoUpdater.NewMasterUrlPath = newMasterUrlPath;
                        pagesMetaInfoUpdater.OldMasterUrlPath = oldMasterUrlPath;
                        String newHttp = GetNewHttpPath();
                        pagesMetaInfoUpdater.NewHttp = newHttp;
                        pagesMetaInfoUpdater.AllUserDataValueMapForMetaInfo.AddValue(sourceWeb, sourceWebRelative, AllUserDataValueMap.ReplaceFlags.PathContainedInXmlHtml);
                        pagesMetaInfoUpdater.AllUserDataValueMapForMetaInfo.TopLevelSourceSiteDir = sourceSite;
                        pagesMetaInfoUpdater.AllUserDataValueMapForMetaInfo.TopLevelTargetSiteDir = this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath;
                    }
                }
                else if (this.specialItemType == SpecialItemTypes.MeetingSeriesItem)
                {
                    if (this.masterCopyManager.RecurringMeetingInfo != null)
                    {
                        this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                        // When recurring meeting information exists, calendar data, list path and
                        // list name are replaced one for one.
                        this.allUserDataValueMap.AddValue(this.masterCopyManager.RecurringMeetingInfo.SourceSTSCalendarInfo, this.masterCopyManager.RecurringMeetingInfo.TargetSTSCalendarInfo);
                        this.allUserDataValueMap.AddValue(
                            this.masterCopyManager.RecurringMeetingInfo.SourceCalendarListPath,
                            this.masterCopyManager.RecurringMeetingInfo.TargetCalendarListPath);
                        this.allUserDataValueMap.AddValue(
                            this.masterCopyManager.RecurringMeetingInfo.SourceCalendarListName,
                            this.masterCopyManager.RecurringMeetingInfo.TargetCalendarListName);
                    }
                    else
                    {
                        string sourceListUrl = string.Empty;
                        string targetListUrl = string.Empty;

                        // Parent of the source web path. For example, '/sites/a/meet' gives
                        // '/sites/a', while '/meet' or a path without a slash gives '/'.
                        int lastSlash = sourceWeb.LastIndexOf('/');
                        if (lastSlash <= 0)
                        {
                            sourceListUrl = "/";
                        }
                        else if (lastSlash > 0)
                        {
                            sourceListUrl = sourceWeb.Substring(0, lastSlash);
                        }

                        // Same parent calculation for the target parent web path, so the two
                        // parents map onto each other.
                        lastSlash = sourceWebRelative.LastIndexOf('/');
                        if (lastSlash <= 0)
                        {
                            targetListUrl = "/";
                        }
                        else if (lastSlash > 0)
                        {
                            targetListUrl = sourceWebRelative.Substring(0, lastSlash);
                        }

                        this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                        this.allUserDataValueMap.AddValue(sourceListUrl, targetListUrl, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                    }
                }
                else if (this.specialItemType == SpecialItemTypes.CalendarItem)
                {
                    this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                    this.allUserDataValueMap.AddValue(sourceWeb, sourceWebRelative, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                }
                else if (this.specialItemType == SpecialItemTypes.Microfeed)
                {
                    this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                    this.allUserDataValueMap.AddValue(sourceWeb, sourceWebRelative, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                }
                else if (this.specialItemType == SpecialItemTypes.DesignCatalog)
                {
                    this.allUserDataValueMap = new AllUserDataValueMap(this.masterCopyManager.PagesRegexLookups);
                    this.allUserDataValueMap.AddValue(sourceWeb, sourceWebRelative, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                    // Design catalog items also map the theme catalog of the source site
                    // collection onto the target's theme catalog.
                    string oldDesignUrlPath = SharePointStaticFunctions.CombineSharePointPaths(sourceSite, "_catalogs/theme");
                    string newDesignUrlPath = SharePointStaticFunctions.CombineSharePointPaths(this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath, "_catalogs/theme");
                    newDesignUrlPath = SharePointStaticFunctions.PrependSlash(newDesignUrlPath);
                    oldDesignUrlPath = SharePointStaticFunctions.PrependSlash(oldDesignUrlPath);
                    this.allUserDataValueMap.AddValue(oldDesignUrlPath, newDesignUrlPath, AllUserDataValueMap.ReplaceFlags.PathStartsWith);
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region GetNewHttpPath

        private string GetNewHttpPath()
        {
            Uri targetSiteUri = new Uri(masterCopyManager.TargetSiteCollectionUrl);
            return targetSiteUri.Scheme + "://" + targetSiteUri.Authority;
        }

        #endregion

        #region GetInfoFromContentType

        /// <summary>
        /// Treats the item as a document when it has a stream or a setup path, and as an item
        /// otherwise. Special types are derived from the full content type id and, for custom
        /// types, from the base id as well. The second call can overwrite specialItemType, and it
        /// assigns LinkItem instead of OR-ing it.
        /// </summary>
        private bool SetupItemTypeInfoFromContentType(ContentTypeIdInfo contentTypeIdInfo)
        {
            string thisMethod = "ItemCopyManager.GetInfoFromContentType";
            Logger.MethodStart(thisMethod);
            bool retVal = true;

            try
            {
                if (this.sourceItem.HasStream)
                {
                    this.itemType = ItemCopyType.Document;
                }
                else if (!String.IsNullOrEmpty(this.sourceItem.SetupPath))
                {
                    this.itemType = ItemCopyType.Document;
                }
                else
                {
                    this.itemType = ItemCopyType.Item;
                }
                this.SetupSpecialItemTypes(contentTypeIdInfo.ContentTypeId);
                if (contentTypeIdInfo.CustomContentTypeId)
                {
                    this.SetupSpecialItemTypes(contentTypeIdInfo.BaseContentTypeId);
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }

            return retVal;
        }

        /// <summary>
        /// Compares the id as a string against known content type ids in a fixed order, and the
        /// first match wins. When no id matches, the source list template decides: web part
        /// gallery, meetings with recurrence, portal sites, design catalog or microfeed.
        /// Document-family ids become page types only when the setup path file name starts with
        /// 'bpstd' or 'spstd'.
        /// </summary>
        private void SetupSpecialItemTypes(byte[] contentTypeId)
        {
            string contentTypeString = SharePointStaticFunctions.ConvertByteArrayToString(contentTypeId);
            ContentTypeIds contentTypeIds = ContentTypeIds.GetInstance();

            if (contentTypeString == contentTypeIds.INDICATOR_USING_SHAREPOINT_LIST_CONTENT_TYPE_ID_STRING
                || contentTypeString == contentTypeIds.INDICATOR_USING_EXCEL_CONTENT_TYPE_ID_STRING
                || contentTypeString == contentTypeIds.INDICATOR_USING_SQL_SERVER_CONTENT_TYPE_ID_STRING)
            {
                // OR-ed in so that a KPI flag survives alongside other link flags.
                this.specialLinkItemType |= SpecialLinkItemTypes.KpiItem;
            }
            else if (contentTypeString == contentTypeIds.CALENDAR_CONTENT_TYPE_ID_STRING)
            {
                this.specialItemType = SpecialItemTypes.CalendarItem;
            }
            else if (contentTypeString == contentTypeIds.LINK_CONTENT_TYPE_ID_STRING)
            {
                this.specialLinkItemType = SpecialLinkItemTypes.LinkItem;
            }
            else if ((contentTypeString == contentTypeIds.WIKI_CONTENT_TYPE_ID_STRING || contentTypeString == contentTypeIds.ENTERPRISE_WIKI_PAGE_CONTENT_TYPE_ID_STRING)
                     && this.sourceItem.HasStream) // Exclude the case when the Link to Page Field is used.
            {
                this.specialItemType = SpecialItemTypes.PageType;
            }
            else if (contentTypeString == contentTypeIds.LINK_TO_A_DOCUMENT_CONTENT_TYPE_ID_STRING)
            {
                // Link-to-document items are both page types and link items, so they get stream
                // rewriting and link rewriting.
                this.specialItemType = SpecialItemTypes.PageType;
                this.specialLinkItemType |= SpecialLinkItemTypes.LinkItem;
            }
            else if (contentTypeString == contentTypeIds.DASHBOARD_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.PAGE_LAYOUT_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.PUBLISHING_MASTER_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.BASIC_WEB_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.WEB_PART_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.MASTER_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.ARTICLE_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.CATALOG_ITEM_REUSE_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.ERROR_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.PROJECT_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.REDIRECT_PAGE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.WELCOME_PAGE_CONTENT_TYPE_ID_STRING
                     )
            {
                this.specialItemType = SpecialItemTypes.PageType;
            }
            else if (contentTypeString == contentTypeIds.PERSON_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.SHARE_POINT_GROUP_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.DOMAIN_GROUP_CONTENT_TYPE_ID_STRING
                     )
            {
                this.specialItemType = SpecialItemTypes.UserInformationItem;
            }
            else if (contentTypeString == contentTypeIds.DOCUMENT_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.DUBLIN_CORE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.OFFICE_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING
                     || contentTypeString == contentTypeIds.UNIVERSAL_DATA_CONNECTION_FILE_CONTENT_TYPE_ID_STRING)
            {
                // Ordinary documents stay untyped unless their setup path names a page template
                // with one of these prefixes.
                if (!string.IsNullOrEmpty(this.sourceItem.SetupPath))
                {
                    string leafName = System.IO.Path.GetFileName(this.sourceItem.SetupPath);
                    if (!string.IsNullOrEmpty(leafName) && leafName.StartsWith("bpstd"))
                    {
                        this.specialItemType = SpecialItemTypes.PageType;
                    }
                    else if (!string.IsNullOrEmpty(leafName) && leafName.StartsWith("spstd"))
                    {
                        this.specialItemType = SpecialItemTypes.PageType;
                    }
                }
            }
            else if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.WebPartGallery)
            {
                this.specialItemType = SpecialItemTypes.PageType;
            }
            else if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.Meetings
                && this.masterCopyManager.SourceWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
            {
                this.specialItemType = SpecialItemTypes.MeetingSeriesItem;
            }
            else if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.PortalSitesList)
            {
                this.specialLinkItemType |= SpecialLinkItemTypes.PortalSitesItem;
            }
            else if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.DesignCatalog)
            {
                this.specialItemType |= SpecialItemTypes.DesignCatalog;
            }
            else if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.Microfeed)
            {
                this.specialItemType = SpecialItemTypes.Microfeed;
            }
        }

        #endregion

        #region CreateUniqueFileName

        /// <summary>
        /// Appends '(n)' before the extension and counts up until the target folder has no item
        /// with that name, for example 'Report.docx', 'Report(1).docx', 'Report(2).docx'. If the
        /// full path exceeds the maximum, the base name is shortened by the excess: 2 characters
        /// over turns 'Report(3).docx' into 'Repo(3).docx'. The shortened base is kept for later
        /// numbers, so trims add up.
        /// </summary>
        private string CreateUniqueDocumentName(string fileName)
        {
            string thisMethod = "ItemCopyManager.CreateUniqueDocumentName";
            Logger.MethodStart(thisMethod, fileName);
            string retVal = fileName;
            try
            {
                int number = 0;

                string filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string ext = System.IO.Path.GetExtension(fileName);

                while (this.masterCopyManager.TargetListInfo.ListItemExists(targetDirName, retVal))
                {                    
                    number++;
                    retVal = string.Format("{0}({1}){2}", filenameWithoutExtension, number, ext);

                    string absolutePath = SharePointStaticFunctions.CombineSharePointPaths(targetDirName, retVal);
                    if(absolutePath.Length > SharePointStaticFunctions.SHARE_POINT_MAX_PATH)
                    {
                        int eatCharacters = absolutePath.Length - SharePointStaticFunctions.SHARE_POINT_MAX_PATH;
                        filenameWithoutExtension = filenameWithoutExtension.Remove(filenameWithoutExtension.Length - eatCharacters);
                        retVal = string.Format("{0}({1}){2}", filenameWithoutExtension, number, ext);
                    }
                }

                return retVal;
            }
            finally
            {
                Logger.MethodEnd(thisMethod, retVal);
            }
        }

        #endregion

        #region AddEventReceivers

        /// <summary>
        /// Copies every event receiver registered on the source item into the package, in reader
        /// order. The Synchronization column is optional: its presence is probed once and 0 is used
        /// when it is missing. RemoteUrl is read only when the source item reports that such a
        /// column can exist.
        /// </summary>
        private void AddEventReceivers(IExportItemPackageBuilder builder)
        {
            string thisMethod = "ItemCopyManager.AddEventReceivers";
            Logger.MethodStart(thisMethod);

            try
            {
                using (IDataReader eventReceiverReader = sourceItem.GetEventReceivers())
                {
                    bool synchronizationOrdinalExists = false;
                    try
                    {
                        eventReceiverReader.GetOrdinal("Synchronization");
                        synchronizationOrdinalExists = true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // field doesn't exist
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // field doesn't exist
                    }

                    while (eventReceiverReader.Read())
                    {
                        String remoteUrl = null;
                        if (sourceItem.CanHaveEventReceiverRemoteUrl)
                        {
                            remoteUrl = DbConvert.To<String>(eventReceiverReader["RemoteUrl"]);
                        }

                        // Every other column is required and converted by DbConvert to the type
                        // the builder expects.
                        builder.AddEventReceiver(
                            DbConvert.To<Guid>(eventReceiverReader["Id"]),
                            DbConvert.To<String>(eventReceiverReader["Name"]),
                            DbConvert.To<Guid>(eventReceiverReader["WebId"]),
                            DbConvert.To<Guid>(eventReceiverReader["HostId"]),
                            DbConvert.To<int>(eventReceiverReader["HostType"]),
                            synchronizationOrdinalExists ? DbConvert.To<int>(eventReceiverReader["Synchronization"]) : 0,
                            DbConvert.To<int>(eventReceiverReader["Type"]),
                            DbConvert.To<int>(eventReceiverReader["SequenceNumber"]),
                            DbConvert.To<String>(eventReceiverReader["Assembly"]),
                            DbConvert.To<String>(eventReceiverReader["Class"]),
                            DbConvert.To<String>(eventReceiverReader["Data"]),
                            DbConvert.To<String>(eventReceiverReader["Filter"]),
                            DbConvert.To<int>(eventReceiverReader["Credential"]),
                            remoteUrl);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region AddVersions

        /// <summary>
        /// Adds the earlier versions from the AllUserData copy rows, but only when there is more
        /// than one row and the target list has versioning enabled. Rows are taken in table order
        /// and only those with a UI version below the current one are used. Documents get a file
        /// entry, MetaInfo rewrite, stream and web parts for each version. Items get field values
        /// and metadata only.
        /// </summary>
        private void AddVersions(IExportItemBase builder, int? setupPathUserId)
        {
            string thisMethod = "ItemCopyManager.AddVersions";
            Logger.MethodStart(thisMethod);

            try
            {
                if ((this.sourceItem.CopyInfo["AllUserData"].Rows.Count > 1)
                    && (ListFlags.VersioningEnabled(this.masterCopyManager.TargetListInfo.Flags)))
                {
                    // The cast gives null for an item builder, which selects the item branch
                    // below.
                    IExportDocumentPackageBuilder docBuilder = builder as IExportDocumentPackageBuilder;

                    foreach (DataRow row in this.sourceItem.CopyInfo["AllUserData"].Rows)
                    {
                        int uiVersion = DbConvert.To<int>(row["tp_UIVersion"]);
                        // Equivalent to being strictly below the current version. For example,
                        // with current version 3 and rows 1, 2 and 3, only 1 and 2 are added.
                        if ((uiVersion != this.sourceItem.UIVersion)
                             && (uiVersion <= this.sourceItem.UIVersion))
                        {
                            Dictionary<string, string> fieldValues;
                            List<int> userIds;
                            List<LookupListMapType> lookupListMap;
                            // Field values, user ids and lookup references are gathered for this
                            // version alone. This also re-runs the KPI view name setup and the
                            // link warnings for the version.
                            this.GetFieldValueMappings(uiVersion, out fieldValues, out userIds, out lookupListMap);

                            // Version authors and editors are read from the row without any
                            // administrator fallback.
                            int? authorId = DbConvert.ToNullable<int>(row["tp_Author"]);
                            int? editorId = DbConvert.ToNullable<int>(row["tp_Editor"]);                            

                            this.masterCopyManager.AddUserToPackage(builder, authorId);
                            this.masterCopyManager.AddUserToPackage(builder, editorId);

                            foreach (int userId in userIds)
                            {
                                this.masterCopyManager.AddUserToPackage(builder, userId);
                            }

                            if (lookupListMap != null)
                            {
                                this.AddLookupListMapData(lookupListMap, builder);
                            }
                            
                            if (docBuilder != null)
                            {
                                string uiVersionString = DbConvert.To<string>(row["tp_UIVersionString"]);

                                //checkin comment
                                object checkinComment;
                                object metaInfo;
                                // The check-in comment and MetaInfo are read from this version's
                                // copy data and may come back null.
                                this.sourceItem.GetFieldValueFromCopyData("CheckinComment", uiVersion, out checkinComment);
                                this.sourceItem.GetFieldValueFromCopyData("MetaInfo", uiVersion, out metaInfo);
                                if (metaInfo != null)
                                {
                                    if(this.IsPageTypeCopy() && this.pagesMetaInfoUpdater != null)
                                    {
                                        // Converted to text as UTF-8, then rewritten for the
                                        // target folder and leaf name, the same way as for the
                                        // current version.
                                        String metaInfoString = DbConvert.To<string>(metaInfo, Encoding.UTF8);
                                        metaInfo = this.pagesMetaInfoUpdater.TransformContentInfo(metaInfoString, this.targetDirName, this.leafName);
                                    }
                                }
                                // Each version shares the item's current setup path, setup-path
                                // version and setup-path user. The returned path is where that
                                // version's stream is written.
                                string filePath = docBuilder.AddFileVersion(
                                    uiVersionString,
                                    DbConvert.To<DateTime>(row["tp_Created"]),
                                    DbConvert.To<DateTime>(row["tp_Modified"]),
                                    authorId,
                                    editorId,
                                    checkinComment == null ? null : checkinComment.ToString(),
                                    metaInfo == null ? null : metaInfo.ToString(),
                                    !this.sourceItem.HasStream,
                                    this.sourceItem.SetupPath,
                                    this.sourceItem.SetupPathVersion,
                                    setupPathUserId,
                                    this.masterCopyManager.SourceListFields,
                                    fieldValues,
                                    (ModerationStatusType)DbConvert.To<int>(row["tp_ModerationStatus"]));

                                byte level = DbConvert.To<byte>(row["tp_Level"]);
                                
                                if (this.sourceItem.HasStream)
                                {
                                    // Passes the row's own current flag and level, so the reader
                                    // picks the matching stored stream.
                                    bool isCurrentVersion = DbConvert.To<bool>(row["tp_IsCurrent"]);
                                    this.WriteDocumentToFile(filePath, uiVersion, isCurrentVersion, level);
                                }

                                //webparts
                                this.CopyWebPartsForItem(docBuilder, uiVersionString, uiVersion, level);
                            }
                            else
                            {
                                builder.AddItemVersion(
                                    DbConvert.To<string>(row["tp_UIVersionString"]),
                                    this.masterCopyManager.SourceListFields,
                                    fieldValues,
                                    DbConvert.To<DateTime>(row["tp_Created"]),
                                    DbConvert.To<DateTime>(row["tp_Modified"]),
                                    authorId,
                                    editorId,
                                    (ModerationStatusType)DbConvert.To<int>(row["tp_ModerationStatus"]));
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region CheckNonCompletedSurveyItem

        /// <summary>
        /// Only reports a notice when a survey response is at the draft level value. The response
        /// is still copied, and the notice is sent even when progress tracking is off.
        /// </summary>
        private void CheckNonCompletedSurveyItem()
        {
            string thisMethod = "ItemCopyManager.CheckIfDiscussionBoardItem";
            Logger.MethodStart(thisMethod);

            try
            {
                if (this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.Survey && this.sourceItem.Level == 255)
                {
                    // Survey level was set to DRAFT.
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceItem.DirName,
                        this.sourceItem.LeafName,
                        this.sourceItem.ItemId,
                        this.ItemType,
                        SharePointProcessStatus.SurveyItemCopiedAndMarkedComplete);
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        } 

        #endregion

        #region CheckIfDiscussionBoardItem

        /// <summary>
        /// Returns true for any item whose content type id contains the message id. It throws only
        /// when such an item is copied straight into the root list or library of a discussion board
        /// and the original source was a single item or a list instance.
        /// </summary>
        private bool CheckIfDiscussionBoardItem()
        {
            string thisMethod = "ItemCopyManager.CheckIfDiscussionBoardItem";
            Logger.MethodStart(thisMethod);

            try
            {
                bool isDiscussionBoard = false;
                if (SharePointStaticFunctions.ContainsContentTypeId(this.sourceItem.ContentTypeId, ContentTypeIds.MESSAGE_CONTENT_TYPE_ID))
                {
                    //discussions can go to discussion boards, but not second level folders
                    if (this.masterCopyManager.TargetListInfo.ServerTemplate == SharePointListServerTemplate.DiscussionBoard)
                    {
                        if ((this.targetObjectType == PowerControlsObjectType.List) || (this.targetObjectType == PowerControlsObjectType.DocumentLibrary))
                        {
                            if (this.masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.Item ||
                                this.masterCopyManager.OriginalSourceObjectType == PowerControlsObjectType.ListInstance)
                            {
                                throw new ProcessStatusException(
                                    SharePointProcessStatus.DiscussionItemCopyNotAllowed,
                                    ProcessStatusSeverity.InstanceAndDescendents,
                                    string.Format("Copying of discussion item {0} failed  because the target is not a discussion board folder (it's a list).",
                                    SourceDirLeafName));
                            }
                        }
                    }

                    isDiscussionBoard = true;
                }

                return isDiscussionBoard;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region SourceTargetVersionCheck

        /// <summary>
        /// Delegates to AllowCopyVersionCheck with the global downgrade and upgrade switches. Any
        /// denial is reported as ItemVersionNotSupported, whatever the reason returned in
        /// copyDeniedReason.
        /// </summary>
        private void SourceTargetVersionCheck()
        {
            SharePointCopyManagerProvider.CopyDeniedReason copyDeniedReason;
            if (!SharePointCopyManagerProvider.AllowCopyVersionCheck(this.sourceItem,
                SharePointStaticFunctions.DisableExperienceDowngradeCopy,
                SharePointStaticFunctions.DisableUnsupportedUpgradeCopy,
                this.masterCopyManager.TargetInformation,
                this.masterCopyManager.IsSiteCollectionCopy,
                out copyDeniedReason))
            {
                throw new ProcessStatusException(SharePointProcessStatus.ItemVersionNotSupported,
                    ProcessStatusSeverity.InstanceAndDescendents);
            }
        }

        #endregion

        #region SourceTargetAuthenticationCheck

        /// <summary>
        /// A target whose authentication setup does not fit the source item fails with its
        /// descendants.
        /// </summary>
        private void SourceTargetAuthenticationCheck()
        {
            if (!SharePointCopyManagerProvider.AllowCopyAuthenticationCheck(this.sourceItem,
                this.masterCopyManager.TargetInformation))
            {
                throw new ProcessStatusException(SharePointProcessStatus.TargetAuthenticationMismatch,
                    ProcessStatusSeverity.InstanceAndDescendents);
            }
        }

        #endregion

        #region BlockEditCheck

        /// <summary>
        /// Only notifies, for record library items going to a target with block-edit enabled, and
        /// not when the site collection has been copied. The copy continues.
        /// </summary>
        private void BlockEditCheck()
        {
            if ((this.masterCopyManager.SourceListInfo.ServerTemplate == SharePointListServerTemplate.RecordLibrary)
                && this.masterCopyManager.TargetInformation.BlockEditForRecordsCenter
                && MasterCopyManager.SiteCollectionCopyStatusEnum.Copied != this.masterCopyManager.SiteCollectionCopyStatus)
            {
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                    this.sourceItem.DirName,
                    this.sourceItem.LeafName,
                    this.sourceItem.ItemId,
                    this.ItemType,
                    SharePointProcessStatus.BlockEditSetForRecordsCenter);
            }
        }

        #endregion

        #region CheckNonSeriesList

        /// <summary>
        /// Applies only when copying to a list or folder of a non-series list. In a recurring
        /// meeting workspace, list types that need instance folders must be targeted at a folder.
        /// Other list types accept only items whose instance id above 1 already exists as a target
        /// instance folder. In a plain meeting workspace, list types with instance folders have the
        /// hidden folder name appended to targetWebRelativePath, which moves the item into that
        /// folder.
        /// </summary>
        private void CheckNonSeriesList()
        {
            string thisMethod = "ItemCopyManager.CheckNonSeriesList";
            Logger.MethodStart(thisMethod);

            try
            {
                if ((this.targetObjectType == PowerControlsObjectType.List) || (this.targetObjectType == PowerControlsObjectType.Folder))
                {
                    if (ListFlags.NonSeriesList(this.masterCopyManager.TargetListInfo.Flags))
                    {
                        if (this.masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
                        {
                            if (MasterCopyManager.ListTypeRequiresInstanceFolders(this.masterCopyManager.TargetListInfo.ServerTemplate))
                            {
                                if (this.targetObjectType != PowerControlsObjectType.Folder)
                                {
                                    throw new ProcessStatusException(
                                        SharePointProcessStatus.RecurringMeetingLibraryRootCopy,
                                        ProcessStatusSeverity.InstanceAndDescendents);
                                }
                            }
                            else
                            {
                                // For example, instance 3 with target instance folders {2, 3} is
                                // accepted, while a null id, instance 1 or instance 4 is refused.
                                bool copyItemToRecurrence = false;
                                if (this.sourceItem.InstanceId != null)
                                {
                                    if ((int)this.sourceItem.InstanceId > 1)
                                    {
                                        if (this.masterCopyManager.TargetMeetingInstanceFolders.Contains((int)this.sourceItem.InstanceId))
                                        {
                                            copyItemToRecurrence = true;
                                        }
                                    }
                                }
                                if (!copyItemToRecurrence)
                                {
                                    throw new ProcessStatusException(
                                        SharePointProcessStatus.RecurrenceInstanceFolderError,
                                        ProcessStatusSeverity.InstanceAndDescendents);
                                }
                            }
                        }
                        else if (masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspace && MasterCopyManager.ListTypeRequiresInstanceFolders(this.masterCopyManager.TargetListInfo.ServerTemplate))
                        {
                            if (this.targetObjectType != PowerControlsObjectType.Folder)
                            {
                                // Not applied when the target is already a folder, so the hidden
                                // folder is never appended twice.
                                this.targetWebRelativePath = SharePointStaticFunctions.CombineSharePointPaths(this.targetWebRelativePath, SharePointConstants.MEETING_WORKSPACE_HIDDEN_FOLDER_NAME);
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region CopyWebPartsForItem

        /// <summary>
        /// Adds the web parts stored for one version and level of a document to the package. Rows
        /// that are not web parts are skipped. A web part type outside SupportedWebParts in a
        /// non-hidden target list is still copied, but it triggers one warning per call. View data
        /// and page metadata come from SetupCommonWebPartsVariables.
        /// </summary>
        private void CopyWebPartsForItem(IExportDocumentPackageBuilder documentBuilder, string itemUiVersionString, int uiVersion, byte level)
        {
            string thisMethod = "ItemCopyManager::CopyWebPartsForItem";
            Logger.MethodStart(thisMethod);

            try
            {
                DataRow [] webPartRowOrdinal = this.sourceItem.GetWebParts(uiVersion, level);

                if (webPartRowOrdinal != null && webPartRowOrdinal.Length > 0)
                { 
                    bool noWebPartMessageSend = false;
                    bool nonSupportedWebPartMessageSent = false;
                    bool itemWasCopied = true;
                    foreach (DataRow webPartRow in webPartRowOrdinal)
                    {
                        if (Tables.WebParts.IsWebPart(webPartRow))
                        {
                            Guid webPartTypeid = DbConvert.To<Guid>(webPartRow["tp_WebPartTypeId"]);

                            // A null SupportedWebParts list means every web part type is accepted.
                            if (this.masterCopyManager.SupportedWebParts != null && !this.masterCopyManager.SupportedWebParts.Contains(webPartTypeid)
                                && !ListFlags.HiddenList(this.masterCopyManager.TargetListInfo.Flags))
                            {
                                nonSupportedWebPartMessageSent = true;
                            }

                            Guid? listId = DbConvert.ToNullable<Guid>(webPartRow["tp_ListId"]);

                            //get Common webpartvariables
                            string viewData, dataSheetViewData, metadata, pageContentTypeId, pageContentTypeIdItem;
                            Guid? pageUIVersionStringItem;
                            string pageUIVersionString;
                            string viewContentTypeId = null;   
                            this.masterCopyManager.SetupCommonWebPartsVariables(webPartRow,
                                out viewData, out dataSheetViewData, out metadata, out pageContentTypeId, out pageContentTypeIdItem, out pageUIVersionStringItem, out pageUIVersionString);

                            // A web part that belongs to no list is always packaged.
                            if(listId == null)
                            {
                                itemWasCopied = true;
                            }
                            else if (this.masterCopyManager.IsSiteCopied(this.sourceItem.WebId))
                            {
                                itemWasCopied = true;
                            }
                            else if (TargetListExists((Guid)listId))
                            {
                                itemWasCopied = true;
                            }
                            else
                            {
                                itemWasCopied = false;
                            }

                            if (nonSupportedWebPartMessageSent && !noWebPartMessageSend)
                            {
                                // The report uses the target list's flags to choose between the
                                // plain and hidden item type.
                                PowerControlsObjectType itemType = MasterCopyManager.CheckForHiddenType(
                                    PowerControlsObjectType.Item,
                                    this.masterCopyManager.TargetListInfo.Flags);

                                noWebPartMessageSend = true;

                                Logger.Write(string.Format("{0} - Item {1}: Copied a non-supported webPart.", 
                                    thisMethod, 
                                    SourceDirLeafName));

                                if(this.trackProgress)
                                {
                                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                        this.sourceItem.DirName,
                                        this.leafName,
                                        this.sourceItem.ItemId,
                                        itemType,
                                        SharePointProcessStatus.NonSupportedWebPartCopied,
                                        uiVersion);
                                }
                            }

                            if (itemWasCopied)
                            {
                                // Each part is tagged with the version string of the document
                                // version it belongs to.
                                documentBuilder.AddWebPart(itemUiVersionString,
                                    DbConvert.To<string>(webPartRow["tp_DisplayName"]),
                                    DbConvert.To<Guid>(webPartRow["tp_ID"]),
                                    DbConvert.ToNullable<Guid>(webPartRow["tp_WebPartTypeId"]),
                                    DbConvert.ToNullable<byte>(webPartRow["tp_Type"]),
                                    DbConvert.ToNullable<int>(webPartRow["tp_UserID"]),
                                    DbConvert.To<byte>(webPartRow["tp_FrameState"]),
                                    DbConvert.ToNullable<int>(webPartRow["tp_PartOrder"]),
                                    DbConvert.To<string>(webPartRow["tp_ZoneId"]),
                                    DbConvert.ToNullable<int>(webPartRow["tp_Flags"]),
                                    DbConvert.ToNullable<byte>(webPartRow["tp_BaseViewID"]),
                                    viewData,
                                    pageUIVersionString,
                                    DbConvert.To<string>(webPartRow["tp_View"]),
                                    listId,
                                    viewContentTypeId,
                                    pageContentTypeId,
                                    pageContentTypeIdItem,
                                    pageUIVersionStringItem,
                                    dataSheetViewData,
                                    metadata,
                                    DbConvert.To<string>(webPartRow["tp_Source"]),
                                    DbConvert.ToNullable<int>(webPartRow["tp_Version"]),
                                    DbConvert.To<byte>(webPartRow["tp_Level"])
                                    );
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region GetFieldValueMappings

        /// <summary>
        /// Builds the column-name-to-text map for one UI version and collects the user ids and
        /// lookup references it contains. For each field column, the raw value for that version and
        /// ordinal is read and retyped by DetermineValue when the source list schema has a Field
        /// with the same ColName without its ordinal suffix. It is then passed through link
        /// rewriting or the rewrite map. Dates use the sortable 's' format, geography bytes become
        /// readable text, and null or empty values are left out. A failure on one column is logged
        /// and skips only that column.
        /// </summary>
        private void GetFieldValueMappings(int uiVersion, out Dictionary<string, string> fieldValueMap, out List<int> userIds, out List<LookupListMapType> lookupListMap)
        {
            string thisMethod = "ItemCopyManager.GetFieldValueMappings";
            Logger.MethodStart(thisMethod);

            try
            {
                // The field schema must be an XmlElement, because each column's lookup walks its
                // child Field nodes.
                XmlElement itemPackageFields = this.masterCopyManager.SourceListFields as XmlElement;

                userIds = new List<int>();
                fieldValueMap = new Dictionary<string, string>();
                lookupListMap = new List<LookupListMapType>();

                // Refreshes the KPI view information at the start of every pass, before any link
                // field is rewritten.
                SetupKpiItemViewName(uiVersion);
                // Warnings are reset for every pass, so each version may warn once.
                bool linkWarningDisplayed = false;
                bool httpWarningDisplayed = false;

                foreach (FieldColumn fieldCol in fieldColumns)
                {
                    try
                    {
                        object objectValue = null;
                        sourceItem.GetFieldValueFromCopyData(fieldCol.Name, uiVersion, 
                            out objectValue, fieldCol.RowOrdinal);
                        // DBNull is normalised to null so that DetermineValue and the empty check
                        // treat it as absent.
                        if (objectValue is DBNull)
                        {
                            objectValue = null;
                        }

                        foreach (XmlNode itemPackageFieldNode in itemPackageFields.ChildNodes)
                        {
                            // Only the first Field whose ColName matches the column name without
                            // its ordinal suffix is used.
                            if (itemPackageFieldNode.NodeType == XmlNodeType.Element && itemPackageFieldNode.Attributes["ColName"] != null
                                && itemPackageFieldNode.Attributes["ColName"].Value ==
                                MultiOrdinalRowsDataMerger.GetColumnNameWithoutOrdinalSuffix(fieldCol.Name))
                            {
                                //Ordinal included, get type of field and handle it!
                                objectValue = this.DetermineValue(uiVersion, userIds, lookupListMap, objectValue, itemPackageFieldNode);
                                break;                                
                            }
                        }

                        if (objectValue != null && objectValue.ToString() != string.Empty)
                        {
                            //repair values for links, views, and urls in rich html in metadata
                            if (this.IsLinkItemCopy() || this.IsKpiItemCopy() || this.IsUserInformationListItemCopy())
                            {
                                objectValue = this.GetNewLinkItemValue(fieldCol.DisplayName, objectValue, uiVersion, 
                                    ref linkWarningDisplayed, ref httpWarningDisplayed);
                            }
                            else if (this.allUserDataValueMap != null)
                            {
                                objectValue = this.allUserDataValueMap.GetNewValue(objectValue);
                            }

                            // A rewrite that yields null drops the field from the map.
                            if(objectValue == null)
                            {
                                continue;
                            }

                            if (objectValue is DateTime)
                            {
                                DateTime objectValueDateTime = (DateTime)objectValue;
                                // Invariant sortable format with no offset, so the text does not
                                // depend on the current culture.
                                fieldValueMap.Add(fieldCol.Name, objectValueDateTime.ToString("s", CultureInfo.InvariantCulture));
                            }
                            else if(fieldCol.Name.StartsWith("geography"))
                            {
                                // Columns whose names start with 'geography' hold raw bytes that
                                // are converted to readable text.
                                String geolocation = Geolocation.GeolocationBytesToHumanReadableString((Byte[])objectValue);
                                fieldValueMap.Add(fieldCol.Name, geolocation);
                            }                           
                            else if (objectValue.ToString() != string.Empty)
                            {
                                // Formatted with the invariant culture. Adding a column name twice
                                // would throw and be caught by the per-column handler.
                                fieldValueMap.Add(
                                    fieldCol.Name,
                                    string.Format(CultureInfo.InvariantCulture, "{0}", objectValue.ToString()));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("{0} - Exception getting field value. Name={1}. Exception: {2}", 
                            thisMethod, fieldCol.Name, ex), System.Diagnostics.TraceLevel.Error);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        /// <summary>
        /// Converts a raw column value into the target's import form according to the Field
        /// element's Type, ID, Mult, List and ColName attributes. Multi-value lookups and users are
        /// rebuilt from junction rows. Single lookups become 'id;listId' and other single
        /// references 'id;# ;UserInfo', while User fields become 'id;UserInfo'. URL fields of
        /// ordinary items are mapped to target paths. Each user id is added once to userIds and
        /// each lookup reference to lookupListMap, and values of other types pass through
        /// unchanged.
        /// </summary>
        private object DetermineValue(int uiVersion, List<int> userIds, List<LookupListMapType> lookupListMap, object value, XmlNode node)
        {
            XmlElement itemPackageFieldElement = node as XmlElement;
            string type = itemPackageFieldElement.GetAttribute("Type");
            string id = itemPackageFieldElement.GetAttribute("ID");
            string mult = itemPackageFieldElement.GetAttribute("Mult");
            string list = itemPackageFieldElement.GetAttribute("List");
            string colName = itemPackageFieldElement.GetAttribute("ColName");

            if (!string.IsNullOrEmpty(type))
            {
                // Multi-user fields are recognised either by their type or by a Mult flag together
                // with the UserInfo list.
                if (type == "LookupMulti" || type == "Lookup" || type == "UserMulti" ||
                    (mult != null && mult.ToUpper() == "TRUE" && list != null && list == "UserInfo"))
                {
                    StringBuilder multiValue = new StringBuilder();

                    //flag for looking up via CP5 bug replication
                    bool selfLookupFlagBug = false;

                    //default flag for no list
                    Nullable<Guid> listIdLookup = null;

                    //get lookups from database
                    using (DataTable multiValues = this.sourceItem.GetAllUserDataJunctions(
                        new Guid(id),
                        uiVersion))
                    {
                        // The junction rows exist only for multi-value fields. Otherwise one of
                        // the single-value branches below handles the raw value.
                        if (multiValues != null && multiValues.Rows.Count > 0)
                        {
                            // Rows are visited in tp_Ordinal order, and each entry's id is taken
                            // from tp_Id.
                            multiValues.DefaultView.Sort = "tp_Ordinal";
                            for (int ii = 0; ii < multiValues.Rows.Count; ii++)
                            {
                                int ordinal = DbConvert.To<int>(multiValues.DefaultView[ii]["tp_Id"]);

                                // LookupMulti references are recorded as list references when the
                                // target build major is at least SPS15BuildMajorVer or the list is
                                // not 'Self'. Otherwise the value ends with the 'Self' form.
                                if (type == "LookupMulti")
                                {
                                    //if target webservices are new enough to support this
                                    if (masterCopyManager.TargetInformation.SharePointBuildVersion.Major >= (int)SharePointVersion.v2013 ||
                                        !list.Contains("Self"))
                                    {
                                        // A List attribute containing '-' is taken as a GUID, and
                                        // anything else means the item's own list.
                                        if (list.Contains("-"))
                                        {
                                            listIdLookup = new Guid(list);
                                        }
                                        else
                                        {
                                            listIdLookup = this.sourceItem.ListId;
                                        }

                                        LookupListMapType llMapType;
                                        llMapType.listId = (Guid)listIdLookup;
                                        llMapType.ordinal = ordinal;

                                        lookupListMap.Add(llMapType);
                                    }
                                    else
                                    {
                                        //use self bug
                                        selfLookupFlagBug = true;
                                    }
                                }
                                else if ((type == "UserMulti" ||
                                    (mult != null && mult.ToUpper() == "TRUE" && list != null && list == "UserInfo")) &&
                                    (!userIds.Contains(ordinal)))
                                {
                                    // Every user id is recorded once, however many fields or
                                    // versions refer to it.
                                    userIds.Add(ordinal);
                                }

                                // Every entry except the last ends with ';# ;#' and the last ends
                                // with ';# ;'. For example, ids 4, 9 and 12 in a user field give
                                // '4;# ;#9;# ;#12;# ;UserInfo'.
                                if (ii < multiValues.Rows.Count - 1)
                                {
                                    multiValue.AppendFormat("{0};# ;#", ordinal);
                                }
                                else if (multiValues.Rows.Count >= 1)
                                {
                                    multiValue.AppendFormat("{0};# ;", ordinal);
                                }
                            }

                            if (selfLookupFlagBug)
                            {
                                multiValue.Append("Self");
                            }
                            else if (type == "UserMulti" || (mult != null && mult.ToUpper() == "TRUE" && list != null && list == "UserInfo"))
                            {
                                multiValue.Append("UserInfo");
                            }
                            else if (listIdLookup != null)
                            {
                                // The list GUID is appended as text without braces.
                                multiValue.Append(listIdLookup.ToString());
                            }

                            value = multiValue.ToString();
                        }
                        else if (list != null &&
                                 list.Contains("-") &&
                                 value != null && value.ToString() != string.Empty)
                        {
                            // A single lookup to a GUID list, for example the value '7' with List
                            // '{AB…}', becomes '7;ab…' and records a reference. A non-numeric
                            // value makes int.Parse throw, and the per-column handler then drops
                            // the field.
                            if (!string.IsNullOrEmpty(colName))
                            {
                                LookupListMapType llMapType;
                                llMapType.listId =
                                    new Guid(list.ToLower().Replace("{", "").Replace("}", ""));
                                llMapType.ordinal = int.Parse(value.ToString());

                                lookupListMap.Add(llMapType);
                                value = string.Format("{0};{1}", llMapType.ordinal, llMapType.listId);
                            }
                        }
                        else if (value != null && value.ToString() != string.Empty)
                        {
                            // On a target at or above that build major, a single self-lookup is
                            // recorded against the item's own list in the same 'id;listId' form.
                            if (masterCopyManager.TargetInformation.SharePointBuildVersion.Major >= (int)SharePointVersion.v2013 &&
                                list != null && list.Contains("Self"))
                            {
                                LookupListMapType llMapType;
                                llMapType.listId = this.sourceItem.ListId;
                                llMapType.ordinal = int.Parse(value.ToString());

                                lookupListMap.Add(llMapType);
                                value = string.Format("{0};{1}", llMapType.ordinal, llMapType.listId);
                            }
                            else
                            {
                                //users , should match the code in DeploymentDataRetrieval::FillUsers for the join to work correctly
                                int ordinal = 0;
                                // A value that is not numeric is kept unchanged. For example, '15'
                                // becomes '15;# ;UserInfo' and user 15 is recorded.
                                if (int.TryParse(value.ToString(), out ordinal))
                                {
                                    value = string.Format("{0};# ;UserInfo", value);
                                    if (!userIds.Contains(ordinal))
                                    {
                                        userIds.Add(ordinal);
                                    }
                                }
                            }
                        }

                    }
                }
                else if (value != null)
                {
                    if (type == "User")
                    {
                        //users , should match the code in DeploymentDataRetrieval::FillUsers for the join to work correctly
                        int ordinal = 0;
                        // A single User field value '15' becomes '15;UserInfo' and records user
                        // 15.
                        if (int.TryParse(value.ToString(), out ordinal))
                        {
                            value = string.Format("{0};UserInfo", value);
                            if (!userIds.Contains(ordinal))
                            {
                                userIds.Add(ordinal);
                            }
                        }
                    }
                    else if (type == "URL"
                        && (value.ToString() != string.Empty)
                        && (this.specialItemType == SpecialItemTypes.None)
                        && !this.IsLinkItemCopy()
                        && !this.IsKpiItemCopy()
                        && !this.IsUserInformationListItemCopy())
                    {
                        // Only ordinary items reach here. The web prefix is tried before the
                        // site-collection prefix, and a value under neither prefix is kept
                        // unchanged.
                        if (value.ToString().StartsWith(sourceWebUrl))
                        {
                            value = MasterCopyManager.ConvertSourcePathToTargetPath(value.ToString(), sourceWebUrl,
                                masterCopyManager.TargetListInfo.ParentWebUrl);
                        }
                        else if (value.ToString().StartsWith(sourceRootSiteUrl))
                        {
                            value = MasterCopyManager.ConvertSourcePathToTargetPath(value.ToString(), sourceRootSiteUrl,
                                masterCopyManager.TargetSiteCollectionUrlAbsolutePath);
                        }
                    }
                }
            }

            return value;
        }

        #endregion

        #region CheckForTargetSurveyQuestions

        /// <summary>
        /// Refuses to copy survey responses into an existing target survey whose 'Overview' view
        /// lists no fields other than Author, reporting SurveyContainsNoQuestions. The view id is
        /// found by name and its schema is parsed with LINQ to XML. A schema without a ViewFields
        /// element lets the copy go on.
        /// </summary>
        private void CheckForTargetSurveyQuestions()
        {
            if (this.masterCopyManager.SourceListInfo.ServerTemplate != SharePointListServerTemplate.Survey)
            {
                return;
            }
            
            if (!this.masterCopyManager.TargetListInfo.Exists)
            {
                return;
            }

            Guid viewId = this.masterCopyManager.TargetDataProvider.GetViewName(this.targetDirName, "Overview");

            XElement viewFields = XDocument.Parse(this.masterCopyManager.TargetDataProvider.GetViewSchema(
                this.masterCopyManager.TargetListInfo.ListId, viewId).OuterXml).Descendants()
                .Where(node => node.Name.LocalName.Equals("ViewFields")).FirstOrDefault();

            if (viewFields != null)
            {
               // Counts every descendant of ViewFields except those named Author, so one other
               // field is enough to pass.
               int numberQuestionsFields = viewFields.Descendants().Where(node => !node.Attribute("Name").Value.Equals("Author")).Count();

               if (numberQuestionsFields == 0)
               {
                    throw new ProcessStatusException(
                        SharePointProcessStatus.SurveyContainsNoQuestions,
                        ProcessStatusSeverity.Instance);
               }
            }
        }

        #endregion

        #region FixDefaultMasterPageSetupPath

        /// <summary>
        /// Maps any setup path whose file name is v4.master, compared without regard to case, to
        /// v4.master under 'global', joined with the platform separator. Any other path is returned
        /// as it is, and any exception also returns the input unchanged.
        /// </summary>
        private string FixDefaultMasterPageSetupPath(string setupPath)
        {
            string thisMethod = "ItemCopyManager.FixDefaultMasterPageSetupPath";
            Logger.MethodStart(thisMethod);

            try
            {
                if (System.IO.Path.GetFileName(setupPath).Equals("v4.master", StringComparison.InvariantCultureIgnoreCase))
                {
                    return System.IO.Path.Combine("global", "v4.master");
                }
                return setupPath;
            }
            catch
            {
                return setupPath;
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }

        #endregion

        #region AddComments

        /// <summary>
        /// Passes the DocComments copy table to the document builder. It is called only from
        /// CopyDocumentItem, so the builder is always a document builder there.
        /// </summary>
        private void AddComments(IExportItemBase builder)
        {
            string thisMethod = "ItemCopyManager.AddVersions";
            Logger.MethodStart(thisMethod);

            try
            {
                IExportDocumentPackageBuilder docBuilder = builder as IExportDocumentPackageBuilder;

                docBuilder.AddComment(this.sourceItem.CopyInfo["DocComments"]);
            }
            finally
            {
                Logger.MethodEnd(thisMethod);
            }
        }
        #endregion
       
        #region Dispose
        /// <summary>
        /// Releases the cached source data and suppresses finalization, since nothing is left for
        /// the finalizer to do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion Dispose

        /// <summary>
        /// Plain enumeration, one category per item. SetupSpecialItemTypes assigns it and
        /// SetupAllUserDataValueMap reads it.
        /// </summary>
        private enum SpecialItemTypes { None, PageType, CalendarItem, MeetingSeriesItem, UserInformationItem, DesignCatalog, Microfeed };
        /// <summary>
        /// Bit flags, so that link, KPI and portal-site markers can be combined and tested with
        /// masks.
        /// </summary>
        [Flags]
        private enum SpecialLinkItemTypes { None = 0, LinkItem = 0x1, KpiItem = 0x2, PortalSitesItem = 0x4 };
        /// <summary>
        /// Lookup reference: the id of the list holding the referenced item and that item's integer
        /// id in it. AddLookupListMapData turns each reference into a package entry.
        /// </summary>
        private struct LookupListMapType
        {
            public Guid listId;
            public int ordinal;
        }
    }
}
