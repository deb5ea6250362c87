/*
 * Copies one list out of the source content database tables into a target web. The constructor
 * loads the list's AllLists, AllDocs (with every nested folder), AllUserData and WebParts rows up
 * front. CopyList then runs the placement checks, creates an export package builder, and fills it
 * with ghost folders, documents, fields, lookup maps, content types, event receivers, resources
 * and permissions before compiling it. A refused check is raised as a ProcessStatusException; its
 * status and severity are stored on the base manager and reported through the master's progress
 * provider. Unless that severity is Abort or InstanceAndDescendents, items and then subfolders go
 * to per-object copy managers, whose packages are merged into this builder or sent on their own
 * when there is no builder. The master copy manager is shared throughout for source data, user
 * mapping, version information and cancellation.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;

using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    /// <summary>
    /// Copy manager for one source list. It owns the DataTables loaded when it is constructed, so
    /// it should be disposed once CopyList has returned. Its state only makes sense in call order:
    /// the constructor, then CopyList, then the Builder read.
    /// </summary>
    class ListCopyManager : BaseCopyManager, IDisposable
    {
        #region data members

        /// <summary>
        /// Target web whose lists are scanned for a display-name clash. When it is null,
        /// ListExistsCheck, BlogListCheck and CheckNonSeriesList all return without checking
        /// anything.
        /// </summary>
        private SharePointWSSite targetSite;

        /// <summary>
        /// Source rows keyed by table name: AllLists, AllDocs, AllUserData and WebParts, added in
        /// that order by GetSourceListCopyData. Dispose(true) disposes every table and then drops
        /// the dictionary.
        /// </summary>
        private Dictionary<string, DataTable> sourceDataTables;
        private string targetRootDirName = String.Empty;
        private string targetRootWebRelativePath = String.Empty;
        /// <summary>
        /// Maps a target subfolder path to the folder id it was given in the package. CopyList
        /// replaces this map with the result of AddGhostFolders. For any document whose folder path
        /// is missing here, AddGhostDocuments falls back to the builder's root folder id.
        /// </summary>
        private Dictionary<string, Guid> ghostFolderIds = new Dictionary<string, Guid>();
        private SharePointList sourceList;
        private string hiddenParentFolder; //the relative path to the hidden folder that contains the list customizations
        /// <summary>
        /// First row of the AllLists result. Every list-level value (flags, base type, fields,
        /// content types, security, versions) is read from this row, so it must be set before
        /// CopyList runs.
        /// </summary>
        private DataRow allListsRow;
        /// <summary>
        /// The list's tp_Template value, or null. An AllDocs row whose Id equals it is always
        /// packaged by AddGhostDocuments, whatever its other columns say.
        /// </summary>
        private Guid? origTemplateId;
        /// <summary>
        /// Set when the workflow association query returned at least one row. It only causes a
        /// WorkflowAssociationNotCopied progress notice; no association data is packaged.
        /// </summary>
        private bool containsWorkflows;
        /// <summary>
        /// The target list whose display name matched, found by ListExistsCheck. When it is set,
        /// NewDirLeafName, NewWebRelativePath and TargetListInfo all point at this list instead of
        /// a newly created one.
        /// </summary>
        private SharePointWSList existingList;
        /// <summary>
        /// Quick-launch state of the list's root folder, read in GetExportListPackageBuilder. When
        /// it is true it takes precedence over the per-page value in AddGhostDocumentViewsAndForms.
        /// </summary>
        private bool sourceListAllDocsFolderOnQuickLaunch;

        //Basic information needed to determine if the list can be copied
        private bool listTemplateSupported = true;
        /// <summary>
        /// Raw tp_BaseType value, set in CopyList just before the builder is created. A null value
        /// skips the switch in GetExportListPackageBuilder and leads to the UnspecifiedBaseType
        /// fallback builder.
        /// </summary>
        private int? baseType;
        /// <summary>
        /// Author user id for the list: tp_Author of the first AllUserData row, or the admin user
        /// id when there are no rows or the value is null.
        /// </summary>
        private int? authorID;

        // List Package Builder
        private IExportListPackageBuilder builder;

        /// <summary>
        /// Starts as GenericList and is overwritten when the builder is chosen. AddGhostDocuments
        /// reads it afterwards, so a document with content but no SetupPath is only taken once this
        /// value is DocumentLibrary.
        /// </summary>
        private SPBaseType listBaseType = SPBaseType.GenericList; 

        protected bool disposed;

        #endregion

        #region constructors

        /// <summary>
        /// Loads all source data eagerly. hiddenParentFolder is fetched from the master first, then
        /// GetSourceListCopyData fills the tables and rethrows any failure, so a data problem
        /// surfaces here rather than part-way through CopyList.
        /// </summary>
        internal ListCopyManager(MasterCopyManager masterCopyManager, SharePointList sourceList, string targetDirName, string targetWebRelativePath, SharePointWSSite targetSite)
            : base(masterCopyManager, targetDirName, targetWebRelativePath, PowerControlsObjectType.Site)
        {
            this.sourceList = sourceList;
            this.targetSite = targetSite;
            hiddenParentFolder = masterCopyManager.GetListsHiddenParentFolder(this.sourceList);
            GetSourceListCopyData(sourceList);       
        }

        #endregion

        #region internal functions

        /// <summary>
        /// Runs in two phases. The first builds the list-level package, turns any exception into
        /// the stored status fields and reports the outcome in its finally block. The second copies
        /// items and then subfolders only when that severity is neither Abort nor
        /// InstanceAndDescendents. A DuplicateObject result has Instance severity, so it still
        /// reaches the second phase with no builder, and each child package is then sent on its own
        /// into the existing list.
        /// </summary>
        protected internal void CopyList()
        {
            string methodName = "ListCopyManager.CopyList";
            Logger.MethodStart(methodName);
            try
            {
                // The CopyBegin notice is sent before any check, so the final status reported in
                // the finally block always follows a begin notice for the same list id.
                masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.DisplayName, sourceList.Id, sourceList.ObjectType, SharePointProcessStatus.CopyBegin);

                if (!listTemplateSupported)
                {
                    throw new ProcessStatusException(SharePointProcessStatus.ListTypeNotSupported, ProcessStatusSeverity.InstanceAndDescendents, 
                        String.Format("Failed to create the list {0}.  Unsupported list type {1}", SourceDirLeafName, sourceList.ListServerTemplate));
                }

                // Each check either returns or throws ProcessStatusException, and the first one
                // that throws ends the sequence. A name clash is therefore reported as
                // DuplicateObject even when a later template or workspace check would also have
                // refused the list.
                ListExistsCheck();
                FeatureIdCheck();
                BlogListCheck();
                CheckNonSeriesList();
                CheckForListTemplateSupport();

                // Workflows only produce a warning notice here; the copy goes on without them.
                if (containsWorkflows)
                {
                    masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.LeafName, sourceList.Id,
                        sourceList.ObjectType, SharePointProcessStatus.WorkflowAssociationNotCopied);
                }

                MasterCopyManager.CheckPathLength(targetDirName, NewDirLeafName);

                // baseType and authorID must be set before GetExportListPackageBuilder, which
                // switches on the first and passes the second to the factory. The author comes
                // from the first AllUserData row only, so a list with no items always falls back
                // to the admin user id.
                baseType = DbConvert.ToNullable<int>(allListsRow["tp_BaseType"]);
                if (sourceDataTables["AllUserData"].Rows.Count > 0)
                {
                    authorID = DbConvert.ToNullable<int>(sourceDataTables["AllUserData"].Rows[0]["tp_Author"]);
                }
                if (authorID == null)
                {
                    authorID = SharePointConstants.ADMIN_USER_ID;
                }

                // Everything below adds to the builder created here, and listBaseType only holds
                // the real base type after this call.
                GetExportListPackageBuilder();

                // Ghost folders must be added before ghost documents, because AddGhostDocuments
                // looks up each document's parent folder id in the map returned here.
                ghostFolderIds = AddGhostFolders(builder, sourceList.FullDirName, this.targetDirName, NewDirLeafName, NewWebRelativePath,
                    builder.RootFolderId, this.sourceList.WebId, sourceDataTables["AllDocs"]);

                // Registers the author id chosen above with the package before any content that
                // refers to it is added.
                masterCopyManager.AddUserToPackage(builder, authorID);

                AddGhostDocuments();

                AddFields();

                // The lookup list ids are read from the builder after AddFields has given it the
                // field collection. Each id is mapped to a target URL by the master, and the last
                // argument is true when the lookup points back at this same list.
                var lookupListIDs = builder.GetLookupLists();
                foreach (Guid lookupListID in lookupListIDs)
                {
                    string lookupListURL = masterCopyManager.GetTargetLookupListUrl(sourceList.SiteId, sourceList.WebId, lookupListID, this.targetDirName);
                    builder.AddLookupListMapToFile(lookupListID, lookupListURL, (lookupListID == sourceList.Id));
                }

                AddContentTypes();
                AddEventReceivers();

                AddResources();

                // List-level custom permissions are packaged only when IsSiteCopied reports that
                // the list's parent web is not itself being copied.
                if (!masterCopyManager.IsSiteCopied(sourceList.WebId))
                {
                    AddCustomPermissions(
                        builder,
                        sourceList.SiteId,
                        sourceList.WebId, sourceList.Id,
                        sourceList.DirName, sourceList.LeafName,
                        CustomPermsScopeType.List,
                        NewDirLeafName);
                }

                // Reached only when every step above succeeded. Any exception skips compilation,
                // and for the two severe severities the uncompiled builder is discarded in the
                // finally block below.
                this.builder.CompilePackage();
            }
            catch (ProcessStatusException pex)
            {
                // Expected refusals are logged at Verbose level only. A missing message is logged
                // as "none".
                Logger.Write(String.Format("{0} - ProcessStatusException '{1}' creating list {2}. Message={3}", methodName, pex.Status, 
                    SourceDirLeafName, String.IsNullOrEmpty(pex.Message) ? "none" : pex.Message), 
                    TraceLevel.Verbose);

                // Status, severity, extra messages and inserts are copied onto the base fields so
                // that the finally block and the second phase can act on them.
                this.processStatus = pex.Status;
                this.processStatusSeverity = pex.Severity;
                this.processErrorMessages = pex.AdditionalMessages;
                this.processErrorInserts = pex.MessageInserts;
            }
            catch (Exception ex)
            {
                Logger.Fail(String.Format("{0} - Exception creating list {1}: {2}", methodName, SourceDirLeafName, ex), false);
                // Any unexpected exception becomes GenericError with Abort severity. That discards
                // the builder and skips all item and subfolder copying.
                this.processStatus = SharePointProcessStatus.GenericError;
                this.processStatusSeverity = ProcessStatusSeverity.Abort;
            }
            finally
            {
                // The final status is reported whether or not anything threw. A DuplicateObject
                // outcome then gets a second CopyCompletedDuplicateItemNotCopied notice for the
                // same list.
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.DisplayName, sourceList.Id, sourceList.ObjectType, processStatus, processErrorInserts, processErrorMessages);
                if (this.processStatus == SharePointProcessStatus.DuplicateObject)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.DisplayName, sourceList.Id, sourceList.ObjectType, SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied);
                }                
                if (this.processStatusSeverity == ProcessStatusSeverity.Abort || this.processStatusSeverity == ProcessStatusSeverity.InstanceAndDescendents)
                {
                    // After these severities the Builder property returns null, so nothing from
                    // this list's package can be used.
                    this.builder = null;
                }
            }          

            try
            {
                // Items and subfolders are only copied when the list step ended without Abort or
                // InstanceAndDescendents, which includes success and an Instance-severity
                // duplicate.
                if (this.processStatusSeverity != ProcessStatusSeverity.Abort && this.processStatusSeverity != ProcessStatusSeverity.InstanceAndDescendents)
                {
                    if (masterCopyManager.CheckForCancel(methodName))
                    {
                        return;
                    }

                    // TargetListInfo on the master describes where child items go. After a name
                    // clash it is built from the matched target list. Otherwise it describes the
                    // list being created, using the target directory, the source base type and
                    // flags, the template and the display name.
                    if (existingList != null)
                    {
                        masterCopyManager.TargetListInfo = new TargetListInfo(existingList);
                    }
                    else
                    {
                        masterCopyManager.TargetListInfo = new TargetListInfo(this.targetDirName, masterCopyManager.SourceListInfo.BaseType, this.sourceList.ListServerTemplate,
                            masterCopyManager.SourceListInfo.Flags, this.sourceList.DisplayName);
                    }
                    // Only an Abort result from CopyItems stops here. Any other severity falls
                    // through to the cancel check and then to CopySubFolders.
                    if (CopyItems() == ProcessStatusSeverity.Abort)
                    {
                        return;
                    }

                    if (masterCopyManager.CheckForCancel(methodName))
                    {
                        return;
                    }
                    // The severity returned by CopySubFolders is not used by this method.
                    CopySubFolders();                    
                }            
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region dispose

        /// <summary>
        /// Finalizer path. It passes false, so only the disposed flag is set; the DataTables are
        /// not touched from the finalizer thread.
        /// </summary>
        ~ListCopyManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Safe to call more than once because of the disposed flag. With disposing true it drops
        /// the row reference, disposes every loaded DataTable and clears the dictionary. In both
        /// paths the flag is set, so any later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Release the managed resources you added in this derived class here.
                    if (this.allListsRow != null)
                    {
                        this.allListsRow = null;
                    }

                    foreach (KeyValuePair<string, DataTable> kvp in this.sourceDataTables)
                    {
                        kvp.Value.Dispose();
                    }

                    this.sourceDataTables = null;
                }

                this.disposed = true;
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Hands the raw tp_Fields schema text to the builder; a null or empty value adds no
        /// fields.
        /// </summary>
        private void AddFields()
        {
            string tpFields = DbConvert.To<string>(allListsRow["tp_Fields"]);
            if (!String.IsNullOrEmpty(tpFields))
            {
                // True only for a v2007 source copied to a v2010-or-later target when the source
                // site list template is PublishingEnterprisePages. A v2010 to v2010 copy of the
                // same list passes false.
                bool addMissingField = (masterCopyManager.SourceSharePointVersion == SharePointVersion.v2007) && (masterCopyManager.TargetSharePointVersion >= SharePointVersion.v2010) && (masterCopyManager.SourceSiteListTemplate == SharePointListServerTemplate.PublishingEnterprisePages);
                builder.AddFieldCollection(tpFields, addMissingField);
            }
        }

        /// <summary>
        /// Compares the display names of all target lists case-insensitively, so "Tasks" matches
        /// "TASKS". On the first match it records that list in existingList and throws
        /// DuplicateObject with Instance severity. That severity still lets CopyList copy items
        /// into the matched list. With no match the method returns normally.
        /// </summary>
        private void ListExistsCheck()
        {
            string methodName = "ListCopyManager.ListExistsCheck";
            Logger.MethodStart(methodName);
            try
            {
                if (targetSite == null)
                {
                    return;
                }
                foreach (IPowerControlsObject existingOBJ in targetSite.GetChildren(PowerControlsObjectTypes.AllLists))
                {
                    SharePointWSList existingSharePointList = existingOBJ as SharePointWSList;
                    if (existingSharePointList != null
                        && String.Compare(existingSharePointList.DisplayName, sourceList.DisplayName, true) == 0)
                    {
                        existingList = existingSharePointList;
                        throw new ProcessStatusException(SharePointProcessStatus.DuplicateObject, ProcessStatusSeverity.Instance);
                    }
                }

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Posts, Comments and Categories lists may only be copied to a target whose web template
        /// is Blog, SiteDirectoryAreaTemplate or SearchCenter. Any other target raises
        /// BlogListNotAllowed with InstanceAndDescendents severity, so neither the list nor its
        /// items are copied. All other list templates pass untouched.
        /// </summary>
        private void BlogListCheck()
        {
            string methodName = "ListCopyManager.BlogListCheck";
            Logger.MethodStart(methodName);
            try
            {
                if (targetSite == null)
                {
                    return;
                }
                if (sourceList.ListServerTemplate == SharePointListServerTemplate.Posts
                    || sourceList.ListServerTemplate == SharePointListServerTemplate.Comments
                    || sourceList.ListServerTemplate == SharePointListServerTemplate.Categories)
                {

                    if (masterCopyManager.TargetSiteWebTemplate != SharePointSiteWebTemplate.Blog && masterCopyManager.TargetSiteWebTemplate != SharePointSiteWebTemplate.SiteDirectoryAreaTemplate
                        && masterCopyManager.TargetSiteWebTemplate != SharePointSiteWebTemplate.SearchCenter)
                    {
                        throw new ProcessStatusException(SharePointProcessStatus.BlogListNotAllowed, ProcessStatusSeverity.InstanceAndDescendents,
                            String.Format("Attempted to copy a {0} to a non-blog site {1}/{2}", sourceList.ListServerTemplate, sourceList.DirName, sourceList.LeafName));
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Guards lists that belong to meeting workspaces. The first two rules stop a list flagged
        /// by ListFlags.NonSeriesList from moving between a recurring and a non-recurring
        /// workspace, in either direction. The third rule limits meeting-template lists to
        /// meeting-workspace targets. All three refusals carry InstanceAndDescendents severity.
        /// </summary>
        private void CheckNonSeriesList()
        {
            string methodName = "ListCopyManager.CheckNonSeriesList";
            Logger.MethodStart(methodName);
            try
            {
                if (targetSite == null)
                {
                    return;
                }
                if (masterCopyManager.SourceWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence 
                    && ListFlags.NonSeriesList(masterCopyManager.SourceListInfo.Flags)
                    && masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspace)
                {
                    throw new ProcessStatusException(SharePointProcessStatus.RecurringToNonRecurring, ProcessStatusSeverity.InstanceAndDescendents);
                }
                if (masterCopyManager.SourceWorkspaceType == MeetingWorkspaceType.MeetingWorkspace
                    && ListFlags.NonSeriesList(masterCopyManager.SourceListInfo.Flags)
                    && masterCopyManager.TargetWorkspaceType == MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
                {
                    throw new ProcessStatusException(SharePointProcessStatus.NonRecurringToRecurring, ProcessStatusSeverity.InstanceAndDescendents);
                }
                // Template values from 200 up to 299 need a target of either meeting workspace
                // type. For example, a template value of 210 going to a target of any other
                // workspace type raises MeetingWorkspaceListNotAllowed, while values 199 and 300
                // are outside the range and pass.
                if ((int)sourceList.ListServerTemplate < 300 && (int)sourceList.ListServerTemplate >= 200 
                    && masterCopyManager.TargetWorkspaceType != MeetingWorkspaceType.MeetingWorkspace 
                    && masterCopyManager.TargetWorkspaceType != MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
                {
                    throw new ProcessStatusException(SharePointProcessStatus.MeetingWorkspaceListNotAllowed, ProcessStatusSeverity.InstanceAndDescendents);
                }
            }
            finally 
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Only lists whose CanHaveResources is true are queried. AddCustomResource consumes the
        /// reader, and the using block closes it before the method returns, even if the builder
        /// throws.
        /// </summary>
        private void AddResources()
        {
            string methodName = "ListCopyManager.AddResources";
            Logger.MethodStart(methodName);

            try
            {
                if (this.sourceList.CanHaveResources)
                {
                    using (IDataReader resourcesReader = this.sourceList.GetListResources())
                    {
                        this.builder.AddCustomResource(resourcesReader);                    
                    }
                }              
            }
            finally
            {
                 Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Reads the tp_ContentTypes XML text. When it is present, the field ids inside its first
        /// FieldRefs block are lower-cased before the text reaches the builder; a null or empty
        /// value adds nothing.
        /// </summary>
        private void AddContentTypes()
        {
            string methodName = "ListCopyManager.AddContentTypes";
            Logger.MethodStart(methodName);
            try
            {
                string tpContentTypes = DbConvert.To<string>(allListsRow["tp_ContentTypes"]);
                if (!String.IsNullOrEmpty(tpContentTypes))
                {
                    this.builder.AddContentTypeCollection(ConvertContentTypeFieldIDToLower(tpContentTypes));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Lower-cases the text between the braces of each &lt;Field ID="{ entry that lies after
        /// the first &lt;FieldRefs&gt; and before the first &lt;/FieldRefs&gt;. For example,
        /// &lt;FieldRefs&gt;&lt;Field ID="{AB12}"/&gt;&lt;/FieldRefs&gt; comes back as
        /// &lt;FieldRefs&gt;&lt;Field ID="{ab12}"/&gt;&lt;/FieldRefs&gt;. Entries in any later
        /// FieldRefs block are left unchanged. Text without &lt;FieldRefs&gt;, or without a closing
        /// tag, is returned exactly as given.
        /// </summary>
        private string ConvertContentTypeFieldIDToLower(string tpContentTypes)
        {
            string returnString = tpContentTypes;
            int fieldRefsBeginning = tpContentTypes.IndexOf("<FieldRefs>", 0);
            int fieldRefsEnd = tpContentTypes.IndexOf("</FieldRefs>");
            if (fieldRefsBeginning >= 0)
            {
                int fieldBeginning = tpContentTypes.IndexOf("<Field ID=\"{", fieldRefsBeginning);
                // The offsets found in tpContentTypes can be used on returnString because
                // lower-casing the id keeps its length, so both strings keep the same positions.
                while (fieldBeginning > fieldRefsBeginning && fieldBeginning < fieldRefsEnd)
                {
                    int fieldGuidStart = tpContentTypes.IndexOf("{", fieldBeginning);
                    int fieldGuidEnd = tpContentTypes.IndexOf("}", fieldBeginning);

                    // Stops the scan when the brace is not after the match start, or when the
                    // closing brace lies at or beyond the end of the block, so an id running past
                    // </FieldRefs> is left as it is.
                    if (fieldGuidStart <= fieldBeginning || fieldGuidEnd >= fieldRefsEnd)
                    {
                        break;
                    }

                    // frontPart keeps everything up to and including "{", and backPart starts at
                    // "}", so only the id between them is lower-cased.
                    string frontPart = returnString.Substring(0, fieldGuidStart + 1);
                    string backPart = returnString.Substring(fieldGuidEnd);
                    string middlePart = returnString.Substring(fieldGuidStart + 1, fieldGuidEnd - fieldGuidStart - 1);

                    returnString = frontPart + middlePart.ToLower() + backPart;

                    // The next search starts at the closing brace just handled, so each pass moves
                    // the scan forward and the loop ends once no further entry lies inside the
                    // block.
                    fieldBeginning = returnString.IndexOf("<Field ID=\"{", fieldGuidEnd);
                }
            }
            return returnString;
        }

        /// <summary>
        /// Copies every event receiver row of the list into the package. Source schemas differ, so
        /// the Synchronization column is probed once: when it is present, both SolutionId and
        /// Synchronization are read; when it is absent they are passed as null and 0. RemoteUrl is
        /// read only when the list's CanHaveEventReceiverRemoteUrl is true, and is null otherwise.
        /// </summary>
        private void AddEventReceivers()
        {
            string methodName = "ListCopyManager.AddEventReceivers";
            Logger.MethodStart(methodName);
            try
            {
                using (IDataReader eventReader = sourceList.GetEventReceivers())
                {
                    bool hasSync = false;
                    try
                    {
                        // GetOrdinal is used as an existence test. An IndexOutOfRangeException or
                        // ArgumentOutOfRangeException from it marks the column as absent for every
                        // row of this reader.
                        eventReader.GetOrdinal("Synchronization");
                        hasSync = true;
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        hasSync = false;
                    }
                    catch (System.ArgumentOutOfRangeException)
                    {
                        hasSync = false;
                    }


                    while (eventReader.Read())
                    {
                        Guid? solutionId;
                        if (!hasSync)
                        {
                            solutionId = null;
                        }
                        else
                        {
                            solutionId = DbConvert.ToNullable<Guid>(eventReader["SolutionId"]);
                        }                        
                        int synchronization = 0;
                        if (hasSync)
                        {
                            synchronization = DbConvert.To<int>(eventReader["Synchronization"]);
                        }
                        string remoteUrl = null;
                        if (this.sourceList.CanHaveEventReceiverRemoteUrl)
                        {
                            remoteUrl = DbConvert.To<string>(eventReader["RemoteUrl"]);
                        }
                        builder.AddEventReceiver(
                            DbConvert.To<Guid>(eventReader["Id"]),
                            DbConvert.To<string>(eventReader["Name"]),
                            DbConvert.To<Guid>(eventReader["WebId"]),
                            DbConvert.To<Guid>(eventReader["HostId"]),
                            DbConvert.To<int>(eventReader["HostType"]),
                            DbConvert.ToNullable<int>(eventReader["ItemId"]),
                            synchronization,
                            DbConvert.To<int>(eventReader["Type"]),
                            DbConvert.To<int>(eventReader["SequenceNumber"]),
                            DbConvert.To<string>(eventReader["Assembly"]),
                            DbConvert.To<string>(eventReader["Class"]),
                            solutionId,
                            DbConvert.To<string>(eventReader["Data"]),
                            DbConvert.To<string>(eventReader["Filter"]),
                            DbConvert.To<int>(eventReader["Credential"]),
                            remoteUrl);                        
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Treats a missing or negative DoclibRowID as meaning there is no list item row, so null
        /// and -1 count alike while 0 does not.
        /// </summary>
        private bool DocLibRowIdIsNull(int? docLibRowId)
        { 
            return (docLibRowId == null || docLibRowId < 0);        
        }

        /// <summary>
        /// Case-sensitive suffix test on the directory name: "Pics/_t" and "Pics/_w" match,
        /// "Pics/_T" and "Pics/_tx" do not.
        /// </summary>
        private bool DirNameEndsWithTorW(string dirName)
        {
            return dirName.EndsWith("_t") || dirName.EndsWith("_w");
        }

        /// <summary>
        /// True only when the list has a tp_Template id and this row's Id is that same Guid.
        /// </summary>
        private bool AddGhostDocHelperTemplateIdCheck(Guid fileId)
        {
            return origTemplateId != null && origTemplateId == fileId;
        }

        /// <summary>
        /// First rule: the row has a SetupPath and no list item row.
        /// </summary>
        private bool AddGhostDocHelperGhostDocCheck(string setupPath, int? docLibRowId)
        {
            return !String.IsNullOrEmpty(setupPath) && DocLibRowIdIsNull(docLibRowId);
        }

        /// <summary>
        /// Second rule: the row has no list item row, sits in a directory ending in _t or _w, and
        /// ShouldThumbnailDataBeAdded allows it.
        /// </summary>
        private bool AddGhostDocHelperThumbnailDataCheck(string dirName, int? docLibRowId)
        {
            return DocLibRowIdIsNull(docLibRowId) && DirNameEndsWithTorW(dirName) && ShouldThumbnailDataBeAdded();
        }

        /// <summary>
        /// Third rule: the row has content (HasStream above 0) but no SetupPath and no list item
        /// row, the list is a document library, and the directory does not end in _t or _w. Rows in
        /// those directories are left to the thumbnail rule.
        /// </summary>
        private bool AddGhostDocHelperHasStreamDocCheck(string setupPath, string dirName, int hasStream, int? docLibRowId)
        {
            return String.IsNullOrEmpty(setupPath) && DocLibRowIdIsNull(docLibRowId) && hasStream > 0 &&  listBaseType == SPBaseType.DocumentLibrary && !DirNameEndsWithTorW(dirName);
        }

        /// <summary>
        /// Walks every AllDocs row collected for the list, including rows from nested folders, and
        /// packages each row that passes the template check or any of the three helper rules. For
        /// example, a row with a SetupPath and a null DoclibRowID passes the second test, while a
        /// row with DoclibRowID 7 passes only if its Id is the template id. Each packaged file also
        /// gets its view and web part rows.
        /// </summary>
        private void AddGhostDocuments()
        {
            string methodName = "ListCopyManager.AddGhostDocuments";
            Logger.MethodStart(methodName);

            try
            {
                DataTable webpartTable = sourceDataTables["WebParts"];
                foreach (DataRow allDocsRow in sourceDataTables["AllDocs"].Rows)
                {
                    // Documents default to the list's root folder. The id is replaced only when
                    // the document's target folder path was registered by AddGhostFolders.
                    Guid fileFolderId = builder.RootFolderId;                    
                    string setupPath = DbConvert.To<string>(allDocsRow["SetupPath"]);
                    Guid fileId = DbConvert.To<Guid>(allDocsRow["Id"]);
                    int? DoclibRowId = DbConvert.ToNullable<int>(allDocsRow["DoclibRowID"]);
                    string dirName = DbConvert.To<string>(allDocsRow["DirName"]);
                    int hasStream = DbConvert.To<int>(allDocsRow["HasStream"]);

                    if (AddGhostDocHelperTemplateIdCheck(fileId)
                        || AddGhostDocHelperGhostDocCheck(setupPath, DoclibRowId)
                        || AddGhostDocHelperThumbnailDataCheck(dirName, DoclibRowId)
                        || AddGhostDocHelperHasStreamDocCheck(setupPath, dirName, hasStream, DoclibRowId))
                    {
                        string leafName = DbConvert.To<string>(allDocsRow["LeafName"]);
                        // The target folder path is derived from the source DirName relative to
                        // the list's full directory and rebased on NewWebRelativePath. It is used
                        // first as the key into ghostFolderIds and then, with the leaf name added,
                        // as the file path.
                        string targetSubFolderDirPath = MasterCopyManager.GetTargetSubFolderDirPath(dirName, sourceList.FullDirName, NewWebRelativePath);
                        if (ghostFolderIds.ContainsKey(targetSubFolderDirPath))
                        {
                            fileFolderId = ghostFolderIds[targetSubFolderDirPath];
                        }
                        targetSubFolderDirPath = SharePointStaticFunctions.CombineSharePointPaths(targetSubFolderDirPath, leafName);
                        // The SetupPathUser value is mapped to a package user id. The result may
                        // be null and is passed on unchanged.
                        int? setupPathUser = masterCopyManager.AddUserToPackage(builder, DbConvert.To<string>(allDocsRow["SetupPathUser"]));

                        // AddFile returns the value that is then passed to WriteDocumentToFile
                        // together with this AllDocs row. The seventh argument is true when
                        // HasStream is 0 or less, and MetaInfo is decoded as UTF-8 text.
                        string file = builder.AddFile(
                            fileId,
                            targetSubFolderDirPath,
                            leafName,
                            fileFolderId,
                            sourceList.Id,
                            DbConvert.To<string>(allDocsRow["UIVersionString"]),
                            !(DbConvert.To<int>(allDocsRow["HasStream"]) > 0),
                            setupPath,
                            setupPathUser,
                            DbConvert.To<byte>(allDocsRow["SetupPathVersion"]),
                            DbConvert.To<string>(allDocsRow["MetaInfo"], Encoding.UTF8),
                            sourceList.WebId,
                            targetDirName,
                            DbConvert.To<DateTime>(allDocsRow["TimeCreated"]),
                            DbConvert.To<DateTime>(allDocsRow["TimeLastModified"]));
                        masterCopyManager.WriteDocumentToFile(allDocsRow, file);

                        // Web part rows for this page are selected by matching tp_PageUrlID
                        // against the file id in the string form that ConvertGuidToString
                        // produces. A page with no matching rows gets neither a view nor extra web
                        // parts.
                        string whereClause = String.Format("{0} = '{1}'", "tp_PageUrlID", SharePointCopyManagerProvider.ConvertGuidToString(fileId));
                        DataRow[] webpartRows = webpartTable.Select(whereClause);
                        if (webpartRows.Length > 0)
                        {
                            AddGhostDocumentViewsAndForms(fileId, webpartRows);
                            AddGhostDocumentWebParts(fileId);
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
        /// Adds at most one view per page. The first row that IsWebPartViewType accepts is packaged
        /// and the method returns, so later view rows of the same page are never added. The view
        /// keeps its tp_UserID, is bound to this list's id at NewDirLeafName, and is added with a
        /// final argument of true.
        /// </summary>
        private void AddGhostDocumentViewsAndForms(Guid fileId, DataRow[] webPartsRows)
        {
            string methodName = "ListCopyManager.AddGhostDocumentViewsAndForms";
            Logger.MethodStart(methodName);

            try
            {
                foreach (DataRow row in webPartsRows)
                {
                    if (Tables.WebParts.IsWebPartViewType(row))
                    {
                        string wpData, viewStyleID, viewID, tpID, version, siteCollectionURL;
                        Guid? hostID;
                        masterCopyManager.SetupCommonWebPartsVariables(row, out wpData, out viewStyleID, out viewID, out tpID, out version, out hostID, out siteCollectionURL);

                        // Only a view row whose tp_Type is 0 sets the quick launch entry. The root
                        // folder's value is used when it is true; otherwise the page's own
                        // OnQuickLaunch value for this file is used.
                        if (DbConvert.To<byte>(row["tp_Type"]) == 0)
                        {
                            if (sourceListAllDocsFolderOnQuickLaunch)
                            {
                                builder.AddQuickLaunch(this.sourceListAllDocsFolderOnQuickLaunch);
                            }
                            else
                            {
                                builder.AddQuickLaunch(sourceList.OnQuickLaunch(fileId));
                            }

                        }

                        builder.AddWebPart(
                            fileId,
                            DbConvert.To<string>(row["tp_DisplayName"]),
                            DbConvert.To<Guid>(row["tp_ID"]),
                            DbConvert.ToNullable<Guid>(row["tp_WebPartTypeId"]),
                            DbConvert.ToNullable<byte>(row["tp_Type"]),
                            DbConvert.ToNullable<int>(row["tp_UserID"]),
                            DbConvert.To<byte>(row["tp_FrameState"]),
                            DbConvert.ToNullable<int>(row["tp_PartOrder"]),
                            DbConvert.To<string>(row["tp_ZoneId"]),
                            DbConvert.ToNullable<int>(row["tp_Flags"]),
                            DbConvert.ToNullable<byte>(row["tp_BaseViewID"]),
                            wpData,
                            siteCollectionURL,
                            DbConvert.To<string>(row["tp_View"]),
                            this.sourceList.Id,
                            NewDirLeafName,
                            tpID,
                            version,
                            hostID,
                            viewStyleID,
                            viewID,
                            DbConvert.To<string>(row["tp_Source"]),
                            DbConvert.ToNullable<int>(row["tp_Version"]),
                            DbConvert.To<byte>(row["tp_Level"]),
                            true);
                        return;
                    }                                        
                }

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }            
        }

        /// <summary>
        /// Loads every web part row on the page, using the provider overload that matches the
        /// source version. For a source version that is neither v2007 nor v2010 or later, neither
        /// call runs, the table stays null and nothing is added. The using block disposes the
        /// loaded table after the loop.
        /// </summary>
        private void AddGhostDocumentWebParts(Guid fileId)
        {
            string methodName = "ListCopyManager.AddGhostDocumentWebParts";
            Logger.MethodStart(methodName);

            try
            {
                DataTable webpartTable = null;
                if (masterCopyManager.SourceSharePointVersion == SharePointVersion.v2007)
                {
                    webpartTable = masterCopyManager.SourceDataProvider.GetWebPartsForItem(
                        this.sourceList.SiteId,
                        fileId);
                }
                else if (masterCopyManager.SourceSharePointVersion >= SharePointVersion.v2010) 
                {
                    webpartTable = masterCopyManager.SourceDataProvider.GetWebPartsForItem(
                        this.sourceList.SiteId,
                        true,
                        fileId);
                }
                if (webpartTable != null)
                {
                    using (webpartTable)
                    {
                        foreach (DataRow row in webpartTable.Rows)
                        {
                            // Rows that IsWebPart rejects are skipped entirely.
                            if (Tables.WebParts.IsWebPart(row))
                            {
                                //Ensure we are not copying views for our list.
                                Guid? tpListID = DbConvert.ToNullable<Guid>(row["tp_ListId"]);
                                // View web parts bound to this list are skipped, because this
                                // list's view comes from AddGhostDocumentViewsAndForms. A view
                                // bound to any other list, or with no tp_ListId, is still added as
                                // an ordinary web part.
                                if (Tables.WebParts.IsWebPartViewType(row) && tpListID != null
                                    && tpListID == this.sourceList.Id)
                                {
                                    continue;
                                }

                                string rptViewStyleID = String.Empty;
                                string wpData, viewStyleID, viewID, tpID, version, siteCollectionURL;
                                Guid? hostID;
                                masterCopyManager.SetupCommonWebPartsVariables(row, out wpData, out viewStyleID, out viewID, out tpID, out version, out hostID, out siteCollectionURL);
                                // Unlike the view path, this passes a null user id, keeps the
                                // row's own tp_ListId, passes an empty string where the view path
                                // passes NewDirLeafName, and ends with false.
                                builder.AddWebPart(
                                    fileId,
                                    DbConvert.To<string>(row["tp_DisplayName"]),
                                    DbConvert.To<Guid>(row["tp_ID"]),
                                    DbConvert.ToNullable<Guid>(row["tp_WebPartTypeId"]),
                                    DbConvert.ToNullable<byte>(row["tp_Type"]),
                                    null,
                                    DbConvert.To<byte>(row["tp_FrameState"]),
                                    DbConvert.ToNullable<int>(row["tp_PartOrder"]),
                                    DbConvert.To<string>(row["tp_ZoneId"]),
                                    DbConvert.ToNullable<int>(row["tp_Flags"]),
                                    DbConvert.ToNullable<byte>(row["tp_BaseViewID"]),
                                    wpData,
                                    siteCollectionURL,
                                    DbConvert.To<string>(row["tp_View"]),
                                    tpListID,
                                    rptViewStyleID,
                                    tpID,
                                    version,
                                    hostID,
                                    viewStyleID,
                                    viewID,
                                    DbConvert.To<string>(row["tp_Source"]),
                                    DbConvert.ToNullable<int>(row["tp_Version"]),
                                    DbConvert.To<byte>(row["tp_Level"]),
                                    false);
                            }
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
        /// Creates the package builder that matches tp_BaseType and sets listBaseType to the same
        /// value. It relies on baseType and authorID having been set by CopyList. GenericList and
        /// DocumentLibrary may gain a draft flag, DocumentLibrary and Survey have their flags
        /// adjusted for attachments, and only DocumentLibrary uses the document-library factory
        /// with tp_Template. Any other base type value, or a null one, gives an UnspecifiedBaseType
        /// list builder.
        /// </summary>
        private void GetExportListPackageBuilder()
        {
            string methodName = "ListCopyManager.GetExportListPackageBuilder";
            Logger.MethodStart(methodName);
            try
            {
                Guid? rootFolderId = DbConvert.ToNullable<Guid>(this.allListsRow["tp_RootFolder"]);
                string welcomePageUrl = String.Empty;
                string metaInfo = String.Empty;
                long? flags2 = null;
                // tp_Flags2 is read only when the AllLists table has that column; otherwise null
                // goes to the factory.
                if (allListsRow.Table.Columns.Contains("tp_Flags2"))
                {
                    flags2 = DbConvert.ToNullable<long>(allListsRow["tp_Flags2"]);
                }
                // With a root folder id, the list's own AllDocs rows are fetched, and exactly one
                // row with that Id must match. Zero or several matches are only logged and leave
                // the welcome page URL and MetaInfo as empty strings. The root folder's
                // quick-launch state is read in either case.
                if (rootFolderId != null)
                {                   
                    using (DataTable allDocsTable = this.sourceList.GetCopyProvider().GetAllDocsForItem(sourceList.SiteId, this.sourceList.DirName, this.sourceList.LeafName))
                    {
                        string whereClause = String.Format("{0} = '{1}'", "Id", SharePointCopyManagerProvider.ConvertGuidToString(rootFolderId.Value));
                        DataRow[] allDocsRows = allDocsTable.Select(whereClause);
                        if(allDocsRows != null && allDocsRows.Length == 1)
                        {
                            welcomePageUrl = DbConvert.To<string>(allDocsRows[0]["WelcomePageUrl"]);
                            metaInfo = DbConvert.To<string>(allDocsRows[0]["MetaInfo"], System.Text.Encoding.UTF8);
                        }
                        else
                        {
                            Logger.Write(String.Format("{0} - Failed to get the allDocsListRows for item {1}/{2}.", methodName, this.sourceList.DirName, this.sourceList.LeafName));
                        }
                    }

                    this.sourceListAllDocsFolderOnQuickLaunch = this.sourceList.OnQuickLaunch(rootFolderId.Value);
                }

                if (baseType != null)
                {                   
                    switch (baseType)
                    {
                        case (int)SPBaseType.GenericList:
                            {
                                this.listBaseType = SPBaseType.GenericList;
                                long sourceListListFlags = DbConvert.To<long>(allListsRow["tp_Flags"]);

                                // The constant is ORed in only when ShouldEnabledDraftFlagBeSet
                                // returns true. For example, a moderated v2007 list going to a
                                // v2010 target with EVERENABLEDDRAFT clear gets it, while the same
                                // list copied from v2010 keeps its stored flags.
                                if (this.ShouldEnabledDraftFlagBeSet(sourceListListFlags))
                                {
                                    sourceListListFlags |= 0x0200000000000000L;
                                }

                                builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(
                                    this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    sourceListListFlags,
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                        case (int)SPBaseType.DocumentLibrary:
                            {
                                this.listBaseType = SPBaseType.DocumentLibrary;
                                long sourceListListFlags = DbConvert.To<long>(allListsRow["tp_Flags"]);

                                if (this.ShouldEnabledDraftFlagBeSet(sourceListListFlags))
                                {
                                    sourceListListFlags |= 0x0200000000000000L;
                                }

                                // Attachments are not allowed on a document library, so disable them here
                                if (!ListFlags.IsBitSet((ListFlags.Flag)sourceListListFlags, ListFlags.Flag.DISABLEATTACHMENTS))
                                {
                                    // The warning below is written only on this path, so the log
                                    // names every library whose flags were changed here.
                                    sourceListListFlags |= 8L;
                                    Logger.Write(String.Format("{0} - Disabled attachments of Document Library at {1}/{2}.", methodName, sourceList.DirName, sourceList.LeafName), TraceLevel.Warning);
                                }

                                // This is the only factory call that receives tp_Template. It also
                                // takes the welcome page URL and MetaInfo ahead of the resource
                                // and validation values, an argument order that differs from the
                                // list factory's.
                                builder = ExportPackageBuilderFactory.GetExportDocumentLibraryPackageBuilder(
                                    this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    sourceListListFlags,
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_Template"]),
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                        case (int)SPBaseType.DiscussionBoard:
                            {
                                this.listBaseType = SPBaseType.DiscussionBoard;
                                // Discussion boards pass tp_Flags exactly as stored, with no draft
                                // or attachment change.
                                builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(
                                    this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    DbConvert.To<long>(allListsRow["tp_Flags"]),
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                        case (int)SPBaseType.Survey:
                            {
                                this.listBaseType = SPBaseType.Survey;
                                // Surveys get no draft-flag change; only the attachment check
                                // below can alter their flags.
                                long sourceListListFlags = DbConvert.To<long>(allListsRow["tp_Flags"]);
                                
                                // Attachments are not allowed on a survey, so disable them here
                                if (!ListFlags.IsBitSet((ListFlags.Flag)sourceListListFlags, ListFlags.Flag.DISABLEATTACHMENTS))
                                {
                                    sourceListListFlags |= 8L;
                                    Logger.Write(String.Format("{0} - Disabled attachments of Survey at {1}/{2}.", methodName, sourceList.DirName, sourceList.LeafName), TraceLevel.Warning);
                                }

                                builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(
                                    this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    sourceListListFlags,
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                        case (int)SPBaseType.Issue:
                            {
                                this.listBaseType = SPBaseType.Issue;
                                // Issue lists, like discussion boards, pass tp_Flags exactly as
                                // stored.
                                builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(
                                    this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    DbConvert.To<long>(allListsRow["tp_Flags"]),
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                        default:
                            {
                                // Any base type value not handled above is packaged as
                                // UnspecifiedBaseType with its flags as stored.
                                this.listBaseType = SPBaseType.UnspecifiedBaseType;
                                builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(this.masterCopyManager.TargetInformation,
                                    this.temporaryFolder,
                                    this.sourceList.Id,
                                    this.sourceList.RootFolderId,
                                    this.sourceList.RootFolderParentId,
                                    this.sourceList.Title,
                                    this.sourceList.WebId,
                                    this.targetDirName,
                                    this.sourceList.LeafName,
                                    masterCopyManager.SourceSiteListTemplate,
                                    masterCopyManager.TargetSiteCollectionUrl,
                                    DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                                    DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                                    this.listBaseType,
                                    DbConvert.To<long>(allListsRow["tp_Flags"]),
                                    flags2,
                                    this.hiddenParentFolder,
                                    DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                                    authorID,
                                    DbConvert.To<int>(allListsRow["tp_Direction"]),
                                    DbConvert.To<string>(allListsRow["tp_Description"]),
                                    DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                                    DbConvert.To<int>(allListsRow["tp_Version"]),
                                    this.sourceList.TitleResource,
                                    this.sourceList.DescriptionResource,
                                    this.sourceList.DataSource,
                                    this.sourceList.ValidationFormula,
                                    this.sourceList.ValidationMessage,
                                    welcomePageUrl,
                                    metaInfo,
                                    this.sourceList.Followable,
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                                    DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                                    masterCopyManager.Cache);
                                break;
                            }
                    }
                }

                // Covers a null tp_BaseType, which skips the switch, and any factory call above
                // that returned null. The builder created here matches the default branch.
                if (builder == null)
                {
                    this.listBaseType = SPBaseType.UnspecifiedBaseType;
                    builder = ExportPackageBuilderFactory.GetExportListPackageBuilder(this.masterCopyManager.TargetInformation,
                        this.temporaryFolder,
                        this.sourceList.Id,
                        this.sourceList.RootFolderId,
                        this.sourceList.RootFolderParentId,
                        this.sourceList.Title,
                        this.sourceList.WebId,
                        this.targetDirName,
                        this.sourceList.LeafName,
                        masterCopyManager.SourceSiteListTemplate,
                        masterCopyManager.TargetSiteCollectionUrl,
                        DbConvert.ToNullable<Guid>(allListsRow["tp_FeatureId"]),
                        DbConvert.To<string>(allListsRow["tp_ImageUrl"]),
                        this.listBaseType,
                        DbConvert.To<long>(allListsRow["tp_Flags"]),
                        flags2,
                        this.hiddenParentFolder,
                        DbConvert.To<DateTime>(allListsRow["tp_Created"]),
                        authorID,
                        DbConvert.To<int>(allListsRow["tp_Direction"]),
                        DbConvert.To<string>(allListsRow["tp_Description"]),
                        DbConvert.To<int>(allListsRow["tp_ReadSecurity"]),
                        DbConvert.To<int>(allListsRow["tp_WriteSecurity"]),
                        DbConvert.To<int>(allListsRow["tp_Version"]),
                        this.sourceList.TitleResource,
                        this.sourceList.DescriptionResource,
                        this.sourceList.DataSource,
                        this.sourceList.ValidationFormula,
                        this.sourceList.ValidationMessage,
                        welcomePageUrl,
                        metaInfo,
                        this.sourceList.Followable,
                        DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorVersionCount"]),
                        DbConvert.ToNullable<int>(allListsRow["tp_MaxMajorWithMinorVersionCount"]),
                        masterCopyManager.Cache);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns true only for a v2007 source going to a v2010-or-later target whose flags have
        /// MODERATEDLIST or MINORVERSIONENABLED set while EVERENABLEDDRAFT is clear. For example,
        /// minor versions on with EVERENABLEDDRAFT off gives true; the same flags with
        /// EVERENABLEDDRAFT on, or with neither moderation nor minor versions, gives false.
        /// </summary>
        private bool ShouldEnabledDraftFlagBeSet(long listFlags)
        {
            // Do not enable draft content flags if the draft flags are already set.
            if (masterCopyManager.SourceSharePointVersion == SharePointVersion.v2007 
                && masterCopyManager.TargetSharePointVersion >= SharePointVersion.v2010)
            {
                // EVERENABLEDDRAFT applies when either MODERATEDLIST or MINORVERSIONENABLED is set:
                if (ListFlags.IsBitSet((ListFlags.Flag)listFlags, ListFlags.Flag.MODERATEDLIST) || ListFlags.IsBitSet((ListFlags.Flag)listFlags, ListFlags.Flag.MINORVERSIONENABLED))
                {
                    return (!ListFlags.IsBitSet((ListFlags.Flag)listFlags, ListFlags.Flag.EVERENABLEDDRAFT));
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the list's items through the GetFirstItem and GetNextItem cursor on sourceList,
        /// copying each item with its own ItemCopyManager. CloseItemGet runs in the finally block
        /// in every case, including an empty list, an early break or an exception. The result is
        /// None unless a child reports Abort or AllInstances; that stops the loop and the severity
        /// is returned.
        /// </summary>
        private ProcessStatusSeverity CopyItems()
        {
            string methodName = "ListCopyManager.CopyItems";
            Logger.MethodStart(methodName);

            ProcessStatusSeverity returnSeverity = ProcessStatusSeverity.None;
            try
            {
                IPowerControlsObject firstItem;
                if (sourceList.GetFirstItem(out firstItem, false))
                {
                    // When the first object is not an Item or PSItem, nothing is copied: that
                    // object is disposed and None is returned.
                    if (firstItem.ObjectType == PowerControlsObjectType.Item || firstItem.ObjectType == PowerControlsObjectType.PSItem)
                    {
                        do
                        {
                            try
                            {
                                using (ItemCopyManager icm = masterCopyManager.GetItemCopyManager((SharePointItem)firstItem,
                                    NewDirLeafName, NewWebRelativePath, PowerControlsObjectType.List))
                                {
                                    if (builder != null)
                                    {
                                        // When a builder exists, the child manager is pointed at
                                        // the builder's temporary folder before it copies.
                                        icm.SetTemporaryFolder(builder.GetTemporaryFolder());
                                    }
                                    icm.CopyItem();
                                    if (icm.ProcessStatusSeverity == ProcessStatusSeverity.Abort
                                        || icm.ProcessStatusSeverity == ProcessStatusSeverity.AllInstances)
                                    {
                                        returnSeverity = icm.ProcessStatusSeverity;
                                        break;
                                    }

                                    // With a builder, each item's package is merged into the list
                                    // package. Without one, as after a DuplicateObject match, the
                                    // item package is sent on its own unless a cancel has been
                                    // requested.
                                    if (builder != null)
                                    {
                                        builder.MergePackage(icm.Builder);
                                    }
                                    else if (!masterCopyManager.CheckForCancel(methodName))
                                    {
                                        masterCopyManager.SendPackage(icm.Builder);
                                    }
                                }
                                if (masterCopyManager.CheckForCancel(methodName))
                                {
                                    break;
                                }
                            }
                            finally
                            {
                                // The current item is disposed after every pass, including on
                                // break or exception. firstItem is then cleared before GetNextItem
                                // fills it again.
                                IDisposable d = firstItem as IDisposable;
                                if (d != null)
                                {
                                    d.Dispose();
                                }
                                firstItem = null;
                            }
                        } while (sourceList.GetNextItem(out firstItem));
                    }
                    else
                    {
                        IDisposable d = firstItem as IDisposable;
                        if (d != null)
                        {
                            d.Dispose();
                        }
                        firstItem = null;
                    }
                }
                return returnSeverity;
            }
            finally
            {
                sourceList.CloseItemGet();
                 Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies each folder that GetChildren returns for the list through a FolderCopyManager.
        /// Each folder package is merged or sent using the same rule as CopyItems. Abort or
        /// AllInstances from a folder stops the loop and is returned; a cancel request also ends
        /// the loop, but with None.
        /// </summary>
        private ProcessStatusSeverity CopySubFolders()
        {
            string methodName = "ListCopyManager.CopySubFolders";
            Logger.MethodStart(methodName);

            ProcessStatusSeverity returnSeverity = ProcessStatusSeverity.None;
            try
            {
                foreach (SharePointFolder folder in sourceList.GetChildren(PowerControlsObjectTypes.Folders))
                {
                    FolderCopyManager folderCopyManager = masterCopyManager.GetFolderCopyManager(folder, NewDirLeafName,
                        NewWebRelativePath, PowerControlsObjectType.List);
                    if (builder != null)
                    {
                        folderCopyManager.SetTemporaryFolder(builder.GetTemporaryFolder());
                    }
                    folderCopyManager.CopyFolder();
                    if (folderCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.Abort
                        || folderCopyManager.ProcessStatusSeverity == ProcessStatusSeverity.AllInstances)
                    {
                        returnSeverity = folderCopyManager.ProcessStatusSeverity;
                        break;
                    }
                    if (builder != null)
                    {
                        builder.MergePackage(folderCopyManager.Builder);
                    }
                    else if (!masterCopyManager.CheckForCancel(methodName))
                    {
                        masterCopyManager.SendPackage(folderCopyManager.Builder);
                    }
                    if (masterCopyManager.CheckForCancel(methodName))
                    {
                        break;
                    }
                }
                return returnSeverity;
            }
            finally
            {
                 Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Fills sourceDataTables from the source data provider in the order AllLists, AllDocs,
        /// AllUserData and WebParts, and sets allListsRow and origTemplateId from the first
        /// AllLists row. A null table at any step is passed to LogAndThrow. Any exception is logged
        /// and rethrown unchanged, so the constructor fails with it.
        /// </summary>
        private void GetSourceListCopyData(SharePointList sourceList)
        {
            string methodName = "ListCopyManager::GetSourceListCopyData";
            Logger.MethodStart(methodName);
            try
            {
                this.sourceDataTables = new Dictionary<string, DataTable>();
                DataTable dataTable = this.masterCopyManager.SourceDataProvider.GetAllListsForList(sourceList.SiteId, sourceList.WebId, sourceList.Id);
                // A null or empty AllLists result is refused. An empty table is disposed first
                // because it is never added to the dictionary that Dispose walks.
                if (dataTable == null || dataTable.Rows.Count <= 0)
                {
                    if (dataTable != null)
                    {
                        dataTable.Dispose(); // https://docs.microsoft.com/en-us/visualstudio/code-quality/ca2202-do-not-dispose-objects-multiple-times
                    }
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the AllLists data for the passed in object.", false);
                }
                sourceDataTables.Add("AllLists", dataTable);
                this.allListsRow = dataTable.Rows[0];
                this.origTemplateId = DbConvert.ToNullable<Guid>(this.allListsRow["tp_Template"]);

                // The AllDocs rows cover the list's directory and, through
                // BuildDataTableByDirName, every directory nested below it.
                dataTable = this.BuildDataTableByDirName(sourceList.SiteId, sourceList.FullDirName);
                if (dataTable == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the AllDocs data for the passed in object.", false);
                }

                // Compute the HasStream and UIVersionString columns so the query to do that doesn't have to be run multiple times.
                dataTable.Columns.Add("HasStream", typeof(int));
                dataTable.Columns.Add("UIVersionString", typeof(string));
                foreach (DataRow row in dataTable.Rows)
                {
                    row["HasStream"] = Tables.AllDocs.Compute_HasStream(row);
                    row["UIVersionString"] = Tables.AllDocs.Compute_UIVersionString(row);
                }

                sourceDataTables.Add("AllDocs", dataTable);

                string columnNamesToRetrieve = sourceList.GetAllUserDataColumnNamesString();
                // Only the columns named by GetAllUserDataColumnNamesString are fetched for this
                // list.
                dataTable = this.masterCopyManager.SourceDataProvider.GetAllUserDataForList(columnNamesToRetrieve, sourceList.SiteId,  sourceList.Id);
                if (dataTable == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the AllUserData data for the passed in object.", false);
                }

                // The computed version string is stored once per row. CopyList later reads
                // tp_Author from the first row of this table.
                dataTable.Columns.Add("tp_UIVersionString", typeof(string));

                foreach (DataRow row in dataTable.Rows)
                {
                    row["tp_UIVersionString"] = Tables.AllUserData.Compute_tp_UIVersionString(row);
                }

                sourceDataTables.Add("AllUserData", dataTable);

                dataTable = this.masterCopyManager.SourceDataProvider.GetWebPartsForList(sourceList.SiteId, sourceList.Id);
                if (dataTable == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the WebParts data for the passed in object.", false);
                }

                sourceDataTables.Add("WebParts", dataTable);

                // Workflow associations are fetched only to see whether any rows exist. The web
                // and list ids are passed as byte arrays, and the table is disposed at once and
                // never stored.
                dataTable = this.masterCopyManager.SourceDataProvider.GetWorkflowAssociationForList(sourceList.SiteId,
                    sourceList.WebId.ToByteArray(), sourceList.Id.ToByteArray());
                if (dataTable != null)
                {
                    if (dataTable.Rows.Count > 0)
                    {
                        containsWorkflows = true;
                    }

                    dataTable.Dispose();
                    dataTable = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Fail(String.Format("{0} - Failed to get the sourceListCopyData {1}", methodName, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns the AllDocs rows directly under dirName followed by all rows below them. Each
        /// row with Type 1 is recursed into, using the path made from its DirName and LeafName. For
        /// a list with A inside it and B inside A, the result holds the list's rows, then A's rows,
        /// then B's rows. The deeper rows are gathered in a clone and appended after the loop,
        /// because importing into returnTable while enumerating its Rows would change that
        /// collection mid-loop.
        /// </summary>
        private DataTable BuildDataTableByDirName(Guid siteId, string dirName)
        {
            string methodName = "ListCopyManager.BuildDataTableByDirName";
            Logger.MethodStart(methodName);
            try
            {
                DataTable returnTable = masterCopyManager.SourceDataProvider.GetAllDocsForList(siteId, dirName);
                if (returnTable == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the AllDocs data for the passed in object.", false);
                }
                // The clone has the same columns and no rows, so rows imported into it and then
                // back into returnTable keep their column layout.
                using (DataTable clone = returnTable.Clone())
                {

                    foreach (DataRow row in returnTable.Rows)
                    {
                        if (DbConvert.To<byte>(row["Type"]) == 1)
                        {
                            string newDirName = SharePointStaticFunctions.CombineSharePointPaths(DbConvert.To<string>(row["DirName"]), DbConvert.To<string>(row["LeafName"]));
                            using (DataTable dt = BuildDataTableByDirName(siteId, newDirName))
                            {
                                foreach (DataRow dataRow in dt.Rows)
                                {
                                    clone.ImportRow(dataRow);
                                }
                            }
                        }
                    }
                    foreach (DataRow dataRow in clone.Rows)
                    {
                        returnTable.ImportRow(dataRow);
                    }
                }
                return returnTable;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Uses the template recorded in the master's SourceListInfo rather than sourceList's own
        /// template. A reference library may only go to a ReportCenterSite target, and a portal
        /// sites list only to a SiteDirectoryAreaTemplate target. Both refusals carry
        /// InstanceAndDescendents severity, and every other template passes.
        /// </summary>
        private void CheckForListTemplateSupport()
        {
            string methodName = "ListCopyManager.CheckForListTemplateSupport";
            Logger.MethodStart(methodName);

            try
            {
                //Only check list types if the original source object type is a list.  We could be recursively calling
                //this manager to copy items and folders, so there would be no need to check it again.
                if (masterCopyManager.OriginalSourceObjectType != PowerControlsObjectType.List)
                {
                    return;
                }

                switch (masterCopyManager.SourceListInfo.ServerTemplate)
                {
                    case SharePointListServerTemplate.ReferenceLibrary:
                        {
                            if (masterCopyManager.TargetSiteWebTemplate != SharePointSiteWebTemplate.ReportCenterSite)
                            {
                                throw new ProcessStatusException(SharePointProcessStatus.ReferenceLibraryNotAllowed, ProcessStatusSeverity.InstanceAndDescendents);
                            }
                            break;
                        }
                    case SharePointListServerTemplate.PortalSitesList:
                        {
                            if (masterCopyManager.TargetSiteWebTemplate != SharePointSiteWebTemplate.SiteDirectoryAreaTemplate)
                            {
                                throw new ProcessStatusException(SharePointProcessStatus.SitesListNotAllowed, ProcessStatusSeverity.InstanceAndDescendents);
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region internal properties

        internal SharePointList SourceList
        {
            get { return sourceList; }
        }

        /// <summary>
        /// Source path of the list, made from DirName and LeafName; it is used in log and error
        /// messages.
        /// </summary>
        internal string SourceDirLeafName
        {
            get
            {
                return SharePointStaticFunctions.CombineSharePointPaths(sourceList.DirName, sourceList.LeafName);
            }
        }

        /// <summary>
        /// Target path of the list. After a name clash it is the matched list's AbsolutePath;
        /// otherwise targetDirName, hiddenParentFolder and the source LeafName are combined in that
        /// order. The path-length check, web parts, items and folders all use this value, which is
        /// why ListExistsCheck runs first to settle existingList.
        /// </summary>
        internal string NewDirLeafName
        {
            get
            {
                if (existingList != null)
                {
                    return existingList.AbsolutePath;
                }
                else
                {
                    return SharePointStaticFunctions.CombineSharePointPaths(new String[] { targetDirName, hiddenParentFolder, sourceList.LeafName });
                }
            }
        }

        /// <summary>
        /// Web-relative form of the target path. After a name clash it is the matched list's
        /// RelativeFolderPath; otherwise hiddenParentFolder and LeafName are combined. Child copy
        /// managers receive it together with NewDirLeafName.
        /// </summary>
        internal string NewWebRelativePath
        {
            get
            {
                if (existingList != null)
                {
                    return existingList.RelativeFolderPath;
                }
                else
                {
                    return SharePointStaticFunctions.CombineSharePointPaths(hiddenParentFolder, sourceList.LeafName);
                }
            }
        }

        /// <summary>
        /// Null before GetExportListPackageBuilder runs, after a DuplicateObject match, and after a
        /// list step that ended with Abort or InstanceAndDescendents severity.
        /// </summary>
        internal IExportListPackageBuilder Builder
        {
            get
            {
                return this.builder;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the loaded tables and suppresses the finalizer, which would otherwise only set
        /// the disposed flag.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }

}
