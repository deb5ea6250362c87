/*
 * Gathers the parts of a SharePoint content deployment export package in memory and turns each set
 * into the XML text of one package file through the base class's Serialize. Public Add* methods
 * build schema objects (users, groups, requirements, lookup lists, files, folders, content types,
 * roles and more) into the fields below, while the protected manifest flyweight list is left for
 * derived classes to fill. Each Create* method snapshots one collection into its file's text.
 * WriteManifestToFile sorts manifest objects so containers precede contents, writes them in
 * chunks, splices in temporary field XML, and records the file names CreateSystemData lists.
 * MergePackage folds in another builder.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;
using Service.Types;
using System.IO;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using System.Text.RegularExpressions;
using System.Xml;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
using SPGenericObjectCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObjectCollection1;

#endregion

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    /// <summary>
    /// Abstract, so it is only used through derived classes. One instance gathers the state for one
    /// package across many Add* calls, and the Create* methods and WriteManifestToFile read that
    /// state afterwards. The protected fields are where derived classes add manifest content.
    /// </summary>
    abstract class ExportPackageBuilder : ExportPackageBuilderBase, IExportPackageBuilder
    {
        /// <summary>
        /// Set in the constructor by an as-cast, so it is null when the cache passed in is some
        /// other IManifestObjectCache. WriteManifestToFile calls its GetRange to get the
        /// serializable objects for each chunk of manifestObjects.
        /// </summary>
        protected ManifestObjectCache cache;
        #region Declarations

        /// <summary>
        /// Filled by AddRootObject in call order, with no duplicate check. CreateRootObjects sets
        /// the Specified flags on every entry and serializes the list as the root object map.
        /// </summary>
        private List<SPRootObject> rootObjects = new List<SPRootObject>();
        /// <summary>
        /// Names of the manifest files the package holds. WriteManifestToFile clears it and adds
        /// one entry per file it writes. CreateSystemData copies it into the system data, and if it
        /// is still empty at that point it first adds a single default entry.
        /// </summary>
        protected List<SPManifestFile> manifestFiles = new List<SPManifestFile>();
        // An object can be in the export settings more than once. This behaviour is okay.
        private List<SPExportObject> exportObjects = new List<SPExportObject>();

        /// <summary>
        /// Keyed by the user's integer id. SortedDictionary keeps the keys ordered, so
        /// CreateUserGroup emits users in ascending id order: ids 7, 1 and 3 added in that order
        /// come out as 1, 3, 7. AddUser keeps the first entry for an id.
        /// </summary>
        private SortedDictionary<int, DeploymentUser> users = new SortedDictionary<int,DeploymentUser>();
        /// <summary>
        /// Keyed by group id and ordered the same way as users. AddOrUpdateGroup replaces an
        /// existing entry, while AddMemberToGroup and UpdateGroupOwnerId edit one in place.
        /// GetGroupIds returns the keys in ascending order.
        /// </summary>
        private SortedDictionary<int, DeploymentGroup> groups = new SortedDictionary<int,DeploymentGroup>();
        /// <summary>
        /// Import requirements in call order. AddRequirement does not deduplicate, but MergePackage
        /// skips incoming requirements whose Id and Data both match one already held.
        /// </summary>
        private List<SPRequirement> requirementObjects = new List<SPRequirement>();
        /// <summary>
        /// View form entries in call order. When the list is empty, CreateViewForms returns null
        /// instead of serializing an empty list.
        /// </summary>
        private List<SPViewForm> viewForms = new List<SPViewForm>();

        /// <summary>
        /// Lookup list entries keyed by list id, each carrying its LookupItems array.
        /// AddLookupListMapToFile creates entries and AddLookupItem appends items to them.
        /// MergePackage merges in another builder's entries, and CleanupLookupLists sets Included
        /// and Url from the manifest objects.
        /// </summary>
        private Dictionary<Guid, SPLookupList> lookupListMap = new Dictionary<Guid, SPLookupList>();

        /// <summary>
        /// File records keyed by file id, filled by AddFile. Dictionary.Add throws
        /// ArgumentException if the same id is added twice.
        /// </summary>
        protected Dictionary<Guid, SPFile> files = new Dictionary<Guid, SPFile>();
        /// <summary>
        /// Folder records keyed by folder id, filled by AddFolder. A repeated id throws in the same
        /// way as for files.
        /// </summary>
        protected Dictionary<Guid, SPFolder> folders = new Dictionary<Guid, SPFolder>();

        /// <summary>
        /// Flyweights for every object that goes into the manifest files. SortManifestObjects
        /// replaces this reference with a reordered list, and WriteManifestToFile serializes it in
        /// chunks. GetManifestObjectUrl and CleanupLookupLists search it.
        /// </summary>
        protected List<SPGenericObjectFlyweight> manifestObjects = new List<SPGenericObjectFlyweight>();
        /// <summary>
        /// Role definitions appended by AddRole. MergePackage does not copy them.
        /// </summary>
        protected List<DeploymentRole> roles = new List<DeploymentRole>();
        /// <summary>
        /// Role assignments appended by AddRoleAssignment, one per call. MergePackage does not copy
        /// these either.
        /// </summary>
        protected List<DeploymentRoleAssignment> roleAssignments = new List<DeploymentRoleAssignment>();

        /// <summary>
        /// Field template XML keyed by Guid. MergePackage copies another builder's entries in, and
        /// the incoming value wins when a key exists on both sides.
        /// </summary>
        protected Dictionary<Guid, string> siteFieldTemplatesXml = new Dictionary<Guid, string>();
        /// <summary>
        /// List field XML keyed by Guid. Unlike siteFieldTemplatesXml, it is not part of
        /// MergePackage.
        /// </summary>
        protected Dictionary<Guid, string> listFieldsXml = new Dictionary<Guid, string>();

        /// <summary>
        /// Content type records built by AddContentTypeInfo from the XML definitions passed to
        /// AddContentType, kept in call order.
        /// </summary>
        protected List<SPContentType> contentTypes = new List<SPContentType>();
        /// <summary>
        /// Ids of lists registered through AddLookupListMap. It is separate from lookupListMap:
        /// adding an id here creates no map entry. GetLookupLists returns a read-only copy of it.
        /// </summary>
        protected HashSet<System.Guid> lookupLists = new HashSet<System.Guid>();

        #endregion

        protected ExportPackageBuilder(TargetInformation targetInformation, string temporaryFolder,
            DeploymentObjectType type, string siteUrl, IManifestObjectCache cache)
            : base(temporaryFolder, type, new Version(14,0,0,0), targetInformation.SharePointBuildVersion,
            targetInformation.SharePointDataBaseVersion, siteUrl)
        {
            this.cache = cache as ManifestObjectCache;
        }

        #region IExportPackageBuilder Members

        /// <summary>
        /// Builds the export settings for the site URL kept by the base class. They list every
        /// registered export object and use ExportAll, with security and versions set to All,
        /// dependencies excluded, public schema off, and an empty base file name and file location.
        /// </summary>
        public override string CreateExportSettings()
        {
            // Name written by the Logger start and end calls. Every logged method in this class
            // follows the same pattern, with MethodEnd in a finally block so the end is logged
            // even when an exception escapes.
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateExportSettings";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPExportSettings exportSettings = new SPExportSettings
                {
                    BaseFileName = string.Empty,
                    ExcludeDependencies = true,
                    ExportMethod = SPExportMethodType.ExportAll,
                    ExportPublicSchema = false,
                    FileLocation = string.Empty,
                    IncludeSecurity = SPIncludeSecurity.All,
                    IncludeVersions = SPIncludeVersions.All,
                    SiteUrl = siteUrl
                };

                // Under the XmlSerializer xxxSpecified convention, a Specified flag left false
                // keeps its value out of the XML. Setting these four true makes
                // ExcludeDependencies, ExportMethod, IncludeSecurity and IncludeVersions appear
                // even when a value equals its type's default.
                exportSettings.IncludeSecuritySpecified = exportSettings.IncludeVersionsSpecified =
                    exportSettings.ExportMethodSpecified = exportSettings.ExcludeDependenciesSpecified = true;

                // ToArray takes a snapshot, so export objects added afterwards only appear after
                // another call. Duplicate entries are kept as added.
                exportSettings.ExportObjects = exportObjects.ToArray();

                // Returns the text produced by the base class's Serialize for the export settings
                // file type.
                return Serialize(exportSettings, DeploymentFileType.ExportSettings);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Wraps every requirement added so far, in call order, in the requirements root. With
        /// none, the root simply holds an empty array.
        /// </summary>
        public override string CreateRequirements()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateRequirements";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPImportRequirements requirements = new SPImportRequirements { Requirement = requirementObjects.ToArray() };
                return Serialize(requirements, DeploymentFileType.Requirements);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Serializes all root objects added by AddRootObject, in call order.
        /// </summary>
        public override string CreateRootObjects()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateRootObjects";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPRootObjects rootObjectMap = new SPRootObjects();

                foreach (SPRootObject rootObject in rootObjects)
                {
                    // AddRootObject sets a Type and an IsDependency of false. Marking both
                    // Specified means those values are written out rather than dropped as
                    // defaults.
                    rootObject.IsDependencySpecified = rootObject.TypeSpecified = true;
                }
                rootObjectMap.RootObject = rootObjects.ToArray();

                return Serialize(rootObjectMap, DeploymentFileType.RootObjectMap);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Builds the system data: the manifest file names, the schema version block and an empty
        /// system object list.
        /// </summary>
        public override string CreateSystemData()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateSystemData";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPSystemData systemData = new SPSystemData();

                // If no names are recorded, for example because WriteManifestToFile has not run or
                // had no objects to write, one entry is added, named after the Manifest file type
                // with an .xml extension. It stays in manifestFiles until the next
                // WriteManifestToFile clears the list.
                if (manifestFiles.Count <= 0)
                {
                    SPManifestFile file = new SPManifestFile();
                    file.Name = string.Format("{0}.xml", DeploymentFileType.Manifest);
                    manifestFiles.Add(file);
                }
                systemData.ManifestFiles = manifestFiles.ToArray();

                systemData.SchemaVersion = new SPSchemaVersion
                {                    
                    Version = sharePointVersion.ToString(),
                    Build = sharePointBuildVersion.ToString(),
                    DatabaseVersion = sharePointDataBaseVersion.ToString(),
                    SiteVersion = "0"
                };

                // Always an empty array, because this class gathers no system objects.
                systemData.SystemObjects = new SPSystemObject[0];

                return Serialize(systemData, DeploymentFileType.SystemData);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Copies both dictionaries' values into arrays sized to their counts. Because the
        /// dictionaries are sorted, users and groups come out in ascending id order, each group
        /// with whatever Member array it holds.
        /// </summary>
        public override string CreateUserGroup()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateUserGroup";

            Logger.MethodStart(FUNCTION);
            try
            {
                DeploymentUserGroupMap userGroupMap = new DeploymentUserGroupMap();

                userGroupMap.Users = new DeploymentUser[users.Count];
                users.Values.CopyTo(userGroupMap.Users, 0);

                userGroupMap.Groups = new DeploymentGroup[groups.Count];
                groups.Values.CopyTo(userGroupMap.Groups, 0);

                return Serialize(userGroupMap, DeploymentFileType.UserGroup);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Returns null when no view forms were added; otherwise the forms are serialized in call
        /// order.
        /// </summary>
        public override string CreateViewForms()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateViewForms";

            Logger.MethodStart(FUNCTION);
            try
            {
                string retval = null;
                if(viewForms.Count > 0)
                {
                    SPViewFormsList viewFormsList = new SPViewFormsList();
                    viewFormsList.ViewForm = viewForms.ToArray();
                    retval = Serialize(viewFormsList, DeploymentFileType.ViewFormsList);
                }
                return retval;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Same shape as CreateViewForms: null when lookupListMap is empty, otherwise its values in
        /// the dictionary's enumeration order.
        /// </summary>
        public override string CreateLookupListMap()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.CreateLookupListMap";

            Logger.MethodStart(FUNCTION);
            try
            {
                string retval = null;
                if(lookupListMap.Count > 0)
                {
                    SPLookupLists lookupLists = new SPLookupLists();
                    lookupLists.LookupList = lookupListMap.Values.ToArray();

                    retval = Serialize(lookupLists, DeploymentFileType.LookupListMap);
                }
                return retval;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }
        #endregion

        /// <summary>
        /// Appends one root object. Type is mapped by enum member name through GetRootObjectType,
        /// the Guids become their default hyphenated string form, and IsDependency starts false.
        /// CreateRootObjects later marks the Specified flags.
        /// </summary>
        protected void AddRootObject(DeploymentObjectType type, Guid id, string url, Guid parentId, string webUrl)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddRootObject";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPRootObject ro = new SPRootObject
                {
                    Type = GetRootObjectType(type),
                    Id = id.ToString(),
                    ParentId = parentId.ToString(),
                    WebUrl = webUrl,
                    Url = url,
                    IsDependency = false
                };
                rootObjects.Add(ro);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Appends one export object with its Id, mapped Type and a ParentId that is always the
        /// empty Guid string. A repeated id is appended again, which the comment on exportObjects
        /// allows.
        /// </summary>
        protected void AddExportObject(DeploymentObjectType type, Guid objectId)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddExportObject";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPExportObject exportObject = new SPExportObject
                {
                    Id = objectId.ToString(),
                    Type = GetExportSettingsObjectType(type),
                    TypeSpecified = true,
                    ParentId = Guid.Empty.ToString()
                };
                exportObjects.Add(exportObject);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Maps the shared DeploymentObjectType to the root object map enum by member name. The
        /// value's ToString name goes through a case-sensitive Enum.Parse, so a value whose name is
        /// missing from the target enum throws ArgumentException. The other Get* mapping helpers
        /// below follow the same name-for-name rule.
        /// </summary>
        protected static v2016.RootObjectMap.SPDeploymentObjectType GetRootObjectType(DeploymentObjectType type)
        {
            return (v2016.RootObjectMap.SPDeploymentObjectType)Enum.Parse(typeof(v2016.RootObjectMap.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Same name-for-name mapping, into the system data schema's enum.
        /// </summary>
        protected static v2016.SystemData.SPDeploymentObjectType 
            GetSystemDataObjectType(DeploymentObjectType type)
        {
            return (v2016.SystemData.SPDeploymentObjectType)
                Enum.Parse(typeof(v2016.SystemData.SPDeploymentObjectType), 
                    type.ToString());
        }

        /// <summary>
        /// Same mapping into the export settings schema's enum, used by AddExportObject.
        /// </summary>
        protected static v2016.ExportSettings.SPDeploymentObjectType GetExportSettingsObjectType(DeploymentObjectType type)
        {
            return (v2016.ExportSettings.SPDeploymentObjectType)Enum.Parse(typeof(v2016.ExportSettings.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Requirement type mapping for AddRequirement, again by member name.
        /// </summary>
        protected static SPRequirementObjectType GetRequirementsObjectType(RequirementObjectType type)
        {
            return (SPRequirementObjectType)Enum.Parse(typeof(SPRequirementObjectType), type.ToString());
        }

        protected static SPDictionaryEntryAccess GetManifestDictionaryEntryAccess(DictionaryEntryAccess access)
        {
            return (SPDictionaryEntryAccess)Enum.Parse(typeof(SPDictionaryEntryAccess), access.ToString());
        }

        protected static SPModerationStatusType GetManifestModerationStatusType(ModerationStatusType status)
        {
            return (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), status.ToString());
        }

        /// <summary>
        /// Turns a metainfo string into dictionary entries. The text is split on CRLF pairs, empty
        /// lines are skipped, and each line goes to MetaDict.Parse. Lines it returns null for and
        /// lines marked Ignore are dropped. Null or empty input gives an empty list, never null.
        /// </summary>
        protected List<DictionaryEntry> ParseMetaInfo(string metaInfo)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.ParseMetaInfo";

            Logger.MethodStart(FUNCTION);
            try
            {
                List<DictionaryEntry> entries = new List<DictionaryEntry>();

                if (!string.IsNullOrEmpty(metaInfo))
                {
                    // The pattern is the two characters CR and LF matched literally, so lines
                    // separated by a lone LF stay together in one string passed to MetaDict.Parse.
                    foreach (string val in Regex.Split(metaInfo, "\r\n"))
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            MetaDict md = MetaDict.Parse(val);
                            if(md != null && md.Access != MetaInfoDictionaryEntryAccess.Ignore)
                            {
                                DictionaryEntry de = new DictionaryEntry
                                {
                                    Name = md.Name,
                                    Value = md.Value,
                                    Value2 = md.Value2,
                                    Access = (md.Access == MetaInfoDictionaryEntryAccess.ReadWrite ? SPDictionaryEntryAccess.ReadWrite : SPDictionaryEntryAccess.ReadOnly),
                                    Type = (SPDictionaryEntryValueType)Enum.Parse(typeof(SPDictionaryEntryValueType), md.Type.ToString(), true)
                                };
                                entries.Add(de);
                            }
                        }
                    }
                }
                return entries;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Builds a view record from nullable column values, setting only those that are present.
        /// When flags has a value, its bits are decoded through ViewFlags into booleans, a
        /// moderation type and a scope. baseViewId and webPartTypeId are written as strings, and
        /// tpView XML becomes extra elements through GetXmlElementsFromXmlBlob.
        /// </summary>
        protected static SPView CreateView(Guid? webPartTypeId, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty,
            string contentTypeId, string tpView)
        {
            SPView view = new SPView();
            if(!string.IsNullOrEmpty(webPartIdProperty))
            {
                view.WebPartIdProperty = webPartIdProperty;
            }
            if(!string.IsNullOrEmpty(contentTypeId))
            {
                view.ContentTypeID = contentTypeId;
            }

            // Any flags value, zero included, marks every boolean Specified, so a zero writes them
            // all as false. CreateWebPart instead skips a zero.
            if(flags.HasValue)
            {
                ViewFlags.Flag viewFlags = (ViewFlags.Flag)flags.Value;
                view.Personal = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.PersonalView);
                view.PersonalSpecified = true;
                view.Hidden = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HiddenView);
                view.HiddenSpecified = true;

                view.Threaded = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ThreadedView);
                view.ThreadedSpecified = true;
                view.FPModified = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FPModified);
                view.FPModifiedSpecified = true;
                view.ReadOnly = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ReadOnlyView);
                view.ReadOnlySpecified = true;
                view.RecurrenceRowset = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecurrenceView);
                view.RecurrenceRowsetSpecified = true;

                // The moderator bit is checked first, so with both moderation bits set the type is
                // Moderator. With neither bit set it is an empty string.
                if(ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    view.ModerationType = "Moderator";
                }
                else if(ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ContributorInModeratedView))
                {
                    view.ModerationType = "Contributor";
                }
                else
                {
                    view.ModerationType = string.Empty;
                }

                view.OrderedView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.OrderedView);
                view.OrderedViewSpecified = true;

                // Scope starts as Specified and is cleared below only when neither FilesOnly nor
                // RecursiveView is set.
                view.ScopeSpecified = true;

                // Scope table: FilesOnly alone gives FilesOnly, both bits give Recursive, and
                // RecursiveView alone gives RecursiveAll.
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.FilesOnly;
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.Recursive;
                }
                else if(!ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.RecursiveAll;
                }
                else
                {
                    view.ScopeSpecified = false;
                }
            }

            if(baseViewId.HasValue)
            {
                // ToString on the nullable byte gives its decimal digits, for example 3 becomes
                // "3".
                view.BaseViewID = baseViewId.ToString();
            }
            if(!string.IsNullOrEmpty(webPartZoneId))
            {
                view.WebPartZoneID = webPartZoneId;
            }
            if(webPartTypeId.HasValue)
            {
                view.WebPartTypeId = webPartTypeId.ToString();
            }
            if(!string.IsNullOrEmpty(tpView))
            {
                // The view XML blob is parsed into elements for the view's open content, using the
                // manifest file type.
                view.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }
            return view;
        }

        /// <summary>
        /// Builds a web part record from a row of nullable values, setting only those that are
        /// present. Name is the web part id as a string, Level comes from the level code,
        /// IsIncluded is always true and FrameState is the byte's digits. A nonzero flags value is
        /// written raw and then decoded into the same booleans, moderation type and scope that
        /// CreateView uses.
        /// </summary>
        protected static SPWebPart CreateWebPart(string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, 
            int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, 
            string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty,
            string contentTypeId, string tpView, string listId, string listRootFolderUrl, string allUsersProperties,
            string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version,
            int level)
        {
            SPWebPart webpart = new SPWebPart();
            webpart.Name = webPartId.ToString();
            if(userOrAuthorId.HasValue)
            {
                webpart.UserId = userOrAuthorId.Value;
                webpart.UserIdSpecified = true;
            }
            else
            {
                // With no user id, UserIdSpecified stays false, so no UserId value is written.
                webpart.UserIdSpecified = false;
            }
            
            // ListRootFolderUrl is copied only together with a non-empty listId, and in that case
            // even if it is null or empty.
            if(!string.IsNullOrEmpty(listId))
            {
                webpart.ListId = listId;
                webpart.ListRootFolderUrl = listRootFolderUrl;
            }

            if(!string.IsNullOrEmpty(assembly))
            {
                webpart.Assembly = assembly;
            }

            if(!string.IsNullOrEmpty(tpClass))
            {
                webpart.Class = tpClass;
            }

            if(solutionId.HasValue)
            {
                webpart.SolutionId = solutionId.ToString();
            }

            if(!string.IsNullOrEmpty(webPartIdProperty))
            {
                webpart.WebPartIdProperty = webPartIdProperty;
            }
            
            if(!string.IsNullOrEmpty(source))
            {
                webpart.Source = source;
            }

            if(version.HasValue)
            {
                webpart.Version = version.ToString();
            }

            if(!string.IsNullOrEmpty(allUsersProperties))
            {
                webpart.AllUsersProperties = allUsersProperties;
            }

            if(!string.IsNullOrEmpty(perUserProperties))
            {
                webpart.PerUserProperties = perUserProperties;
            }

            if(!string.IsNullOrEmpty(contentTypeId))
            {
                webpart.ContentTypeId = contentTypeId;
            }

            if(webPartType.HasValue)
            {
                webpart.Type = webPartType.ToString();
            }

            // Level code 1 maps to major. Codes 2, 255 and every other value, for example 0, map
            // to minor.
            switch(level)
            {
                case 1:
                    webpart.Level = "major";
                    break;
                case 2:
                case 255:
                default:
                    webpart.Level = "minor";
                    break;
            }

            // A null or zero flags value skips the whole block, so Flags, the booleans,
            // ModerationType and Scope all stay unset.
            if (flags.HasValue && flags.Value != 0)
            {
                // Flags keeps the raw integer as text, for example 5 becomes "5", before the bits
                // are decoded.
                webpart.Flags = flags.ToString();

                ViewFlags.Flag viewFlags = (ViewFlags.Flag)flags.Value;
                webpart.Personal = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.PersonalView);
                webpart.PersonalSpecified = true;
                webpart.Hidden = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HiddenView);
                webpart.HiddenSpecified = true;

                webpart.Threaded = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ThreadedView);
                webpart.ThreadedSpecified = true;
                webpart.FPModified = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FPModified);
                webpart.FPModifiedSpecified = true;
                webpart.ReadOnly = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ReadOnlyView);
                webpart.ReadOnlySpecified = true;
                webpart.RecurrenceRowset = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecurrenceView);
                webpart.RecurrenceRowsetSpecified = true;

                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    webpart.ModerationType = "Moderator";
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ContributorInModeratedView))
                {
                    webpart.ModerationType = "Contributor";
                }
                else
                {
                    webpart.ModerationType = string.Empty;
                }

                webpart.OrderedView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.OrderedView);
                webpart.OrderedViewSpecified = true;

                // Same scope table as CreateView, but as strings. When neither bit is set, Scope
                // is simply left unset.
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    webpart.Scope = "FilesOnly";
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    webpart.Scope = "Recursive";
                }
                else if (!ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) &&
                    ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    webpart.Scope = "RecursiveAll";
                }
            }

            // Only null is filtered here, so an empty display name is still written, unlike the
            // other string arguments.
            if(webPartDisplayName != null)
            {
                webpart.DisplayName = webPartDisplayName;
            }

            if(baseViewId.HasValue)
            {
                webpart.BaseViewID = baseViewId.ToString();
            }

            if(!string.IsNullOrEmpty(webPartZoneId))
            {
                webpart.WebPartZoneID = webPartZoneId;
            }

            if(webPartTypeId.HasValue)
            {
                webpart.WebPartTypeId = webPartTypeId.ToString();
            }

            if(webPartWebPartOrder.HasValue)
            {
                webpart.WebPartOrder = webPartWebPartOrder.ToString();
            }

            // IsIncluded is always true and FrameState is always written, for example frame state
            // 0 becomes "0".
            webpart.IsIncluded = "true";
            webpart.FrameState = webPartFrameState.ToString();
            if(!string.IsNullOrEmpty(tpView))
            {
                webpart.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }
            return webpart;
        }

        /// <summary>
        /// Reorders manifestObjects so that containers come before what they hold, then replaces
        /// the list with the reordered one. Objects with the zero ObjectType go first and features
        /// go last. Objects whose ParentWebId matches no other object's Id count as parentless;
        /// they come next, grouped by kind and sorted by URL. Each remaining web, in URL order, is
        /// then followed by its own contents grouped by kind, and unmatched leftovers follow by
        /// kind.
        /// </summary>
        protected void SortManifestObjects()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.SortManifestObjects";

            Logger.MethodStart(FUNCTION);
            try
            {
                // retvalObjects collects the final order. Each bucket below holds one kind of
                // object until it is appended.
                List<SPGenericObjectFlyweight> retvalObjects = new List<SPGenericObjectFlyweight>();

                // Get all the parentless objects out of the way first.
                List<SPGenericObjectFlyweight> parentlessObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> foldersInDocLibs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listItemFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> docs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> fieldTempl = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> contTypes = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listsAndDocLibs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listItemFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> docLibListItems = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> roleObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> roleAssignmentObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webStructureObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> featureObjects = new List<SPGenericObjectFlyweight>();

                for (int topCount = 0; topCount < manifestObjects.Count; ++topCount)
                {
                    SPGenericObjectFlyweight obj = manifestObjects[topCount];

                    // Objects with the zero value of SPObjectType go straight to the front,
                    // keeping their relative order from the input list. After each Remove the
                    // index steps back, so the element that slid into this slot is not skipped.
                    if(obj.ObjectType == default(SPObjectType))
                    {
                        retvalObjects.Add(obj);
                        manifestObjects.Remove(obj);
                        --topCount;
                        continue;
                    }
                    else if(obj.ObjectType == SPObjectType.SPWeb && string.Compare(obj.ParentWebId, obj.Id, true) == 0)
                    {
                        continue;
                    }

                    // Features are taken out now and appended after everything else at the end.
                    if(obj.ObjectType == SPObjectType.SPFeature)
                    {
                        featureObjects.Add(obj);
                        manifestObjects.Remove(obj);
                        --topCount;
                    }
                    else
                    {
                        // An object has a parent when another object still in manifestObjects has
                        // an Id equal to its ParentWebId, ignoring case. Objects already moved out
                        // of the list are not searched, so whether an object counts as parentless
                        // can depend on where its parent sat in the list.
                        bool hasParent = false;
                        foreach (SPGenericObjectFlyweight otherObj in manifestObjects)
                        {
                            if (obj.Id != otherObj.Id && string.Compare(obj.ParentWebId, otherObj.Id, true) == 0)
                            {
                                hasParent = true;
                                break;
                            }
                        }

                        if (!hasParent)
                        {
                            parentlessObjects.Add(obj);
                            manifestObjects.Remove(obj);
                            --topCount;
                        }
                    }
                }

                // Parentless lists, libraries and list items go to their own buckets before the
                // main pass. The folder and file cases below look them up to decide whether a
                // folder or file belongs to a list item.
                for (int nextCount = 0; nextCount < parentlessObjects.Count; ++nextCount)
                {
                    SPGenericObjectFlyweight obj = parentlessObjects[nextCount];
                    if (obj.ObjectType == SPObjectType.SPDocumentLibrary || obj.ObjectType == SPObjectType.SPList ||
                        obj.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        listsAndDocLibs.Add(obj);
                        parentlessObjects.Remove(obj);
                        --nextCount;
                    }
                    else if (obj.ObjectType == SPObjectType.SPListItem)
                    {
                        docLibListItems.Add(obj);
                        parentlessObjects.Remove(obj);
                        --nextCount;
                    }
                }

                SPGenericObjectFlyweight nextObject;
                SPObjectType objType;
                // Always takes the first parentless object and removes it at the end of the
                // iteration, so every object is handled once, whichever case it hits.
                while(parentlessObjects.Count > 0)
                {
                    nextObject = parentlessObjects[0];
                    objType = nextObject.ObjectType;

                    switch(objType)
                    {
                        case SPObjectType.SPWeb:
                            webObjects.Add(nextObject);
                            break;

                        // A folder counts as a list-item folder when two things hold: some list in
                        // listsAndDocLibs has the Id named by its ContainingDocumentLibrary, and
                        // some list item's DocId equals the folder's Id. The item search covers
                        // list items of all lists, not only the matched one. Otherwise the folder
                        // goes into the document-library folder bucket.
                        case SPObjectType.SPFolder:
                            {
                                SPFolderFlyweight folder = nextObject as SPFolderFlyweight;
                                bool listItemFound = false;

                                foreach (SPGenericObjectFlyweight parent in listsAndDocLibs)
                                {
                                    if (string.Compare(parent.Id, folder.ContainingDocumentLibrary, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight item in docLibListItems)
                                        {
                                            if (string.Compare((item as SPListItemFlyweight).DocId, nextObject.Id, true) == 0)
                                            {
                                                listItemFound = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (listItemFound)
                                    {
                                        break;
                                    }
                                }

                                if (!listItemFound)
                                {
                                    foldersInDocLibs.Add(nextObject);
                                }
                                else
                                {
                                    listItemFolders.Add(nextObject);
                                }
                                break;
                            }
                        
                        // Files follow the same test with ListId in place of
                        // ContainingDocumentLibrary. A matching list plus a list item whose DocId
                        // equals the file's Id makes it a list-item file; anything else is a plain
                        // document.
                        case SPObjectType.SPFile:
                            {
                                SPFileFlyweight fileObj = nextObject as SPFileFlyweight;
                                bool listItemFound = false;

                                foreach (SPGenericObjectFlyweight parent in listsAndDocLibs)
                                {
                                    if (string.Compare(parent.Id, fileObj.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight item in docLibListItems)
                                        {
                                            if (string.Compare((item as SPListItemFlyweight).DocId, nextObject.Id, true) == 0)
                                            {
                                                listItemFound = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (listItemFound)
                                    {
                                        break;
                                    }
                                }

                                if (!listItemFound)
                                {
                                    docs.Add(nextObject);
                                }
                                else
                                {
                                    listItemFiles.Add(nextObject);
                                }
                                break;
                            }

                        case SPObjectType.DeploymentRoles:
                            roleObjects.Add(nextObject);
                            break;

                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignmentObjects.Add(nextObject);
                            break;

                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTempl.Add(nextObject);
                            break;

                        case SPObjectType.SPContentType:
                            contTypes.Add(nextObject);
                            break;

                        // Any other kind is logged as a warning and appended at once, after the
                        // zero-type objects and ahead of the sorted buckets. This includes
                        // DeploymentWebStructure, which has no case in this pass.
                        default:
                            Logger.Write(string.Format("{0} - Unexpected element type in parentless object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}",
                                FUNCTION, nextObject.ObjectType, nextObject.Offset, nextObject.Id, nextObject.Url), TraceLevel.Warning);
                            retvalObjects.Add(nextObject);
                            break;
                    }

                    parentlessObjects.Remove(nextObject);
                }

                // Parentless folders in libraries join the webs and are sorted together with them
                // by URL, so a folder URL can fall between two web URLs.
                webObjects.AddRange(foldersInDocLibs);
                webObjects.Sort(CompareGenericObjectUrl); // sort the webs by URL
                docs.Sort(CompareGenericObjectUrl); // sort the documents by URL
                fieldTempl.Sort(CompareGenericObjectUrl);
                contTypes.Sort(CompareGenericObjectUrl);
                listsAndDocLibs.Sort(CompareGenericObjectUrl);
                listItemFolders.Sort(CompareGenericObjectUrl);
                listItemFiles.Sort(CompareGenericObjectUrl);
                docLibListItems.Sort(CompareGenericObjectUrl);

                // Parentless objects are appended group by group in this order. The role and role
                // assignment groups keep the order they were met in, since they are not sorted.
                retvalObjects.AddRange(webObjects);
                retvalObjects.AddRange(docs);
                retvalObjects.AddRange(fieldTempl);
                retvalObjects.AddRange(contTypes);
                retvalObjects.AddRange(listsAndDocLibs);
                retvalObjects.AddRange(listItemFolders);
                retvalObjects.AddRange(listItemFiles);
                retvalObjects.AddRange(docLibListItems);
                retvalObjects.AddRange(roleObjects);
                retvalObjects.AddRange(roleAssignmentObjects);

                // Clear collections
                webObjects.Clear();
                foldersInDocLibs.Clear();
                docs.Clear();
                fieldTempl.Clear();
                contTypes.Clear();
                listsAndDocLibs.Clear();
                listItemFolders.Clear();
                listItemFiles.Clear();
                docLibListItems.Clear();
                roleObjects.Clear();
                // webStructureObjects is still empty at this point, and featureObjects must keep
                // its contents for the very end, so neither is cleared.
                roleAssignmentObjects.Clear();

                // Second stage, over the objects still in manifestObjects. Webs, lists and list
                // items are pulled out first, again so the folder and file tests can see all
                // remaining lists and list items.
                for (int topCount = 0; topCount < manifestObjects.Count; ++topCount)
                {
                    SPGenericObjectFlyweight obj = manifestObjects[topCount];
                    if (obj.ObjectType == SPObjectType.SPWeb)
                    {
                        webObjects.Add(obj);
                        manifestObjects.Remove(obj);
                        --topCount;
                    }
                    else if (obj.ObjectType == SPObjectType.SPDocumentLibrary || obj.ObjectType == SPObjectType.SPList ||
                        obj.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        listsAndDocLibs.Add(obj);
                        manifestObjects.Remove(obj);
                        --topCount;
                    }
                    else if (obj.ObjectType == SPObjectType.SPListItem)
                    {
                        docLibListItems.Add(obj);
                        manifestObjects.Remove(obj);
                        --topCount;
                    }
                }

                // Same take-the-first loop as for parentless objects, now also accepting
                // DeploymentWebStructure objects.
                while(manifestObjects.Count > 0)
                {
                    nextObject = manifestObjects[0];
                    objType = nextObject.ObjectType;
                    switch (objType)
                    {
                        case SPObjectType.SPFolder:
                            {
                                SPFolderFlyweight folder = nextObject as SPFolderFlyweight;
                                bool listItemFound = false;

                                foreach (SPGenericObjectFlyweight parent in listsAndDocLibs)
                                {
                                    if (string.Compare(parent.Id, folder.ContainingDocumentLibrary, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight item in docLibListItems)
                                        {
                                            if (string.Compare((item as SPListItemFlyweight).DocId, nextObject.Id, true) == 0)
                                            {
                                                listItemFound = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (listItemFound)
                                    {
                                        break;
                                    }
                                }

                                if (!listItemFound)
                                {
                                    foldersInDocLibs.Add(nextObject);
                                }
                                else
                                {
                                    listItemFolders.Add(nextObject);
                                }
                                break;
                            }
                        
                        case SPObjectType.SPFile:
                            {
                                SPFileFlyweight fileObj = nextObject as SPFileFlyweight;
                                bool listItemFound = false;

                                foreach (SPGenericObjectFlyweight parent in listsAndDocLibs)
                                {
                                    if (string.Compare(parent.Id, fileObj.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight item in docLibListItems)
                                        {
                                            if (string.Compare((item as SPListItemFlyweight).DocId, nextObject.Id, true) == 0)
                                            {
                                                listItemFound = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (listItemFound)
                                    {
                                        break;
                                    }
                                }

                                if (!listItemFound)
                                {
                                    docs.Add(nextObject);
                                }
                                else
                                {
                                    listItemFiles.Add(nextObject);
                                }
                                break;
                            }

                        case SPObjectType.DeploymentRoles:
                            roleObjects.Add(nextObject);
                            break;

                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignmentObjects.Add(nextObject);
                            break;

                        case SPObjectType.DeploymentWebStructure:
                            webStructureObjects.Add(nextObject);
                            break;

                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTempl.Add(nextObject);
                            break;

                        case SPObjectType.SPContentType:
                            contTypes.Add(nextObject);
                            break;

                        // Unexpected kinds are logged and appended at once, landing after all
                        // parentless groups and before the per-web groups.
                        default:
                            Logger.Write(string.Format("{0} - Unexpected element type in object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}",
                                FUNCTION, nextObject.ObjectType, nextObject.Offset, nextObject.Id, nextObject.Url), TraceLevel.Warning);
                            retvalObjects.Add(nextObject);
                            break;
                    }
                    manifestObjects.Remove(nextObject);
                }

                // Every bucket is sorted by URL, so the per-web passes below emit each kind in URL
                // order.
                webObjects.Sort(CompareGenericObjectUrl); // sort the webs by URL
                foldersInDocLibs.Sort(CompareGenericObjectUrl); // sort the folders by URL
                docs.Sort(CompareGenericObjectUrl); // sort the documents by URL
                fieldTempl.Sort(CompareGenericObjectUrl);
                contTypes.Sort(CompareGenericObjectUrl);
                listsAndDocLibs.Sort(CompareGenericObjectUrl);
                listItemFolders.Sort(CompareGenericObjectUrl);
                listItemFiles.Sort(CompareGenericObjectUrl);
                docLibListItems.Sort(CompareGenericObjectUrl);


                // Add each web and then add all its objects.
                foreach (SPGenericObjectFlyweight web in webObjects)
                {
                    // Each web is emitted first. Every bucket is then scanned for entries whose
                    // ParentWebId equals the web's Id, ignoring case, and matches are emitted and
                    // removed. Each object is therefore written once, under the first web in URL
                    // order that claims it. For example, web /a is followed by its folders and
                    // documents before web /a/b and its own contents.
                    retvalObjects.Add(web);

                    for (int folderCount = 0; folderCount < foldersInDocLibs.Count; ++folderCount)
                    {
                        SPGenericObjectFlyweight folder = foldersInDocLibs[folderCount];
                        if (string.Compare(folder.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(folder);
                            foldersInDocLibs.Remove(folder);
                            // Stepping the index back after Remove keeps the entry that moved into
                            // this slot from being skipped; the same holds for every bucket scan
                            // below.
                            --folderCount;
                        }
                    }

                    for (int docCount = 0; docCount < docs.Count; ++docCount)
                    {
                        SPGenericObjectFlyweight doc = docs[docCount];
                        if (string.Compare(doc.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(doc);
                            docs.Remove(doc);
                            --docCount;
                        }
                    }

                    for (int fieldTemplCount = 0; fieldTemplCount < fieldTempl.Count; ++fieldTemplCount)
                    {
                        SPGenericObjectFlyweight fieldTemplate = fieldTempl[fieldTemplCount];
                        if (string.Compare(fieldTemplate.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(fieldTemplate);
                            fieldTempl.Remove(fieldTemplate);
                            --fieldTemplCount;
                        }
                    }

                    for (int contTypeCount = 0; contTypeCount < contTypes.Count; ++contTypeCount)
                    {
                        SPGenericObjectFlyweight contType = contTypes[contTypeCount];
                        if (string.Compare(contType.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(contType);
                            contTypes.Remove(contType);
                            --contTypeCount;
                        }
                    }

                    for (int listCount = 0; listCount < listsAndDocLibs.Count; ++listCount)
                    {
                        SPGenericObjectFlyweight list = listsAndDocLibs[listCount];
                        if (string.Compare(list.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(list);
                            listsAndDocLibs.Remove(list);
                            --listCount;
                        }
                    }

                    for (int listItemFolderCount = 0; listItemFolderCount < listItemFolders.Count; ++listItemFolderCount)
                    {
                        SPGenericObjectFlyweight item = listItemFolders[listItemFolderCount];
                        if (string.Compare(item.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(item);
                            listItemFolders.Remove(item);
                            --listItemFolderCount;
                        }
                    }

                    for (int listItemCount = 0; listItemCount < listItemFiles.Count; ++listItemCount)
                    {
                        SPGenericObjectFlyweight item = listItemFiles[listItemCount];
                        if (string.Compare(item.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(item);
                            listItemFiles.Remove(item);
                            --listItemCount;
                        }
                    }

                    for (int docLibItemCount = 0; docLibItemCount < docLibListItems.Count; ++docLibItemCount)
                    {
                        SPGenericObjectFlyweight item = docLibListItems[docLibItemCount];
                        if (string.Compare(item.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(item);
                            docLibListItems.Remove(item);
                            --docLibItemCount;
                        }
                    }

                    for (int roleCount = 0; roleCount < roleObjects.Count; ++roleCount)
                    {
                        SPGenericObjectFlyweight roleObj = roleObjects[roleCount];
                        if (string.Compare(roleObj.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(roleObj);
                            roleObjects.Remove(roleObj);
                            --roleCount;
                        }
                    }

                    for (int roleAssignCount = 0; roleAssignCount < roleAssignmentObjects.Count; ++roleAssignCount)
                    {
                        SPGenericObjectFlyweight roleAssignObj = roleAssignmentObjects[roleAssignCount];
                        if (string.Compare(roleAssignObj.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(roleAssignObj);
                            roleAssignmentObjects.Remove(roleAssignObj);
                            --roleAssignCount;
                        }
                    }

                    for (int webStructCount = 0; webStructCount < webStructureObjects.Count; ++webStructCount)
                    {
                        SPGenericObjectFlyweight webStruct = webStructureObjects[webStructCount];
                        if (string.Compare(webStruct.ParentWebId, web.Id, true) == 0)
                        {
                            retvalObjects.Add(webStruct);
                            webStructureObjects.Remove(webStruct);
                            --webStructCount;
                        }
                    }
                }

                // Whatever no web claimed is appended by kind, and the features taken out at the
                // start come last.
                retvalObjects.AddRange(foldersInDocLibs);
                retvalObjects.AddRange(docs);
                retvalObjects.AddRange(fieldTempl);
                retvalObjects.AddRange(contTypes);
                retvalObjects.AddRange(listsAndDocLibs);
                retvalObjects.AddRange(listItemFolders);
                retvalObjects.AddRange(listItemFiles);
                retvalObjects.AddRange(docLibListItems);
                retvalObjects.AddRange(roleObjects);
                retvalObjects.AddRange(roleAssignmentObjects);
                retvalObjects.AddRange(webStructureObjects);
                retvalObjects.AddRange(featureObjects);

                // The field now refers to the new list. The old list was emptied during the sort,
                // so any other reference to it sees an empty list.
                manifestObjects = retvalObjects;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Orders flyweights by Url using string.Compare, which is case-sensitive and
        /// culture-aware. A null Url sorts before any non-null one.
        /// </summary>
        static int CompareGenericObjectUrl(SPGenericObjectFlyweight item1, SPGenericObjectFlyweight item2)
        {
            return string.Compare(item1.Url, item2.Url);
        }

        /// <summary>
        /// Builds a content type record from the parsed ContentType element and appends it to
        /// contentTypes; a null element adds nothing. Missing attributes come back from
        /// GetAttribute as empty strings, which the length checks below treat as absent. Log
        /// entries for this method carry the name SetContentTypeInfo.
        /// </summary>
        private void AddContentTypeInfo(string contentTypeId, XmlElement contentTypeNode, Guid? parentWebId, 
            Guid? parentListId, string dirName)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.SetContentTypeInfo";

            Logger.MethodStart(FUNCTION);
            try
            {
                if(contentTypeNode != null)
                {
                    SPContentType contentType = new SPContentType();
                    contentType.ID = contentTypeId;
                    // Absent parent web or list ids leave the matching fields null, and dirName is
                    // stored as the Scope.
                    contentType.ParentWebId = parentWebId.HasValue ? parentWebId.Value.ToString() : null;
                    contentType.ListId = parentListId.HasValue ? parentListId.Value.ToString() : null;
                    contentType.Scope = dirName;

                    contentType.Name = contentTypeNode.GetAttribute("Name");
                    string attr = contentTypeNode.GetAttribute("Group");
                    // Group is set only when present, while Name and Description are copied even
                    // when empty.
                    if(!string.IsNullOrEmpty(attr))
                    {
                        contentType.Group = attr;
                    }
                    contentType.Description = contentTypeNode.GetAttribute("Description");
                    attr = contentTypeNode.GetAttribute("NextChildByte");

                    // NextChildByte must be text that short.Parse accepts, for example "12" gives
                    // 12. Any other text throws FormatException.
                    if (attr.Length > 0)
                    {
                        short nextChild = short.Parse(attr);
                        contentType.NextChildByte = nextChild;
                        contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        contentType.NextChildByteSpecified = false;
                    }

                    attr = contentTypeNode.GetAttribute("Hidden");
                    if (attr.Length > 0)
                    {
                        // Hidden goes through the base class's GetBoolean with a second argument
                        // of false. ReadOnly and PushDownChanges below use bool.Parse instead,
                        // which accepts only true or false in any letter case and throws
                        // FormatException on anything else, such as 1.
                        bool hidden = GetBoolean(attr, false);
                        contentType.Hidden = (hidden ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                        contentType.HiddenSpecified = true;
                    }
                    else
                    {
                        contentType.Hidden = TRUEFALSE.FALSE;
                        contentType.HiddenSpecified = false;
                    }

                    attr = contentTypeNode.GetAttribute("ReadOnly");
                    if(attr.Length > 0)
                    {
                        bool readOnly = bool.Parse(attr);
                        contentType.ReadOnly = (readOnly ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                        contentType.ReadOnlySpecified = true;
                    }
                    else
                    {
                        contentType.ReadOnly = TRUEFALSE.FALSE;
                        contentType.ReadOnlySpecified = false;
                    }

                    attr = contentTypeNode.GetAttribute("PushDownChanges");
                    if(attr.Length > 0)
                    {
                        bool pushDownChanges = bool.Parse(attr);
                        contentType.PushDownChanges = pushDownChanges;
                        contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        contentType.PushDownChanges = false;
                        contentType.PushDownChangesSpecified = false;
                    }

                    // A missing or empty RequireClientRenderingOnNew is written as TRUE.
                    contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    if (contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    // The XmlDocument only serves as a factory for the extra attributes.
                    XmlDocument doc = new XmlDocument();
                    // Version, NewDocumentControl and Sealed are always emitted, empty when
                    // absent. The array therefore has 3 slots, or 4 when a FeatureId is present.
                    int attributeSize = 3;
                    string featureId = contentTypeNode.GetAttribute("FeatureId");
                    if(!string.IsNullOrEmpty(featureId))
                    {
                        attributeSize = 4;
                    }
                    XmlAttribute[] xmlAttributes = new XmlAttribute[attributeSize];

                    xmlAttributes[0] = doc.CreateAttribute("Version");
                    xmlAttributes[0].Value = contentTypeNode.GetAttribute("Version");

                    xmlAttributes[1] = doc.CreateAttribute("NewDocumentControl");
                    xmlAttributes[1].Value = contentTypeNode.GetAttribute("NewDocumentControl");

                    xmlAttributes[2] = doc.CreateAttribute("Sealed");
                    xmlAttributes[2].Value = contentTypeNode.GetAttribute("Sealed");

                    if(!string.IsNullOrEmpty(featureId))
                    {
                        xmlAttributes[3] = doc.CreateAttribute("FeatureId");
                        // The FeatureId is wrapped in braces unless it already starts with one,
                        // for example abc becomes {abc}, while {abc} is kept as is.
                        if(featureId.StartsWith("{"))
                        {
                            xmlAttributes[3].Value = featureId;
                        }
                        else
                        {
                            xmlAttributes[3].Value = "{" + featureId + "}";
                        }
                    }

                    contentType.AnyAttr = xmlAttributes;

                    // Grab the XML or interesting nodes
                    XmlNodeList xmlNodeList = contentTypeNode.ChildNodes;

                    // The array is sized to all child nodes, and the foreach casts each one to
                    // XmlElement, so the definition's children are expected to be elements only.
                    // The elements themselves are stored, still owned by the document they came
                    // from.
                    contentType.Any = new XmlElement[xmlNodeList.Count];

                    int arrayCount = 0;

                    foreach (XmlElement element in xmlNodeList)
                    {
                        contentType.Any[arrayCount++] = element;
                    }

                    contentTypes.Add(contentType);
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Writes manifestObjects into one or more manifest files and records their names in
        /// manifestFiles for CreateSystemData. Objects are sorted first, then written in chunks of
        /// at most ManifestObjectsPerFile. In each chunk's serialized text, every field template or
        /// list field marker is replaced by the contents of the temporary file for the Guid that
        /// follows it. Each text piece passes through CleanXml before being written, and any
        /// exception is logged and rethrown.
        /// </summary>
        public override void WriteManifestToFile()
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.WriteManifestToFile";

            Logger.MethodStart(FUNCTION);
            try
            {
                // Clearing first makes the list describe only the files this call writes, dropping
                // any default entry CreateSystemData may have added.
                manifestFiles.Clear();

                // Sorting before chunking means the chunk boundaries follow the container-first
                // order.
                SortManifestObjects();

                // Search texts for the two marker kinds come from the helpers called with
                // Guid.Empty. The GuidStringLength characters right after a match are read as the
                // Guid. The helper's full output for that Guid gives the length skipped past the
                // marker.
                string fieldTemplateRegExForReplace = GetFieldTemplateTextToReplace(Guid.Empty);
                string listFieldRegExForReplace = GetListFieldTextToReplace(Guid.Empty);

                // fileCount numbers the files from 0 when passed to GetFilePath, and objectIndex
                // is the first object of the next chunk.
                int fileCount = 0;
                int objectIndex = 0;
                while (objectIndex < manifestObjects.Count)
                {
                    // Chunk size is the smaller of the objects left and ManifestObjectsPerFile. If
                    // that constant were 1000, 2500 objects would be written as chunks of 1000,
                    // 1000 and 500 in three files.
                    int numObjects = (manifestObjects.Count - objectIndex) < SharePointStaticFunctions.ManifestObjectsPerFile ?
                        (manifestObjects.Count - objectIndex) : SharePointStaticFunctions.ManifestObjectsPerFile;

                    string newFile = GetFilePath(DeploymentFileType.Manifest, fileCount);
                    ++fileCount;

                    // File.CreateText overwrites any existing file at that path, and the using
                    // block closes the writer even when a splice fails.
                    using (StreamWriter writer = File.CreateText(newFile))
                    {
                        SPGenericObjectCollection1 objectCollection = new SPGenericObjectCollection1();

                        // The cache supplies the objects for this slice of the sorted list.
                        objectCollection.SPObject = cache.GetRange(manifestObjects, objectIndex, numObjects);

                        string xml = Serialize(objectCollection, DeploymentFileType.Manifest);

                        // Both marker kinds are located up front. The loop then handles whichever
                        // comes first until neither is left in the remaining text.
                        int fieldTemplateMatch = xml.IndexOf(fieldTemplateRegExForReplace);
                        int listFieldMatch = xml.IndexOf(listFieldRegExForReplace);

                        while (fieldTemplateMatch >= 0 || listFieldMatch >= 0)
                        {
                            string idString = string.Empty;
                            string replacedString = string.Empty;
                            int matchStartIndex = 0;
                            // The field template marker is taken when it exists and either comes
                            // before the list field marker or no list field marker remains.
                            // Otherwise the list field marker is taken.
                            if (fieldTemplateMatch >= 0 && ((listFieldMatch >= 0 && fieldTemplateMatch < listFieldMatch) || listFieldMatch < 0))
                            {
                                idString = xml.Substring(fieldTemplateMatch + fieldTemplateRegExForReplace.Length, GuidStringLength);
                                matchStartIndex = fieldTemplateMatch;
                                try
                                {
                                    // Text that is not a Guid is logged as a failure and rethrown,
                                    // which ends the write; the outer handler then logs the
                                    // exception again.
                                    replacedString = GetFieldTemplateTextToReplace(new Guid(idString));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(
                                        string.Format("{0} - Exception parsing GUID from {1}: {2}", FUNCTION, idString, ex),
                                        true);
                                    throw;
                                }
                            }
                            else
                            {
                                idString = xml.Substring(listFieldMatch + listFieldRegExForReplace.Length, GuidStringLength);
                                matchStartIndex = listFieldMatch;

                                try
                                {
                                    replacedString = GetListFieldTextToReplace(new Guid(idString));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(
                                        string.Format("{0} - Exception parsing GUID from {1}: {2}", FUNCTION, idString, ex),
                                        true);
                                    throw;
                                }
                            }

                            // The text before the marker is cleaned and written. The remaining
                            // text is then cut to start just after the whole marker, whose length
                            // is that of the helper's output for the found Guid.
                            string part1 = xml.Substring(0, matchStartIndex);
                            part1 = CleanXml(part1);
                            writer.Write(part1);
                            xml = xml.Substring(matchStartIndex + replacedString.Length);
                            // The temporary file named by the Guid supplies the text that takes
                            // the marker's place; it is cleaned, written and then deleted. If that
                            // file is missing, a message is logged and the marker is dropped with
                            // nothing written in its place.
                            string tempFilePath = GetTempExportFilePath(idString);
                            if (!TempExportFileExists(tempFilePath))
                            {
                                Logger.Write(string.Format("{0} - Expected temporary file does not exist: {1}", FUNCTION,
                                    tempFilePath));
                            }
                            else
                            {
                                string tempContent = File.ReadAllText(tempFilePath);
                                tempContent = CleanXml(tempContent);
                                writer.Write(tempContent);
                                File.Delete(tempFilePath);
                            }
                            // Only kinds seen before are searched again. The remaining text is a
                            // tail of text already searched, so a kind that was absent cannot
                            // reappear.
                            if (fieldTemplateMatch >= 0)
                            {
                                fieldTemplateMatch = xml.IndexOf(fieldTemplateRegExForReplace);
                            }
                            if (listFieldMatch >= 0)
                            {
                                listFieldMatch = xml.IndexOf(listFieldRegExForReplace);
                            }
                        }

                        // The rest of the chunk after the last marker is cleaned and written in
                        // one piece.
                        xml = CleanXml(xml);
                        writer.Write(xml);
                    }

                    SPManifestFile file = new SPManifestFile();
                    // Only the file name is recorded, not its full path.
                    file.Name = Path.GetFileName(newFile);
                    manifestFiles.Add(file);

                    objectIndex += numObjects;
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown. manifestFiles then lists only the files
                // finished before the failure.
                Logger.Fail(string.Format("{0} - Exception: {1}", FUNCTION, ex), true);
                throw;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Appends one role definition, with the numeric values stored as decimal strings, for
        /// example a permission mask of 5 becomes "5". Roles are not deduplicated.
        /// </summary>
        public void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType, int roleOrder)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddRole";

            Logger.MethodStart(FUNCTION);
            try
            {
                DeploymentRole role = new DeploymentRole
                {
                    RoleId = roleId.ToString(),
                    Title = title,
                    Description = description,
                    PermMask = permMask.ToString(),
                    Hidden = hidden,
                    Type = roleType.ToString(),
                    RoleOrder = roleOrder.ToString()
                };

                roles.Add(role);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Appends one role assignment whose Assignment array pairs roleIds and principalIds by
        /// position. For example, roles {5, 6} with principals {10, 11} give the pairs (5, 10) and
        /// (6, 11).
        /// </summary>
        public void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl,
            Guid objectId, int objectType, Guid scopeId, int[] roleIds, int[] principalIds)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddRoleAssignment";

            Logger.MethodStart(FUNCTION);
            try
            {
                List<DeploymentAssignment> assignments = new List<DeploymentAssignment>();

                DeploymentRoleAssignment roleAssignment = new DeploymentRoleAssignment
                {
                    AnonymousPermMask = anonymousPermMask.ToString(),
                    ObjectId = objectId.ToString(),
                    ObjectType = objectType.ToString(),
                    ObjectUrl = objectUrl,
                    RoleDefWebId = roleDefinitionsWebId.ToString(),
                    RoleDefWebUrl = roleDefnWebUrl,
                    ScopeId = scopeId.ToString()
                };
                
                // When either array is null or their lengths differ, no pairs are made and the
                // assignment gets an empty array.
                if(roleIds != null && principalIds != null && roleIds.Length == principalIds.Length)
                {
                    for(int count = 0; count < roleIds.Length; ++count)
                    {
                        DeploymentAssignment assignment = new DeploymentAssignment();
                        assignment.RoleId = roleIds[count].ToString();
                        assignment.PrincipalId = principalIds[count].ToString();
                        assignments.Add(assignment);
                    }
                }

                roleAssignment.Assignment = assignments.ToArray();

                roleAssignments.Add(roleAssignment);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Finds a manifest object's URL by id. The first pass matches the flyweight Id, ignoring
        /// case. If that yields nothing, or only an empty URL, a second pass matches list items by
        /// DocId. The result is an empty string when nothing matches.
        /// </summary>
        public string GetManifestObjectUrl(Guid id)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.GetManifestObjectUrl";

            Logger.MethodStart(FUNCTION);
            try
            {
                string retval = string.Empty;
                // Guid.ToString gives the lowercase hyphenated form, so the case-insensitive
                // comparisons also match ids stored in upper case.
                string idString = id.ToString();

                foreach(SPGenericObjectFlyweight item in manifestObjects)
                {
                    if(string.Compare(idString, item.Id, true) == 0)
                    {
                        retval = item.Url;
                        break;
                    }
                }

                if(string.IsNullOrEmpty(retval))
                {
                    // Check listitems
                    foreach(SPGenericObjectFlyweight item in manifestObjects)
                    {
                        if(item.ObjectType == SPObjectType.SPListItem)
                        {
                            SPListItemFlyweight listItem = item as SPListItemFlyweight;
                            if(string.Compare(idString, listItem.DocId, true) == 0)
                            {
                                retval = item.Url;
                                break;
                            }
                        }
                    }
                }

                return retval;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Appends one requirement with its type mapped by name. Repeats are kept here and are only
        /// filtered when another builder is merged in.
        /// </summary>
        public void AddRequirement(Guid id, string name, string data, RequirementObjectType type)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddRequirement";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPRequirement requirement = new SPRequirement
                {
                    Id = id.ToString(),
                    Name = name,
                    Data = data,
                    Type = GetRequirementsObjectType(type),
                    TypeSpecified = true,
                };

                requirementObjects.Add(requirement);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// True once AddUser has stored a user under this id.
        /// </summary>
        public bool UserAdded(int id)
        {
            return users.ContainsKey(id);
        }

        /// <summary>
        /// Adds the user only if the id is new, so the first call for an id wins and later calls
        /// with different details are ignored.
        /// </summary>
        public void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup, bool isDeleted, string mobilePhone)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddUser";

            Logger.MethodStart(FUNCTION);
            try
            {
                if (!users.ContainsKey(id))
                {
                    DeploymentUser user = new DeploymentUser
                    {
                        Id = id.ToString(),
                        Name = name,
                        Login = login,
                        Email = email,
                        IsDomainGroup = isDomainGroup,
                        IsDomainGroupSpecified = true,
                        SystemId = systemId,
                        IsDeleted = isDeleted,
                        Flags = flags,
                        FlagsSpecified = true,
                        MobilePhone = mobilePhone
                    };

                    users.Add(id, user);
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        public bool GroupAdded(int id)
        {
            return groups.ContainsKey(id);
        }

        /// <summary>
        /// Builds a fresh group record and stores it under the id, replacing any existing entry.
        /// The replacement is a new object, so members added earlier through AddMemberToGroup are
        /// not carried over.
        /// </summary>
        public void AddOrUpdateGroup(int id, string title, string description, int ownerId,
            bool ownerIsUser, string requestToJoinLeaveEmail, int flags)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddOrUpdateGroup";

            Logger.MethodStart(FUNCTION);
            try
            {
                DeploymentGroup group = new DeploymentGroup();

                group.Id = id.ToString();
                group.Name = title;
                group.Description = description;
                group.Owner = ownerId.ToString();
                group.OwnerIsUser = ownerIsUser;

                // The request-to-join-or-leave email is set only when it is non-empty.
                if (!string.IsNullOrEmpty(requestToJoinLeaveEmail))
                {
                    group.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmail;
                }

                // Flag bits: 0x1 turns on OnlyAllowMembersViewMembership, 0x2
                // AllowMembersEditMembership, 0x4 AllowRequestToJoinLeave and 0x8
                // AutoAcceptRequestToJoinLeave; for example, flags 5 sets the first and third.
                // Each set bit makes both the value and its Specified flag true, while clear bits
                // leave both false.
                if (flags != 0)
                {
                    if ((flags & 0x1) == 0x1)
                    {
                        group.OnlyAllowMembersViewMembershipSpecified = group.OnlyAllowMembersViewMembership = true;
                    }
                    if ((flags & 0x2) == 0x2)
                    {
                        group.AllowMembersEditMembershipSpecified = group.AllowMembersEditMembership = true;
                    }
                    if ((flags & 0x4) == 0x4)
                    {
                        group.AllowRequestToJoinLeaveSpecified = group.AllowRequestToJoinLeave = true;
                    }
                    if ((flags & 0x8) == 0x8)
                    {
                        group.AutoAcceptRequestToJoinLeaveSpecified = group.AutoAcceptRequestToJoinLeave = true;
                    }
                }

                if (!groups.ContainsKey(id))
                {
                    groups.Add(id, group);
                }
                else
                {
                    groups[id] = group;
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Keys of the sorted dictionary, so the ids come out in ascending order.
        /// </summary>
        public int[] GetGroupIds()
        {
            return groups.Keys.ToArray();
        }

        /// <summary>
        /// Changes the owner of an existing group in place; an unknown id is ignored.
        /// </summary>
        public void UpdateGroupOwnerId(int id, int ownerId)
        {
            if(groups.ContainsKey(id))
            {
                groups[id].Owner = ownerId.ToString();
            }
        }

        /// <summary>
        /// Returns the id of the first group, in ascending id order, whose name matches ignoring
        /// case, or -1 when none does.
        /// </summary>
        public int GetGroupId(string name)
        {
            foreach (DeploymentGroup group in groups.Values)
            {
                if (string.Compare(group.Name, name, true) == 0)
                {
                    return int.Parse(group.Id);
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends a member by rebuilding the group's Member array with the new user at the end.
        /// The same user can be added twice, and an unknown group only produces a warning.
        /// </summary>
        public void AddMemberToGroup(int groupId, int userId)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddMemberToGroup";

            Logger.MethodStart(FUNCTION);
            try
            {
                if (groups.ContainsKey(groupId))
                {
                    DeploymentGroup group = groups[groupId];
                    DeploymentGroupMember member = new DeploymentGroupMember
                    {
                        UserId = userId.ToString()
                    };

                    List<DeploymentGroupMember> groupMembers = new List<DeploymentGroupMember>();
                    if (group.Member != null && group.Member.Length != 0)
                    {
                        groupMembers.AddRange(group.Member);
                    }
                    groupMembers.Add(member);

                    group.Member = groupMembers.ToArray();
                }
                else
                {
                    Logger.Write(string.Format("{0} - Attempted to add member {1} to group {2} but group does not exist.",
                        FUNCTION, userId, groupId), TraceLevel.Warning);
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Records a file and returns the path of a new temporary file from the base class's
        /// CreateFile; the record's FileValue holds only that file's name. A repeated id throws
        /// from files.Add after the temporary file has already been created.
        /// </summary>
        public string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId,
            Guid? listId, string version, bool ghosted, string setupPath,
            int? setupPathUserId, byte setupPathVersion, string properties,
            Guid parentWebId, string parentWebUrl, DateTime timeCreated,
            DateTime timeLastModified)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddFile";

            Logger.MethodStart(FUNCTION);
            try
            {
                string tempPath = CreateFile();
                SPFile file = new SPFile();

                file.Id = id.ToString();
                file.Url = webRelativeUrl;
                file.Name = name;
                file.ParentWebId = parentWebId.ToString();
                file.ParentWebUrl = parentWebUrl;
                file.ParentId = parentId.ToString();
                if (listId.HasValue)
                {
                    file.ListId = listId.Value.ToString();
                }

                file.TimeCreated = timeCreated;
                file.TimeCreatedSpecified = true;
                file.TimeLastModified = timeLastModified;
                file.TimeLastModifiedSpecified = true;
                file.Version = version;
                file.IsGhosted = ghosted;
                file.IsGhostedSpecified = true;
                file.SetupPath = setupPath;
                if(setupPathUserId.HasValue)
                {
                file.SetupPathUser = setupPathUserId.Value.ToString();
                }
                // The byte is cast to sbyte without a range check, so values above 127 wrap
                // around, for example 200 becomes -56.
                file.SetupPathVersion = (sbyte)(setupPathVersion);
                // Parsed metainfo becomes the properties. An empty result is turned into null, so
                // no empty properties collection is stored.
                file.Properties = ParseMetaInfo(properties).ToArray();
                if (file.Properties.Length == 0)
                {
                    file.Properties = null;
                }
                    
                file.FileValue = Path.GetFileName(tempPath);

                files.Add(id, file);

                return tempPath;
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Records a folder under its id. The URL joins webRelativeUrl and folderName through
        /// CombineSharePointPaths, SortBehavior is always "1", and a repeated id throws from
        /// folders.Add.
        /// </summary>
        public void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId,
            string properties, int? authorId, int? editorId, DateTime timeCreated,
            DateTime timeLastModified, string welcomePageUrl, int? listItemIntId,
            Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddFolder";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPFolder folder = new SPFolder();
                folder.Id = id.ToString();
                folder.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativeUrl, folderName);
                folder.Name = folderName;
                // An empty parent folder id is replaced by a new random Guid, so each such folder
                // gets a different parent id.
                folder.ParentFolderId = parentFolderId == Guid.Empty ? Guid.NewGuid().ToString() : parentFolderId.ToString();
                folder.TimeCreated = timeCreated;
                folder.TimeLastModified = timeLastModified;
                folder.TimeCreatedSpecified = folder.TimeLastModifiedSpecified = true;
                if (!string.IsNullOrEmpty(welcomePageUrl))
                {
                    folder.WelcomePageUrl = welcomePageUrl;
                }
                if (listItemIntId.HasValue)
                {
                    folder.ListItemIntId = listItemIntId.Value;
                }
                // ListItemIntIdSpecified follows whether an id was given.
                folder.ListItemIntIdSpecified = listItemIntId.HasValue;
                if (parentWebId != Guid.Empty)
                {
                    folder.ParentWebId = parentWebId.ToString();
                }
                if (!string.IsNullOrEmpty(parentWebUrl))
                {
                    folder.ParentWebUrl = parentWebUrl;
                }
                if (containingDocumentLibraryId.HasValue)
                {
                    folder.ContainingDocumentLibrary = containingDocumentLibraryId.ToString();
                }
                // Author and editor are omitted when they equal SharePointConstants.ADMIN_USER_ID.
                if (authorId.HasValue && authorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    folder.Author = authorId.Value.ToString();
                }
                if (editorId.HasValue && editorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    folder.ModifiedBy = editorId.Value.ToString();
                }
                // Properties are parsed only from non-empty text. Unlike in AddFile, an empty
                // parse result stays an empty array.
                if (!string.IsNullOrEmpty(properties))
                {
                    folder.Properties = ParseMetaInfo(properties).ToArray();
                }
                folder.SortBehavior = "1";
                folders.Add(id, folder);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Parses the definition text and passes its first ContentType element, at any depth, to
        /// AddContentTypeInfo; with none, nothing is added. Malformed XML throws XmlException from
        /// LoadXml.
        /// </summary>
        public void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId,
            Guid? parentListId, string dirName)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddContentType";

            Logger.MethodStart(FUNCTION);
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external resources the XML refers to, such as a DTD, are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(contentTypeDefinition);

                XmlNodeList contentTypeNodeList = xmlDoc.GetElementsByTagName("ContentType");

                if(contentTypeNodeList.Count > 0)
                {
                    AddContentTypeInfo(contentTypeId, contentTypeNodeList[0] as XmlElement, 
                        parentWebId, parentListId, dirName);
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Appends a view form; duplicates are kept.
        /// </summary>
        public void AddViewForm(string id, string type)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddViewForm";

            Logger.MethodStart(FUNCTION);
            try
            {
                SPViewForm form = new SPViewForm
                {
                    Id = id,
                    Type = type
                };
                viewForms.Add(form);
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Registers a list id; a repeated id changes nothing.
        /// </summary>
        public void AddLookupListMap(Guid listId)
        {
            if (!lookupLists.Contains(listId))
            {
                lookupLists.Add(listId);
            }
        }

        /// <summary>
        /// Creates a map entry for the list unless one exists, so the first call's url and
        /// isIncluded win. LookupItems starts as an empty array, which MergePackage reads without a
        /// null check.
        /// </summary>
        public void AddLookupListMapToFile(Guid id, string url, bool isIncluded)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddLookupListMapToFile";

            Logger.MethodStart(FUNCTION);
            try
            {
                if (!lookupListMap.ContainsKey(id))
                {
                    SPLookupList list = new SPLookupList
                    {
                        Id = id.ToString(),
                        Url = url,
                        Included = isIncluded,
                        IncludedSpecified = true,
                        LookupItems = new SPLookupItem[0]
                    };

                    lookupListMap.Add(id, list);
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Adds one item to an existing map entry; an unregistered list id is ignored. Both rowId
        /// and docId must have values, since their Value is read. An item whose row id and doc id
        /// strings both equal an existing item's is skipped. Otherwise the array is rebuilt with
        /// the new item at the end.
        /// </summary>
        public void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.AddLookupItem";

            Logger.MethodStart(FUNCTION);
            try
            {
                if (lookupListMap.ContainsKey(id))
                {
                    List<SPLookupItem> newItems = new List<SPLookupItem>();
                    if (lookupListMap[id].LookupItems != null)
                    {
                        foreach (SPLookupItem existingItem in lookupListMap[id].LookupItems)
                        {
                            if (existingItem.Id == rowId.Value.ToString())
                            {
                                if (existingItem.DocId == docId.Value.ToString())
                                {
                                    return;
                                }
                            }
                        }

                        newItems.AddRange(lookupListMap[id].LookupItems);

                        SPLookupItem item = new SPLookupItem { DocId = docId.Value.ToString() };
                        item.Id = rowId.Value.ToString();
                        item.Included = isIncluded;
                        item.IncludedSpecified = true;
                        // The URL joins url and docLeafName when either is non-empty, and is an
                        // empty string when both are empty.
                        if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(docLeafName))
                        {
                            item.Url = SharePointStaticFunctions.CombineSharePointPaths(url, docLeafName);
                        }
                        else
                        {
                            item.Url = string.Empty;
                        }
                        newItems.Add(item);

                        lookupListMap[id].LookupItems = newItems.ToArray();
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Returns a read-only copy of the registered ids. HashSet order is not defined, so the
        /// result need not follow the order in which ids were added.
        /// </summary>
        public ReadOnlyCollection<Guid> GetLookupLists()
        {
            return lookupLists.ToList().AsReadOnly();
        }

        /// <summary>
        /// Folds another builder into this one; only another ExportPackageBuilder is accepted, and
        /// any other type is ignored without a message. Manifest objects and view forms are
        /// appended as they are, while requirements and lookup items are deduplicated. Users and
        /// groups keep this builder's entry on a clash, and field template XML takes the incoming
        /// value. Root objects, export objects, files, folders, content types, roles, role
        /// assignments, list field XML and registered lookup list ids are not merged.
        /// </summary>
        public void MergePackage(IExportPackageBuilder otherBuilder)
        {
            const string FUNCTION = "v2010.ExportPackageBuilder.MergePackage";

            Logger.MethodStart(FUNCTION);
            try
            {
                ExportPackageBuilder builder = otherBuilder as ExportPackageBuilder;

                if (builder == null)
                {
                    return;
                }

                // Objects
                manifestObjects.AddRange(builder.manifestObjects);

                // Requirement objects
                if (requirementObjects.Count <= 0)
                {
                    // With no requirements of its own, this builder takes the incoming list whole,
                    // duplicates included.
                    requirementObjects.AddRange(builder.requirementObjects);
                }
                else if (builder.requirementObjects.Count > 0)
                {
                    foreach (SPRequirement request in builder.requirementObjects)
                    {
                        bool requestFound = false;
                        foreach (SPRequirement existingRequest in requirementObjects)
                        {
                            // A requirement counts as already present when both Id and Data match,
                            // ignoring case.
                            if (string.Compare(existingRequest.Id, request.Id, true) == 0 &&
                                string.Compare(existingRequest.Data, request.Data, true) == 0)
                            {
                                requestFound = true;
                                break;
                            }
                        }

                        if (!requestFound)
                        {
                            requirementObjects.Add(request);
                        }
                    }
                }

                // Users and groups already held keep this builder's version; only new ids are
                // copied.
                foreach (int id in builder.users.Keys)
                {
                    if (!users.ContainsKey(id))
                    {
                        users.Add(id, builder.users[id]);
                    }
                }

                foreach (int id in builder.groups.Keys)
                {
                    if (!groups.ContainsKey(id))
                    {
                        groups.Add(id, builder.groups[id]);
                    }
                }

                viewForms.AddRange(builder.viewForms);

                foreach (Guid id in builder.lookupListMap.Keys)
                {
                    if (!lookupListMap.ContainsKey(id))
                    {
                        // A list new to this builder is added as the same object, so both builders
                        // then share that entry and its LookupItems.
                        lookupListMap.Add(id, builder.lookupListMap[id]);
                    }
                    else if (builder.lookupListMap[id].LookupItems.Length != 0)
                    {
                        List<SPLookupItem> newItems = new List<SPLookupItem>();
                        if (lookupListMap[id].LookupItems.Length == 0)
                        {
                            newItems.AddRange(builder.lookupListMap[id].LookupItems);
                        }
                        else
                        {
                            newItems.AddRange(lookupListMap[id].LookupItems);
                            foreach (SPLookupItem item in builder.lookupListMap[id].LookupItems)
                            {
                                bool found = false;

                                foreach (SPLookupItem existingItem in lookupListMap[id].LookupItems)
                                {
                                    if (item.DocId == existingItem.DocId &&
                                        item.Id == existingItem.Id &&
                                        item.Url == existingItem.Url)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                if (!found)
                                {
                                    newItems.Add(item);
                                }
                            }
                        }

                        if (newItems.Count > 0)
                        {
                            lookupListMap[id].LookupItems = newItems.ToArray();
                        }
                    }
                }

                // Field template XML from the other builder is copied in, overwriting this
                // builder's value for any shared key.
                foreach(KeyValuePair<Guid, string> kvp in builder.siteFieldTemplatesXml)
                {
                    if(siteFieldTemplatesXml.ContainsKey(kvp.Key))
                    {
                        siteFieldTemplatesXml[kvp.Key] = kvp.Value;
                    }
                    else
                    {
                        siteFieldTemplatesXml.Add(kvp.Key, kvp.Value);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(FUNCTION);
            }
        }

        /// <summary>
        /// Deletes the builder's temporary folder through the base class. Run it only once nothing
        /// written there is still needed.
        /// </summary>
        public void Cleanup()
        {
            DeleteTemporaryFolder();
        }

        /// <summary>
        /// Fills in lookup list entries from the manifest objects. Each lookup list whose id
        /// matches a list, library or picture library in the manifest is marked Included and takes
        /// that object's URL. Each of its items whose DocId matches a list item's DocId is also
        /// marked Included and takes that item's URL. Entries with no match keep their values.
        /// </summary>
        protected override void CleanupLookupLists()
        {
            // Check if there are no lookup lists, bail out
            if (lookupListMap.Count <= 0)
            {
                return;
            }

            // Go through manifest objects and find the documents we want to map
            Dictionary<Guid, SPGenericObjectFlyweight> lists = new Dictionary<Guid, SPGenericObjectFlyweight>();
            Dictionary<string, SPGenericObjectFlyweight> items = new Dictionary<string, SPGenericObjectFlyweight>();

            // Two manifest lists with the same Id, or two list items with the same DocId, make
            // Dictionary.Add throw ArgumentException. A list Id that is not a Guid makes the Guid
            // constructor throw FormatException.
            foreach (SPGenericObjectFlyweight flyWeight in manifestObjects)
            {
                if (flyWeight.ObjectType == SPObjectType.SPDocumentLibrary ||
                    flyWeight.ObjectType == SPObjectType.SPList ||
                    flyWeight.ObjectType == SPObjectType.SPPictureLibrary)
                {
                    lists.Add(new Guid(flyWeight.Id), flyWeight);
                }
                else if (flyWeight.ObjectType == SPObjectType.SPListItem)
                {
                    SPListItemFlyweight item = flyWeight as SPListItemFlyweight;
                    items.Add(item.DocId, flyWeight);
                }
            }

            // Find the lookup lists in the manifest objects
            foreach (Guid guid in lookupListMap.Keys)
            {
                // Add list
                if (lists.ContainsKey(guid))
                {
                    SPLookupList item = lookupListMap[guid];
                    item.Included = true;
                    item.IncludedSpecified = true;
                    item.Url = lists[guid].Url;

                    // Add lookuplist items
                    if (items.Count > 0)
                    {
                        foreach (SPLookupItem lookupItem in item.LookupItems)
                        {
                            if (items.ContainsKey(lookupItem.DocId))
                            {
                                lookupItem.Included = true;
                                lookupItem.IncludedSpecified = true;
                                lookupItem.Url = items[lookupItem.DocId].Url;
                            }
                        }
                    }
                }
            }
        }
    }
}
