/*
 * Assembles the XML parts of a SharePoint content deployment package in the 2007 layout. Callers
 * first register root objects, export objects, requirements, users, groups, roles, files, folders,
 * content types, view forms and lookup lists into in-memory collections held by one builder
 * instance. The Create methods then turn each collection into its deployment file through the base
 * class Serialize. WriteManifestToFile reorders the manifest objects with SortManifestObjects,
 * writes them in fixed-size chunks to numbered manifest files while splicing in field XML from
 * temporary files, and records each file name so that CreateSystemData, called afterwards, can
 * list them. MergePackage folds a second builder's collections into this one, and
 * CleanupLookupLists marks lookup lists and items as included when their objects are part of the
 * manifest.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap;
    using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
    using SPGenericObjectCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObjectCollection1;
    /// <summary>
    /// All package state lives in instance fields, so one instance builds one package. The Add
    /// methods and the Create methods that serialize their results must run on the same instance,
    /// and MergePackage is the only way two instances are combined.
    /// </summary>
    internal abstract class ExportPackageBuilder : ExportPackageBuilderBase, IExportPackageBuilder
    {
        /// <summary>
        /// Turns the flyweight entries in manifestObjects into full manifest objects through
        /// GetRange when WriteManifestToFile writes each chunk.
        /// </summary>
        protected ManifestObjectCache cache;

        #region Private Member Variables
        /// <summary>
        /// Filled by AddRootObject and written in insertion order by CreateRootObjects.
        /// </summary>
        private List<SPRootObject> rootObjects = new List<SPRootObject>();
        /// <summary>
        /// WriteManifestToFile clears and refills this with one entry per manifest file it writes.
        /// CreateSystemData reads it and adds a single default entry when it is still empty.
        /// </summary>
        protected List<SPManifestFile> manifestFiles = new List<SPManifestFile>();
        /// <summary>
        /// Filled by AddExportObject. CreateExportSettings copies it into the ExportObjects array.
        /// </summary>
        private List<SPExportObject> exportObjects = new List<SPExportObject>();
        /// <summary>
        /// Keyed by the integer user id that AddUser also stores as text in DeploymentUser.Id.
        /// Because the dictionary is sorted, CreateUserGroup writes users in ascending id order.
        /// </summary>
        private SortedDictionary<int, DeploymentUser> users = new SortedDictionary<int, DeploymentUser>();
        /// <summary>
        /// Keyed by group id and sorted like users. AddOrUpdateGroup replaces an entry wholesale,
        /// while AddMemberToGroup and UpdateGroupOwnerId edit an entry in place.
        /// </summary>
        private SortedDictionary<int, DeploymentGroup> groups = new SortedDictionary<int, DeploymentGroup>();
        /// <summary>
        /// AddRequirement appends here without checking for duplicates. Only MergePackage filters
        /// out entries that match on Id and Data.
        /// </summary>
        private List<SPRequirement> requirementObjects = new List<SPRequirement>();
        /// <summary>
        /// Appended by AddViewForm and MergePackage with no de-duplication. CreateViewForms writes
        /// nothing while this is empty.
        /// </summary>
        private List<SPViewForm> viewForms = new List<SPViewForm>();
        /// <summary>
        /// Keyed by list id. AddLookupListMapToFile creates entries, AddLookupItem grows their item
        /// arrays, and CleanupLookupLists rewrites URLs and Included flags before
        /// CreateLookupListMap serializes the values.
        /// </summary>
        private Dictionary<Guid, SPLookupList> lookupListMap = new Dictionary<Guid, SPLookupList>();

        /// <summary>
        /// Keyed by file id. Dictionary.Add throws ArgumentException when AddFile is called twice
        /// with the same id.
        /// </summary>
        protected Dictionary<Guid, SPFile> files = new Dictionary<Guid, SPFile>();
        /// <summary>
        /// Keyed by folder id, and like files it rejects a second AddFolder with the same id.
        /// </summary>
        protected Dictionary<Guid, SPFolder> folders = new Dictionary<Guid, SPFolder>();
        /// <summary>
        /// The flyweight list that SortManifestObjects reorders and WriteManifestToFile writes.
        /// Sorting empties the old list and then assigns a new list instance, so any reference
        /// taken before a sort ends up looking at an empty list.
        /// </summary>
        protected List<SPGenericObjectFlyweight> manifestObjects = new List<SPGenericObjectFlyweight>();
        /// <summary>
        /// Each AddRole call appends one role, and nothing here checks for repeated role ids.
        /// </summary>
        protected List<DeploymentRole> roles = new List<DeploymentRole>();
        /// <summary>
        /// Each AddRoleAssignment call appends one entry, even when that entry holds no role and
        /// principal pairs.
        /// </summary>
        protected List<DeploymentRoleAssignment> roleAssignments = new List<DeploymentRoleAssignment>();

        // List of Content Types with their ParentWebId or ParentListId and Scope values
        protected List<SPContentType> contentTypes = new List<SPContentType>();

        // Keep track of any form settings files to build
        protected Dictionary<Guid, string> siteFieldTemplatesXml = new Dictionary<Guid, string>();
        /// <summary>
        /// Keyed by GUID like siteFieldTemplatesXml above. On a matching key, MergePackage lets the
        /// other builder's value overwrite this one.
        /// </summary>
        protected Dictionary<Guid, string> listFieldsXml = new Dictionary<Guid, string>();

        // Keep track of lookup lists specified by users
        protected HashSet<Guid> lookupLists = new HashSet<Guid>();
        #endregion

        /// <summary>
        /// Passes a fixed Version value, together with the build and database versions from the
        /// target information, to the base constructor.
        /// </summary>
        protected ExportPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, DeploymentObjectType type, string siteUrl, IManifestObjectCache cache)
            : base(temporaryFolder, type, new Version(12, 0, 10, 0), targetInformation.SharePointBuildVersion, targetInformation.SharePointDataBaseVersion, siteUrl)
        {
            // The as cast leaves the field null when the supplied cache is some other
            // IManifestObjectCache implementation. WriteManifestToFile calls cache.GetRange, so
            // callers must pass a ManifestObjectCache.
            this.cache = cache as ManifestObjectCache;
        }

        #region Overridden Methods
        /// <summary>
        /// Exports everything, including all security and all versions, with dependencies excluded
        /// and the public schema turned off. ExportObjects is a copy of exportObjects taken at call
        /// time, so every AddExportObject call must come first.
        /// </summary>
        public override string CreateExportSettings()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateExportSettings";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPExportSettings settings = new SPExportSettings();
                settings.BaseFileName = string.Empty;
                settings.ExcludeDependencies = true;
                settings.ExportMethod = SPExportMethodType.ExportAll;
                settings.ExportPublicSchema = false;
                settings.FileLocation = string.Empty;
                settings.IncludeSecurity = SPIncludeSecurity.All;
                settings.IncludeVersions = SPIncludeVersions.All;
                settings.SiteUrl = this.siteUrl;
                // These Specified flags make the XML serializer emit the four value-type settings.
                // If a flag stays false, that setting is left out of the output even though it
                // holds a value.
                settings.IncludeSecuritySpecified = settings.IncludeVersionsSpecified = settings.ExportMethodSpecified = settings.ExcludeDependenciesSpecified = true;
                settings.ExportObjects = exportObjects.ToArray();

                return Serialize(settings, DeploymentFileType.ExportSettings);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Wraps a snapshot of requirementObjects, so requirements added after this call do not
        /// appear in its result.
        /// </summary>
        public override string CreateRequirements()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateRequirements";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPImportRequirements requirements = new SPImportRequirements();
                requirements.Requirement = requirementObjects.ToArray();
                return Serialize(requirements, DeploymentFileType.Requirements);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Create Root Objects XML File
        /// </summary>
        public override string CreateRootObjects()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateRootObjects";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPRootObjects rootObjectList = new SPRootObjects();
                // Both Specified flags are set on every root object each time this runs. Without
                // them IsDependency, which AddRootObject always sets to false, and Type would be
                // dropped from the XML.
                foreach (SPRootObject rootObject in rootObjects)
                {
                    rootObject.IsDependencySpecified = true;
                    rootObject.TypeSpecified = true;
                }
                rootObjectList.RootObject = rootObjects.ToArray();
                return Serialize(rootObjectList, DeploymentFileType.RootObjectMap);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        public override string CreateSystemData()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateSystemData";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPSystemData systemData = new SPSystemData();
                // When WriteManifestToFile has not run, or wrote no chunk because there were no
                // objects, a single entry named after the Manifest file type is added. That entry
                // stays in manifestFiles for later calls.
                if (manifestFiles.Count <= 0)
                {
                    SPManifestFile file = new SPManifestFile();
                    // Enum ToString gives the member name, so the entry's name is the Manifest
                    // type name with an .xml extension.
                    file.Name = string.Format("{0}.xml", DeploymentFileType.Manifest);
                    manifestFiles.Add(file);
                }
                systemData.ManifestFiles = manifestFiles.ToArray();
                systemData.SchemaVersion = new SPSchemaVersion();
                systemData.SchemaVersion.Version = sharePointVersion.ToString();
                systemData.SchemaVersion.Build = sharePointBuildVersion.ToString();
                systemData.SchemaVersion.DatabaseVersion = sharePointDataBaseVersion.ToString();
                // SiteVersion is fixed at "0", and the system object list is always written as an
                // empty array rather than left null.
                systemData.SchemaVersion.SiteVersion = "0";
                systemData.SystemObjects = new SPSystemObject[0];

                return Serialize(systemData, DeploymentFileType.SystemData);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Each array is sized to its dictionary's count and filled through Values.CopyTo, which
        /// copies in ascending key order. Empty dictionaries give zero-length arrays, not null.
        /// </summary>
        public override string CreateUserGroup()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateUserGroup";
            Logger.MethodStart(tanFunctionName);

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
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Returns null rather than empty XML when no view forms were added, so callers must read
        /// null as "no view forms file".
        /// </summary>
        public override string CreateViewForms()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateViewForms";
            Logger.MethodStart(tanFunctionName);

            try
            {
                string viewFormsXml = null;
                if (viewForms.Count > 0)
                {
                    SPViewFormsList viewFormsList = new SPViewFormsList();
                    viewFormsList.ViewForm = viewForms.ToArray();
                    viewFormsXml = Serialize(viewFormsList, DeploymentFileType.ViewFormsList);
                }
                return viewFormsXml;
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Like CreateViewForms, this returns null when no lookup list was registered through
        /// AddLookupListMapToFile.
        /// </summary>
        public override string CreateLookupListMap()
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.CreateLookupListMap";
            Logger.MethodStart(tanFunctionName);

            try
            {
                string lookupListMapXml = null;
                if (lookupListMap.Count > 0)
                {
                    SPLookupLists lookupLists = new SPLookupLists();
                    lookupLists.LookupList = lookupListMap.Values.ToArray();
                    lookupListMapXml = Serialize(lookupLists, DeploymentFileType.LookupListMap);
                }

                return lookupListMapXml;
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// The deployment type is mapped onto the root object enum by member name. Both GUIDs are
        /// stored as Guid.ToString text, and every root object added here is marked as not a
        /// dependency.
        /// </summary>
        protected void AddRootObject(DeploymentObjectType type, Guid id, string url, Guid parentId, string webUrl)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddRootObject";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPRootObject rootObject = new SPRootObject();
                rootObject.Type = GetRootObjectType(type);
                rootObject.Id = id.ToString();
                rootObject.ParentId = parentId.ToString();
                rootObject.WebUrl = webUrl;
                rootObject.Url = url;
                rootObject.IsDependency = false;
                this.rootObjects.Add(rootObject);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Maps the type by name and records the object with Guid.Empty as its parent id. Objects
        /// are appended in call order, and CreateExportSettings copies them as they stand.
        /// </summary>
        protected void AddExportObject(DeploymentObjectType type, Guid objectId)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddExportObject";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPExportObject exportObject = new SPExportObject();
                exportObject.Id = objectId.ToString();
                exportObject.Type = GetExportSettingsObjectType(type);
                exportObject.TypeSpecified = true;
                exportObject.ParentId = Guid.Empty.ToString();
                this.exportObjects.Add(exportObject);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Turns the CRLF-separated meta-info text of a file or folder into manifest dictionary
        /// entries. Null or empty input gives an empty list, never null.
        /// </summary>
        protected List<DictionaryEntry> ParseMetaInfo(string metaInfo)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.ParseMetaInfo";
            Logger.MethodStart(tanFunctionName);

            try
            {
                List<DictionaryEntry> entries = new List<DictionaryEntry>();
                if (!string.IsNullOrEmpty(metaInfo))
                {
                    // The "\r\n" pattern contains no regex metacharacters, so this splits only on
                    // CR LF pairs. Text separated by a bare LF stays in one item.
                    string[] metaDictItems = System.Text.RegularExpressions.Regex.Split(metaInfo, "\r\n");
                    foreach (string metaDictItem in metaDictItems)
                    {
                        if (string.IsNullOrEmpty(metaDictItem))
                        {
                            continue;   // Nothing to add to the the dictionary for this item. Move on.
                        }
                        // Items that MetaDict.Parse returns null for are skipped, the same way
                        // blank items are.
                        MetaDict metaDict = MetaDict.Parse(metaDictItem);
                        if(metaDict == null)
                        {
                            continue;
                        }

                        // Ignore those with an access of MetaInfoDictionaryEntryAccess.Ignore
                        if (metaDict.Access != MetaInfoDictionaryEntryAccess.Ignore)
                        {
                            DictionaryEntry entry = new DictionaryEntry();
                            entry.Name = metaDict.Name;
                            entry.Value = metaDict.Value;
                            entry.Value2 = metaDict.Value2;
                            // Only ReadWrite carries over as ReadWrite. Every other access value
                            // that reaches this point becomes ReadOnly.
                            entry.Access = (metaDict.Access == MetaInfoDictionaryEntryAccess.ReadWrite) ? SPDictionaryEntryAccess.ReadWrite : SPDictionaryEntryAccess.ReadOnly;
                            // The value type is matched to SPDictionaryEntryValueType by member
                            // name, ignoring case. Enum.Parse throws ArgumentException when no
                            // member of that name exists, and that ends the whole parse.
                            entry.Type = (SPDictionaryEntryValueType)Enum.Parse(typeof(SPDictionaryEntryValueType), metaDict.Type.ToString(), true);
                            entries.Add(entry);
                        }
                    }
                }
                return entries;
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Like the other Get helpers below, this maps between enums by member name, not by numeric
        /// value. Enum.Parse is case-sensitive here and throws ArgumentException when the target
        /// enum has no member with the source name.
        /// </summary>
        protected static v2016.RootObjectMap.SPDeploymentObjectType GetRootObjectType(DeploymentObjectType type)
        {
            return (v2016.RootObjectMap.SPDeploymentObjectType)Enum.Parse(typeof(v2016.RootObjectMap.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Converts a deployment type to the system data enum by name, using the same rule as
        /// GetRootObjectType.
        /// </summary>
        protected static v2016.SystemData.SPDeploymentObjectType GetSystemDataObjectType(DeploymentObjectType type)
        {
            return (v2016.SystemData.SPDeploymentObjectType)Enum.Parse(typeof(v2016.SystemData.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Used by AddExportObject. It throws when the export settings enum lacks the deployment
        /// type's name.
        /// </summary>
        protected static v2016.ExportSettings.SPDeploymentObjectType GetExportSettingsObjectType(DeploymentObjectType type)
        {
            return (v2016.ExportSettings.SPDeploymentObjectType)Enum.Parse(typeof(v2016.ExportSettings.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Used by AddRequirement to map the requirement type by name.
        /// </summary>
        protected static v2016.Requirements.SPRequirementObjectType GetRequirementsObjectType(RequirementObjectType type)
        {
            return (v2016.Requirements.SPRequirementObjectType)Enum.Parse(typeof(v2016.Requirements.SPRequirementObjectType), type.ToString());
        }

        /// <summary>
        /// Maps the caller's access enum onto the manifest dictionary access enum by member name.
        /// </summary>
        protected static SPDictionaryEntryAccess GetManifestDictionaryEntryAccess(DictionaryEntryAccess access)
        {
            return (SPDictionaryEntryAccess)Enum.Parse(typeof(SPDictionaryEntryAccess), access.ToString());
        }

        /// <summary>
        /// Maps moderation status by member name, so both enums must share member names for every
        /// value passed in.
        /// </summary>
        protected static SPModerationStatusType GetManifestModerationStatusType(ModerationStatusType status)
        {
            return (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), status.ToString());
        }

        /// <summary>
        /// Builds a manifest view from stored values. Null or empty arguments leave the matching
        /// properties unset, and the flags integer, when present, is unpacked into individual view
        /// properties.
        /// </summary>
        protected static SPView CreateView(Guid? webPartTypeId, string webPartZoneId, int? flags, byte? baseViewId, string contentTypeId, string tpView)
        {
            SPView view = new SPView();

            // Set view properties from the DB that are not part of the query
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                view.ContentTypeID = contentTypeId;
            }
            if (flags.HasValue)
            {
                // The stored integer is read as a bit set, and each property below tests one named
                // bit.
                ViewFlags.Flag flag = (ViewFlags.Flag)flags.Value;
                view.Personal = ViewFlags.IsBitSet(flag, ViewFlags.Flag.PersonalView);
                view.PersonalSpecified = true;
                view.Hidden = ViewFlags.IsBitSet(flag, ViewFlags.Flag.HiddenView);
                view.HiddenSpecified = true;
                view.Threaded = ViewFlags.IsBitSet(flag, ViewFlags.Flag.ThreadedView);
                view.ThreadedSpecified = true;
                view.FPModified = ViewFlags.IsBitSet(flag, ViewFlags.Flag.FPModified);
                view.FPModifiedSpecified = true;
                view.ReadOnly = ViewFlags.IsBitSet(flag, ViewFlags.Flag.ReadOnlyView);
                view.ReadOnlySpecified = true;
                view.RecurrenceRowset = ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecurrenceView);
                view.RecurrenceRowsetSpecified = true;
                // Moderator is tested first, so when both moderation bits are set the view is
                // recorded as Moderator.
                if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    view.ModerationType = "Moderator";
                }
                else if(ViewFlags.IsBitSet(flag, ViewFlags.Flag.ContributorInModeratedView))
                {
                    view.ModerationType = "Contributor";
                }
                else
                {
                    view.ModerationType = string.Empty;
                }
                view.OrderedView = ViewFlags.IsBitSet(flag, ViewFlags.Flag.OrderedView);
                view.OrderedViewSpecified = true;
                // Scope starts at Default and changes only for three bit combinations. FilesOnly
                // set with RecursiveView clear gives FilesOnly, both set give Recursive, and only
                // RecursiveView set gives RecursiveAll. With neither bit set, Default stays.
                view.Scope = SPViewScope.Default;
                view.ScopeSpecified = true;
                if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.FilesOnly;
                }
                else if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.Recursive;
                }
                else if (!ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.RecursiveAll;
                }
            }

            // Set view properties from the TpView 'data blob'
            if (baseViewId.HasValue)
            {
                // Calling ToString on a nullable with a value gives the number's text, so a base
                // view id of 1 is written as "1".
                view.BaseViewID = baseViewId.ToString();
            }
            if (!string.IsNullOrEmpty(webPartZoneId))
            {
                view.WebPartZoneID = webPartZoneId;
            }
            if (!string.IsNullOrEmpty(tpView))
            {
                // The view's stored XML blob is parsed into elements and attached as the view's
                // extra XML content.
                view.Any = ExportPackageBuilder.GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }
            return view;
        }

        /// <summary>
        /// Builds a manifest web part from stored values. Optional arguments that are null or empty
        /// leave their properties unset, while name, level, frame state and IsIncluded are always
        /// filled.
        /// </summary>
        protected static SPWebPart CreateWebPart(string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, 
            byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, 
            string contentTypeId, string tpView, string listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, 
            string source, int? version,  int level)
        {
            SPWebPart webPart = new SPWebPart();
            webPart.Name = webPartId.ToString();
            if (userOrAuthorId.HasValue)
            {
                webPart.UserId = userOrAuthorId.Value;
                webPart.UserIdSpecified = true;
            }
            else
            {
                webPart.UserIdSpecified = false;
            }
            if (!string.IsNullOrEmpty(listId))
            {
                webPart.ListId = listId;
                webPart.ListRootFolderUrl = listRootFolderUrl;
            }
            if (!string.IsNullOrEmpty(source))
            {
                webPart.Source = source;
            }
            if (version.HasValue)
            {
                webPart.Version = version.ToString();
            }
            if (!string.IsNullOrEmpty(allUsersProperties))
            {
                webPart.AllUsersProperties = allUsersProperties;
            }
            if (!string.IsNullOrEmpty(perUserProperties))
            {
                webPart.PerUserProperties = perUserProperties;
            }
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                webPart.ContentTypeId = contentTypeId;
            }
            if (webPartType.HasValue)
            {
                webPart.Type = webPartType.ToString();
            }
            // Only level 1 maps to "major". Level 2, 255 and any other value fall through to
            // "minor".
            switch (level)
            {
                case 1:
                    webPart.Level = "major";
                    break;
                case 2:
                case 255:
                default:
                    webPart.Level = "minor";
                    break;
            }
            if (flags.HasValue)
            {
                // A flags value of 0 is handled like a missing one, so no Flags text and none of
                // the flag-derived properties are set.
                if (flags.Value != 0)
                {
                    webPart.Flags = flags.ToString();
                    ViewFlags.Flag flag = (ViewFlags.Flag)flags.Value;
                    webPart.Personal = ViewFlags.IsBitSet(flag, ViewFlags.Flag.PersonalView);
                    webPart.PersonalSpecified = true;
                    webPart.Hidden = ViewFlags.IsBitSet(flag, ViewFlags.Flag.HiddenView);
                    webPart.HiddenSpecified = true;
                    webPart.Threaded = ViewFlags.IsBitSet(flag, ViewFlags.Flag.ThreadedView);
                    webPart.ThreadedSpecified = true;
                    webPart.FPModified = ViewFlags.IsBitSet(flag, ViewFlags.Flag.FPModified);
                    webPart.FPModifiedSpecified = true;
                    webPart.ReadOnly = ViewFlags.IsBitSet(flag, ViewFlags.Flag.ReadOnlyView);
                    webPart.ReadOnlySpecified = true;
                    webPart.RecurrenceRowset = ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecurrenceView);
                    webPart.RecurrenceRowsetSpecified = true;
                    // As in CreateView, Moderator wins when both moderation bits are set.
                    if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.ModeratorInModeratedView))
                    {
                        webPart.ModerationType = "Moderator";
                    }
                    else if(ViewFlags.IsBitSet(flag, ViewFlags.Flag.ContributorInModeratedView))
                    {
                        webPart.ModerationType = "Contributor";
                    }
                    else
                    {
                        webPart.ModerationType = string.Empty;
                    }
                    webPart.OrderedView = ViewFlags.IsBitSet(flag, ViewFlags.Flag.OrderedView);
                    webPart.OrderedViewSpecified = true;
                    // Unlike CreateView, scope here is plain text and stays empty when neither
                    // FilesOnly nor RecursiveView is set. For example, FilesOnly alone gives
                    // "FilesOnly".
                    webPart.Scope = string.Empty;
                    if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "FilesOnly";
                    }
                    else if (ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "Recursive";
                    }
                    else if (!ViewFlags.IsBitSet(flag, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(flag, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "RecursiveAll";
                    }
                }
            }
            if (!string.IsNullOrEmpty(webPartDisplayName))
            {
                webPart.DisplayName = webPartDisplayName;
            }
            if (baseViewId.HasValue)
            {
                webPart.BaseViewID = baseViewId.ToString();
            }
            if (!string.IsNullOrEmpty(webPartZoneId))
            {
                webPart.WebPartZoneID = webPartZoneId;
            }
            if (webPartTypeId.HasValue)
            {
                webPart.WebPartTypeId = webPartTypeId.Value.ToString();
            }
            if (webPartWebPartOrder.HasValue)
            {
                webPart.WebPartOrder = webPartWebPartOrder.Value.ToString();
            }
            // Every web part built here is marked as included, and the frame state byte is written
            // as its decimal text.
            webPart.IsIncluded = "true";
            webPart.FrameState = webPartFrameState.ToString();
            if (!string.IsNullOrEmpty(tpView))
            {
                webPart.Any = ExportPackageBuilder.GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }
            return webPart;
        }

        /// <summary>
        /// Reorders manifestObjects so that objects without a parent web in the package come first,
        /// then each web followed by the objects whose ParentWebId is that web, and features last.
        /// Unknown objects lead everything else. Each pile is sorted by URL with
        /// CompareGenericObjectUrl.
        /// </summary>
        protected void SortManifestObjects()
        {
            var thisFunction = "v2007.ExportPackageBuilder.SortManifestObjects";
            Logger.MethodStart(thisFunction);

            try
            {
                List<SPGenericObjectFlyweight> sortedObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> unparentedWebs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> unparentedFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> unparentedFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listsAndLibraries = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> folderListsPage2 = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> filesPage3 = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> itemsPage5 = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> rolesIndex = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> roleAssignmentsIndex = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webStructuresIndex = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> fieldTemplatesIndex = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> featureIndex = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> contentTypeTempalteIndex = new List<SPGenericObjectFlyweight>();

                // First pass: pull out unknown objects, features and objects whose parent web is not in the list
                for (int i = 0; i < manifestObjects.Count; i++)
                {
                    SPGenericObjectFlyweight manifestObject = manifestObjects[i];
                    if (manifestObject.ObjectType == SPObjectType.Unknown)
                    {
                        // Unknown objects are placed at the start of the sorted list
                        sortedObjects.Add(manifestObject);
                        manifestObjects.Remove(manifestObject);
                        // After Remove, the next item has shifted down into index i. For example,
                        // removing the item at index 3 moves the old index 4 item to index 3, so i
                        // is stepped back to revisit that index.
                        i--;    // since we removed the most recent iteration, we need to be able to evaluate the next item
                    }
                    else if (manifestObject.ObjectType == SPObjectType.SPWeb && string.Compare(manifestObject.ParentWebId, manifestObject.Id, true) == 0)
                    {
                        // This is the root web object (it will not have a parent by definition)
                        continue;
                    }
                    else if (manifestObject.ObjectType == SPObjectType.SPFeature)
                    {
                        // Features are added at the very end
                        featureIndex.Add(manifestObject);
                        manifestObjects.Remove(manifestObject);
                        i--;    // since we removed the most recent iteration, we need to be able to evaluate the next item
                    }
                    else
                    {
                        // If the object has a parent but the parent object is not in the list, they will break the deployment.
                        bool hasObjectsWithMatchingParentsInList = false;
                        // Searches every other object for an Id equal to this object's
                        // ParentWebId, ignoring case. The object itself is skipped by an exact Id
                        // match, so an object never counts as its own parent.
                        foreach (SPGenericObjectFlyweight subSearchManifestObject in manifestObjects)
                        {
                            if (manifestObject.Id == subSearchManifestObject.Id)
                            {
                                // Don't search self
                                continue;
                            }
                            else if (string.Compare(manifestObject.ParentWebId, subSearchManifestObject.Id, true) == 0)
                            {
                                hasObjectsWithMatchingParentsInList = true;
                                break;
                            }
                        }
                        if (!hasObjectsWithMatchingParentsInList)
                        {
                            // Move the object to the ParentlessObject for now
                            parentlessObjects.Add(manifestObject);
                            manifestObjects.Remove(manifestObject);
                            i--;    // since we removed the most recent iteration, we need to be able to evaluate the next item
                        }
                    }
                }

                // Second pass: extract the lists, libraries and list items from the parentless objects
                for (int i = 0; i < parentlessObjects.Count; i++)
                {
                    SPGenericObjectFlyweight manifestObject = parentlessObjects[i];
                    if (manifestObject.ObjectType == SPObjectType.SPDocumentLibrary ||
                        manifestObject.ObjectType == SPObjectType.SPList ||
                        manifestObject.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        listsAndLibraries.Add(manifestObject);
                        parentlessObjects.Remove(manifestObject);
                        i--;
                    }
                    else if (manifestObject.ObjectType == SPObjectType.SPListItem)
                    {
                        itemsPage5.Add(manifestObject);
                        parentlessObjects.Remove(manifestObject);
                        i--;
                    }
                }

                // Sort the remaining parentless objects into piles
                while (parentlessObjects.Count > 0)
                {
                    SPGenericObjectFlyweight manifestObject = parentlessObjects[0];
                    switch (manifestObject.ObjectType)
                    {
                        case SPObjectType.SPWeb:
                            unparentedWebs.Add(manifestObject);
                            break;
                        case SPObjectType.SPFolder:
                            {
                                // A folder belongs with the lists if its library and its list item are both in the package
                                SPFolderFlyweight folder = manifestObject as SPFolderFlyweight;
                                bool itemIdentifiedInList = false;
                                foreach (SPGenericObjectFlyweight listObject in listsAndLibraries)
                                {
                                    if (string.Compare(listObject.Id, folder.ContainingDocumentLibrary, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight itemObject in itemsPage5)
                                        {
                                            if (string.Compare((itemObject as SPListItemFlyweight).DocId, manifestObject.Id, true) == 0)
                                            {
                                                itemIdentifiedInList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (itemIdentifiedInList)
                                    {
                                        break;
                                    }
                                }
                                if (!itemIdentifiedInList)
                                {
                                    unparentedFolders.Add(manifestObject);
                                }
                                else
                                {
                                    folderListsPage2.Add(manifestObject);
                                }
                                break;
                            }
                        case SPObjectType.SPFile:
                            {
                                // A file belongs with the lists if its list and its list item are both in the package
                                SPFileFlyweight file = manifestObject as SPFileFlyweight;
                                bool itemIdentifiedInList = false;
                                foreach (SPGenericObjectFlyweight listObject in listsAndLibraries)
                                {
                                    if (string.Compare(listObject.Id, file.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight itemObject in itemsPage5)
                                        {
                                            if (string.Compare((itemObject as SPListItemFlyweight).DocId, manifestObject.Id, true) == 0)
                                            {
                                                itemIdentifiedInList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (itemIdentifiedInList)
                                    {
                                        break;
                                    }
                                }
                                if (!itemIdentifiedInList)
                                {
                                    unparentedFiles.Add(manifestObject);
                                }
                                else
                                {
                                    filesPage3.Add(manifestObject);
                                }
                                break;
                            }
                        case SPObjectType.DeploymentRoles:
                            rolesIndex.Add(manifestObject);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignmentsIndex.Add(manifestObject);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplatesIndex.Add(manifestObject);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypeTempalteIndex.Add(manifestObject);
                            break;
                        // Types with no pile here, DeploymentWebStructure included, are logged and
                        // appended straight away. They therefore land after the unknown objects
                        // and ahead of the parentless piles.
                        default:
                            Logger.Write(string.Format("{0} - Unexpected element type in parentless object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", thisFunction, manifestObject.ObjectType, manifestObject.Offset, manifestObject.Id, manifestObject.Url), System.Diagnostics.TraceLevel.Warning);
                            sortedObjects.Add(manifestObject);
                            break;
                    }

                    // Remove it from the parentless list now
                    parentlessObjects.Remove(manifestObject);
                }

                // Unparented folders are placed together with the unparented webs
                unparentedWebs.AddRange(unparentedFolders);

                // The cast picks the Comparison overload of List.Sort for the method group.
                unparentedWebs.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                unparentedFiles.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                fieldTemplatesIndex.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                contentTypeTempalteIndex.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                listsAndLibraries.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                folderListsPage2.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                filesPage3.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                itemsPage5.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);

                // Now add back all the parentless objects here...
                sortedObjects.AddRange(unparentedWebs);
                sortedObjects.AddRange(unparentedFiles);
                sortedObjects.AddRange(fieldTemplatesIndex);
                sortedObjects.AddRange(contentTypeTempalteIndex);
                sortedObjects.AddRange(listsAndLibraries);
                sortedObjects.AddRange(folderListsPage2);
                sortedObjects.AddRange(filesPage3);
                sortedObjects.AddRange(itemsPage5);
                sortedObjects.AddRange(rolesIndex);
                sortedObjects.AddRange(roleAssignmentsIndex);

                // Clear out everything for the next sort
                unparentedWebs.Clear();
                unparentedFolders.Clear();
                unparentedFiles.Clear();
                fieldTemplatesIndex.Clear();
                contentTypeTempalteIndex.Clear();
                listsAndLibraries.Clear();
                folderListsPage2.Clear();
                filesPage3.Clear();
                itemsPage5.Clear();
                rolesIndex.Clear();
                roleAssignmentsIndex.Clear();

                // Third pass: extract the webs, lists, libraries and list items from the remaining objects
                for (int i = 0; i < manifestObjects.Count; i++)
                {
                    SPGenericObjectFlyweight manifestObject = manifestObjects[i];
                    if (manifestObject.ObjectType == SPObjectType.SPWeb)
                    {
                        unparentedWebs.Add(manifestObject);
                        manifestObjects.Remove(manifestObject);
                        i--;
                    }
                    else if (manifestObject.ObjectType == SPObjectType.SPDocumentLibrary ||
                        manifestObject.ObjectType == SPObjectType.SPList ||
                        manifestObject.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        listsAndLibraries.Add(manifestObject);
                        manifestObjects.Remove(manifestObject);
                        i--;
                    }
                    else if (manifestObject.ObjectType == SPObjectType.SPListItem)
                    {
                        itemsPage5.Add(manifestObject);
                        manifestObjects.Remove(manifestObject);
                        i--;
                    }
                }

                // Sort the rest of the objects into piles
                while (manifestObjects.Count > 0)
                {
                    SPGenericObjectFlyweight manifestObject = manifestObjects[0];
                    switch (manifestObject.ObjectType)
                    {
                        case SPObjectType.SPFolder:
                            {
                                SPFolderFlyweight folder = manifestObject as SPFolderFlyweight;
                                bool itemIdentifiedInList = false;
                                foreach (SPGenericObjectFlyweight listObject in listsAndLibraries)
                                {
                                    if (string.Compare(listObject.Id, folder.ContainingDocumentLibrary, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight itemObject in itemsPage5)
                                        {
                                            if (string.Compare((itemObject as SPListItemFlyweight).DocId, manifestObject.Id, true) == 0)
                                            {
                                                itemIdentifiedInList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (itemIdentifiedInList)
                                    {
                                        break;
                                    }
                                }
                                if (!itemIdentifiedInList)
                                {
                                    unparentedFolders.Add(manifestObject);
                                }
                                else
                                {
                                    folderListsPage2.Add(manifestObject);
                                }
                                break;
                            }
                        case SPObjectType.SPFile:
                            {
                                SPFileFlyweight file = manifestObject as SPFileFlyweight;
                                bool itemIdentifiedInList = false;
                                foreach (SPGenericObjectFlyweight listObject in listsAndLibraries)
                                {
                                    if (string.Compare(listObject.Id, file.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight itemObject in itemsPage5)
                                        {
                                            if (string.Compare((itemObject as SPListItemFlyweight).DocId, manifestObject.Id, true) == 0)
                                            {
                                                itemIdentifiedInList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (itemIdentifiedInList)
                                    {
                                        break;
                                    }
                                }
                                if (!itemIdentifiedInList)
                                {
                                    unparentedFiles.Add(manifestObject);
                                }
                                else
                                {
                                    filesPage3.Add(manifestObject);
                                }
                                break;
                            }
                        case SPObjectType.DeploymentRoles:
                            rolesIndex.Add(manifestObject);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignmentsIndex.Add(manifestObject);
                            break;
                        case SPObjectType.DeploymentWebStructure:
                            webStructuresIndex.Add(manifestObject);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplatesIndex.Add(manifestObject);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypeTempalteIndex.Add(manifestObject);
                            break;
                        default:
                            Logger.Write(string.Format("{0} - Unexpected element type in object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", thisFunction, manifestObject.ObjectType, manifestObject.Offset, manifestObject.Id, manifestObject.Url), System.Diagnostics.TraceLevel.Warning);
                            sortedObjects.Add(manifestObject);
                            break;
                    }

                    manifestObjects.Remove(manifestObject);
                }

                unparentedWebs.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                unparentedFolders.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                unparentedFiles.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                fieldTemplatesIndex.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                contentTypeTempalteIndex.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                listsAndLibraries.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                folderListsPage2.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                filesPage3.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);
                itemsPage5.Sort((Comparison<SPGenericObjectFlyweight>)CompareGenericObjectUrl);

                // The child piles, in the order their objects follow each web
                List<SPGenericObjectFlyweight>[] childPiles = new List<SPGenericObjectFlyweight>[]
                {
                    unparentedFolders,
                    unparentedFiles,
                    fieldTemplatesIndex,
                    contentTypeTempalteIndex,
                    listsAndLibraries,
                    folderListsPage2,
                    filesPage3,
                    itemsPage5,
                    rolesIndex,
                    roleAssignmentsIndex,
                    webStructuresIndex
                };

                // Add each web followed by all the objects whose parent web it is
                foreach (SPGenericObjectFlyweight webObject in unparentedWebs)
                {
                    sortedObjects.Add(webObject);

                    foreach (List<SPGenericObjectFlyweight> childPile in childPiles)
                    {
                        for (int i = 0; i < childPile.Count; i++)
                        {
                            SPGenericObjectFlyweight childObject = childPile[i];
                            if (string.Compare(childObject.ParentWebId, webObject.Id, true) == 0)
                            {
                                sortedObjects.Add(childObject);
                                childPile.Remove(childObject);
                                i--;
                            }
                        }
                    }
                }//FOREACH

                // Objects whose parent web was not among these webs follow them
                foreach (List<SPGenericObjectFlyweight> childPile in childPiles)
                {
                    sortedObjects.AddRange(childPile);
                }

                // Finally add features
                sortedObjects.AddRange(featureIndex);

                // The sortedObjects list is now the new manifestObjects list.
                manifestObjects = sortedObjects;
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// string.Compare with two arguments is culture-sensitive and case-sensitive. A null Url
        /// sorts before any non-null one.
        /// </summary>
        private static int CompareGenericObjectUrl(SPGenericObjectFlyweight item1, SPGenericObjectFlyweight item2)
        {
            return string.Compare(item1.Url, item2.Url);
        }

        /// <summary>
        /// Copies a ContentType XML element into a new SPContentType and appends it to
        /// contentTypes. A null element adds nothing.
        /// </summary>
        private void AddContentTypeInfo(string contentTypeId, System.Xml.XmlElement contentTypeNode, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            var thisFunction = "v2007.ExportPackageBuilder.SetContentTypeInfo";
            Logger.MethodStart(thisFunction);

            try
            {
                if (contentTypeNode != null)
                {
                    SPContentType newContentType = new SPContentType();
                    newContentType.ID = contentTypeId;
                    newContentType.ParentWebId = (parentWebId != null) ? parentWebId.Value.ToString() : null;
                    newContentType.ListId = (parentListId != null) ? parentListId.Value.ToString() : null;
                    newContentType.Scope = dirName;

                    // XmlElement.GetAttribute returns an empty string for a missing attribute, so
                    // Name and Description become empty, not null, when absent.
                    newContentType.Name = contentTypeNode.GetAttribute("Name");

                    string groupAttribute = contentTypeNode.GetAttribute("Group");
                    if (!string.IsNullOrEmpty(groupAttribute))
                    {
                        newContentType.Group = groupAttribute;
                    }

                    newContentType.Description = contentTypeNode.GetAttribute("Description");
                    
                    // bool.Parse accepts "true" or "false" in any letter case and throws
                    // FormatException on other text. When the attribute is absent, the value is
                    // left unspecified.
                    string tempPushDownChanges = contentTypeNode.GetAttribute("PushDownChanges");
                    if (tempPushDownChanges.Length > 0)
                    {
                        newContentType.PushDownChanges = bool.Parse(tempPushDownChanges);
                        newContentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        newContentType.PushDownChanges = false;
                        newContentType.PushDownChangesSpecified = false;
                    }

                    newContentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // When the attribute is absent or empty, the value defaults to "TRUE".
                    if (newContentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        newContentType.RequireClientRenderingOnNew = "TRUE";
                    }


                    // Parse the attributes and create any remaining attribute for the zone and set any information
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    // Version and NewDocumentControl are always emitted as extra attributes, with
                    // empty values when the source element lacks them.
                    System.Xml.XmlAttribute[] rootAttrs = new System.Xml.XmlAttribute[2];
                    rootAttrs[0] = doc.CreateAttribute("Version");
                    rootAttrs[0].Value = contentTypeNode.GetAttribute("Version");

                    rootAttrs[1] = doc.CreateAttribute("NewDocumentControl");
                    rootAttrs[1].Value = contentTypeNode.GetAttribute("NewDocumentControl");

                    newContentType.AnyAttr = rootAttrs;

                    // Parse the child nodes now
                    System.Xml.XmlNodeList nodes = contentTypeNode.ChildNodes;
                    newContentType.Any = new System.Xml.XmlElement[nodes.Count];
                    int loc = 0;
                    foreach (System.Xml.XmlElement node in nodes)
                    {
                        newContentType.Any[loc++] = node;
                    }

                    // Add the new content type to the list
                    contentTypes.Add(newContentType);
                }
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }
        #endregion

        #region Public Methods (IExportPackageBuilder)
        /// <summary>
        /// Writes the sorted manifest objects to numbered files and replaces each field-template or
        /// list-field marker in the serialized XML with the content of the temporary file named by
        /// the GUID after it. Any exception is logged and rethrown.
        /// </summary>
        public override void WriteManifestToFile()
        {
            var thisFunction = "v2007.ExportPackageBuilder.WriteManifestToFile";
            Logger.MethodStart(thisFunction);

            try
            {
                // Cleared first so that a repeated call lists only the files written this time,
                // which CreateSystemData then reads.
                manifestFiles.Clear();

                // Re-sort the data as needed - to guarantee that it is in the right order so we don't get import errors
                SortManifestObjects();

                // The text returned for Guid.Empty is what gets searched for in the serialized
                // XML. The GuidStringLength characters that follow a match are read as the GUID of
                // the temporary file to embed.
                string fieldTemplateTextToReplace = GetFieldTemplateTextToReplace(Guid.Empty);
                string listFieldTextToReplace = GetListFieldTextToReplace(Guid.Empty);
                int fileNum = 0;
                int start = 0;
                // Each pass writes one file holding up to ManifestObjectsPerFile objects. No file
                // is written when the list is empty.
                while (start < manifestObjects.Count)
                {
                    // Write XML
                    int increment = (manifestObjects.Count - start < SharePointStaticFunctions.ManifestObjectsPerFile) ? manifestObjects.Count - start : SharePointStaticFunctions.ManifestObjectsPerFile;
                    string path = GetFilePath(DeploymentFileType.Manifest, fileNum);
                    fileNum++;
                    using (StreamWriter output = File.CreateText(path))
                    {
                        SPGenericObjectCollection1 collection = new SPGenericObjectCollection1();
                        // Only this slice of the sorted flyweights is expanded into full objects
                        // through the cache.
                        collection.SPObject = cache.GetRange(manifestObjects, start, increment);
                        string xml = Serialize(collection, DeploymentFileType.Manifest);

                        // Search for file references and embed the file
                        int fieldTemplateIndex = xml.IndexOf(fieldTemplateTextToReplace);
                        int listFieldIndex = xml.IndexOf(listFieldTextToReplace);
                        // Handles markers one at a time in document order until neither kind
                        // remains in the rest of the XML.
                        while (fieldTemplateIndex >= 0 || listFieldIndex >= 0)
                        {
                            string newGuid = string.Empty;
                            string replacementText = string.Empty;
                            int replaceIndex = 0;

                            // The field-template marker is handled when it exists and either comes
                            // before the list-field marker or no list-field marker remains.
                            // Otherwise the list-field marker is handled.
                            if (fieldTemplateIndex >= 0
                                &&
                                (listFieldIndex >= 0 && fieldTemplateIndex < listFieldIndex || listFieldIndex < 0))
                            {
                                // A site template embedded in a list's listform.aspx needs to be included
                                newGuid = xml.Substring(fieldTemplateIndex + fieldTemplateTextToReplace.Length, GuidStringLength);
                                replaceIndex = fieldTemplateIndex;
                                try
                                {
                                    // new Guid throws FormatException when the characters after
                                    // the marker are not a GUID. The error is logged here,
                                    // rethrown, and logged again by the outer catch.
                                    replacementText = GetFieldTemplateTextToReplace(new Guid(newGuid));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(string.Format("{0} - Exception parsing GUID from {1}: {2}", thisFunction, newGuid, ex), true);
                                    throw;
                                }
                            }
                            else
                            {
                                // A column template embedded in a list's listform.aspx needs to be included
                                newGuid = xml.Substring(listFieldIndex + listFieldTextToReplace.Length, GuidStringLength);
                                replaceIndex = listFieldIndex;
                                try
                                {
                                    replacementText = GetListFieldTextToReplace(new Guid(newGuid));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(string.Format("{0} - Exception parsing GUID from {1}: {2}", thisFunction, newGuid, ex), true);
                                    throw;
                                }
                            }

                            // Write up to the GUID
                            string firstPart = xml.Substring(0, replaceIndex);
                            firstPart = ExportPackageBuilderBase.CleanXml(firstPart);
                            output.Write(firstPart);
                            xml = xml.Substring(replaceIndex + replacementText.Length);

                            // Write the embedded XML data
                            string tempPath = GetTempExportFilePath(newGuid);
                            // A missing temporary file is only logged. The marker is still
                            // removed, so nothing appears in its place.
                            if (!TempExportFileExists(tempPath))
                            {
                                Logger.Write(string.Format("{0} - Expected temporary file does not exist: {1}", thisFunction, tempPath));
                            }
                            else
                            {
                                string embeddedXml = File.ReadAllText(tempPath);
                                embeddedXml = ExportPackageBuilderBase.CleanXml(embeddedXml);
                                output.Write(embeddedXml);
                                // The temporary file is deleted once embedded, so a later marker
                                // with the same GUID finds no file and is only logged.
                                File.Delete(tempPath);
                            }

                            // Find any more field or lists
                            if (fieldTemplateIndex >= 0)
                            {
                                fieldTemplateIndex = xml.IndexOf(fieldTemplateTextToReplace);
                            }
                            if (listFieldIndex >= 0)
                            {
                                listFieldIndex = xml.IndexOf(listFieldTextToReplace);
                            }
                        }

                        // Write out the remaining xml from the loop
                        xml = ExportPackageBuilderBase.CleanXml(xml);
                        output.Write(xml);
                    }

                    // Add the object to the manifest file list
                    SPManifestFile manifestFile = new SPManifestFile();
                    manifestFile.Name = Path.GetFileName(path);
                    manifestFiles.Add(manifestFile);

                    // Increment the position
                    start += increment;
                }

            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception: {1}", thisFunction, ex), true);
                throw;
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Requirement types are mapped by name. Duplicates are kept here and only filtered when
        /// packages are merged.
        /// </summary>
        public void AddRequirement(Guid id, string name, string data, RequirementObjectType type)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddRequirement";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPRequirement requirement = new SPRequirement();
                requirement.Id = id.ToString();
                requirement.Name = name;
                requirement.Data = data;
                requirement.Type = GetRequirementsObjectType(type);
                requirement.TypeSpecified = true;
                this.requirementObjects.Add(requirement);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Reports whether AddUser, or a merge, has already stored a user with this id.
        /// </summary>
        public bool UserAdded(int id)
        {
            return users.ContainsKey(id);
        }

        /// <summary>
        /// The first call for an id wins, and later calls with the same id are ignored. The stored
        /// user keeps the id as text.
        /// </summary>
        public void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup, bool isDeleted, string mobilePhone)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddUser";
            Logger.MethodStart(tanFunctionName);

            try
            {
                if (!users.ContainsKey(id))
                {
                    DeploymentUser user = new DeploymentUser();
                    user.Id = id.ToString();
                    user.Name = name;
                    user.Login = login;
                    user.Email = email;
                    user.IsDomainGroup = isDomainGroup;
                    user.IsDomainGroupSpecified = true;
                    user.SystemId = systemId;
                    user.IsDeleted = isDeleted;
                    users.Add(id, user);
                }
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        public bool GroupAdded(int id)
        {
            return groups.ContainsKey(id);
        }

        /// <summary>
        /// Builds a fresh group and stores it under id, replacing any existing entry completely.
        /// </summary>
        public void AddOrUpdateGroup(int id, string title, string description, int ownerId, bool ownerIsUser, 
            string requestToJoinLeaveEmail, int flags)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddOrUpdateGroup";
            Logger.MethodStart(tanFunctionName);

            try
            {
                DeploymentGroup group = new DeploymentGroup();
                group.Id = id.ToString();
                group.Name = title;
                group.Description = description;
                group.Owner = ownerId.ToString();
                group.OwnerIsUser = ownerIsUser;
                if (!string.IsNullOrEmpty(requestToJoinLeaveEmail))
                {
                    group.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmail;
                }
                // Bits 1, 2, 4 and 8 each switch on one membership option. For example, flags = 5
                // sets OnlyAllowMembersViewMembership and AllowRequestToJoinLeave. Options whose
                // bits are clear stay unspecified rather than false.
                if (flags != 0)
                {
                    if((flags & 1) == 1)
                    {
                        group.OnlyAllowMembersViewMembershipSpecified = true;
                        group.OnlyAllowMembersViewMembership = true;
                    }
                    if((flags & 2) == 2)
                    {
                        group.AllowMembersEditMembershipSpecified = true;
                        group.AllowMembersEditMembership = true;
                    }
                    if((flags & 4) == 4)
                    {
                        group.AllowRequestToJoinLeaveSpecified = true;
                        group.AllowRequestToJoinLeave = true;
                    }
                    if((flags & 8) == 8)
                    {
                        group.AutoAcceptRequestToJoinLeaveSpecified = true;
                        group.AutoAcceptRequestToJoinLeave = true;
                    }
                }
                // Replacing an existing group drops the members that AddMemberToGroup added to it
                // before, so members must be added after the group's final update.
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
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Returns a copy of the group ids in ascending order.
        /// </summary>
        public int[] GetGroupIds()
        {
            return groups.Keys.ToArray();
        }

        /// <summary>
        /// Ids not yet in groups are ignored without a log entry.
        /// </summary>
        public void UpdateGroupOwnerId(int id, int ownerId)
        {
            if (groups.ContainsKey(id))
            {
                groups[id].Owner = ownerId.ToString();
            }
        }

        /// <summary>
        /// Returns the id of the first group, in ascending id order, whose name matches ignoring
        /// case, or -1 when none matches.
        /// </summary>
        public int GetGroupId(string name)
        {
            foreach (DeploymentGroup group in groups.Values)
            {
                if (string.Compare(group.Name, name, true) == 0)
                {
                    // The Id text was written from an int by AddOrUpdateGroup, so it parses back.
                    return int.Parse(group.Id);
                }
            }
            return -1;
        }

        /// <summary>
        /// Appends a member to an existing group. An unknown group id is logged as a warning and
        /// nothing is added.
        /// </summary>
        public void AddMemberToGroup(int groupId, int userId)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddMemberToGroup";
            Logger.MethodStart(tanFunctionName);

            try
            {
                if (groups.ContainsKey(groupId))
                {
                    DeploymentGroup group = groups[groupId];
                    DeploymentGroupMember member = new DeploymentGroupMember();
                    member.UserId = userId.ToString();
                    // The member array is rebuilt on each call, and the same user can be added
                    // twice.
                    List<DeploymentGroupMember> memberList = new List<DeploymentGroupMember>();
                    if (group.Member != null && group.Member.Length > 0)
                    {
                        memberList.AddRange(group.Member);
                    }
                    memberList.Add(member);
                    group.Member = memberList.ToArray();
                }
                else
                {
                    Logger.Write(string.Format("{0} - Attempted to add member {1} to group {2} but group does not exist.", tanFunctionName, userId, groupId), System.Diagnostics.TraceLevel.Warning);
                }
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Registers file metadata and returns the path from CreateFile, where the caller is
        /// expected to write the file's content. Only that path's file name is stored in FileValue.
        /// </summary>
        public string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId, Guid? listId, string version, 
            bool ghosted, string setupPath, int? setupPathUserId, byte setupPathVersion, string properties, 
            Guid parentWebId, string parentWebUrl, DateTime timeCreated, DateTime timeLastModified)
        {
            var thisFunction = "v2007.ExportPackageBuilder.AddFile";
            Logger.MethodStart(thisFunction);

            try
            {
                // The path is created before the metadata is recorded, so the returned path and
                // FileValue always name the same file.
                string path = this.CreateFile();

                SPFile file = new SPFile();
                file.Id = id.ToString();
                file.Url = webRelativeUrl;
                file.Name = name;
                file.ParentWebId = parentWebId.ToString();
                file.ParentWebUrl = parentWebUrl;
                file.ParentId = parentId.ToString();
                if (listId != null && listId.HasValue)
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
                if (setupPathUserId != null  && setupPathUserId.HasValue)
                {
                    file.SetupPathUser = setupPathUserId.Value.ToString();
                }
                // In the default unchecked context, this cast wraps byte values above 127 to
                // negative numbers. For example, 200 becomes -56.
                file.SetupPathVersion = (sbyte)setupPathVersion;

                file.Properties = ParseMetaInfo(properties).ToArray<DictionaryEntry>();
                // An empty property list is stored as null, which leaves the properties out of the
                // XML.
                if (file.Properties.Length == 0)
                {
                    file.Properties = null;
                }

                file.FileValue = Path.GetFileName(path);

                // Dictionary.Add throws ArgumentException on a repeated id after CreateFile has
                // already run.
                this.files.Add(id, file);

                return path;
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Registers folder metadata under its id. The folder URL is the web-relative URL combined
        /// with the folder name.
        /// </summary>
        public void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId, string properties, 
            int? authorId, int? editorId, DateTime timeCreated, DateTime timeLastModified, string welcomePageUrl, 
            int? listItemIntId, Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId)
        {
            var thisFunction = "v2007.ExportPackageBuilder.AddFolder";
            Logger.MethodStart(thisFunction);

            try
            {
                SPFolder folder = new SPFolder();
                folder.Id = id.ToString();
                folder.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativeUrl, folderName);
                folder.Name = folderName;
                // When no parent folder is given, a new random GUID is used, so each such folder
                // gets a different parent id.
                folder.ParentFolderId = (parentFolderId == Guid.Empty) ? Guid.NewGuid().ToString() : parentFolderId.ToString();
                folder.TimeCreated = timeCreated;
                folder.TimeLastModified = timeLastModified;
                folder.TimeCreatedSpecified = folder.TimeLastModifiedSpecified = true;
                if (!string.IsNullOrEmpty(welcomePageUrl))
                {
                    folder.WelcomePageUrl = welcomePageUrl;
                }
                if (listItemIntId != null && listItemIntId.HasValue)
                {
                    folder.ListItemIntId = listItemIntId.Value;
                }
                // Set separately so that a missing list item id leaves ListItemIntId out of the
                // XML.
                folder.ListItemIntIdSpecified = listItemIntId != null && listItemIntId.HasValue;
                if (parentWebId != Guid.Empty)
                {
                    folder.ParentWebId = parentWebId.ToString();
                }
                if (!string.IsNullOrEmpty(parentWebUrl))
                {
                    folder.ParentWebUrl = parentWebUrl;
                }
                if (containingDocumentLibraryId != null && containingDocumentLibraryId.HasValue)
                {
                    folder.ContainingDocumentLibrary = containingDocumentLibraryId.ToString();
                }
                if (authorId != null && authorId.HasValue)
                {
                    folder.Author = authorId.Value.ToString();
                }
                if (editorId != null && editorId.HasValue)
                {
                    folder.ModifiedBy = editorId.Value.ToString();
                }

                // Unlike AddFile, an empty property list is kept as a zero-length array.
                folder.Properties = ParseMetaInfo(properties).ToArray<DictionaryEntry>();

                this.folders.Add(id, folder);
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Parses the definition text and passes its first ContentType element, found at any depth,
        /// to AddContentTypeInfo. XmlDocument.LoadXml throws XmlException on malformed text.
        /// </summary>
        public void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            var thisFunction = "v2007.ExportPackageBuilder.AddContentType";
            Logger.MethodStart(thisFunction);

            try
            {
                // Get the xml node
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(contentTypeDefinition);
                
                System.Xml.XmlNodeList nodes = doc.GetElementsByTagName("ContentType");
                // A definition without a ContentType element adds nothing.
                if (nodes.Count > 0)
                {
                    AddContentTypeInfo(contentTypeId, nodes[0] as System.Xml.XmlElement, parentWebId, parentListId, dirName);
                }
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Each call appends a view form, and repeated ids are kept.
        /// </summary>
        public void AddViewForm(string id, string type)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddViewForm";
            Logger.MethodStart(tanFunctionName);

            try
            {
                SPViewForm viewForm = new SPViewForm();
                viewForm.Id = id;
                viewForm.Type = type;
                viewForms.Add(viewForm);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Records list ids for GetLookupLists only; this set is separate from lookupListMap. Since
        /// it is a HashSet, each id is held once.
        /// </summary>
        public void AddLookupListMap(Guid listId)
        {
            if (!lookupLists.Contains(listId))
            {
                lookupLists.Add(listId);
            }
        }

        /// <summary>
        /// The first registration of a list id wins, and later calls with the same id change
        /// nothing. Each new list starts with an empty item array.
        /// </summary>
        public void AddLookupListMapToFile(Guid id, string url, bool isIncluded)
        {
            var thisFunction = "v2007.ExportPackageBuilder.AddLookupListMapToFile";
            Logger.MethodStart(thisFunction);

            try
            {
                if (!lookupListMap.ContainsKey(id))
                {
                    SPLookupList listMap = new SPLookupList();
                    listMap.Id = id.ToString();
                    listMap.Url = url;
                    listMap.Included = isIncluded;
                    listMap.IncludedSpecified = true;
                    listMap.LookupItems = new SPLookupItem[0];
                    lookupListMap.Add(id, listMap);
                }
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Adds one lookup item to a list registered through AddLookupListMapToFile. Unregistered
        /// list ids are ignored.
        /// </summary>
        public void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName)
        {
            var thisFunction = "v2007.ExportPackageBuilder.AddLookupItem";
            Logger.MethodStart(thisFunction);

            try
            {
                if (lookupListMap.ContainsKey(id))
                {
                    List<SPLookupItem> items = new List<SPLookupItem>();
                    if (lookupListMap[id].LookupItems != null)
                    {
                        foreach (SPLookupItem item in lookupListMap[id].LookupItems)
                        {
                            // rowId and docId are read through Value, so both must have values. An
                            // item matching an existing one on both row id and document id is
                            // skipped.
                            if (item.Id == rowId.Value.ToString())
                            {
                                if (item.DocId == docId.Value.ToString())
                                {
                                    // Don't add this record into the list
                                    return;
                                }
                            }
                        }

                        // Copy the list over
                        items.AddRange(lookupListMap[id].LookupItems);
                        SPLookupItem record = new SPLookupItem();
                        record.DocId = docId.Value.ToString();
                        record.Id = rowId.Value.ToString();
                        record.Included = isIncluded;
                        record.IncludedSpecified = true;
                        // The URL is the combined list URL and leaf name when either is present,
                        // and an empty string otherwise.
                        if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(docLeafName))
                        {
                            record.Url = SharePointStaticFunctions.CombineSharePointPaths(url, docLeafName);
                        }
                        else
                        {
                            record.Url = string.Empty;
                        }
                        items.Add(record);
                        lookupListMap[id].LookupItems = items.ToArray();
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Returns a read-only copy, so later AddLookupListMap calls do not change a list already
        /// handed out.
        /// </summary>
        public ReadOnlyCollection<Guid> GetLookupLists()
        {
            return new List<Guid>(lookupLists).AsReadOnly();
        }

        /// <summary>
        /// Folds another 2007 builder's manifest objects, requirements, users, groups, view forms,
        /// lookup lists and field XML into this one. Root objects, export objects, files, folders,
        /// roles, role assignments and content types are not copied by this method.
        /// </summary>
        public void MergePackage(IExportPackageBuilder otherBuilder)
        {
            var thisFunction = "v2007.ExportPackageBuilder.MergePackage";
            Logger.MethodStart(thisFunction);

            try
            {
                // A builder of any other class is ignored without a log entry.
                ExportPackageBuilder builder = otherBuilder as ExportPackageBuilder;
                if (builder == null)
                {
                    return;
                }

                // Manifest objects are appended without de-duplication. WriteManifestToFile sorts
                // and writes the combined list, so merging must happen before that call.
                manifestObjects.AddRange(builder.manifestObjects);
                // When this builder has no requirements, all of the other builder's are copied
                // as-is. Otherwise each one is added only if no existing requirement matches it on
                // both Id and Data, ignoring case.
                if (requirementObjects.Count <= 0)
                {
                    requirementObjects.AddRange(builder.requirementObjects);
                }
                else 
                {
                    // If the count of items in this manifest are >0, check each item to be sure it is not in the the requirementsObject list before adding it
                    if (builder.requirementObjects.Count > 0)
                    {
                        foreach (SPRequirement requirement in builder.requirementObjects)
                        {
                            bool found = false;
                            if (requirementObjects.Count > 0)
                            {
                                foreach (SPRequirement myRequirement in requirementObjects)
                                {
                                    if (string.Compare(myRequirement.Id, requirement.Id, true) == 0 && string.Compare(myRequirement.Data, requirement.Data, true) == 0)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }
                            if (!found)
                            {
                                requirementObjects.Add(requirement);
                            }
                        }//FOREACH
                    }
                }

                // For users and groups, this builder's entry wins whenever both builders hold the
                // same id.
                foreach (int key in builder.users.Keys)
                {
                    if (!users.ContainsKey(key))
                    {
                        users.Add(key, builder.users[key]);
                    }
                }
                foreach (int key in builder.groups.Keys)
                {
                    if (!groups.ContainsKey(key))
                    {
                        groups.Add(key, builder.groups[key]);
                    }
                }

                // View forms are appended with no check for duplicates.
                viewForms.AddRange(builder.viewForms);

                // A list id that is new here is copied over. For a list id in both builders, the
                // other builder's items are merged in unless an existing item matches on DocId, Id
                // and Url.
                foreach (Guid key in builder.lookupListMap.Keys)
                {
                    if (!lookupListMap.ContainsKey(key))
                    {
                        lookupListMap.Add(key, builder.lookupListMap[key]);
                    }
                    else if (builder.lookupListMap[key].LookupItems.Length > 0)
                    {
                        List<SPLookupItem> newItems = new List<SPLookupItem>();
                        if (lookupListMap[key].LookupItems.Length == 0)
                        {
                            newItems.AddRange(builder.lookupListMap[key].LookupItems);
                        }
                        else
                        {
                            newItems.AddRange(lookupListMap[key].LookupItems);
                            foreach (SPLookupItem newItem in builder.lookupListMap[key].LookupItems)
                            {
                                bool found = false;
                                foreach (SPLookupItem oldItem in lookupListMap[key].LookupItems)
                                {
                                    if (newItem.DocId == oldItem.DocId &&
                                        newItem.Id == oldItem.Id &&
                                        newItem.Url == oldItem.Url)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                if (!found)
                                {
                                    newItems.Add(newItem);
                                }
                            }
                        }

                        if (newItems.Count > 0)
                        {
                            lookupListMap[key].LookupItems = newItems.ToArray();
                        }
                    }
                }

                // For both field XML maps, the other builder's value replaces this one's on a
                // shared key.
                foreach (KeyValuePair<Guid, string> thisKeyValue in builder.listFieldsXml)
                {
                    if (listFieldsXml.ContainsKey(thisKeyValue.Key))
                    {
                        listFieldsXml[thisKeyValue.Key] = thisKeyValue.Value;
                    }
                    else
                    {
                        listFieldsXml.Add(thisKeyValue.Key, thisKeyValue.Value);
                    }
                }
                foreach (KeyValuePair<Guid, string> thisKeyValue in builder.siteFieldTemplatesXml)
                {
                    if (siteFieldTemplatesXml.ContainsKey(thisKeyValue.Key))
                    {
                        siteFieldTemplatesXml[thisKeyValue.Key] = thisKeyValue.Value;
                    }
                    else
                    {
                        siteFieldTemplatesXml.Add(thisKeyValue.Key, thisKeyValue.Value);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(thisFunction);
            }
        }

        /// <summary>
        /// Removes the temporary folder through the base class, and with it any temporary files not
        /// yet embedded.
        /// </summary>
        public void Cleanup()
        {
            this.DeleteTemporaryFolder();
        }
        #endregion

        /// <summary>
        /// Marks each registered lookup list that appears in manifestObjects as included and gives
        /// it the list's URL. Items whose DocId matches a list item in the manifest are updated the
        /// same way. Nothing happens when no lookup lists are registered.
        /// </summary>
        protected override void CleanupLookupLists()
        {
            if (lookupListMap.Count <= 0)
            {
                return;
            }

            // Get all the lists.    Keep track of the url as well so we can add files, folder, and list items to it
            Dictionary<Guid, SPGenericObjectFlyweight> potentModifiedListsById = new Dictionary<Guid, SPGenericObjectFlyweight>();
            Dictionary<string, SPGenericObjectFlyweight> allListsAndFilesByDocId = new Dictionary<string, SPGenericObjectFlyweight>();

            foreach (SPGenericObjectFlyweight manifestObject in manifestObjects)
            {
                if (manifestObject.ObjectType == SPObjectType.SPDocumentLibrary ||
                    manifestObject.ObjectType == SPObjectType.SPList ||
                    manifestObject.ObjectType == SPObjectType.SPPictureLibrary)
                {
                    // Add this type to the dictionary
                    potentModifiedListsById.Add(new Guid(manifestObject.Id), manifestObject);
                }
                else if (manifestObject.ObjectType == SPObjectType.SPListItem)
                {
                    // Add this list item to the dictionary
                    SPListItemFlyweight li = manifestObject as SPListItemFlyweight;
                    // List items are indexed by DocId, and two items with the same DocId make
                    // Dictionary.Add throw.
                    allListsAndFilesByDocId.Add(li.DocId, manifestObject);
                }
            }
            // Only values are changed inside this loop, so enumerating lookupListMap while doing
            // it is allowed.
            foreach (KeyValuePair<Guid, SPLookupList> lookupListEntry in lookupListMap)
            {
                if (potentModifiedListsById.ContainsKey(lookupListEntry.Key))
                {
                    SPLookupList list = lookupListMap[lookupListEntry.Key];
                    list.Included = true;
                    list.IncludedSpecified = true;
                    list.Url = potentModifiedListsById[lookupListEntry.Key].Url;

                    // Cleanup the lookup items as well...
                    if (allListsAndFilesByDocId.Count > 0)
                    {
                        foreach (SPLookupItem item in list.LookupItems)
                        {
                            if (allListsAndFilesByDocId.ContainsKey(item.DocId))
                            {
                                item.Included = true;
                                item.IncludedSpecified = true;
                                item.Url = allListsAndFilesByDocId[item.DocId].Url;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores every numeric field as text. For example, a permission mask of 138 becomes "138".
        /// </summary>
        public void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType, int roleOrder)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddRole";
            Logger.MethodStart(tanFunctionName);

            try
            {
                DeploymentRole role = new DeploymentRole();
                role.RoleId = roleId.ToString();
                role.Title = title;
                role.Description = description;
                role.PermMask = permMask.ToString();
                role.Hidden = hidden;
                role.Type = roleType.ToString();
                role.RoleOrder = roleOrder.ToString();
                this.roles.Add(role);                
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }
        /// <summary>
        /// Pairs roleIds[i] with principalIds[i]. For example, roles [3, 5] with principals [10,
        /// 12] give the assignments (3, 10) and (5, 12).
        /// </summary>
        public void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl, Guid objectId, 
            int objectType, Guid scopeId, int[] roleIds, int[] principalIds)
        {
            var tanFunctionName = "v2007.ExportPackageBuilder.AddRoleAssignment";
            Logger.MethodStart(tanFunctionName);

            try
            {
                List<DeploymentAssignment> assignments = new List<DeploymentAssignment>();
                DeploymentRoleAssignment roleAssignment = new DeploymentRoleAssignment();
                roleAssignment.AnonymousPermMask = anonymousPermMask.ToString();
                roleAssignment.ObjectId = objectId.ToString();
                roleAssignment.ObjectType = objectType.ToString();
                roleAssignment.ObjectUrl = objectUrl;
                roleAssignment.RoleDefWebId = roleDefinitionsWebId.ToString();
                roleAssignment.RoleDefWebUrl = roleDefnWebUrl;
                roleAssignment.ScopeId = scopeId.ToString();

                // If either array is null or their lengths differ, no pairs are built, and the
                // role assignment is still added with an empty assignment array.
                if (roleIds != null && principalIds != null && roleIds.Length == principalIds.Length)
                {
                    for (int i = 0; i < roleIds.Length; i++)
                    {
                        DeploymentAssignment assignment = new DeploymentAssignment();
                        assignment.RoleId = roleIds[i].ToString();
                        assignment.PrincipalId = principalIds[i].ToString();
                        assignments.Add(assignment);
                    }
                }

                roleAssignment.Assignment = assignments.ToArray();
                this.roleAssignments.Add(roleAssignment);
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }

        /// <summary>
        /// Returns the URL of the manifest object whose Id matches the given id, ignoring case. If
        /// that gives no URL, it returns the URL of the list item whose DocId matches, or an empty
        /// string when neither matches.
        /// </summary>
        public string GetManifestObjectUrl(Guid id)
        {
            string tanFunctionName = "v2010.ExportPackageBuilder.GetManifestObjectUrl";
            Logger.MethodStart(tanFunctionName);

            try
            {
                string url = string.Empty;
                string idString = id.ToString();

                foreach (SPGenericObjectFlyweight gf in manifestObjects)
                {
                    if (string.Compare(idString, gf.Id, true) == 0)
                    {
                        url = gf.Url;
                        break;
                    }
                }
                // The DocId search also runs when an object matched by Id has an empty URL.
                if (string.IsNullOrEmpty(url))
                {
                    foreach (SPGenericObjectFlyweight gf in manifestObjects)
                    {
                        if (gf.ObjectType == SPObjectType.SPListItem)
                        {
                            SPListItemFlyweight li = gf as SPListItemFlyweight;
                            if (string.Compare(idString, li.DocId, true) == 0)
                            {
                                url = gf.Url;
                                break;
                            }
                        }
                    }
                }
                
                return url;
            }
            finally
            {
                Logger.MethodEnd(tanFunctionName);
            }
        }
    }
}
