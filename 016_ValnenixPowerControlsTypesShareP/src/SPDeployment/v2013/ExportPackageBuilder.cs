/*
 * Gathers in memory everything an export package in the SharePoint deployment format needs, and
 * writes it out as that package's XML documents. Callers fill the shared collections through the
 * Add* methods and the protected lists. They then call the Create* methods, each of which
 * serializes one collection into one document and returns its text. WriteManifestToFile reorders
 * manifestObjects so sites and webs come before their contents, writes them into fixed-size
 * manifest files with field XML spliced in from temporary files, and records those file names for
 * CreateSystemData, so it should run first. MergePackage folds another builder's collections into
 * this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap;
using System.Collections.ObjectModel;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
using SPGenericObjectCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPGenericObjectCollection1;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    /// <summary>
    /// All state lives in the collections below, which the Add* methods fill and the overridden
    /// Create* and Write methods read. The Create* methods read these collections without clearing
    /// them, so calling one twice serializes the same contents again. WriteManifestToFile does
    /// replace manifestObjects and manifestFiles.
    /// </summary>
    internal abstract class ExportPackageBuilder : ExportPackageBuilderBase, IExportPackageBuilder
    {
        /// <summary>
        /// Set from the constructor's IManifestObjectCache only when that object really is a
        /// ManifestObjectCache, and otherwise left null. WriteManifestToFile calls its GetRange to
        /// turn each slice of manifestObjects into the objects that get serialized.
        /// </summary>
        protected ManifestObjectCache cache = null;

        /// <summary>
        /// Filled by AddRootObject. CreateRootObjects serializes it in insertion order.
        /// </summary>
        private List<SPRootObject> rootObjects = new List<SPRootObject>();
        /// <summary>
        /// Names of the manifest files listed in the system data. WriteManifestToFile clears and
        /// refills it. CreateSystemData adds a single default name when it is still empty.
        /// </summary>
        protected List<SPManifestFile> manifestFiles = new List<SPManifestFile>();
        /// <summary>
        /// Filled by AddExportObject and written as ExportObjects in the export settings.
        /// </summary>
        private List<SPExportObject> exportObjects = new List<SPExportObject>();
        /// <summary>
        /// Keyed by user id. Being a SortedDictionary, it makes CreateUserGroup emit users in
        /// ascending id order. The key checks in AddUser and MergePackage keep the first entry seen
        /// for an id.
        /// </summary>
        private SortedDictionary<int, DeploymentUser> users = new SortedDictionary<int, DeploymentUser>();
        /// <summary>
        /// Keyed by group id, in ascending order. AddOrUpdateGroup replaces an existing entry,
        /// while MergePackage only adds ids not already present.
        /// </summary>
        private SortedDictionary<int, DeploymentGroup> groups = new SortedDictionary<int, DeploymentGroup>();
        /// <summary>
        /// Filled by AddRequirement, deduplicated on Id plus Data in MergePackage, and serialized
        /// by CreateRequirements.
        /// </summary>
        private List<SPRequirement> requirementObjects = new List<SPRequirement>();
        /// <summary>
        /// Filled by AddViewForm with no duplicate check. CreateViewForms returns null while this
        /// list is empty.
        /// </summary>
        private List<SPViewForm> viewForms = new List<SPViewForm>();
        /// <summary>
        /// Lookup lists keyed by list id, each holding its LookupItems array. It is filled by
        /// AddLookupListMapToFile and AddLookupItem, merged in MergePackage, and has its entries
        /// marked included by CleanupLookupLists.
        /// </summary>
        private Dictionary<Guid, SPLookupList> lookupListMap = new Dictionary<Guid, SPLookupList>();
        /// <summary>
        /// Files keyed by id. AddFile uses Dictionary.Add, so adding the same id twice throws
        /// ArgumentException.
        /// </summary>
        protected Dictionary<Guid, SPFile> files = new Dictionary<Guid, SPFile>();
        /// <summary>
        /// Folders keyed by id. AddFolder also uses Add, so a repeated id throws.
        /// </summary>
        protected Dictionary<Guid, SPFolder> folders = new Dictionary<Guid, SPFolder>();
        /// <summary>
        /// Flyweights of every object bound for a manifest. SortManifestObjects empties this list
        /// and replaces it with a reordered one. GetManifestObjectUrl and CleanupLookupLists search
        /// it.
        /// </summary>
        protected List<SPGenericObjectFlyweight> manifestObjects = new List<SPGenericObjectFlyweight>();
        protected List<DeploymentRole> roles = new List<DeploymentRole>();
        protected List<DeploymentRoleAssignment> roleAssignments = new List<DeploymentRoleAssignment>();
        /// <summary>
        /// Field template XML keyed by GUID. In MergePackage, values from the other builder
        /// overwrite those here for the same key.
        /// </summary>
        protected Dictionary<Guid, string> siteFieldTemplatesXml = new Dictionary<Guid, string>();
        protected Dictionary<Guid, string> listFieldsXml = new Dictionary<Guid, string>();
        protected List<SPContentType> contentTypes = new List<SPContentType>();
        /// <summary>
        /// Ids recorded by AddLookupListMap. Because it is a HashSet, each id is kept once.
        /// GetLookupLists returns a snapshot of it.
        /// </summary>
        protected HashSet<Guid> lookupLists = new HashSet<Guid>();

        protected ExportPackageBuilder(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder, 
            DeploymentObjectType type, 
            string siteUrl, 
            IManifestObjectCache cache)
            : base(
            temporaryFolder, 
            type, 
            new Version(15, 0, 0, 0), 
            targetInformation.SharePointBuildVersion,
            targetInformation.SharePointDataBaseVersion, 
            siteUrl)
        {
            // The as-cast gives null instead of throwing when the cache is of another type.
            // WriteManifestToFile depends on this field being set.
            this.cache = cache as ManifestObjectCache;
        }

        #region IExportPackageBuilder Members

        /// <summary>
        /// Builds settings that export everything, include all security and all versions, and
        /// exclude dependencies, listing the export objects gathered by AddExportObject.
        /// BaseFileName and FileLocation are left as empty strings.
        /// </summary>
        public override string CreateExportSettings()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateExportSettings";
            Diagnostics.Logger.MethodStart(CodeLocation);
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
                settings.SiteUrl = siteUrl;
                // A chained assignment that marks all four value-type settings as present through
                // their Specified companions.
                settings.ExcludeDependenciesSpecified =
                    settings.ExportMethodSpecified =
                    settings.IncludeSecuritySpecified =
                    settings.IncludeVersionsSpecified = true;

                // ToArray takes a snapshot, so export objects added after this call are not in the
                // returned XML.
                settings.ExportObjects = exportObjects.ToArray();

                return Serialize(settings, DeploymentFileType.ExportSettings);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Serializes the requirements added by AddRequirement, plus any taken over by
        /// MergePackage. With none, the document still comes back, holding an empty array rather
        /// than null.
        /// </summary>
        public override string CreateRequirements()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateRequirements";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPImportRequirements requirements = new SPImportRequirements();
                requirements.Requirement = requirementObjects.ToArray();
                return Serialize(requirements, DeploymentFileType.Requirements);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Marks the Type and IsDependency of every stored root object as present, then serializes
        /// them. The flags are set on the stored objects themselves, so they remain set after the
        /// call.
        /// </summary>
        public override string CreateRootObjects()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateRootObjects";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                // This local shadows the field of the same name, which is why the field is reached
                // through this below.
                SPRootObjects rootObjects = new SPRootObjects();
                foreach (SPRootObject rootObject in this.rootObjects)
                {
                    rootObject.IsDependencySpecified = true;
                    rootObject.TypeSpecified = true;
                }
                rootObjects.RootObject = this.rootObjects.ToArray();

                return Serialize(rootObjects, DeploymentFileType.RootObjectMap);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Assembles the system data: the list of manifest file names, the schema version taken
        /// from the versions given to the constructor, and an empty system object array.
        /// </summary>
        public override string CreateSystemData()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateSystemData";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPSystemData systemData = new SPSystemData();

                // When WriteManifestToFile has not run yet, or wrote nothing, the list is empty. A
                // single entry named Manifest.xml (the enum name plus .xml) is then added so one
                // manifest is always listed. WriteManifestToFile clears the list, so this entry
                // vanishes if it runs later.
                if (manifestFiles.Count <= 0)
                {
                    // add a manifest if none exist
                    SPManifestFile manifestFile = new SPManifestFile();
                    manifestFile.Name = string.Format(@"{0}.xml", DeploymentFileType.Manifest);
                    manifestFiles.Add(manifestFile);
                }

                systemData.ManifestFiles = manifestFiles.ToArray();

                systemData.SchemaVersion = new SPSchemaVersion();
                systemData.SchemaVersion.Version = sharePointVersion.ToString();  // base version
                systemData.SchemaVersion.Build = sharePointBuildVersion.ToString();  // build version
                systemData.SchemaVersion.DatabaseVersion = sharePointDataBaseVersion.ToString();  // service pack
                // SiteVersion is fixed at "0", and SystemObjects below is written as an empty
                // array, not omitted.
                systemData.SchemaVersion.SiteVersion = "0";

                systemData.SystemObjects = new SPSystemObject[0];

                return Serialize(systemData, DeploymentFileType.SystemData);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Copies users and groups into arrays sized to each dictionary's count, in ascending id
        /// order because both dictionaries are sorted. Members added by AddMemberToGroup go along
        /// inside each group.
        /// </summary>
        public override string CreateUserGroup()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateUserGroup";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                DeploymentUserGroupMap metaMap = new DeploymentUserGroupMap();

                metaMap.Users = new DeploymentUser[users.Count];
                users.Values.CopyTo(metaMap.Users, 0);

                metaMap.Groups = new DeploymentGroup[groups.Count];
                groups.Values.CopyTo(metaMap.Groups, 0);

                return Serialize(metaMap, DeploymentFileType.UserGroup);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Returns null, not an empty document, when no view forms were added, so callers must
        /// handle a null result.
        /// </summary>
        public override string CreateViewForms()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateViewForms";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                string formsXml = null;

                if (viewForms.Count > 0)
                {
                    SPViewFormsList formList = new SPViewFormsList();

                    formList.ViewForm = viewForms.ToArray();

                    formsXml = Serialize(formList, DeploymentFileType.ViewFormsList);
                }

                return formsXml;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Also returns null when no lookup lists were recorded. Otherwise the lists are written in
        /// the dictionary's enumeration order.
        /// </summary>
        public override string CreateLookupListMap()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.CreateLookupListMap";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                string s = null;
                if (lookupListMap != null && lookupListMap.Count > 0)
                {
                    SPLookupLists lookupLists = new SPLookupLists();
                    lookupLists.LookupList = lookupListMap.Values.ToArray();
                    s = Serialize(lookupLists, DeploymentFileType.LookupListMap);
                }
                return s;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        #endregion

        /// <summary>
        /// Records one root object. GUIDs are stored in their default 36-character hyphenated form,
        /// and the type is mapped by name through GetRootObjectType. IsDependency is always false
        /// for objects added here.
        /// </summary>
        protected void AddRootObject(
            DeploymentObjectType type, 
            Guid id, 
            string url, 
            Guid parentId, 
            string webUrl)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddRootObject";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPRootObject rootObject = new SPRootObject();
                rootObject.Type = GetRootObjectType(type);
                rootObject.Id = id.ToString();
                rootObject.ParentId = parentId.ToString();
                rootObject.WebUrl = webUrl;
                rootObject.Url = url;
                rootObject.IsDependency = false;
                rootObjects.Add(rootObject); 
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Records an object to export. Its ParentId is always the empty GUID, and TypeSpecified is
        /// set so the mapped type counts as present.
        /// </summary>
        protected void AddExportObject(DeploymentObjectType type, Guid objectId)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddExportObject";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPExportObject exportObject = new SPExportObject();
                exportObject.Id = objectId.ToString();
                exportObject.Type = GetExportSettingsObjectType(type);
                exportObject.TypeSpecified = true;
                exportObject.ParentId = Guid.Empty.ToString();
                exportObjects.Add(exportObject); 
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }
        
        /// <summary>
        /// These converters map between enums that share member names, going through the name:
        /// ToString gives the source member's name, and Enum.Parse, which is case-sensitive here,
        /// finds the target member. A name the target enum lacks makes Enum.Parse throw
        /// ArgumentException. A source value with no name of its own comes through as digits, which
        /// Parse reads as a number.
        /// </summary>
        protected static v2016.RootObjectMap.SPDeploymentObjectType GetRootObjectType(DeploymentObjectType type)
        {
            return (v2016.RootObjectMap.SPDeploymentObjectType)Enum.Parse(typeof(v2016.RootObjectMap.SPDeploymentObjectType), type.ToString());
        }

        protected static v2016.SystemData.SPDeploymentObjectType GetSystemDataObjectType(DeploymentObjectType type)
        {
            return (v2016.SystemData.SPDeploymentObjectType)Enum.Parse(typeof(v2016.SystemData.SPDeploymentObjectType), type.ToString());
        }

        protected static v2016.ExportSettings.SPDeploymentObjectType GetExportSettingsObjectType(DeploymentObjectType type)
        {
            return (v2016.ExportSettings.SPDeploymentObjectType)Enum.Parse(typeof(v2016.ExportSettings.SPDeploymentObjectType), type.ToString());
        }

        protected static v2016.Requirements.SPRequirementObjectType GetRequirementsObjectType(RequirementObjectType type)
        {
            return (v2016.Requirements.SPRequirementObjectType)Enum.Parse(typeof(v2016.Requirements.SPRequirementObjectType), type.ToString());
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
        /// Turns a metainfo blob into DictionaryEntry objects. The text is split on CRLF, and each
        /// non-empty line is parsed by MetaDict.Parse. Lines that parse to null or whose access is
        /// Ignore are dropped. Null or empty input gives an empty list, never null, which AddFile
        /// and AddFolder rely on when calling ToArray.
        /// </summary>
        protected List<DictionaryEntry> ParseMetaInfo(string metaInfo)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.ParseMetaInfo";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                List<DictionaryEntry> dictEntries = new List<DictionaryEntry>();
                if (!string.IsNullOrEmpty(metaInfo))
                {
                    // The pattern is a real CR LF pair, so lines separated by a bare LF are not
                    // split and reach MetaDict.Parse as one line.
                    string[] metas = System.Text.RegularExpressions.Regex.Split(metaInfo, "\r\n");
                    foreach (string metaString in metas)
                    {
                        if (!string.IsNullOrEmpty(metaString))
                        {
                            MetaDict metaInfoDict = MetaDict.Parse(metaString);
                            if( metaInfoDict != null && 
                                metaInfoDict.Access != MetaInfoDictionaryEntryAccess.Ignore)
                            {
                                DictionaryEntry dictEntry = new DictionaryEntry();
                                dictEntry.Name = metaInfoDict.Name;
                                dictEntry.Value = metaInfoDict.Value;
                                // The value type is matched by name, ignoring case. A type name
                                // with no SPDictionaryEntryValueType member throws
                                // ArgumentException and aborts the whole parse.
                                dictEntry.Type = (SPDictionaryEntryValueType)Enum.Parse(typeof(SPDictionaryEntryValueType), metaInfoDict.Type.ToString(), true);

                                // http://technet.microsoft.com/en-us/library/ee590540%28v=office.14%29.aspx
                                // "In a deployment file, a meta info value of string type normalizes an embedded CrLf (carriage return and line feed) to \r\n" 
                                if (
                                    !string.IsNullOrEmpty(metaInfoDict.Value) &&
                                    dictEntry.Type == SPDictionaryEntryValueType.String &&
                                    metaInfoDict.Value.Contains(@"\r\n")
                                    )
                                {
                                    // The four literal characters backslash r backslash n become a
                                    // real CR LF pair. The result is kept only if it loads as an
                                    // XML document. For example, <a>\r\n</a> becomes two real
                                    // lines, while plain text like first\r\nsecond fails to load
                                    // and keeps its escape text.
                                    string tempValue = metaInfoDict.Value.Replace(@"\r\n", "\r\n");
                                    try
                                    {
                                        System.Xml.XmlDocument document = new System.Xml.XmlDocument();
                                        document.LoadXml(tempValue);
                                        dictEntry.Value = tempValue;
                                        Diagnostics.Logger.Write(string.Format(@"{0} - Replaced \r\n in a MetaInfo string value", CodeLocation), System.Diagnostics.TraceLevel.Verbose);
                                    }
                                    catch
                                    {
                                        // Leave the value as it is
                                        Diagnostics.Logger.Write(string.Format(@"{0} - Found \r\n in a MetaInfo string value, but the value it is not XML.  Leaving the value as is.  Value: '{1}'", CodeLocation, metaInfoDict.Value), System.Diagnostics.TraceLevel.Info);
                                    }
                                }

                                dictEntry.Value2 = metaInfoDict.Value2;
                                // Only ReadWrite stays ReadWrite. Every other access value that
                                // got this far, Ignore having been filtered out above, becomes
                                // ReadOnly.
                                dictEntry.Access = metaInfoDict.Access == MetaInfoDictionaryEntryAccess.ReadWrite ? SPDictionaryEntryAccess.ReadWrite : SPDictionaryEntryAccess.ReadOnly;

                                dictEntries.Add(dictEntry);
                            }
                        }
                    }
                }
                return dictEntries;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Builds an SPView from raw column values. Each optional input is copied only when
        /// present, so absent ones stay unset. When flags is null, none of the flag-derived
        /// properties, Scope included, are touched.
        /// </summary>
        protected static SPView CreateView(Guid? webPartTypeId, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView)
        {
            SPView view = new SPView();

            if (!string.IsNullOrEmpty(webPartIdProperty))
            {
                view.WebPartIdProperty = webPartIdProperty;
            }

            if (!string.IsNullOrEmpty(contentTypeId))
            {
                view.ContentTypeID = contentTypeId;
            }

            if (flags != null)
            {
                // The int is reinterpreted as the ViewFlags enum so single bits can be tested.
                // Each boolean is paired with its Specified flag so that false values are still
                // marked present.
                Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag viewFlags = (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag)flags.Value;

                view.Personal = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.PersonalView);
                view.PersonalSpecified = true;

                view.Hidden = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.HiddenView);
                view.HiddenSpecified = true;

                view.Threaded = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ThreadedView);
                view.ThreadedSpecified = true;

                view.FPModified = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FPModified);
                view.FPModifiedSpecified = true;

                view.ReadOnly = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ReadOnlyView);
                view.ReadOnlySpecified = true;

                view.RecurrenceRowset = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecurrenceView);
                view.RecurrenceRowsetSpecified = true;

                // Moderator wins when both moderation bits are set. With neither bit set,
                // ModerationType becomes the empty string rather than staying unset.
                if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ModeratorInModeratedView))
                {
                    view.ModerationType = "Moderator";
                }
                else if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ContributorInModeratedView))
                {
                    view.ModerationType = "Contributor";
                }
                else
                {
                    view.ModerationType = string.Empty;
                }

                view.OrderedView = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.OrderedView);
                view.OrderedViewSpecified = true;

                // Scope comes from two bits: FilesOnly alone gives FilesOnly, FilesOnly with
                // RecursiveView gives Recursive, RecursiveView alone gives RecursiveAll. With
                // neither bit, ScopeSpecified is cleared again so Scope counts as absent.
                view.ScopeSpecified = true;
                if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && !Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.FilesOnly;
                }
                else if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.Recursive;
                }
                else if (!Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.RecursiveAll;
                }
                else
                {
                    view.ScopeSpecified = false;
                }
            }

            if (baseViewId != null)
            {
                // ToString on the nullable gives the bare number, so a base view id of 1 becomes
                // "1".
                view.BaseViewID = baseViewId.ToString();
            }

            if (!string.IsNullOrEmpty(webPartZoneId))
            {
                view.WebPartZoneID = webPartZoneId;
            }

            if (webPartTypeId != null)
            {
                view.WebPartTypeId = webPartTypeId.ToString();
            }

            if (!string.IsNullOrEmpty(tpView))
            {
                // tpView is XML text. GetXmlElementsFromXmlBlob turns it into elements that become
                // the view's extra child content.
                view.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }

            return view;
        }

        /// <summary>
        /// Builds the manifest form of a web part. The web part id becomes Name, and optional
        /// values are copied only when present. Flags are decoded as in CreateView, except that
        /// zero is skipped like null and Scope is written as a string.
        /// </summary>
        protected static SPWebPart CreateWebPart(
            string webPartDisplayName,
            Guid webPartId,
            Guid? webPartTypeId,
            byte? webPartType,
            int? userOrAuthorId,
            byte webPartFrameState,
            int? webPartWebPartOrder,
            string webPartZoneId,
            int? flags,
            byte? baseViewId,
            string webPartIdProperty,
            string contentTypeId,
            string tpView,
            string listId,
            string listRootFolderUrl,
            string allUsersProperties,
            string perUserProperties,
            Guid? solutionId,
            string assembly,
            string tpClass,
            string source,
            int? version,
            int level)
        {
            SPWebPart webPart = new SPWebPart();

            webPart.Name = webPartId.ToString();
            // UserIdSpecified tracks whether a user or author id was supplied, so a null id leaves
            // UserId unmarked.
            if (userOrAuthorId !=null)
            {
                webPart.UserId = userOrAuthorId.Value;
                webPart.UserIdSpecified = true;
            }
            else
            {
                webPart.UserIdSpecified = false;
            }

            // ListRootFolderUrl is written only together with a non-empty listId, even if it has a
            // value of its own.
            if (!string.IsNullOrEmpty(listId))
            {
                webPart.ListId = listId;
                webPart.ListRootFolderUrl = listRootFolderUrl;
            }

            if (!string.IsNullOrEmpty(assembly))
            {
                webPart.Assembly = assembly;
            }

            if (!string.IsNullOrEmpty(tpClass))
            {
                webPart.Class = tpClass;
            }

            if (solutionId != null)
            {
                webPart.SolutionId = solutionId.ToString();
            }

            if (!string.IsNullOrEmpty(webPartIdProperty))
            {
                webPart.WebPartIdProperty = webPartIdProperty;
            }

            if (!string.IsNullOrEmpty(source))
            {
                webPart.Source = source;
            }

            if (version != null)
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


            if (webPartType != null)
            {
                webPart.Type = webPartType.ToString();
            }             

            // Level 1 becomes "major". Level 2 and every other value, including 0, fall through to
            // "minor".
            switch (level)
            {
                case 1:
                    webPart.Level = "major";
                    break;
                case 2:
                default:                                    // anything else
                    webPart.Level = "minor";
                    break;
            }

            // A flags value of 0 is skipped, so a web part with no bits set gets no Flags text and
            // no Specified booleans. Otherwise the raw number is kept as decimal text alongside
            // the decoded bits.
            if (flags != null && flags.Value != 0)
            {
                webPart.Flags = flags.ToString();

                Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag viewFlags = (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag)flags.Value;

                webPart.Personal = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.PersonalView);
                webPart.PersonalSpecified = true;

                webPart.Hidden = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.HiddenView);
                webPart.HiddenSpecified = true;

                webPart.Threaded = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ThreadedView);
                webPart.ThreadedSpecified = true;

                webPart.FPModified = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FPModified);
                webPart.FPModifiedSpecified = true;

                webPart.ReadOnly = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ReadOnlyView);
                webPart.ReadOnlySpecified = true;

                webPart.RecurrenceRowset = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecurrenceView);
                webPart.RecurrenceRowsetSpecified = true;

                if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ModeratorInModeratedView))
                {
                    webPart.ModerationType = "Moderator";
                }
                else if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.ContributorInModeratedView))
                {
                    webPart.ModerationType = "Contributor";
                }
                else
                {
                    webPart.ModerationType = string.Empty;
                }

                webPart.OrderedView = Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.OrderedView);
                webPart.OrderedViewSpecified = true;

                // Same scope mapping as CreateView. Here, when neither bit is set, Scope simply
                // stays unassigned, since it is a string.
                if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && !Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    webPart.Scope = "FilesOnly";
                }
                else if (Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    webPart.Scope = "Recursive";
                }
                else if (!Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.FilesOnly) && Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.IsBitSet(viewFlags, Valnenix.PowerControls.Types.SharePoint.Enumerations.ViewFlags.Flag.RecursiveView))
                {
                    webPart.Scope = "RecursiveAll";
                }
            }

            // Only null is checked, so an empty display name is still written.
            if (webPartDisplayName != null)
            {
                webPart.DisplayName = webPartDisplayName;
            }

            if (baseViewId != null)
            {
                webPart.BaseViewID = baseViewId.ToString();
            }

            if (!string.IsNullOrEmpty(webPartZoneId))
            {
                webPart.WebPartZoneID = webPartZoneId;
            }

            if (webPartTypeId != null)
            {
                webPart.WebPartTypeId = webPartTypeId.ToString();
            }                             

            if (webPartWebPartOrder != null)
            {
                webPart.WebPartOrder = webPartWebPartOrder.ToString();
            }

            // IsIncluded is always "true". FrameState is the byte written as decimal text, and the
            // web part order above likewise.
            webPart.IsIncluded = "true";
            webPart.FrameState = webPartFrameState.ToString();

            if (!string.IsNullOrEmpty(tpView))
            {
                webPart.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }
            return webPart;
        }

        protected void SortManifestObjects()
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.SortManifestObjects";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                List<SPGenericObjectFlyweight> sortedList = new List<SPGenericObjectFlyweight>();

                List<SPGenericObjectFlyweight> parentlessObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessWebs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessFieldTemplates = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessContentTypes = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> lookupLists = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> lookupFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> lookupFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listItems = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessRoles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> parentlessRoleAssignments = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webStructure = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> features = new List<SPGenericObjectFlyweight>();

                // First pass. Sites go straight to the output, features are set aside in their
                // given order, and the root web stays in place so its children can find it. Every
                // other object moves to parentlessObjects if no other object still in
                // manifestObjects has an Id equal to its ParentWebId, ignoring case. Because moved
                // objects leave the list, an object whose parent was moved earlier in this pass
                // also counts as parentless.
                for (int i = 0; i < manifestObjects.Count; i++)
                {
                    SPGenericObjectFlyweight item = manifestObjects[i];

                    if (item.ObjectType == SPObjectType.SPSite)
                    {
                        sortedList.Add(item);
                        manifestObjects.Remove(item);
                        // Removing at i shifts the next element into slot i, so i steps back to
                        // visit it. The same pattern recurs in the loops below.
                        i--;
                        continue;
                    }
                    else if (item.ObjectType == SPObjectType.SPWeb && string.Compare(item.ParentWebId, item.Id, true) == 0)
                    {
                        // Site collection root web is sorted together with the other webs
                        continue;
                    }

                    if (item.ObjectType == SPObjectType.SPFeature)
                    {
                        // Features are already in order.
                        features.Add(item);
                        manifestObjects.Remove(item);
                        i--;
                    }
                    else
                    {
                        bool isObjectParent = false;
                        foreach (SPGenericObjectFlyweight inneritem in manifestObjects)
                        {
                            if (item.Id != inneritem.Id && string.Compare(item.ParentWebId, inneritem.Id, true) == 0)
                            {
                                isObjectParent = true;
                                break;
                            }
                        }

                        if (!isObjectParent)
                        {
                            parentlessObjects.Add(item);
                            manifestObjects.Remove(item);
                            i--;
                        }
                    }
                }

                // At this point, only items we do not know how to parent should remain.
                // Sort types which have a DocId (EventReceivers, SPListItem, SPFile, SPFolder)
                for (int i = 0; i < parentlessObjects.Count; i++)
                {
                    SPGenericObjectFlyweight item = parentlessObjects[i];
                    // Lists, document libraries, picture libraries and list items are pulled out
                    // first, so the folder and file checks below can look them up.
                    if ((item.ObjectType == SPObjectType.SPDocumentLibrary) ||
                        (item.ObjectType == SPObjectType.SPList) ||
                        (item.ObjectType == SPObjectType.SPPictureLibrary))
                    {
                        lookupLists.Add(item);
                        parentlessObjects.RemoveAt(i);
                        i--;
                    }
                    else if (item.ObjectType == SPObjectType.SPListItem)
                    {
                        listItems.Add(item);
                        parentlessObjects.RemoveAt(i);
                        i--;
                    }
                }
                // Drains the remaining parentless objects by kind, handling element 0 and removing
                // it at the end of each pass. Kinds with no case here, such as web structure, are
                // logged and written straight to the output right after the sites.
                while (parentlessObjects.Count > 0)
                {
                    SPGenericObjectFlyweight item = parentlessObjects[0];
                    switch (item.ObjectType)
                    {
                        case SPObjectType.SPWeb:
                            // Since nothing is supposed to work off of a web without parent url, make sure all webs get migrated.
                            // This way, top sites get created before subsites.
                            parentlessWebs.Add(item);                            
                            break;
                        // A folder counts as list-backed when its containing library is among the
                        // parentless lists and some parentless list item has a DocId equal to the
                        // folder's Id. That item need not belong to the same library. List-backed
                        // folders go to lookupFolders, which is written after the lists, and the
                        // rest go to parentlessFolders.
                        case SPObjectType.SPFolder:
                            SPFolderFlyweight folder = item as SPFolderFlyweight;
                            bool containerFolder = false;
                            foreach(SPGenericObjectFlyweight lookupitem in lookupLists)
                            {
                                if (string.Compare(lookupitem.Id, folder.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight listItem in listItems)
                                    {
                                        if (string.Compare(((SPListItemFlyweight)listItem).DocId, item.Id, true) == 0)
                                        {
                                            containerFolder = true;
                                            break;
                                        }
                                    }
                                }
                                if (containerFolder)
                                {
                                    break;
                                }
                            }
                            if (!containerFolder)
                            {
                                parentlessFolders.Add(item);
                            }
                            else
                            {
                                lookupFolders.Add(item);
                            }
                            break;
                        // Files use the same test against the file's ListId. A match puts the file
                        // in lookupFiles, written after the lists and their list-backed folders.
                        case SPObjectType.SPFile:
                            SPFileFlyweight file = item as SPFileFlyweight;

                            bool multiVersionFile = false;
                            foreach (SPGenericObjectFlyweight lookup in lookupLists)
                            {
                                if (string.Compare(lookup.Id, file.ListId, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight litem in listItems)
                                    {
                                        if (string.Compare(((SPListItemFlyweight)litem).DocId, item.Id, true) == 0)
                                        {
                                            multiVersionFile = true;
                                            break;
                                        }
                                    }
                                }
                                if (multiVersionFile)
                                {
                                    break;
                                }
                            }
                            if (!multiVersionFile)
                            {
                                parentlessFiles.Add(item);
                            }
                            else
                            {
                                lookupFiles.Add(item);
                            }
                            break;
                        case SPObjectType.DeploymentRoles:
                            parentlessRoles.Add(item);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            parentlessRoleAssignments.Add(item);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            parentlessFieldTemplates.Add(item);
                            break;
                        case SPObjectType.SPContentType:
                            parentlessContentTypes.Add(item);
                            break;
                        default:
                            Diagnostics.Logger.Write(string.Format(@"{0} - Unexpected element type in parentless object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", CodeLocation, item.ObjectType, item.Offset, item.Id, item.Url), System.Diagnostics.TraceLevel.Warning);
                            sortedList.Add(item);
                            break;
                    }
                    parentlessObjects.RemoveAt(0);
                }
                // Parentless folders are merged into the web list so both sort together by URL,
                // letting a folder follow the web whose URL it extends. parentlessFolders is only
                // cleared afterwards and is not written a second time.
                parentlessWebs.AddRange(parentlessFolders);

                // Currently there is no way to sort by parent webs, because there is no metadata about folder parent lists.
                parentlessWebs.Sort(CompareGenericObjectUrl);
                parentlessFiles.Sort(CompareGenericObjectUrl);
                parentlessFieldTemplates.Sort(CompareGenericObjectUrl);
                parentlessContentTypes.Sort(CompareGenericObjectUrl);
                lookupLists.Sort(CompareGenericObjectUrl);
                lookupFiles.Sort(CompareGenericObjectUrl);
                lookupFolders.Sort(CompareGenericObjectUrl);
                listItems.Sort(CompareGenericObjectUrl);

                // Output order for parentless objects: webs and folders, files, field templates,
                // content types, lists, list-backed folders, list-backed files, list items, roles,
                // role assignments.
                sortedList.AddRange(parentlessWebs);
                sortedList.AddRange(parentlessFiles);
                sortedList.AddRange(parentlessFieldTemplates);
                sortedList.AddRange(parentlessContentTypes);
                sortedList.AddRange(lookupLists);
                sortedList.AddRange(lookupFolders);
                sortedList.AddRange(lookupFiles);
                sortedList.AddRange(listItems);
                sortedList.AddRange(parentlessRoles);
                sortedList.AddRange(parentlessRoleAssignments);

                // The work lists are emptied for reuse by the second pass over objects that do
                // have a parent.
                parentlessWebs.Clear();
                parentlessFolders.Clear();
                parentlessFiles.Clear();
                parentlessFieldTemplates.Clear();
                parentlessContentTypes.Clear();
                lookupLists.Clear();
                lookupFiles.Clear();
                lookupFolders.Clear();
                listItems.Clear();
                parentlessRoles.Clear();
                parentlessRoleAssignments.Clear();

                // Second pass over objects whose parent is in the package, plus the root web.
                // Webs, lists and list items are pulled out first, again so the folder and file
                // checks can see them.
                for (int i = 0; i < manifestObjects.Count; i++)
                {
                    SPGenericObjectFlyweight item = manifestObjects[i];
                    if (item.ObjectType == SPObjectType.SPWeb)
                    {
                        parentlessWebs.Add(item);
                        manifestObjects.Remove(item);
                        i--;
                    }
                    else if ((item.ObjectType == SPObjectType.SPDocumentLibrary) ||
                             (item.ObjectType == SPObjectType.SPList) ||
                             (item.ObjectType == SPObjectType.SPPictureLibrary))
                    {
                        lookupLists.Add(item);
                        manifestObjects.Remove(item);
                        i--;
                    }
                    else if (item.ObjectType == SPObjectType.SPListItem)
                    {
                        listItems.Add(item);
                        manifestObjects.Remove(item);
                        i--;
                    }
                }
                // Same draining as before, now also collecting web structure objects. Unknown
                // kinds are logged and written at once, ahead of the per-web groups below.
                while (manifestObjects.Count > 0)
                {
                    SPGenericObjectFlyweight item = manifestObjects[0];
                    switch (item.ObjectType)
                    {
                        case SPObjectType.SPFolder:
                            SPFolderFlyweight folder = item as SPFolderFlyweight;
                            bool containerFolder = false;
                            foreach (SPGenericObjectFlyweight lookupitem in lookupLists)
                            {
                                if (string.Compare(lookupitem.Id, folder.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight listItem in listItems)
                                    {
                                        if (string.Compare(((SPListItemFlyweight)listItem).DocId, item.Id, true) == 0)
                                        {
                                            containerFolder = true;
                                            break;
                                        }
                                    }
                                }
                                if (containerFolder)
                                {
                                    break;
                                }
                            }
                            if (!containerFolder)
                            {
                                parentlessFolders.Add(item);
                            }
                            else
                            {
                                lookupFolders.Add(item);
                            }
                            break;
                        case SPObjectType.SPFile:
                            SPFileFlyweight file = item as SPFileFlyweight;

                            bool multiVersionFile = false;
                            foreach (SPGenericObjectFlyweight lookup in lookupLists)
                            {
                                if (string.Compare(lookup.Id, file.ListId, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight litem in listItems)
                                    {
                                        if (string.Compare(((SPListItemFlyweight)litem).DocId, item.Id, true) == 0)
                                        {
                                            multiVersionFile = true;
                                            break;
                                        }
                                    }
                                }
                                if (multiVersionFile)
                                {
                                    break;
                                }
                            }
                            if (!multiVersionFile)
                            {
                                parentlessFiles.Add(item);
                            }
                            else
                            {
                                lookupFiles.Add(item);
                            }
                            break;
                        case SPObjectType.DeploymentRoles:
                            parentlessRoles.Add(item);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            parentlessRoleAssignments.Add(item);
                            break;
                        case SPObjectType.DeploymentWebStructure:
                            webStructure.Add(item);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            parentlessFieldTemplates.Add(item);
                            break;
                        case SPObjectType.SPContentType:
                            parentlessContentTypes.Add(item);
                            break;
                        default:
                            Diagnostics.Logger.Write(string.Format(@"{0} - Unexpected element type in object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", CodeLocation, item.ObjectType, item.Offset, item.Id, item.Url), System.Diagnostics.TraceLevel.Warning);
                            sortedList.Add(item);
                            break;
                    }
                    manifestObjects.RemoveAt(0);
                }

                // Sort affected items to be in order on their parents
                parentlessWebs.Sort(CompareGenericObjectUrl);
                parentlessFolders.Sort(CompareGenericObjectUrl);
                parentlessFiles.Sort(CompareGenericObjectUrl);
                parentlessFieldTemplates.Sort(CompareGenericObjectUrl);
                parentlessContentTypes.Sort(CompareGenericObjectUrl);
                lookupLists.Sort(CompareGenericObjectUrl);
                lookupFiles.Sort(CompareGenericObjectUrl);
                lookupFolders.Sort(CompareGenericObjectUrl);
                listItems.Sort(CompareGenericObjectUrl);

                // Walks the webs in URL order. After each web it emits every remaining object in
                // each group whose ParentWebId equals the web's Id, ignoring case, and removes it
                // so it is written once. Order under a web: folders, files, field templates,
                // content types, lists, list-backed folders, list-backed files, list items, roles,
                // role assignments, web structure.
                foreach (SPGenericObjectFlyweight item in parentlessWebs)
                {
                    sortedList.Add(item);

                    for(int i=0; i < parentlessFolders.Count; i++)
                    {
                        SPGenericObjectFlyweight lookitem = parentlessFolders[i];
                        if (string.Compare(lookitem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(lookitem);
                            parentlessFolders.Remove(lookitem);
                            i--;
                        }
                    }

                    for (int i = 0; i < parentlessFiles.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = parentlessFiles[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            parentlessFiles.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < parentlessFieldTemplates.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = parentlessFieldTemplates[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            parentlessFieldTemplates.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < parentlessContentTypes.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = parentlessContentTypes[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            parentlessContentTypes.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < lookupLists.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = lookupLists[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            lookupLists.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < lookupFolders.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = lookupFolders[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            lookupFolders.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < lookupFiles.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = lookupFiles[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            lookupFiles.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < listItems.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = listItems[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            listItems.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < parentlessRoles.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = parentlessRoles[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            parentlessRoles.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < parentlessRoleAssignments.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = parentlessRoleAssignments[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            parentlessRoleAssignments.Remove(sortItem);
                            i--;
                        }
                    }

                    for (int i = 0; i < webStructure.Count; i++)
                    {
                        SPGenericObjectFlyweight sortItem = webStructure[i];
                        if (string.Compare(sortItem.ParentWebId, item.Id, true) == 0)
                        {
                            sortedList.Add(sortItem);
                            webStructure.Remove(sortItem);
                            i--;
                        }
                    }
                }
                // Objects whose ParentWebId matched no web are appended group by group. Features
                // come last, in their original order.
                sortedList.AddRange(parentlessFolders);
                sortedList.AddRange(parentlessFiles);
                sortedList.AddRange(parentlessFieldTemplates);
                sortedList.AddRange(parentlessContentTypes);
                sortedList.AddRange(lookupLists);
                sortedList.AddRange(lookupFolders);
                sortedList.AddRange(lookupFiles);
                sortedList.AddRange(listItems);
                sortedList.AddRange(parentlessRoles);
                sortedList.AddRange(parentlessRoleAssignments);
                sortedList.AddRange(webStructure);
                sortedList.AddRange(features);

                // The field now points at the new list. The previous list object was emptied by
                // the passes above.
                this.manifestObjects = sortedList;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }
         
        /// <summary>
        /// Culture-sensitive, case-sensitive comparison of Url. A null Url sorts before any string,
        /// and a URL sorts before longer URLs it prefixes, so /sites/a comes before /sites/a/b.
        /// </summary>
        private static int CompareGenericObjectUrl(SPGenericObjectFlyweight item1, SPGenericObjectFlyweight item2)
        {
            return string.Compare(item1.Url, item2.Url);
        }



        /// <summary>
        /// Copies a ContentType XML element into an SPContentType and appends it to contentTypes. A
        /// null element adds nothing. XmlElement.GetAttribute returns an empty string for a missing
        /// attribute, which is what the Length checks below test.
        /// </summary>
        private void AddContentTypeInfo(string contentTypeId, System.Xml.XmlElement contentTypeNode, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.SetContentTypeInfo";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                if (contentTypeNode != null)
                {
                    SPContentType contentType = new SPContentType();
                    contentType.ID = contentTypeId;
                    contentType.ParentWebId = parentWebId.HasValue ? parentWebId.Value.ToString() : null;
                    contentType.ListId = parentListId.HasValue ? parentListId.Value.ToString() : null;
                    contentType.Scope = dirName;
                    contentType.Name = contentTypeNode.GetAttribute("Name");
                    string attribute = contentTypeNode.GetAttribute("Group");

                    // Group is set only when non-empty. Description, on the next lines, is copied
                    // even when empty.
                    if (!string.IsNullOrEmpty(attribute))
                    {
                        contentType.Group = attribute;
                    }

                    contentType.Description = contentTypeNode.GetAttribute("Description");

                    attribute = contentTypeNode.GetAttribute("NextChildByte");

                    // NextChildByte must parse as a 16-bit integer. A non-numeric or out-of-range
                    // value makes short.Parse throw and no content type is added.
                    if (attribute.Length > 0)
                    {
                        short nextChild = short.Parse(attribute);
                        contentType.NextChildByte = nextChild;
                        contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        contentType.NextChildByteSpecified = false;
                    }

                    attribute = contentTypeNode.GetAttribute("Hidden");

                    // Hidden goes through GetBoolean with false as the fallback. ReadOnly and
                    // PushDownChanges below use bool.Parse, which accepts true or false in any
                    // letter case but throws on values such as 1 or yes.
                    if (attribute.Length > 0)
                    {
                        bool hidden = GetBoolean(attribute, false);
                        contentType.Hidden = (hidden ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                        contentType.HiddenSpecified = true;
                    }
                    else
                    {
                        contentType.Hidden = TRUEFALSE.FALSE;
                        contentType.HiddenSpecified = false;
                    }

                    attribute = contentTypeNode.GetAttribute("ReadOnly");

                    if (attribute.Length > 0)
                    {
                        bool ro = bool.Parse(attribute);
                        contentType.ReadOnly = ro ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                        contentType.ReadOnlySpecified = true;
                    }
                    else
                    {
                        contentType.ReadOnly = TRUEFALSE.FALSE;
                        contentType.ReadOnlySpecified = false;
                    }

                    attribute = contentTypeNode.GetAttribute("PushDownChanges");

                    if (attribute.Length > 0)
                    {
                        contentType.PushDownChanges = bool.Parse(attribute);
                        contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        contentType.PushDownChanges = false;
                        contentType.PushDownChangesSpecified = false;
                    }

                    contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");

                    // A missing RequireClientRenderingOnNew is written as "TRUE".
                    if (contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    // This attribute block must be manually created because the generated class does not allow any other naming schema for these attributes (Hyphens for instance)
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

                    // Three pass-through attributes (Version, NewDocumentControl, Sealed) are
                    // always written, even when empty. FeatureId becomes a fourth only when
                    // present.
                    int ptAttrLen = 3;
                    string featureIdVal = contentTypeNode.GetAttribute("FeatureId");

                    if (!string.IsNullOrEmpty(featureIdVal))
                    {
                        ptAttrLen = 4;
                    }

                    System.Xml.XmlAttribute[] ptAttrs = new System.Xml.XmlAttribute[ptAttrLen];

                    ptAttrs[0] = doc.CreateAttribute("Version");
                    ptAttrs[0].Value = contentTypeNode.GetAttribute("Version");
                    ptAttrs[1] = doc.CreateAttribute("NewDocumentControl");
                    ptAttrs[1].Value = contentTypeNode.GetAttribute("NewDocumentControl");
                    ptAttrs[2] = doc.CreateAttribute("Sealed");
                    ptAttrs[2].Value = contentTypeNode.GetAttribute("Sealed");

                    if (!string.IsNullOrEmpty(featureIdVal))
                    {
                        ptAttrs[3] = doc.CreateAttribute("FeatureId");

                        // FeatureId is wrapped in braces unless it already starts with one, so abc
                        // becomes {abc}.
                        if (featureIdVal.StartsWith("{"))
                        {
                            ptAttrs[3].Value = featureIdVal;
                        }
                        else
                        {
                            ptAttrs[3].Value = "{" + featureIdVal + "}";
                        }
                    }

                    contentType.AnyAttr = ptAttrs;

                    // The child nodes are copied in order into Any, which is sized to the full
                    // child count.
                    System.Xml.XmlNodeList childNodes = contentTypeNode.ChildNodes;
                    contentType.Any = new System.Xml.XmlElement[childNodes.Count];

                    int xmlElementIndex = 0;
                    foreach (System.Xml.XmlElement elt in childNodes)
                    {
                        contentType.Any[xmlElementIndex++] = elt;
                    }

                    this.contentTypes.Add(contentType);
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }

        }

        /// <summary>
        /// This code assumes a specific file naming structure:  Specifically that new manifest files are contiguous by number (1,2 ,3) and that 
        /// the manifest.xml files are always ordered by name.
        /// </summary>
        public override void WriteManifestToFile()
        {
            // Sorts manifestObjects, then writes them to numbered manifest files of at most
            // ManifestObjectsPerFile objects each, recording each file name in manifestFiles for
            // CreateSystemData. Any exception is logged through Logger.Fail and rethrown.
            const string CodeLocation = "v2013.ExportPackageBuilder.WriteManifestToFile";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                // Incomplete manifests cannot exist in 2013
                manifestFiles.Clear();
                
                // Sorting must come before slicing, so that each file holds a contiguous run of
                // the dependency order.
                this.SortManifestObjects();

                // The placeholder text produced for Guid.Empty serves as the search marker. The
                // GuidStringLength characters right after a marker are read as the GUID whose XML
                // waits in a temporary file.
                string fieldFileSearchString = GetFieldTemplateTextToReplace(Guid.Empty);
                string listFieldSearchString = GetListFieldTextToReplace(Guid.Empty);

                int fileCounter = 0;
                // write manifest objects in blocks of SharePointObjectsPerFile
                for (int i = 0; i < manifestObjects.Count; )
                {
                    // For example, with a limit of 1000 and 2500 objects, i takes the values 0,
                    // 1000 and 2000, and the files get 1000, 1000 and 500 objects. fileCounter
                    // numbers them 0, 1 and 2 for GetFilePath.
                    int itemsInFile = (this.manifestObjects.Count - i)  < SharePointStaticFunctions.ManifestObjectsPerFile 
                        ?  manifestObjects.Count - i
                        : SharePointStaticFunctions.ManifestObjectsPerFile;

                    string manifestPath = GetFilePath(
                        DeploymentFileType.Manifest,
                        fileCounter++);

                    // File.CreateText overwrites any existing file at that path.
                    using (System.IO.StreamWriter file = System.IO.File.CreateText(manifestPath))
                    {
                        SPGenericObjectCollection1 manifestObject = new SPGenericObjectCollection1();
                        // generic object array filled up to itemsInFile size 
                        // file containing only the objects past the index i.
                        manifestObject.SPObject = this.cache.GetRange(this.manifestObjects, i, itemsInFile);

                        string xmlContent = Serialize(manifestObject, DeploymentFileType.Manifest);

                        // Finds the first field-template placeholder and the first list-field
                        // placeholder. A result of -1 means that kind is absent.
                        int fieldFileLocation = xmlContent.IndexOf(fieldFileSearchString);
                        int listFieldFileLocation = xmlContent.IndexOf(listFieldSearchString);
                        // xml that needs to be appended
                        while (fieldFileLocation >= 0 || listFieldFileLocation >= 0)
                        {
                            string guidId = string.Empty;
                            string newText = string.Empty;
                            int location = 0;

                            // Handles whichever placeholder comes first in the text. A field
                            // marker at 500 and a list-field marker at 200 means the list field is
                            // spliced first. When only one kind is present, that kind is taken.
                            if (fieldFileLocation >= 0
                                && (listFieldFileLocation < 0
                                || (fieldFileLocation >= 0
                                && listFieldFileLocation >= 0
                                && fieldFileLocation < listFieldFileLocation)))
                            {
                                // Field- get the guid of the embedded field
                                // get the guid
                                guidId = xmlContent.Substring(fieldFileLocation + fieldFileSearchString.Length, GuidStringLength);
                                location = fieldFileLocation;
                                try
                                {
                                    // The full placeholder for this GUID gives the exact number of
                                    // characters to skip. A malformed GUID is logged and rethrown,
                                    // which ends the write with this manifest file partly written.
                                    newText = GetFieldTemplateTextToReplace(new Guid(guidId));
                                }
                                catch (Exception ex)
                                {
                                    Diagnostics.Logger.Fail(string.Format(@"{0} - Exception parsing GUID from {1}: {2}", CodeLocation, guidId, ex), true);
                                    throw;
                                }
                            }
                            else
                            {
                                // List field
                                guidId = xmlContent.Substring(listFieldFileLocation + listFieldSearchString.Length, GuidStringLength);
                                location = listFieldFileLocation;
                                try
                                {
                                    newText = GetListFieldTextToReplace(new Guid(guidId));
                                }
                                catch (Exception ex)
                                {
                                    Diagnostics.Logger.Fail(string.Format(@"{0} - Exception parsing GUID from {1}: {2}", CodeLocation, guidId, ex), true);
                                    throw;
                                }
                            }

                            // Everything before the placeholder is cleaned and written. The text
                            // is then cut past the placeholder, so the next search starts after
                            // it.
                            string firstPart = xmlContent.Substring(0, location);
                            firstPart = CleanXml(firstPart);
                            // write file up to the point 
                            file.Write(firstPart);
                            xmlContent = xmlContent.Substring(location + newText.Length);

                            // read from the temporary file to the final manifest- this maintains xml formatting.
                            string tempFile = GetTempExportFilePath(guidId);
                            // If the temporary file is missing, a message is logged and the
                            // placeholder is simply dropped. Otherwise its cleaned text takes the
                            // placeholder's place and the file is deleted, so each temporary file
                            // is spliced at most once.
                            if (!TempExportFileExists(tempFile))
                            {
                                Diagnostics.Logger.Write(string.Format(@"{0} - Expected temporary file does not exist: {1}", CodeLocation, tempFile));
                            }
                            else
                            {
                                string text = System.IO.File.ReadAllText(tempFile);
                                text = CleanXml(text);
                                file.Write(text);
                                System.IO.File.Delete(tempFile);
                            }

                            // A kind that was already absent is not searched again, since the
                            // remaining text is a suffix of what was already searched.
                            if (fieldFileLocation >= 0)
                            {
                                fieldFileLocation = xmlContent.IndexOf(fieldFileSearchString);
                            }

                            if (listFieldFileLocation >= 0)
                            {
                                listFieldFileLocation = xmlContent.IndexOf(listFieldSearchString);
                            }
                        }

                        // write remaining content
                        xmlContent = CleanXml(xmlContent);
                        // After the last placeholder, the rest of the serialized XML is cleaned
                        // and written as well.
                        file.Write(xmlContent);
                    }

                    // Only the file name, not the full path, goes into the system data list.
                    SPManifestFile manifestFile = new SPManifestFile();
                    manifestFile.Name = System.IO.Path.GetFileName(manifestPath);
                    manifestFiles.Add(manifestFile);

                    i += itemsInFile;
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Logger.Fail(string.Format(@"{0} - Exception: {1}", CodeLocation, ex), true);
                throw;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Adds a role definition with every numeric value stored as decimal text. No duplicate
        /// check is made on roleId.
        /// </summary>
        public void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType, int roleOrder)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddRole";
            Diagnostics.Logger.MethodStart(CodeLocation);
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

                roles.Add(role);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Adds one role assignment. roleIds and principalIds are paired by index, so [5, 7] with
        /// [10, 12] gives the pairs (5, 10) and (7, 12).
        /// </summary>
        public void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl, Guid objectId, int objectType, Guid scopeId, int[] roleIds, int[] principalIds)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddRoleAssignment";
            Diagnostics.Logger.MethodStart(CodeLocation);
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

                // A null array or arrays of different lengths give an assignment with an empty
                // Assignment array, not an error.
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

                roleAssignments.Add(roleAssignment);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Returns the Url of the manifest object whose Id matches, ignoring case. If none matches,
        /// it returns the Url of the list item whose DocId matches, and otherwise an empty string.
        /// </summary>
        public string GetManifestObjectUrl(Guid id)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.GetManifestObjectUrl";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                string returnValue = string.Empty;
                string guidString = id.ToString();
                foreach(SPGenericObjectFlyweight flyweight in this.manifestObjects)
                {
                    if (string.Compare(guidString, flyweight.Id, true) == 0)
                    {
                        returnValue = flyweight.Url;
                        break;
                    }
                }

                // An empty result, including a matched object whose own Url is empty, falls
                // through to the DocId search, so a document's GUID resolves to its list item's
                // URL.
                if (string.IsNullOrEmpty(returnValue))
                {
                    foreach (SPGenericObjectFlyweight flyweight in this.manifestObjects)
                    {
                        if (flyweight.ObjectType == SPObjectType.SPListItem)
                        {
                            SPListItemFlyweight itemFly = flyweight as SPListItemFlyweight;
                            if (string.Compare(guidString, itemFly.DocId, true) == 0)
                            {
                                returnValue = flyweight.Url;
                                break;
                            }
                        }
                    }
                }

                return returnValue;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }        

        /// <summary>
        /// Appends a requirement with its type mapped by name. There is no duplicate check here;
        /// MergePackage is the only place requirements are deduplicated.
        /// </summary>
        public void AddRequirement(Guid id, string name, string data, RequirementObjectType type)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddRequirement";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPRequirement requirement = new SPRequirement();
                requirement.Id = id.ToString();
                requirement.Name = name;
                requirement.Data = data;
                requirement.Type = GetRequirementsObjectType(type);
                requirement.TypeSpecified = true;
                requirementObjects.Add(requirement);                
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        #region User Group 
        /// <summary>
        /// True once AddUser or MergePackage has stored a user under this id.
        /// </summary>
        public bool UserAdded(int id)
        {
            return users.ContainsKey(id);
        }

        /// <summary>
        /// Adds a user only if the id is new. A second call with the same id is ignored, even if
        /// its details differ.
        /// </summary>
        public void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup, bool isDeleted, string mobilePhone)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddUser";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                if (!users.ContainsKey(id))
                {
                    DeploymentUser newUser = new DeploymentUser();
                    newUser.Id = id.ToString();
                    newUser.Name = name;
                    newUser.Login = login;
                    newUser.Email = email;
                    newUser.IsDomainGroup = isDomainGroup;
                    newUser.IsDomainGroupSpecified = true;
                    newUser.SystemId = systemId;
                    newUser.IsDeleted = isDeleted;
                    newUser.Flags = flags;
                    newUser.FlagsSpecified = true;
                    newUser.MobilePhone = mobilePhone;

                    users.Add(id, newUser);
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        public bool GroupAdded(int id)
        {
            return groups.ContainsKey(id);
        }

        /// <summary>
        /// Builds a fresh group and stores it under id. An existing entry is replaced by this new
        /// object, so members added earlier through AddMemberToGroup are not carried over, and
        /// settings from the earlier call are not kept.
        /// </summary>
        public void AddOrUpdateGroup(int id, string title, string description, int ownerId, bool ownerIsUser, string requestToJoinLeaveEmail, int flags)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddOrUpdateGroup";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                DeploymentGroup newGroup = new DeploymentGroup();

                newGroup.Id = id.ToString();
                newGroup.Name = title;
                newGroup.Description = description;
                newGroup.Owner = ownerId.ToString();
                newGroup.OwnerIsUser = ownerIsUser;

                if (!string.IsNullOrEmpty(requestToJoinLeaveEmail))
                {
                    newGroup.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmail;
                }

                // Each low bit switches on one membership setting and its Specified flag. For
                // example, flags 5 (bits 1 and 4) set OnlyAllowMembersViewMembership and
                // AllowRequestToJoinLeave, and the other two stay unspecified.
                if (flags != 0)
                {
                    if ((flags & 1) == 1)
                    {
                        newGroup.OnlyAllowMembersViewMembershipSpecified = true;
                        newGroup.OnlyAllowMembersViewMembership = true;
                    }

                    if ((flags & 2) == 2)
                    {
                        newGroup.AllowMembersEditMembershipSpecified = true;
                        newGroup.AllowMembersEditMembership = true;
                    }

                    if ((flags & 4) == 4)
                    {
                        newGroup.AllowRequestToJoinLeaveSpecified = true;
                        newGroup.AllowRequestToJoinLeave = true;
                    }

                    if ((flags & 8) == 8)
                    {
                        newGroup.AutoAcceptRequestToJoinLeaveSpecified = true;
                        newGroup.AutoAcceptRequestToJoinLeave = true;
                    }
                }

                if (!groups.ContainsKey(id))
                {
                    groups.Add(id, newGroup);
                }
                else
                {
                    groups[id] = newGroup;
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Returns the group ids in ascending order, as a copy.
        /// </summary>
        public int[] GetGroupIds()
        {
            return groups.Keys.ToArray();
        }

        /// <summary>
        /// Does nothing when the group id is unknown.
        /// </summary>
        public void UpdateGroupOwnerId(int id, int ownerId)
        {
            if (groups.ContainsKey(id))
            {
                groups[id].Owner = ownerId.ToString();
            }
        }

        /// <summary>
        /// Finds a group by name, ignoring case, returning the lowest-numbered match. Returns -1
        /// when no group has that name.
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
        /// Appends a member by rebuilding the group's Member array, with no duplicate check, so
        /// adding the same user twice lists it twice. An unknown group only logs a warning.
        /// </summary>
        public void AddMemberToGroup(int groupId, int userId)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddMemberToGroup";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                if (groups.ContainsKey(groupId))
                {
                    DeploymentGroup group = groups[groupId];
                    DeploymentGroupMember member = new DeploymentGroupMember();
                    member.UserId = userId.ToString();

                    List<DeploymentGroupMember> newMemberList = new List<DeploymentGroupMember>();
                    if (group.Member != null && group.Member.Length > 0)
                    {
                        newMemberList.AddRange(group.Member);
                    }

                    newMemberList.Add(member);

                    group.Member = newMemberList.ToArray();
                }
                else
                {
                    Diagnostics.Logger.Write(
                        string.Format(
                        @"{0} - Attempted to add member {1} to group {2} but group does not exist.",
                        CodeLocation,
                        userId,
                        groupId), System.Diagnostics.TraceLevel.Warning);
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        #endregion

        #region Files/Folders
        /// <summary>
        /// Creates a temporary content file through CreateFile and records an SPFile that names it
        /// in FileValue (file name only). It returns the full temporary path. Metainfo in
        /// properties is parsed through ParseMetaInfo.
        /// </summary>
        public string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId, Guid? listId,
            string version, bool ghosted, string setupPath, int? setupPathUserId, byte setupPathVersion,
            string properties, Guid parentWebId, string parentWebUrl, DateTime timeCreated, DateTime timeLastModified)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddFile";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                string tempFile = CreateFile();

                SPFile file = new SPFile();
                file.Id = id.ToString();
                file.Url = webRelativeUrl;
                file.Name = name;
                file.ParentWebId = parentWebId.ToString();
                file.ParentWebUrl = parentWebUrl;
                file.ParentId = parentId.ToString();

                if (listId != null)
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

                if (setupPathUserId != null)
                {
                    file.SetupPathUser = setupPathUserId.Value.ToString();
                }

                // The byte is cast to sbyte, so in an unchecked context a value of 200 becomes
                // -56.
                file.SetupPathVersion = (sbyte)setupPathVersion;
                // When the metainfo yields no entries, Properties is set to null rather than left
                // as an empty array.
                file.Properties = ParseMetaInfo(properties).ToArray();
                if (file.Properties.Length == 0)
                {
                    file.Properties = null;
                }

                file.FileValue = System.IO.Path.GetFileName(tempFile);

                // Adding the same id twice throws here, after the temporary file has already been
                // created.
                files.Add(id, file);

                return tempFile;
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Records a folder. Its Url joins webRelativeUrl and folderName through
        /// CombineSharePointPaths, and optional values are written only when present.
        /// </summary>
        public void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId, string properties, int? authorId, int? editorId, DateTime timeCreated, DateTime timeLastModified, string welcomePageUrl, int? listItemIntId, Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddFolder";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPFolder folder = new SPFolder();

                folder.Id = id.ToString();
                folder.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativeUrl, folderName);
                folder.Name = folderName;
                // An empty parent folder id is replaced by a newly generated GUID, so each call
                // yields a different parent id.
                folder.ParentFolderId = parentFolderId == Guid.Empty ? Guid.NewGuid().ToString() : parentFolderId .ToString();
                folder.TimeCreated = timeCreated;
                folder.TimeLastModified = timeLastModified;
                folder.TimeCreatedSpecified = folder.TimeLastModifiedSpecified = true;

                if (!string.IsNullOrEmpty(welcomePageUrl))
                {
                    folder.WelcomePageUrl = welcomePageUrl;
                }

                if (listItemIntId != null)
                {
                    folder.ListItemIntId = listItemIntId.Value;
                }
                folder.ListItemIntIdSpecified = listItemIntId != null;

                if (parentWebId != Guid.Empty)
                {
                    folder.ParentWebId = parentWebId.ToString();
                }

                if (!string.IsNullOrEmpty(parentWebUrl))
                {
                    folder.ParentWebUrl = parentWebUrl;
                }

                if (containingDocumentLibraryId != null)
                {
                    folder.ContainingDocumentLibrary = containingDocumentLibraryId.ToString();
                }

                // Author and ModifiedBy are omitted when missing or equal to ADMIN_USER_ID.
                if (authorId != null && authorId.Value != Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.SharePointConstants.ADMIN_USER_ID)
                {
                    folder.Author = authorId.Value.ToString();
                }

                if (editorId != null && editorId.Value != Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.SharePointConstants.ADMIN_USER_ID)
                {
                    folder.ModifiedBy = editorId.Value.ToString();
                }

                // Unlike AddFile, properties are parsed only when the text is non-empty, and an
                // empty parse result stays an empty array.
                if (!string.IsNullOrEmpty(properties))
                {
                    folder.Properties = ParseMetaInfo(properties).ToArray();
                }

                // SortBehavior is always "1" for folders added here.
                folder.SortBehavior = "1";

                folders.Add(id, folder);
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Parses the definition as XML and passes the first ContentType element found anywhere in
        /// it to AddContentTypeInfo. Malformed XML makes LoadXml throw. A document without a
        /// ContentType element adds nothing.
        /// </summary>
        public void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddContentType";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(contentTypeDefinition);

                System.Xml.XmlNodeList contentTypeNodes = doc.GetElementsByTagName("ContentType");

                if (contentTypeNodes.Count > 0)
                {
                    AddContentTypeInfo(contentTypeId, (System.Xml.XmlElement)contentTypeNodes[0], parentWebId, parentListId, dirName);
                }

            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Appends a view form. Duplicates are kept, and only the presence of any form decides
        /// whether CreateViewForms returns XML.
        /// </summary>
        public void AddViewForm(string id, string type)
        { 
            const string CodeLocation = "v2013.ExportPackageBuilder.AddViewForm";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                SPViewForm viewForm = new SPViewForm();

                viewForm.Id = id;
                viewForm.Type = type;
                viewForms.Add(viewForm);                
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Records a list id once. This set is separate from lookupListMap, which holds what gets
        /// written.
        /// </summary>
        public void AddLookupListMap(Guid listId)
        {
            if (!lookupLists.Contains(listId))
            {
                lookupLists.Add(listId);
            }
        }

        /// <summary>
        /// Adds a lookup list only if the id is new. The empty LookupItems array is what lets
        /// AddLookupItem append to it later.
        /// </summary>
        public void AddLookupListMapToFile(Guid id, string url, bool isIncluded)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddLookupListMapToFile";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                if (!lookupListMap.ContainsKey(id))
                {
                    SPLookupList list = new SPLookupList();
                    list.Id = id.ToString();
                    list.Url = url;
                    list.Included = isIncluded;
                    list.IncludedSpecified = true;

                    list.LookupItems = new SPLookupItem[0];
                    lookupListMap.Add(id, list);
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Appends a lookup item to an already registered list. Calls for unknown lists are
        /// ignored. Both rowId and docId must have values, since .Value on a null nullable throws
        /// InvalidOperationException.
        /// </summary>
        public void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.AddLookupItem";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                if (lookupListMap.ContainsKey(id))
                {
                    List<SPLookupItem> itemList = new List<SPLookupItem>();
                    if (lookupListMap[id].LookupItems != null)
                    {
                        foreach (SPLookupItem item in lookupListMap[id].LookupItems)
                        {
                            // An item whose row id and document id text both match an existing one
                            // is skipped, so repeated calls add it once.
                            if ((item.Id == rowId.Value.ToString()) && (item.DocId == docId.Value.ToString()))
                            {
                                return;
                            }
                        }

                        itemList.AddRange(lookupListMap[id].LookupItems);

                        SPLookupItem newItem = new SPLookupItem();
                        newItem.DocId = docId.Value.ToString();
                        newItem.Id = rowId.Value.ToString();
                        newItem.Included = isIncluded;
                        newItem.IncludedSpecified = true;
                        // When url and docLeafName are both null or empty, Url is the empty
                        // string. Otherwise the two are joined by CombineSharePointPaths.
                        if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(docLeafName))
                        {
                            newItem.Url = SharePointStaticFunctions.CombineSharePointPaths(url, docLeafName);
                        }
                        else
                        {
                            newItem.Url = string.Empty;
                        }

                        itemList.Add(newItem);

                        lookupListMap[id].LookupItems = itemList.ToArray();
                    }
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        #endregion

        #region Abstract Methods
        /// <summary>
        /// Returns a read-only snapshot of the recorded ids. Later additions do not appear in it,
        /// and the order follows the HashSet's enumeration.
        /// </summary>
        public ReadOnlyCollection<Guid> GetLookupLists()
        {
            return this.lookupLists.ToList().AsReadOnly();
        }

        /// <summary>
        /// Folds another builder's package into this one. A builder of another type is ignored
        /// without error. Manifest objects and view forms are appended as they are; requirements,
        /// users, groups, lookup lists and field templates are merged with the rules below.
        /// Collections not touched here keep only this builder's contents.
        /// </summary>
        public void MergePackage(IExportPackageBuilder otherBuilder)
        {
            const string CodeLocation = "v2013.ExportPackageBuilder.MergePackage";
            Diagnostics.Logger.MethodStart(CodeLocation);
            try
            {
                ExportPackageBuilder otherExpBuilder = otherBuilder as ExportPackageBuilder;
                if (otherExpBuilder == null)
                {
                    return;
                }

                manifestObjects.AddRange(otherExpBuilder.manifestObjects);
                // If this builder has no requirements, all of the other's are taken. Otherwise
                // each of the other's requirements is added unless one here has the same Id and
                // Data, ignoring case.
                if (requirementObjects.Count <= 0)
                {
                    requirementObjects.AddRange(otherExpBuilder.requirementObjects);
                }
                else if (otherExpBuilder.requirementObjects.Count > 0)
                {
                    foreach (SPRequirement otherReq in otherExpBuilder.requirementObjects)
                    {
                        bool matchFound = false;
                        foreach (SPRequirement req in requirementObjects)
                        {
                            if ((string.Compare(req.Id, otherReq.Id, true) == 0) && (string.Compare(req.Data, otherReq.Data, true) == 0))
                            {
                                matchFound = true;
                                break;
                            }
                        }
                        if (!matchFound)
                        {
                            requirementObjects.Add(otherReq);
                        }
                    }
                }

                // For users and groups the first entry wins: ids already present here keep their
                // current objects.
                foreach (int id in otherExpBuilder.users.Keys)
                {
                    if (!users.ContainsKey(id))
                    {
                        users.Add(id, otherExpBuilder.users[id]);
                    }
                }

                foreach (int id in otherExpBuilder.groups.Keys)
                {
                    if (!groups.ContainsKey(id))
                    {
                        groups.Add(id, otherExpBuilder.groups[id]);
                    }
                }

                viewForms.AddRange(otherExpBuilder.viewForms);

                // Lists new to this builder are taken whole. For a shared list, the other's items
                // are added unless an item here has the same DocId, Id and Url (an exact
                // comparison). When this list has no items, the other's items are taken without
                // that check.
                foreach (Guid key in otherExpBuilder.lookupListMap.Keys)
                {
                    if (!lookupListMap.ContainsKey(key))
                    {
                        lookupListMap.Add(key, otherExpBuilder.lookupListMap[key]);
                    }
                    else
                    {
                        if (otherExpBuilder.lookupListMap[key].LookupItems.Length > 0)
                        {
                            List<SPLookupItem> itemList = new List<SPLookupItem>();

                            if (lookupListMap[key].LookupItems.Length == 0)
                            {
                                itemList.AddRange(otherExpBuilder.lookupListMap[key].LookupItems);
                            }
                            else
                            {
                                itemList.AddRange(lookupListMap[key].LookupItems);
                                foreach (SPLookupItem newItem in otherExpBuilder.lookupListMap[key].LookupItems)
                                {
                                    bool match = false;
                                    foreach (SPLookupItem item in lookupListMap[key].LookupItems)
                                    {
                                        if ((newItem.DocId == item.DocId) && (newItem.Id == item.Id) && (newItem.Url == item.Url))
                                        {
                                            match = true;
                                            break;
                                        }
                                    }
                                    if (!match)
                                    {
                                        itemList.Add(newItem);
                                    }
                                }
                            }
                            if (itemList.Count > 0)
                            {
                                lookupListMap[key].LookupItems = itemList.ToArray();
                            }
                        }
                    }
                }

                // For field templates the other builder wins: its XML overwrites any entry here
                // with the same GUID.
                foreach (KeyValuePair<Guid, string> pair in otherExpBuilder.siteFieldTemplatesXml)
                {
                    if (siteFieldTemplatesXml.ContainsKey(pair.Key))
                    {
                        siteFieldTemplatesXml[pair.Key] = pair.Value;
                    }
                    else
                    {
                        siteFieldTemplatesXml.Add(pair.Key, pair.Value);
                    }
                }
            }
            finally
            {
                Diagnostics.Logger.MethodEnd(CodeLocation);
            }
        }

        /// <summary>
        /// Removes the temporary folder through the base class, which also holds the temporary
        /// files written for AddFile and the field placeholders.
        /// </summary>
        public void Cleanup()
        {
            this.DeleteTemporaryFolder();
        }
        #endregion

        /// <summary>
        /// Marks lookup lists and items as included and gives them their manifest URLs when the
        /// list, or the item's document, is part of this package. Entries not found in
        /// manifestObjects are left unchanged. Returns at once when no lookup lists were recorded.
        /// </summary>
        protected override void CleanupLookupLists()
        {
            if (lookupListMap.Count <= 0)
            {
                // no need to clean up, bail
                return;
            }

            // Indexes lists by Id and list items by DocId. Each Id must parse as a GUID, and
            // duplicates in either index make Dictionary.Add throw ArgumentException.
            Dictionary<Guid, SPGenericObjectFlyweight> lookupLists = new Dictionary<Guid, SPGenericObjectFlyweight>();
            Dictionary<string, SPGenericObjectFlyweight> lookupItems = new Dictionary<string, SPGenericObjectFlyweight>();

            foreach (SPGenericObjectFlyweight obj in manifestObjects)
            {
                if ((obj.ObjectType == SPObjectType.SPDocumentLibrary) || (obj.ObjectType == SPObjectType.SPList) || (obj.ObjectType == SPObjectType.SPPictureLibrary))
                {
                    lookupLists.Add(new Guid(obj.Id), obj);
                }
                else if (obj.ObjectType == SPObjectType.SPListItem)
                {
                    SPListItemFlyweight listItem = obj as SPListItemFlyweight;
                    lookupItems.Add(listItem.DocId, obj as SPGenericObjectFlyweight);
                }
            }

            // Only lists present in the package are updated. Their Included flag and Url come from
            // the package's own list object.
            foreach (Guid id in lookupListMap.Keys)
            {
                if (lookupLists.ContainsKey(id))
                {
                    SPLookupList list = lookupListMap[id];
                    list.Included = true;
                    list.IncludedSpecified = true;
                    list.Url = lookupLists[id].Url;

                    if (lookupItems.Count > 0)
                    {
                        foreach (SPLookupItem item in list.LookupItems)
                        {
                            // The DocId lookup here is case-sensitive (default string comparer),
                            // unlike the case-insensitive comparisons used elsewhere in this
                            // class.
                            if (lookupItems.ContainsKey(item.DocId))
                            {
                                item.Included = true;
                                item.IncludedSpecified = true;
                                item.Url = lookupItems[item.DocId].Url;
                            }
                        }
                    }
                }
            }
        }
    }
}
