/*
 * Collects the parts of a SharePoint content migration package in memory and turns each part into
 * serialized XML: export settings, requirements, root objects, system data, the user and group
 * map, view forms, the lookup list map and one or more manifest files. Callers register data
 * through the Add methods, which fill per-kind lists and dictionaries that the Create methods
 * later read and pass to the base class's Serialize. WriteManifestToFile should run before
 * CreateSystemData, because it rebuilds the manifest file list that CreateSystemData records.
 * Builders can be folded together with MergePackage before output, and CleanupLookupLists
 * reconciles lookup entries with the manifest objects.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;
    using Service.Types;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
    using SPGenericObjectCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest.SPGenericObjectCollection1;

    /// <summary>
    /// The only constructor is protected and the class is abstract, so instances come from derived
    /// classes. Collections declared protected (manifest objects, files, folders, roles, field XML
    /// maps, content types) can be filled directly by those classes. Root objects, export objects,
    /// users, groups, requirements, view forms and the lookup map are private and change only
    /// through the methods below.
    /// </summary>
    internal abstract class ExportPackageBuilder : ExportPackageBuilderBase, IExportPackageBuilder
    {
        /// <summary>
        /// Set with an `as` cast in the constructor, so it is null when the supplied
        /// IManifestObjectCache is some other implementation. WriteManifestToFile calls GetRange on
        /// it for every block, so manifest writing needs a ManifestObjectCache.
        /// </summary>
        protected ManifestObjectCache cache;
        /// <summary>
        /// Filled only by AddRootObject. CreateRootObjects turns it into the root object map,
        /// setting the serializer's Specified flags on every entry just before output.
        /// </summary>
        private List<SPRootObject> rootObjects = new List<SPRootObject>();
        protected List<SPManifestFile> manifestFiles = new List<SPManifestFile>();
        /// <summary>
        /// Filled only by AddExportObject and copied to an array by CreateExportSettings.
        /// MergePackage does not carry these over from another builder.
        /// </summary>
        private List<SPExportObject> exportObjects = new List<SPExportObject>();
        /// <summary>
        /// Keyed by user id so that CreateUserGroup writes users in ascending id order. AddUser
        /// keeps the first entry for an id and ignores later calls with the same id.
        /// </summary>
        private SortedDictionary<int, DeploymentUser> users = new SortedDictionary<int, DeploymentUser>();
        /// <summary>
        /// Keyed by group id, which also gives ascending id order in the user and group map. Unlike
        /// users, AddOrUpdateGroup replaces an existing entry with a new object, while MergePackage
        /// keeps this builder's entry when both builders hold the same id.
        /// </summary>
        private SortedDictionary<int, DeploymentGroup> groups = new SortedDictionary<int, DeploymentGroup>();
        /// <summary>
        /// Requirement entries for the requirements file. MergePackage skips an incoming entry when
        /// one with the same Id and Data, compared without case, is already present.
        /// </summary>
        private List<SPRequirement> requirementObjects = new List<SPRequirement>();
        private List<SPViewForm> viewForms = new List<SPViewForm>();
        /// <summary>
        /// Lookup list entries keyed by list id, written to the lookup list map and updated by
        /// AddLookupItem and CleanupLookupLists. It is separate from lookupLists, which only
        /// records list ids for GetLookupLists.
        /// </summary>
        private Dictionary<Guid, SPLookupList> lookupListMap = new Dictionary<Guid, SPLookupList>();
        /// <summary>
        /// Keyed by file id. AddFile uses Dictionary.Add, so registering the same id twice throws
        /// an ArgumentException.
        /// </summary>
        protected Dictionary<Guid, SPFile> files = new Dictionary<Guid, SPFile>();
        /// <summary>
        /// Keyed by folder id. AddFolder uses Dictionary.Add, so a repeated id throws an
        /// ArgumentException.
        /// </summary>
        protected Dictionary<Guid, SPFolder> folders = new Dictionary<Guid, SPFolder>();
        /// <summary>
        /// Lightweight manifest entries. SortManifestObjects empties this list while classifying
        /// and then replaces it with a new sorted list, so any reference to the old list taken
        /// earlier no longer reflects the builder's contents.
        /// </summary>
        protected List<SPGenericObjectFlyweight> manifestObjects = new List<SPGenericObjectFlyweight>();
        protected List<DeploymentRole> roles = new List<DeploymentRole>();
        protected List<DeploymentRoleAssignment> roleAssignments = new List<DeploymentRoleAssignment>();
        /// <summary>
        /// Field template XML keyed by id. MergePackage copies the other builder's entries in,
        /// overwriting values for ids already present here.
        /// </summary>
        protected Dictionary<Guid, string> siteFieldTemplatesXml = new Dictionary<Guid, string>();
        /// <summary>
        /// MergePackage does not copy this map, so list field XML stays with the builder that
        /// collected it.
        /// </summary>
        protected Dictionary<Guid, string> listFieldsXml = new Dictionary<Guid, string>();
        protected List<SPContentType> contentTypes = new List<SPContentType>();
        /// <summary>
        /// Set of list ids noted by AddLookupListMap. GetLookupLists returns a read-only copy of
        /// it.
        /// </summary>
        protected HashSet<Guid> lookupLists = new HashSet<Guid>();

        #region Constructors

        /// <summary>
        /// Passes a fixed Version value plus the target's build and database versions to the base
        /// constructor. CreateSystemData later writes the stored versions with ToString into the
        /// schema version element.
        /// </summary>
        protected ExportPackageBuilder(TargetInformation targetInformation, string temporaryFolder, DeploymentObjectType type, string siteUrl, IManifestObjectCache cache)
            : base(temporaryFolder, type, new Version(15, 0, 0, 0), targetInformation.SharePointBuildVersion, targetInformation.SharePointDataBaseVersion, siteUrl)
        {
            this.cache = cache as ManifestObjectCache;
        }

        #endregion // Constructors

        #region IExportPackageBuilder Members

        /// <summary>
        /// Builds the export settings part from fixed values and the registered export objects.
        /// Dependencies are excluded, the export method is ExportAll, and security and versions are
        /// both set to All.
        /// </summary>
        public override string CreateExportSettings()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateExportSettings";
            Logger.MethodStart(functionName);

            try
            {
                SPExportSettings exportSettings = new SPExportSettings();
                exportSettings.BaseFileName = String.Empty;
                exportSettings.ExcludeDependencies = true;
                exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                exportSettings.ExportPublicSchema = false;
                exportSettings.FileLocation = String.Empty;
                exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                exportSettings.IncludeVersions = SPIncludeVersions.All;
                exportSettings.SiteUrl = this.siteUrl;
                // The serializer writes these four value-type settings only when their Specified
                // flags are true, so without this line they would be missing from the output.
                exportSettings.IncludeSecuritySpecified = exportSettings.IncludeVersionsSpecified = exportSettings.ExportMethodSpecified = exportSettings.ExcludeDependenciesSpecified = true;
                // Takes a snapshot of the export objects at call time. Objects added through
                // AddExportObject afterwards are not in the result.
                exportSettings.ExportObjects = this.exportObjects.ToArray();

                return Serialize(exportSettings, DeploymentFileType.ExportSettings);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Wraps every collected requirement in one requirements object and serializes it. An empty
        /// list still yields a document, with an empty requirement array.
        /// </summary>
        public override string CreateRequirements()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateRequirements";
            Logger.MethodStart(functionName);

            try
            {
                SPImportRequirements requirements = new SPImportRequirements();
                requirements.Requirement = this.requirementObjects.ToArray();

                return Serialize(requirements, DeploymentFileType.Requirements);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Serializes the collected root objects. The Specified flags are forced on here rather
        /// than in AddRootObject, so Type and IsDependency, including the false value AddRootObject
        /// gives IsDependency, always appear in the output.
        /// </summary>
        public override string CreateRootObjects()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateRootObjects";
            Logger.MethodStart(functionName);

            try
            {
                SPRootObjects root = new SPRootObjects();

                foreach (SPRootObject rootObject in this.rootObjects)
                {
                    rootObject.IsDependencySpecified = true;
                    rootObject.TypeSpecified = true;
                }
                root.RootObject = this.rootObjects.ToArray();

                return Serialize(root, DeploymentFileType.RootObjectMap);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Builds the system data part that lists manifest file names and schema versions. It reads
        /// manifestFiles, which WriteManifestToFile fills, so the two must be called in that order
        /// for the real file names to appear.
        /// </summary>
        public override string CreateSystemData()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateSystemData";
            Logger.MethodStart(functionName);

            try
            {
                SPSystemData systemData = new SPSystemData();

                // Set the manifest file name
                if (this.manifestFiles.Count <= 0)
                {
                    // Reached only when no manifest file has been recorded. The placeholder name
                    // is the enum member's name followed by ".xml", and it is added to
                    // manifestFiles itself, so it stays there until WriteManifestToFile clears the
                    // list.
                    SPManifestFile manifestFile = new SPManifestFile();
                    manifestFile.Name = String.Format("{0}.xml", DeploymentFileType.Manifest);
                    this.manifestFiles.Add(manifestFile);
                }
                systemData.ManifestFiles = this.manifestFiles.ToArray();

                systemData.SchemaVersion = new SPSchemaVersion();
                // The version fields come from values stored by the base constructor. SiteVersion
                // is always written as "0", and the system object list that follows is always
                // empty.
                systemData.SchemaVersion.Version = this.sharePointVersion.ToString();
                systemData.SchemaVersion.Build = this.sharePointBuildVersion.ToString();
                systemData.SchemaVersion.DatabaseVersion = this.sharePointDataBaseVersion.ToString();
                systemData.SchemaVersion.SiteVersion = "0";

                // Set the system object array.
                systemData.SystemObjects = new SPSystemObject[0] { };

                return Serialize(systemData, DeploymentFileType.SystemData);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Copies users and groups into arrays sized from the dictionary counts. Because both
        /// dictionaries are sorted, the arrays come out in ascending id order.
        /// </summary>
        public override string CreateUserGroup()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateUserGroup";
            Logger.MethodStart(functionName);

            try
            {
                DeploymentUserGroupMap groupMap = new DeploymentUserGroupMap();
                groupMap.Users = new DeploymentUser[this.users.Count];
                // Values.CopyTo fills the pre-sized array from index 0, so the array length must
                // equal the dictionary count, as it does here.
                this.users.Values.CopyTo(groupMap.Users, 0);
                groupMap.Groups = new DeploymentGroup[this.groups.Count];
                this.groups.Values.CopyTo(groupMap.Groups, 0);

                return Serialize(groupMap, DeploymentFileType.UserGroup);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Returns null rather than an empty document when no view forms were added, so callers
        /// must treat null as "no view forms part".
        /// </summary>
        public override string CreateViewForms()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateViewForms";
            Logger.MethodStart(functionName);

            try
            {
                string serialzedViewFormsList = null;
                if (this.viewForms.Count > 0)
                {
                    SPViewFormsList viewFormsList = new SPViewFormsList();
                    viewFormsList.ViewForm = this.viewForms.ToArray<SPViewForm>();

                    // serialize
                    serialzedViewFormsList = Serialize(viewFormsList, DeploymentFileType.ViewFormsList);
                }

                return serialzedViewFormsList;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Returns null when the lookup map is empty, so callers must treat null as "no lookup list
        /// map part". Entries come out in the dictionary's enumeration order.
        /// </summary>
        public override string CreateLookupListMap()
        {
            string functionName = "v2019.ExportPackageBuilder.CreateLookupListMap";
            Logger.MethodStart(functionName);

            try
            {
                string serialzedLookupListMap = null;
                if (this.lookupListMap.Count > 0)
                {
                    SPLookupLists list = new SPLookupLists();
                    list.LookupList = this.lookupListMap.Values.ToArray();

                    // serialize
                    serialzedLookupListMap = Serialize(list, DeploymentFileType.LookupListMap);
                }

                return serialzedLookupListMap;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Records a root object for the root object map. Both ids are written in standard
        /// hyphenated GUID form, and IsDependency is always false for objects added this way.
        /// </summary>
        protected void AddRootObject(DeploymentObjectType type, Guid id, string url, Guid parentId, string webUrl)
        {
            string functionName = "v2019.ExportPackageBuilder.AddRootObject";
            Logger.MethodStart(functionName);

            try
            {
                SPRootObject rootObj = new SPRootObject();
                // The conversion matches enum members by name, so this throws when the deployment
                // object type has no member of the same name in the root object map type.
                rootObj.Type = GetRootObjectType(type);
                rootObj.Id = id.ToString();
                rootObj.ParentId = parentId.ToString();
                rootObj.WebUrl = webUrl;
                rootObj.Url = url;
                rootObj.IsDependency = false;

                this.rootObjects.Add(rootObj);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Adds one entry to the export settings part, using the object id and its type converted
        /// by name to the export settings enum.
        /// </summary>
        protected void AddExportObject(DeploymentObjectType type, Guid objectId)
        {
            string functionName = "v2019.ExportPackageBuilder.AddExportObject";
            Logger.MethodStart(functionName);

            try
            {
                SPExportObject exportObject = new SPExportObject();

                // From the KBM:
                // "The OWSFILE type does not honor this value; therefore, the 
                // value should be zero (0) for OWSFILE items and not empty in 
                // export.settings.xml to avoid deployment errors."
                //    - http://office.microsoft.com/en-us/sharepoint-server-help/save-a-site-as-a-site-template-HA102731111.aspx?CTT=1#_Toc273616256
                exportObject.Id = objectId.ToString();
                exportObject.Type = GetExportSettingsObjectType(type);
                exportObject.TypeSpecified = true;
                // Every export object gets the all-zero GUID string as its parent id; the parent
                // is never taken from the caller.
                exportObject.ParentId = Guid.Empty.ToString();

                this.exportObjects.Add(exportObject);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Converts between two enums by member name, not by numeric value. A member named Folder
        /// in the source maps to a member named Folder in the target whatever numbers the two enums
        /// give it, and a name absent from the target makes Enum.Parse throw an ArgumentException.
        /// </summary>
        protected static v2016.RootObjectMap.SPDeploymentObjectType GetRootObjectType(DeploymentObjectType type)
        {
            return (v2016.RootObjectMap.SPDeploymentObjectType)Enum.Parse(typeof(v2016.RootObjectMap.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Converts by member name to the system data enum, with the same rule: the name must exist
        /// in the target enum, or Enum.Parse throws.
        /// </summary>
        protected static v2016.SystemData.SPDeploymentObjectType GetSystemDataObjectType(DeploymentObjectType type)
        {
            return (v2016.SystemData.SPDeploymentObjectType)Enum.Parse(typeof(v2016.SystemData.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Converts by member name to the export settings enum; AddExportObject depends on every
        /// type it is given having a same-named member there.
        /// </summary>
        protected static v2016.ExportSettings.SPDeploymentObjectType GetExportSettingsObjectType(DeploymentObjectType type)
        {
            return (v2016.ExportSettings.SPDeploymentObjectType)Enum.Parse(typeof(v2016.ExportSettings.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Converts by member name to the requirements enum; AddRequirement calls this for each
        /// requirement.
        /// </summary>
        protected static SPRequirementObjectType GetRequirementsObjectType(RequirementObjectType type)
        {
            return (SPRequirementObjectType)Enum.Parse(typeof(SPRequirementObjectType), type.ToString());
        }

        /// <summary>
        /// Converts dictionary entry access by member name. Enum.Parse here is case-sensitive,
        /// unlike the value type parse in ParseMetaInfo.
        /// </summary>
        protected static SPDictionaryEntryAccess GetManifestDictionaryEntryAccess(DictionaryEntryAccess access)
        {
            return (SPDictionaryEntryAccess)Enum.Parse(typeof(SPDictionaryEntryAccess), access.ToString());
        }

        /// <summary>
        /// Converts moderation status by member name, throwing when the name has no counterpart in
        /// the manifest enum.
        /// </summary>
        protected static SPModerationStatusType GetManifestModerationStatusType(ModerationStatusType status)
        {
            return (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), status.ToString());
        }

        /// <summary>
        /// Turns a properties text into manifest dictionary entries, one per non-empty line. A null
        /// or empty input returns an empty list, never null, which lets AddFile test the resulting
        /// array's length.
        /// </summary>
        protected List<DictionaryEntry> ParseMetaInfo(string metaInfo)
        {
            string functionName = "v2019.ExportPackageBuilder.ParseMetaInfo";
            Logger.MethodStart(functionName);

            try
            {
                List<DictionaryEntry> dictionaryEntryList = new List<DictionaryEntry>();

                if (!String.IsNullOrEmpty(metaInfo))
                {
                    // Splits on the CRLF pair only, so a text using bare LF line breaks stays a
                    // single line and goes to MetaDict.Parse whole.
                    string[] keyArray = System.Text.RegularExpressions.Regex.Split(metaInfo, "\r\n");

                    foreach (string keyString in keyArray)
                    {
                        //if text line is empty or with spaces, skip it.
                        if (String.IsNullOrEmpty(keyString))
                            continue;

                        // Lines MetaDict.Parse cannot read (null result) and entries whose access
                        // is Ignore are dropped without logging, so they never reach the manifest.
                        MetaDict metaInfoKey = MetaDict.Parse(keyString);
                        if (metaInfoKey == null || metaInfoKey.Access == MetaInfoDictionaryEntryAccess.Ignore)
                            continue;

                        DictionaryEntry dictionaryEntry = new DictionaryEntry();
                        dictionaryEntry.Name = metaInfoKey.Name;
                        dictionaryEntry.Value = metaInfoKey.Value;
                        // The value type is matched by name and ignoring case; a type name with no
                        // counterpart in the manifest enum throws an ArgumentException out of this
                        // method.
                        dictionaryEntry.Type = (SPDictionaryEntryValueType)Enum.Parse(typeof(SPDictionaryEntryValueType), metaInfoKey.Type.ToString(), true);

                        // If the value isn't null or empty, it's a string, and it has \r\n in it,
                        // check to see if the data is really some XML, and if so replace the \r\n
                        // correctly so that the XML will be correct.
                        // 
                        // Many of our controls save data as:  xml.InnerXml.Replace(Environment.NewLine, "\\r\\n");
                        // So we need to correctly handle the data here.
                        if (!String.IsNullOrEmpty(metaInfoKey.Value) &&
                            dictionaryEntry.Type == SPDictionaryEntryValueType.String &&
                            metaInfoKey.Value.Contains(@"\r\n"))
                        {
                            // The literal four-character sequence backslash, r, backslash, n
                            // becomes a real newline. For example the stored text <a>\r\n</a>
                            // turns into an <a> element holding a line break, which loads as XML
                            // and replaces the value.
                            string value = metaInfoKey.Value.Replace(@"\r\n", Environment.NewLine);
                            bool isXml = true;
                            // XML validity is tested by loading the converted text; any exception
                            // counts as "not XML" and the original value is kept unchanged.
                            try
                            {
                                XmlDocument xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(value);
                            }
                            catch
                            {
                                isXml = false;
                            }
                            if (isXml)
                            {
                                dictionaryEntry.Value = value;
                                Logger.Write(String.Format("{0} - Replaced \\r\\n in a MetaInfo string value", functionName), TraceLevel.Verbose);
                            }
                            else
                            {
                                Logger.Write(String.Format("{0} - Found \\r\\n in a MetaInfo string value, but the value it is not XML.  Leaving the value as is.  Value: '{1}'", functionName, metaInfoKey.Value), TraceLevel.Info);
                            }
                        }

                        dictionaryEntry.Value2 = metaInfoKey.Value2;
                        // Only ReadWrite stays ReadWrite; every other access value that got this
                        // far, for example ReadOnly, becomes ReadOnly in the manifest.
                        dictionaryEntry.Access = (SPDictionaryEntryAccess)(metaInfoKey.Access == MetaInfoDictionaryEntryAccess.ReadWrite ? ((int)SPDictionaryEntryAccess.ReadWrite) : ((int)SPDictionaryEntryAccess.ReadOnly));

                        dictionaryEntryList.Add(dictionaryEntry);
                    }
                }

                return dictionaryEntryList;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Builds a view element from raw view data. Each optional value is set only when present,
        /// so absent inputs leave the property at its default and, for those with Specified flags,
        /// out of the serialized output.
        /// </summary>
        protected static SPView CreateView(Guid? webPartTypeId, string webPartZoneId, int? flags, byte? baseViewId,
            string webPartIdProperty, string contentTypeId, string tpView)
        {
            SPView view = new SPView();

            if (!String.IsNullOrEmpty(webPartIdProperty))
            {
                view.WebPartIdProperty = webPartIdProperty;
            }

            if (!String.IsNullOrEmpty(contentTypeId))
            {
                view.ContentTypeID = contentTypeId;
            }

            if (flags != null)
            {
                // The flags integer is read as a bit set; each boolean view property is set from
                // one bit, and its Specified flag is set to true even when the bit is clear, so
                // false values are written out.
                var viewFlags = (ViewFlags.Flag)flags.Value;

                // TRUE if the view is a Personal View (a view that has been customized by an end user); FALSE if the view is a Public View. 
                view.Personal = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.PersonalView);
                view.PersonalSpecified = true;
                // TRUE if the view can be shown on a Web page; FALSE if the view cannot be shown on a Web page. 
                view.Hidden = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HiddenView);
                view.HiddenSpecified = true;
                // TRUE if the view uses threads to group multiple overlaid forms; FALSE if the view does not use threads. 
                view.Threaded = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ThreadedView);
                view.ThreadedSpecified = true;
                // TRUE if the view has been customized to disconnect it from upgrades to the default style of the list; otherwise, FALSE. 
                view.FPModified = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FPModified);
                view.FPModifiedSpecified = true;
                // TRUE if the view is marked read-only; FALSE if the view is not marked read-only. 
                view.ReadOnly = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ReadOnlyView);
                view.ReadOnlySpecified = true;
                // TRUE if the view is a recurring rowset; otherwise, FALSE. 
                view.RecurrenceRowset = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecurrenceView);
                view.RecurrenceRowsetSpecified = true;

                // Determines whether the Moderation Type for the view is "Moderator," "Contributor," or unspecified. 
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    // The moderator bit is checked before the contributor bit, so a flags value
                    // with both bits set yields "Moderator". With neither bit set, ModerationType
                    // is an empty string rather than left unset.
                    view.ModerationType = "Moderator";
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ContributorInModeratedView))
                {
                    view.ModerationType = "Contributor";
                }
                else
                {
                    view.ModerationType = String.Empty;
                }

                // TRUE if items in the view are displayed in an explicit order; otherwise, FALSE. 
                view.OrderedView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.OrderedView);
                view.OrderedViewSpecified = true;

                // scope of view, for a document library
                view.ScopeSpecified = true;
                // Scope comes from two bits: FilesOnly alone gives FilesOnly, both bits give
                // Recursive, RecursiveView alone gives RecursiveAll.
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.FilesOnly;
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.Recursive;
                }
                else if (!ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.RecursiveAll;
                }
                else
                {
                    // With neither scope bit set, the Specified flag set above is turned back off
                    // so that no Scope is written.
                    view.ScopeSpecified = false;
                }
            }

            if (baseViewId != null)
            {
                // The base view id is written as the decimal text of the byte, for example 1
                // becomes "1".
                view.BaseViewID = baseViewId.ToString();
            }

            if (!String.IsNullOrEmpty(webPartZoneId))
            {
                view.WebPartZoneID = webPartZoneId;
            }
            if (webPartTypeId != null)
            {
                view.WebPartTypeId = webPartTypeId.ToString();
            }

            if (!String.IsNullOrEmpty(tpView))
            {
                // The stored view XML text is turned into elements by the base class and placed in
                // the view's open content.
                view.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }

            return view;
        }

        /// <summary>
        /// Builds a manifest web part entry from raw web part data. Most inputs are copied only
        /// when present; IsIncluded is always "true" and FrameState is always written from the byte
        /// value.
        /// </summary>
        protected static SPWebPart CreateWebPart(string webPartDisplayName, Guid webPartId, Guid? webPartTypeId,
            byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder,
            string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId,
            string tpView, string listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties,
            Guid? solutionId, string assembly, string tpClass, string source, int? version, int level)
        {
            SPWebPart webPart = new SPWebPart();

            // The web part id in standard GUID form becomes the element's Name.
            webPart.Name = webPartId.ToString();

            // If the webpart has a UserId it was personalized and needs
            // this UserId attribute set.
            if (userOrAuthorId != null)
            {
                webPart.UserId = userOrAuthorId.Value;
                webPart.UserIdSpecified = true;
            }
            else
            {
                // If the web part does not have a valid UserId it is "shared"
                webPart.UserIdSpecified = false;
            }

            if (!String.IsNullOrEmpty(listId))
            {
                webPart.ListId = listId;
                // The root folder URL is copied whenever a list id is present, even if the URL
                // itself is null or empty.
                webPart.ListRootFolderUrl = listRootFolderUrl;
            }

            if (!String.IsNullOrEmpty(assembly))
            {
                webPart.Assembly = assembly;
            }

            if (!String.IsNullOrEmpty(tpClass))
            {
                webPart.Class = tpClass;
            }

            if (solutionId != null)
            {
                webPart.SolutionId = solutionId.ToString();
            }

            if (!String.IsNullOrEmpty(webPartIdProperty))
            {
                webPart.WebPartIdProperty = webPartIdProperty;
            }

            if (!String.IsNullOrEmpty(source))
            {
                webPart.Source = source;
            }

            if (version != null)
            {
                webPart.Version = version.ToString();
            }

            if (!String.IsNullOrEmpty(allUsersProperties))
            {
                webPart.AllUsersProperties = allUsersProperties;
            }

            if (!String.IsNullOrEmpty(perUserProperties))
            {
                webPart.PerUserProperties = perUserProperties;
            }

            if (!String.IsNullOrEmpty(contentTypeId))
            {
                webPart.ContentTypeId = contentTypeId;
            }

            if (webPartType != null)
            {
                webPart.Type = webPartType.ToString();
            }

            // Level 1 becomes "major"; every other value, including 2 and 255, becomes "minor". So
            // a level of 3 is written as "minor".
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

            // A flags value of zero is treated like null: none of the flag-derived properties or
            // the raw Flags text are set, so they are left out.
            if (flags != null && flags != 0)
            {
                // The raw flag value is kept as decimal text alongside the individual properties
                // decoded from the same bits below.
                webPart.Flags = flags.ToString();

                var viewFlags = (ViewFlags.Flag)flags.Value;

                // TRUE if the view is a Personal View (a view that has been customized by an end user); FALSE if the view is a Public View. 
                webPart.Personal = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.PersonalView);
                webPart.PersonalSpecified = true;
                // TRUE if the view can be shown on a Web page; FALSE if the view cannot be shown on a Web page. 
                webPart.Hidden = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HiddenView);
                webPart.HiddenSpecified = true;
                // TRUE if the view uses threads to group multiple overlaid forms; FALSE if the view does not use threads. 
                webPart.Threaded = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ThreadedView);
                webPart.ThreadedSpecified = true;
                // TRUE if the view has been customized to disconnect it from upgrades to the default style of the list; otherwise, FALSE. 
                webPart.FPModified = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FPModified);
                webPart.FPModifiedSpecified = true;
                // TRUE if the view is marked read-only; FALSE if the view is not marked read-only. 
                webPart.ReadOnly = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ReadOnlyView);
                webPart.ReadOnlySpecified = true;
                // TRUE if the view is a recurring rowset; otherwise, FALSE. 
                webPart.RecurrenceRowset = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecurrenceView);
                webPart.RecurrenceRowsetSpecified = true;

                // Determines whether the Moderation Type for the view is "Moderator," "Contributor," or unspecified. 
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    // As in CreateView, the moderator bit wins when both moderation bits are set.
                    webPart.ModerationType = "Moderator";
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ContributorInModeratedView))
                {
                    webPart.ModerationType = "Contributor";
                }
                else
                {
                    webPart.ModerationType = String.Empty;
                }

                // TRUE if items in the view are displayed in an explicit order; otherwise, FALSE. 
                webPart.OrderedView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.OrderedView);
                webPart.OrderedViewSpecified = true;

                // scope of view, for a document library
                if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    // Scope is decoded by the same two-bit rule as in CreateView, but here it is a
                    // string and, when neither bit is set, it is simply left unassigned.
                    webPart.Scope = "FilesOnly";
                }
                else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    webPart.Scope = "Recursive";
                }
                else if (!ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.RecursiveView))
                {
                    webPart.Scope = "RecursiveAll";
                }
            }

            // Only null is excluded here, so an empty display name is still written.
            if (webPartDisplayName != null)
            {
                webPart.DisplayName = webPartDisplayName;
            }

            if (baseViewId != null)
            {
                webPart.BaseViewID = baseViewId.ToString();
            }

            if (!String.IsNullOrEmpty(webPartZoneId))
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

            // Every web part built here is marked as included, whatever the inputs.
            webPart.IsIncluded = "true";
            webPart.FrameState = webPartFrameState.ToString();

            if (!String.IsNullOrEmpty(tpView))
            {
                webPart.Any = GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }

            return webPart;
        }

        /// <summary>
        /// Reorders manifestObjects in place for writing. WebStructure objects come first; then
        /// objects whose parent web is not among the collected objects, grouped by kind and URL;
        /// then each remaining web followed by the objects whose ParentWebId names it; then
        /// leftovers; features always come last. The work is done in two passes over the list.
        /// </summary>
        protected void SortManifestObjects()
        {
            string functionName = "v2019.ExportPackageBuilder.SortManifestObjects";
            Logger.MethodStart(functionName);

            try
            {
                // Holds the final order. Objects with an unexpected type are appended here
                // straight away during classification, so they land ahead of the later AddRange
                // blocks.
                List<SPGenericObjectFlyweight> sortedManifestObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webStructures = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> webs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> folders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> files = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> fieldTemplates = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> contentTypes = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> libs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> otherFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> otherFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> listItems = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> roles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> roleAssignments = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> other = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> features = new List<SPGenericObjectFlyweight>();

                // separate objects that are WebStructures or do not have a parent specified (ie. Site, and FieldTemplate)
                for (int n = 0; n < manifestObjects.Count; ++n)
                {
                    // Each matched object is removed from manifestObjects and the index stepped
                    // back, so the loop does not skip the element that slides into the freed slot.
                    SPGenericObjectFlyweight sgo = manifestObjects[n];
                    if (sgo.ObjectType == SPObjectType.WebStructure)
                    {
                        // WebStructure objects should always be the first object.
                        sortedManifestObjects.Add(sgo);
                        manifestObjects.Remove(sgo);
                        n--;
                        continue;
                    }
                    else if (sgo.ObjectType == SPObjectType.SPWeb &&
                        String.Compare(sgo.ParentWebId, sgo.Id, true) == 0)
                    {
                        // If this is the site (ParentWebId == Id), we can do nothing here, it
                        // will be added later.  It will come before SPWeb objects since things
                        // are sorted by URL.
                        continue;
                    }
                    else if (sgo.ObjectType == SPObjectType.SPFeature)
                    {
                        // Features should always be added at the end.
                        features.Add(sgo);
                        manifestObjects.Remove(sgo);
                        n--;
                        continue;
                    }
                    else
                    {
                        // The parent search runs over manifestObjects as it currently stands.
                        // Objects already moved out (WebStructure, feature or parentless ones) no
                        // longer count as parents, so the outcome depends on the order of the
                        // input list.
                        bool hasParent = false;
                        // Ids are compared with == here but ParentWebId with a case-insensitive
                        // compare, so an object is skipped only when its Id text matches exactly.
                        foreach (SPGenericObjectFlyweight sgo2 in manifestObjects)
                        {
                            //skip the object itself
                            if (sgo.Id == sgo2.Id)
                                continue;

                            //search for an object with matching ID to be it's parent.
                            if (String.Compare(sgo.ParentWebId, sgo2.Id, true) == 0)
                            {
                                hasParent = true;
                                break;
                            }
                        }
                        // No remaining object has an Id equal to this object's ParentWebId, so it
                        // is treated as parentless and handled in the first group.
                        if (!hasParent)
                        {
                            webs.Add(sgo);
                            manifestObjects.Remove(sgo);
                            n--;
                        }
                    }
                }

                // separate items into web children(lists but not their children)...
                for (int x = 0; x < webs.Count; x++)
                {
                    // Lists and list items are split out of the parentless set first, because the
                    // folder and file checks below need both of them.
                    SPGenericObjectFlyweight sgoWeb = webs[x];
                    if (sgoWeb.ObjectType == SPObjectType.SPDocumentLibrary || sgoWeb.ObjectType == SPObjectType.SPList || sgoWeb.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        libs.Add(sgoWeb);
                        // Removing and stepping the index back keeps the loop from skipping the
                        // next element.
                        webs.Remove(sgoWeb);
                        x--;
                    }
                    //  ...and list items.
                    else if (sgoWeb.ObjectType == SPObjectType.SPListItem)
                    {
                        listItems.Add(sgoWeb);
                        webs.Remove(sgoWeb);
                        x--;
                    }
                }

                // place all of the other web children into their proper objects
                while (webs.Count > 0)
                {
                    // Always takes the first element and removes it at the end of the iteration,
                    // so the loop ends once every parentless object has been classified.
                    SPGenericObjectFlyweight sgoWeb = webs[0];
                    switch (sgoWeb.ObjectType)
                    {
                        case SPObjectType.SPWeb:
                            webStructures.Add(sgoWeb);
                            break;
                        case SPObjectType.SPFolder:
                            // A folder goes to otherFolders when its containing library is among
                            // the parentless lists and some parentless list item has a DocId equal
                            // to the folder's Id. The item search is not limited to that library's
                            // items.
                            SPFolderFlyweight fo = sgoWeb as SPFolderFlyweight;
                            bool foundFolderMatch = false;
                            foreach (SPGenericObjectFlyweight sgo in libs)
                            {
                                // Library ids and ContainingDocumentLibrary are compared ignoring
                                // case, since GUID text may differ in letter case.
                                if (String.Compare(sgo.Id, fo.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight lifo in listItems)
                                    {
                                        SPListItemFlyweight li = lifo as SPListItemFlyweight;
                                        if (String.Compare(li.DocId, sgoWeb.Id, true) == 0)
                                        {
                                            foundFolderMatch = true;
                                            break;
                                        }
                                    }
                                }
                                if (foundFolderMatch)
                                {
                                    break;
                                }
                            }
                            if (!foundFolderMatch)
                            {
                                // Folders without such a list item are grouped with the webs and
                                // later sorted by URL together with them.
                                folders.Add(sgoWeb);
                            }
                            else
                            {
                                otherFolders.Add(sgoWeb);
                            }
                            break;
                        case SPObjectType.SPFile:
                            {
                                // Files follow the folder rule, using ListId instead of
                                // ContainingDocumentLibrary: a matching list and a list item with
                                // the file's Id as DocId send the file to otherFiles.
                                SPFileFlyweight fi = sgoWeb as SPFileFlyweight;
                                bool foundFileMatch = false;
                                foreach (SPGenericObjectFlyweight sgo in libs)
                                {
                                    if (String.Compare(sgo.Id, fi.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight lifo in listItems)
                                        {
                                            SPListItemFlyweight li = lifo as SPListItemFlyweight;
                                            if (String.Compare(li.DocId, sgoWeb.Id, true) == 0)
                                            {
                                                foundFileMatch = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundFileMatch)
                                    {
                                        break;
                                    }
                                }
                                if (!foundFileMatch)
                                {
                                    files.Add(sgoWeb);
                                }
                                else
                                {
                                    otherFiles.Add(sgoWeb);
                                }
                            }
                            break;
                        case SPObjectType.DeploymentRoles:
                            roles.Add(sgoWeb);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignments.Add(sgoWeb);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplates.Add(sgoWeb);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypes.Add(sgoWeb);
                            break;
                        default:
                            // Unexpected types are logged as warnings but still kept, appended
                            // directly to the sorted output.
                            Logger.Write(String.Format("{0} - Unexpected element type in parentless object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", functionName, sgoWeb.ObjectType, sgoWeb.Offset, sgoWeb.Id, sgoWeb.Url), TraceLevel.Warning);
                            sortedManifestObjects.Add(sgoWeb);
                            break;
                    }
                    // Remove drops the first element equal to this one, which for the head element
                    // taken above is that same entry.
                    webs.Remove(sgoWeb);
                }

                // sort the typed objects by URL
                webStructures.AddRange(folders);
                // Parentless folders are merged into the web list before sorting, so they
                // interleave with webs by URL.
                webStructures.Sort(CompareGenericObjectUrl);
                files.Sort(CompareGenericObjectUrl);
                fieldTemplates.Sort(CompareGenericObjectUrl);
                contentTypes.Sort(CompareGenericObjectUrl);
                libs.Sort(CompareGenericObjectUrl);
                otherFolders.Sort(CompareGenericObjectUrl);
                otherFiles.Sort(CompareGenericObjectUrl);
                listItems.Sort(CompareGenericObjectUrl);

                // Add the manifest objects in the order that they are supposed to appear
                sortedManifestObjects.AddRange(webStructures);
                // Lists are placed before folders and files that belong to a list, and list items
                // follow those.
                sortedManifestObjects.AddRange(files);
                sortedManifestObjects.AddRange(fieldTemplates);
                sortedManifestObjects.AddRange(contentTypes);
                sortedManifestObjects.AddRange(libs);
                sortedManifestObjects.AddRange(otherFolders);
                sortedManifestObjects.AddRange(otherFiles);
                sortedManifestObjects.AddRange(listItems);
                sortedManifestObjects.AddRange(roles);
                sortedManifestObjects.AddRange(roleAssignments);

                // grab all the web structures
                webStructures.Clear();
                // The group lists are emptied so the second pass can reuse them for objects that
                // do have a parent.
                folders.Clear();
                files.Clear();
                fieldTemplates.Clear();
                contentTypes.Clear();
                libs.Clear();
                otherFolders.Clear();
                otherFiles.Clear();
                listItems.Clear();
                roles.Clear();
                roleAssignments.Clear();
                // Second pass: the remaining webs, lists and list items are pulled out first so
                // the folder and file checks below can look them up.
                for (int n = 0; n < manifestObjects.Count; ++n)
                {
                    SPGenericObjectFlyweight sgo = manifestObjects[n];
                    // This includes the site itself, which the first pass left in place when its
                    // ParentWebId equals its own Id.
                    if (sgo.ObjectType == SPObjectType.SPWeb)
                    {
                        webStructures.Add(sgo);
                        manifestObjects.Remove(sgo);
                        n--;
                        continue;
                    }
                    else if (sgo.ObjectType == SPObjectType.SPDocumentLibrary || sgo.ObjectType == SPObjectType.SPList || sgo.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        libs.Add(sgo);
                        manifestObjects.Remove(sgo);
                        n--;
                    }
                    else if (sgo.ObjectType == SPObjectType.SPListItem)
                    {
                        listItems.Add(sgo);
                        manifestObjects.Remove(sgo);
                        n--;
                    }
                }

                // Classifies everything else left in manifestObjects, removing each head element
                // until the list is empty.
                while (manifestObjects.Count > 0)
                {
                    SPGenericObjectFlyweight sgo = manifestObjects[0];
                    switch (sgo.ObjectType)
                    {
                        case SPObjectType.SPFolder:
                            SPFolderFlyweight fo = sgo as SPFolderFlyweight;
                            bool foundFolderMatch = false;
                            foreach (SPGenericObjectFlyweight sgo2 in libs)
                            {
                                // Same folder rule as in the first pass, now checked against the
                                // lists and list items that have parents.
                                if (String.Compare(sgo2.Id, fo.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight lifo in listItems)
                                    {
                                        SPListItemFlyweight li = lifo as SPListItemFlyweight;
                                        if (String.Compare(li.DocId, sgo.Id, true) == 0)
                                        {
                                            foundFolderMatch = true;
                                            break;
                                        }
                                    }
                                }
                                if (foundFolderMatch)
                                {
                                    break;
                                }
                            }
                            if (!foundFolderMatch)
                            {
                                folders.Add(sgo);
                            }
                            else
                            {
                                otherFolders.Add(sgo);
                            }
                            break;
                        case SPObjectType.SPFile:
                            {
                                SPFileFlyweight fi = sgo as SPFileFlyweight;
                                bool foundFileMatch = false;
                                foreach (SPGenericObjectFlyweight sgo2 in libs)
                                {
                                    if (String.Compare(sgo2.Id, fi.ListId, true) == 0)
                                    {
                                        foreach (SPGenericObjectFlyweight lifo in listItems)
                                        {
                                            SPListItemFlyweight li = lifo as SPListItemFlyweight;
                                            if (String.Compare(li.DocId, sgo.Id, true) == 0)
                                            {
                                                foundFileMatch = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (foundFileMatch)
                                    {
                                        break;
                                    }
                                }
                                if (!foundFileMatch)
                                {
                                    files.Add(sgo);
                                }
                                else
                                {
                                    otherFiles.Add(sgo);
                                }
                            }
                            break;
                        case SPObjectType.DeploymentRoles:
                            roles.Add(sgo);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            roleAssignments.Add(sgo);
                            break;
                        // DeploymentWebStructure objects go to the other group, which is attached
                        // to its web after role assignments.
                        case SPObjectType.DeploymentWebStructure:
                            other.Add(sgo);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplates.Add(sgo);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypes.Add(sgo);
                            break;
                        default:
                            // Unexpected types are logged and appended straight to the output,
                            // ahead of the web-grouped objects.
                            Logger.Write(String.Format("{0} - Unexpected element type in object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", functionName, sgo.ObjectType, sgo.Offset, sgo.Id, sgo.Url), TraceLevel.Warning);
                            sortedManifestObjects.Add(sgo);
                            break;
                    }
                    manifestObjects.Remove(sgo);
                }

                // sort the lists by url
                webStructures.Sort(CompareGenericObjectUrl);
                // Each group is sorted by URL so that, within one web, children of the same kind
                // come out in URL order.
                folders.Sort(CompareGenericObjectUrl);
                files.Sort(CompareGenericObjectUrl);
                fieldTemplates.Sort(CompareGenericObjectUrl);
                contentTypes.Sort(CompareGenericObjectUrl);
                libs.Sort(CompareGenericObjectUrl);
                otherFolders.Sort(CompareGenericObjectUrl);
                otherFiles.Sort(CompareGenericObjectUrl);
                listItems.Sort(CompareGenericObjectUrl);

                // arrange the web objects as follows:
                //      web
                //          folder objects associated to the web
                //          file objects associated to the web
                //          field template objects associated to the web
                //          content type objects associated to the web
                //          list objects associated to the web
                //          folder objects associated to a list
                //          file objects associated to a list
                //          listitem objects associated to the list
                foreach (SPGenericObjectFlyweight fo in webStructures)
                {
                    // Children are matched to a web by ParentWebId ignoring case; each matched
                    // child is removed from its group so it is written only once.
                    sortedManifestObjects.Add(fo);
                    for (int i = 0; i < folders.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = folders[i];
                        // Because webStructures is sorted by URL, a web's children are written
                        // right after that web and before the next web in URL order.
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            folders.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < files.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = files[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            files.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < fieldTemplates.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = fieldTemplates[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            fieldTemplates.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < contentTypes.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = contentTypes[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            contentTypes.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < libs.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = libs[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            libs.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < otherFolders.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = otherFolders[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            otherFolders.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < otherFiles.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = otherFiles[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            otherFiles.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < listItems.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = listItems[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            listItems.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < roles.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = roles[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            roles.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < roleAssignments.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = roleAssignments[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            roleAssignments.Remove(sgo);
                            i--;
                        }
                    }
                    for (int i = 0; i < other.Count; i++)
                    {
                        SPGenericObjectFlyweight sgo = other[i];
                        if (String.Compare(sgo.ParentWebId, fo.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(sgo);
                            other.Remove(sgo);
                            i--;
                        }
                    }
                }

                // Objects whose ParentWebId matched none of the webs are appended here, kind by
                // kind, still in URL order.
                sortedManifestObjects.AddRange(folders);
                sortedManifestObjects.AddRange(files);
                sortedManifestObjects.AddRange(fieldTemplates);
                sortedManifestObjects.AddRange(contentTypes);
                sortedManifestObjects.AddRange(libs);
                sortedManifestObjects.AddRange(otherFolders);
                sortedManifestObjects.AddRange(otherFiles);
                sortedManifestObjects.AddRange(listItems);
                sortedManifestObjects.AddRange(roles);
                sortedManifestObjects.AddRange(roleAssignments);
                sortedManifestObjects.AddRange(other);
                // Features, set aside in the first pass, always end the list.
                sortedManifestObjects.AddRange(features);

                // The field now refers to the new list; the original list was emptied during
                // classification.
                manifestObjects = sortedManifestObjects;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Culture-sensitive, case-sensitive comparison of the URL texts; String.Compare orders a
        /// null URL before any string.
        /// </summary>
        private static int CompareGenericObjectUrl(SPGenericObjectFlyweight item1, SPGenericObjectFlyweight item2)
        {
            return (String.Compare(item1.Url, item2.Url));
        }

        /// <summary>
        /// Converts one ContentType element into a manifest content type and adds it to
        /// contentTypes. A null element adds nothing. Missing attributes read as empty strings
        /// through GetAttribute, and each optional attribute decides its Specified flag.
        /// </summary>
        private void AddContentTypeInfo(string contentTypeId, XmlElement contentTypeNode, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            string functionName = "v2019.ExportPackageBuilder.SetContentTypeInfo";
            Logger.MethodStart(functionName);

            try
            {
                if (contentTypeNode != null)
                {
                    SPContentType contentTypeObjV2 = new SPContentType();
                    contentTypeObjV2.ID = contentTypeId;

                    // A null parent web or list id leaves the property null so it is not written.
                    contentTypeObjV2.ParentWebId = parentWebId.HasValue ? parentWebId.Value.ToString() : null;
                    contentTypeObjV2.ListId = parentListId.HasValue ? parentListId.Value.ToString() : null;
                    // The directory name passed in becomes the content type's Scope.
                    contentTypeObjV2.Scope = dirName;

                    // Set the Name
                    contentTypeObjV2.Name = contentTypeNode.GetAttribute("Name");

                    // Set the Group and check for a value to skip writing empty nodes
                    string group = contentTypeNode.GetAttribute("Group");
                    if (!String.IsNullOrEmpty(group))
                    {
                        contentTypeObjV2.Group = group;
                    }

                    // Set the Description
                    contentTypeObjV2.Description = contentTypeNode.GetAttribute("Description");

                    // Set the NextChildByte
                    string val = contentTypeNode.GetAttribute("NextChildByte");
                    // NextChildByte is parsed as a 16-bit integer; non-numeric text or a value
                    // outside the Int16 range throws out of this method.
                    if (val.Length > 0)
                    {
                        short val2 = Int16.Parse(val);
                        contentTypeObjV2.NextChildByte = val2;
                        contentTypeObjV2.NextChildByteSpecified = true;
                    }
                    else
                    {
                        contentTypeObjV2.NextChildByteSpecified = false;
                    }

                    // Set the Hidden value
                    val = contentTypeNode.GetAttribute("Hidden");
                    if (val.Length > 0)
                    {
                        // Hidden goes through GetBoolean with false as the fallback, whereas
                        // ReadOnly and PushDownChanges use bool.Parse, which accepts only "true"
                        // or "false" in any case and throws on anything else.
                        bool valTF = GetBoolean(val, false);
                        contentTypeObjV2.Hidden = (valTF ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                        contentTypeObjV2.HiddenSpecified = true;
                    }
                    else
                    {
                        contentTypeObjV2.Hidden = TRUEFALSE.FALSE;
                        contentTypeObjV2.HiddenSpecified = false;
                    }

                    // Set the ReadOnly and translate to the enum
                    val = contentTypeNode.GetAttribute("ReadOnly");
                    if (val.Length > 0)
                    {
                        bool val2 = bool.Parse(val);

                        contentTypeObjV2.ReadOnly = val2 ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                        contentTypeObjV2.ReadOnlySpecified = true;
                    }
                    else
                    {
                        contentTypeObjV2.ReadOnly = TRUEFALSE.FALSE;
                        contentTypeObjV2.ReadOnlySpecified = false;
                    }

                    // Set the PushDownChanges value
                    val = contentTypeNode.GetAttribute("PushDownChanges");
                    if (val.Length > 0)
                    {
                        // Boolean.Parse throws on any text other than "true" or "false", ignoring
                        // case.
                        contentTypeObjV2.PushDownChanges = Boolean.Parse(val);
                        contentTypeObjV2.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        contentTypeObjV2.PushDownChanges = false;
                        contentTypeObjV2.PushDownChangesSpecified = false;
                    }

                    // write required node for SPContentType
                    contentTypeObjV2.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // RequireClientRenderingOnNew is always written; a missing attribute becomes
                    // "TRUE".
                    if (contentTypeObjV2.RequireClientRenderingOnNew.Length <= 0)
                    {
                        //the default value
                        contentTypeObjV2.RequireClientRenderingOnNew = "TRUE";
                    }

                    // Set the Sealed, Version, and NewDocumentControl
                    XmlDocument doc = new XmlDocument();

                    // Version, NewDocumentControl and Sealed are always passed through, even when
                    // empty; FeatureId adds a fourth slot only when present.
                    int specialAttributeCount = 3;
                    string feature = contentTypeNode.GetAttribute("FeatureId");
                    if (!string.IsNullOrEmpty(feature))
                    {
                        specialAttributeCount = 4;
                    }

                    XmlAttribute[] extraAttributes = new XmlAttribute[specialAttributeCount];
                    // These attributes come from a new throwaway document and are written as extra
                    // attributes of the content type element.
                    extraAttributes[0] = doc.CreateAttribute("Version");
                    extraAttributes[0].Value = contentTypeNode.GetAttribute("Version");

                    extraAttributes[1] = doc.CreateAttribute("NewDocumentControl");
                    extraAttributes[1].Value = contentTypeNode.GetAttribute("NewDocumentControl");

                    extraAttributes[2] = doc.CreateAttribute("Sealed");
                    extraAttributes[2].Value = contentTypeNode.GetAttribute("Sealed");

                    if (!string.IsNullOrEmpty(feature))
                    {
                        extraAttributes[3] = doc.CreateAttribute("FeatureId");
                        // FeatureId is wrapped in braces when it does not already start with one,
                        // so "abc" becomes "{abc}" and "{abc}" stays as is.
                        if (!feature.StartsWith("{"))
                        {
                            extraAttributes[3].Value = "{" + feature + "}";
                        }
                        else
                        {
                            extraAttributes[3].Value = feature;
                        }
                    }

                    // The attribute array has no null slots, since its size matches the number of
                    // attributes filled above.
                    contentTypeObjV2.AnyAttr = extraAttributes;

                    // Look at all the element children of the repeater and get those elements
                    XmlNodeList contentTypeChildNodes = contentTypeNode.ChildNodes;
                    // The array is sized from all child nodes, and each child is cast to
                    // XmlElement, so every child of the ContentType element must be an element.
                    contentTypeObjV2.Any = new XmlElement[contentTypeChildNodes.Count];

                    // Get the elements of the list and copy them to the listObj's array
                    int j = 0;
                    foreach (XmlElement contentTypeChild in contentTypeChildNodes)
                        contentTypeObjV2.Any[j++] = contentTypeChild;

                    // Content types are only collected here; this class does not write
                    // contentTypes itself.
                    this.contentTypes.Add(contentTypeObjV2);
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Sorts the manifest objects, writes them in blocks to numbered manifest files, and
        /// records each file's name in manifestFiles. While writing, placeholder text in the
        /// serialized XML is replaced with field XML held in temporary files. Any exception is
        /// logged and rethrown.
        /// </summary>
        public override void WriteManifestToFile()
        {
            string functionName = "v2019.ExportPackageBuilder.WriteManifestToFile";
            Logger.MethodStart(functionName);

            try
            {
                // Clearing first means repeated calls do not accumulate names, and it also drops
                // any placeholder CreateSystemData may have added earlier.
                this.manifestFiles.Clear();
                // Sorting must happen before the blocks are cut, since the block boundaries follow
                // the sorted order.
                this.SortManifestObjects();

                // The replacement text produced for Guid.Empty is searched for as a marker; the
                // GuidStringLength characters after each marker are then read as the id of the
                // real placeholder.
                string ftMarker = GetFieldTemplateTextToReplace(Guid.Empty);
                string lfMarker = GetListFieldTextToReplace(Guid.Empty);

                int currentFile = 0;
                int j = 0;
                while (j < manifestObjects.Count)
                {
                    // Each block holds the per-file limit or whatever remains. If the limit were
                    // 1000, 2500 objects would give blocks of 1000, 1000 and 500 in three files.
                    int intendedBlockSize = (manifestObjects.Count - j) < SharePointStaticFunctions.ManifestObjectsPerFile ? (manifestObjects.Count - j) : SharePointStaticFunctions.ManifestObjectsPerFile;
                    // The file index increases by one per block, so each block gets its own
                    // numbered manifest path.
                    string tempExportManifestFile = GetFilePath(DeploymentFileType.Manifest, currentFile);
                    currentFile++;

                    using (StreamWriter outfile = File.CreateText(tempExportManifestFile))
                    {
                        SPGenericObjectCollection1 syntheticRoot = new SPGenericObjectCollection1();
                        // Only objects from j up to j plus the block size are serialized into this
                        // file.
                        syntheticRoot.SPObject = cache.GetRange(manifestObjects, j, intendedBlockSize);

                        string manifestXml = Serialize(syntheticRoot, DeploymentFileType.Manifest);
                        int firstFieldTemplateTextIndex = manifestXml.IndexOf(ftMarker);
                        int firstListFieldTextIndex = manifestXml.IndexOf(lfMarker);

                        // Runs until neither marker kind is left in the remaining text, writing
                        // the XML piece by piece instead of as one string.
                        while (firstFieldTemplateTextIndex >= 0 || firstListFieldTextIndex >= 0)
                        {
                            string id = String.Empty;
                            string templateTextToReplace = string.Empty;
                            int xmlTextToReplaceIndex = 0;
                            // Whichever marker comes earlier in the text is handled first, so the
                            // output keeps the original order of both kinds of placeholder.
                            if (firstFieldTemplateTextIndex >= 0 &&
                                (firstListFieldTextIndex < 0 || firstFieldTemplateTextIndex < firstListFieldTextIndex))
                            {
                                // Get the guid of the field template.
                                id = manifestXml.Substring(firstFieldTemplateTextIndex + ftMarker.Length, GuidStringLength);
                                // Everything before this index is written as the head; the full
                                // replacement text for the parsed id is then cut off the front.
                                xmlTextToReplaceIndex = firstFieldTemplateTextIndex;
                                try
                                {
                                    // new Guid throws on text that is not a valid GUID; that
                                    // failure is logged and rethrown, ending the whole write.
                                    templateTextToReplace = GetFieldTemplateTextToReplace(new Guid(id));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(String.Format("{0} - Exception parsing GUID from {1}: {2}", functionName, id, ex), true);
                                    throw;
                                }
                            }
                            else // firstFieldTemplateTextIndex < 0 || firstListFieldTextIndex < firstFieldTemplateTextIndex
                            {
                                // Get the guid of the field template.
                                id = manifestXml.Substring(firstListFieldTextIndex + lfMarker.Length, GuidStringLength);
                                xmlTextToReplaceIndex = firstListFieldTextIndex;
                                try
                                {
                                    templateTextToReplace = GetListFieldTextToReplace(new Guid(id));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(String.Format("{0} - Exception parsing GUID from {1}: {2}", functionName, id, ex), true);
                                    throw;
                                }
                            }

                            // Write everything up to the string that will be replaced with the field template xml.
                            string head = manifestXml.Substring(0, xmlTextToReplaceIndex);
                            // If the expected characters to wrap XML documents are present, removing the first 3 chars and the last 2.
                            head = CleanXml(head);
                            // The head is cleaned on its own, so each written piece passes through
                            // CleanXml separately.
                            outfile.Write(head);

                            // Trim off the chars to be replaced in the string.
                            manifestXml = manifestXml.Substring(xmlTextToReplaceIndex + templateTextToReplace.Length);

                            // Read the temp export file and add it before you add the rest of the manifest.xml file.
                            string tempExportFile = GetTempExportFilePath(id);
                            // The full replacement text for this id has already been cut from the
                            // XML; a missing temporary file only logs, so nothing is inserted in
                            // its place and writing carries on.
                            if (!TempExportFileExists(tempExportFile))
                            {
                                Logger.Write(string.Format("{0} - Expected temporary file does not exist: {1}", functionName, tempExportFile));
                                // Even though the file does not exist, continue here.  We still want to close
                                // off nodes, and write the rest of the manifest file...
                            }
                            else
                            {
                                // Read and truncate the xml 
                                string ftxml = File.ReadAllText(tempExportFile);
                                // If the expected characters to wrap XML documents are present, removing the first 3 chars and the last 2.
                                ftxml = CleanXml(ftxml);
                                // Write the field template XML inline
                                outfile.Write(ftxml);

                                // Delete this temp file since we don't need it anymore.
                                File.Delete(tempExportFile);
                            }

                            // Find the next marker
                            if (firstFieldTemplateTextIndex >= 0)
                            {
                                // A marker kind is searched again only if it was found before;
                                // once one returns -1 it is no longer searched, because the
                                // remaining text is only a tail of what was already searched.
                                firstFieldTemplateTextIndex = manifestXml.IndexOf(ftMarker);
                            }
                            if (firstListFieldTextIndex >= 0)
                            {
                                firstListFieldTextIndex = manifestXml.IndexOf(lfMarker);
                            }
                        }

                        // Write the remainder of the xml
                        manifestXml = CleanXml(manifestXml);
                        // The tail after the last placeholder is cleaned and written, closing the
                        // file's XML.
                        outfile.Write(manifestXml);
                    }

                    SPManifestFile manifestFile = new SPManifestFile();
                    // Only the file name, not the full path, is recorded for the system data part.
                    manifestFile.Name = Path.GetFileName(tempExportManifestFile);
                    this.manifestFiles.Add(manifestFile);

                    // The block start moves by the block size just written, ending the loop after
                    // the last partial block.
                    j += intendedBlockSize;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the full exception and rethrown; files written before
                // the failure stay on disk.
                Logger.Fail(String.Format("{0} - Exception: {1}", functionName, ex), true);
                throw;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Adds a role definition; numeric values are stored as decimal text. No duplicate check is
        /// made, so adding the same role id twice gives two entries.
        /// </summary>
        public void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType,
            int roleOrder)
        {
            string functionName = "v2019.ExportPackageBuilder.AddRole";
            Logger.MethodStart(functionName);

            try
            {
                DeploymentRole deploymentRoleObj = new DeploymentRole();
                deploymentRoleObj.RoleId = roleId.ToString();
                deploymentRoleObj.Title = title;
                deploymentRoleObj.Description = description;
                deploymentRoleObj.PermMask = permMask.ToString();
                deploymentRoleObj.Hidden = hidden;
                deploymentRoleObj.Type = roleType.ToString();
                deploymentRoleObj.RoleOrder = roleOrder.ToString();

                this.roles.Add(deploymentRoleObj);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Builds one role assignment record for an object, pairing role ids with principal ids by
        /// position.
        /// </summary>
        public void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl,
            Guid objectId, int objectType, Guid scopeId, int[] roleIds, int[] principalIds)
        {
            string functionName = "v2019.ExportPackageBuilder.AddRoleAssignment";
            Logger.MethodStart(functionName);

            try
            {
                List<DeploymentAssignment> assignments = new List<DeploymentAssignment>();

                DeploymentRoleAssignment deploymentRoleAssignmentObj = new DeploymentRoleAssignment();
                deploymentRoleAssignmentObj.AnonymousPermMask = anonymousPermMask.ToString();
                deploymentRoleAssignmentObj.ObjectId = objectId.ToString();
                deploymentRoleAssignmentObj.ObjectType = objectType.ToString();
                deploymentRoleAssignmentObj.ObjectUrl = objectUrl;
                deploymentRoleAssignmentObj.RoleDefWebId = roleDefinitionsWebId.ToString();
                deploymentRoleAssignmentObj.RoleDefWebUrl = roleDefnWebUrl;
                deploymentRoleAssignmentObj.ScopeId = scopeId.ToString();
                // roleIds[i] is paired with principalIds[i]. For roles {3, 5} and principals {10,
                // 11} this gives the pairs (3, 10) and (5, 11); if either array is null or the
                // lengths differ, the record gets no assignments at all.
                if ((roleIds != null) && (principalIds != null) && (roleIds.Length == principalIds.Length))
                {
                    for (int i = 0; i < roleIds.Length; i++)
                    {
                        DeploymentAssignment raObj = new DeploymentAssignment();
                        raObj.RoleId = roleIds[i].ToString();
                        raObj.PrincipalId = principalIds[i].ToString();
                        assignments.Add(raObj);
                    }
                }
                // An empty array is still assigned when no pairs were built, so Assignment is
                // never null.
                deploymentRoleAssignmentObj.Assignment = assignments.ToArray();
                this.roleAssignments.Add(deploymentRoleAssignmentObj);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Finds the URL of a manifest object by id, first among object Ids and then among list
        /// item DocIds. Returns an empty string when nothing matches.
        /// </summary>
        public string GetManifestObjectUrl(Guid id)
        {
            string functionName = "v2019.ExportPackageBuilder.GetManifestObjectUrl";
            Logger.MethodStart(functionName);

            try
            {
                string url = string.Empty;
                // Guid.ToString gives the hyphenated form, and the comparisons ignore case, so
                // stored ids match whatever the letter case of their hex digits.
                string searchId = id.ToString();

                foreach (SPGenericObjectFlyweight sgo in manifestObjects)
                {
                    if (String.Compare(searchId, sgo.Id, true) == 0)
                    {
                        url = sgo.Url;
                        break;
                    }
                }
                // An object found in the first pass with an empty URL also triggers the DocId
                // search, since only the result text is tested.
                if (string.IsNullOrEmpty(url))
                {
                    // Search the other document ids.
                    foreach (SPGenericObjectFlyweight sgo in manifestObjects)
                    {
                        if (sgo.ObjectType == SPObjectType.SPListItem)
                        {
                            SPListItemFlyweight obj = sgo as SPListItemFlyweight;
                            if (String.Compare(searchId, obj.DocId, true) == 0)
                            {
                                url = sgo.Url;
                                break;
                            }
                        }
                    }
                }
                return url;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Adds a requirement with its type converted by name. Duplicates are not filtered here,
        /// only when merging another builder.
        /// </summary>
        public void AddRequirement(Guid id, string name, string data, RequirementObjectType type)
        {
            string functionName = "v2019.ExportPackageBuilder.AddRequirement";
            Logger.MethodStart(functionName);

            try
            {
                SPRequirement requirementObj = new SPRequirement();
                requirementObj.Id = id.ToString();
                requirementObj.Name = name;
                requirementObj.Data = data;
                requirementObj.Type = GetRequirementsObjectType(type);
                requirementObj.TypeSpecified = true;

                this.requirementObjects.Add(requirementObj);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        public bool UserAdded(int id)
        {
            return this.users.ContainsKey(id);
        }

        /// <summary>
        /// Adds a user once per id; later calls with an id already present change nothing, so the
        /// first call's values are kept.
        /// </summary>
        public void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup,
            bool isDeleted, string mobilePhone)
        {
            string functionName = "v2019.ExportPackageBuilder.AddUser";
            Logger.MethodStart(functionName);

            try
            {
                if (!this.users.ContainsKey(id))
                {
                    DeploymentUser deploymentUserObj = new DeploymentUser();
                    deploymentUserObj.Id = id.ToString();
                    deploymentUserObj.Name = name;
                    deploymentUserObj.Login = login;
                    deploymentUserObj.Email = email;

                    deploymentUserObj.IsDomainGroup = isDomainGroup;
                    // IsDomainGroup and Flags are always marked Specified, so they are written
                    // even when false or zero.
                    deploymentUserObj.IsDomainGroupSpecified = true;
                    deploymentUserObj.SystemId = systemId;
                    deploymentUserObj.IsDeleted = isDeleted;
                    deploymentUserObj.Flags = flags;
                    deploymentUserObj.FlagsSpecified = true;

                    deploymentUserObj.MobilePhone = mobilePhone;

                    this.users.Add(id, deploymentUserObj);
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        public bool GroupAdded(int id)
        {
            return this.groups.ContainsKey(id);
        }

        /// <summary>
        /// Builds a fresh group object and stores it under the id, replacing any existing entry.
        /// The new object has no members, so members added earlier through AddMemberToGroup are
        /// dropped when the group is updated.
        /// </summary>
        public void AddOrUpdateGroup(int id, string title, string description, int ownerId, bool ownerIsUser,
            string requestToJoinLeaveEmail, int flags)
        {
            string functionName = "v2019.ExportPackageBuilder.AddOrUpdateGroup";
            Logger.MethodStart(functionName);

            try
            {
                DeploymentGroup deploymentGroupObj = new DeploymentGroup();
                deploymentGroupObj.Id = id.ToString();
                deploymentGroupObj.Name = title;
                deploymentGroupObj.Description = description;
                deploymentGroupObj.Owner = ownerId.ToString();
                deploymentGroupObj.OwnerIsUser = ownerIsUser;
                if (!String.IsNullOrEmpty(requestToJoinLeaveEmail))
                {
                    deploymentGroupObj.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmail;
                }
                // Each low bit turns on one membership setting, for example flags 5 (bits 1 and 4)
                // sets OnlyAllowMembersViewMembership and AllowRequestToJoinLeave. Clear bits
                // leave both the value and its Specified flag unset.
                if (flags != 0)
                {
                    if ((flags & 0x01) == 0x01)
                    {
                        deploymentGroupObj.OnlyAllowMembersViewMembershipSpecified = true;
                        deploymentGroupObj.OnlyAllowMembersViewMembership = true;
                    }
                    if ((flags & 0x02) == 0x02)
                    {
                        deploymentGroupObj.AllowMembersEditMembershipSpecified = true;
                        deploymentGroupObj.AllowMembersEditMembership = true;
                    }
                    if ((flags & 0x04) == 0x04)
                    {
                        deploymentGroupObj.AllowRequestToJoinLeaveSpecified = true;
                        deploymentGroupObj.AllowRequestToJoinLeave = true;
                    }
                    if ((flags & 0x08) == 0x08)
                    {
                        deploymentGroupObj.AutoAcceptRequestToJoinLeaveSpecified = true;
                        deploymentGroupObj.AutoAcceptRequestToJoinLeave = true;
                    }
                }

                if (!this.groups.ContainsKey(id))
                {
                    this.groups.Add(id, deploymentGroupObj);
                }
                else
                {
                    // The indexer replaces the old object for an existing id.
                    this.groups[id] = deploymentGroupObj;
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Ids come out in ascending order because groups is a sorted dictionary.
        /// </summary>
        public int[] GetGroupIds()
        {
            return this.groups.Keys.ToArray();
        }

        /// <summary>
        /// Does nothing when the group id is unknown.
        /// </summary>
        public void UpdateGroupOwnerId(int id, int ownerId)
        {
            if (this.groups.ContainsKey(id))
            {
                this.groups[id].Owner = ownerId.ToString();
            }
        }

        /// <summary>
        /// Returns the id of the first group, in ascending id order, whose name matches ignoring
        /// case, or -1 when none matches.
        /// </summary>
        public int GetGroupId(string name)
        {
            foreach (DeploymentGroup group in this.groups.Values)
            {
                if (String.Compare(group.Name, name, true) == 0)
                {
                    // Reads back the id stored as text; AddOrUpdateGroup always writes it from an
                    // int, so the parse succeeds for entries made there.
                    return Int32.Parse(group.Id);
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
            string functionName = "v2019.ExportPackageBuilder.AddMemberToGroup";
            Logger.MethodStart(functionName);

            try
            {
                if (this.groups.ContainsKey(groupId))
                {
                    DeploymentGroup group = this.groups[groupId];
                    DeploymentGroupMember memberObj = new DeploymentGroupMember();
                    memberObj.UserId = userId.ToString();

                    // The member array is rebuilt as a list plus one entry on each call; the same
                    // user can be added more than once.
                    List<DeploymentGroupMember> memberList = new List<DeploymentGroupMember>();
                    if ((group.Member != null) && (group.Member.Length > 0))
                    {
                        memberList.AddRange(group.Member);
                    }
                    memberList.Add(memberObj);
                    group.Member = memberList.ToArray();
                }
                else
                {
                    Logger.Write(String.Format("{0} - Attempted to add member {1} to group {2} but group does not exist.", functionName, userId, groupId), TraceLevel.Warning);
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Registers a file and returns the path of a new content file for the caller to fill. The
        /// manifest entry stores only that file's name as FileValue.
        /// </summary>
        public string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId, Guid? listId, string version,
            bool ghosted, string setupPath, int? setupPathUserId, byte setupPathVersion, string properties,
            Guid parentWebId, string parentWebUrl, DateTime timeCreated, DateTime timeLastModified)
        {
            string functionName = "v2019.ExportPackageBuilder.AddFile";
            Logger.MethodStart(functionName);

            try
            {
                // The content path comes from the base class; no content is written here, only the
                // path is returned.
                string pathname = this.CreateFile();

                SPFile fileObj = new SPFile();
                fileObj.Id = id.ToString();
                fileObj.Url = webRelativeUrl;
                fileObj.Name = name;
                fileObj.ParentWebId = parentWebId.ToString();
                fileObj.ParentWebUrl = parentWebUrl;
                fileObj.ParentId = parentId.ToString();
                if (listId != null)
                {
                    fileObj.ListId = listId.Value.ToString();
                }
                fileObj.TimeCreated = timeCreated;
                fileObj.TimeCreatedSpecified = true;
                fileObj.TimeLastModified = timeLastModified;
                fileObj.TimeLastModifiedSpecified = true;
                fileObj.Version = version;
                fileObj.IsGhosted = ghosted;
                fileObj.IsGhostedSpecified = true;
                fileObj.SetupPath = setupPath;
                if (setupPathUserId != null)
                {
                    fileObj.SetupPathUser = setupPathUserId.Value.ToString();
                }
                // The setup path version is cast from byte to sbyte for the manifest property.
                fileObj.SetupPathVersion = (sbyte)setupPathVersion;
                fileObj.Properties = this.ParseMetaInfo(properties).ToArray();
                // An empty property list is replaced by null so that no empty properties element
                // is written.
                if (fileObj.Properties.Length == 0)
                {
                    fileObj.Properties = null;
                }
                fileObj.FileValue = Path.GetFileName(pathname);

                // Dictionary.Add throws for a file id that was already added, after the content
                // path has been created.
                this.files.Add(id, fileObj);

                return pathname;
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Registers a folder with its URL built from the web-relative URL and folder name.
        /// Optional values are set only when present.
        /// </summary>
        public void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId, string properties,
            int? authorId, int? editorId, DateTime timeCreated, DateTime timeLastModified, string welcomePageUrl,
            int? listItemIntId, Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId)
        {
            string functionName = "v2019.ExportPackageBuilder.AddFolder";
            Logger.MethodStart(functionName);

            try
            {
                SPFolder folderObj = new SPFolder();
                folderObj.Id = id.ToString();
                folderObj.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativeUrl, folderName);
                folderObj.Name = folderName;
                // ParentFolderId cannot be empty so set tthis to a valid GUID if it is
                folderObj.ParentFolderId = (parentFolderId == Guid.Empty) ? Guid.NewGuid().ToString() : parentFolderId.ToString();
                folderObj.TimeCreated = timeCreated;
                folderObj.TimeLastModified = timeLastModified;
                folderObj.TimeCreatedSpecified = folderObj.TimeLastModifiedSpecified = true;
                if (!String.IsNullOrEmpty(welcomePageUrl))
                {
                    folderObj.WelcomePageUrl = welcomePageUrl;
                }
                if (listItemIntId != null)
                {
                    folderObj.ListItemIntId = listItemIntId.Value;
                }
                // The Specified flag follows whether a list item id was given, so a missing id is
                // left out.
                folderObj.ListItemIntIdSpecified = (listItemIntId != null);
                if (parentWebId != Guid.Empty)
                {
                    folderObj.ParentWebId = parentWebId.ToString();
                }
                if (!String.IsNullOrEmpty(parentWebUrl))
                {
                    folderObj.ParentWebUrl = parentWebUrl;
                }
                if (containingDocumentLibraryId != null)
                {
                    folderObj.ContainingDocumentLibrary = containingDocumentLibraryId.ToString();
                }
                // Author and ModifiedBy are left out when they equal the admin user id constant,
                // as well as when null.
                if (authorId != null && authorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    folderObj.Author = authorId.Value.ToString();
                }
                if (editorId != null && editorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    folderObj.ModifiedBy = editorId.Value.ToString();
                }
                if (!String.IsNullOrEmpty(properties))
                {
                    // Unlike AddFile, empty properties leave the array unset rather than an empty
                    // array.
                    folderObj.Properties = this.ParseMetaInfo(properties).ToArray();
                }

                // set the files to sort first
                folderObj.SortBehavior = "1";

                // Dictionary.Add throws for a folder id that was already added.
                this.folders.Add(id, folderObj);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Loads the content type definition XML and passes its first ContentType element, found
        /// anywhere in the document, to AddContentTypeInfo. Malformed XML throws from LoadXml.
        /// </summary>
        public void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            string functionName = "v2019.ExportPackageBuilder.AddContentType";
            Logger.MethodStart(functionName);

            try
            {
                XmlDocument contentTypeDoc = new XmlDocument();
                contentTypeDoc.LoadXml(contentTypeDefinition);

                // Get the Content Type Node.
                XmlNodeList contentTypeNodeList = contentTypeDoc.GetElementsByTagName("ContentType");
                // A definition without any ContentType element adds nothing and raises no error.
                if (contentTypeNodeList.Count > 0)
                {
                    this.AddContentTypeInfo(contentTypeId, (XmlElement)contentTypeNodeList[0], parentWebId, parentListId,
                        dirName);
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Adds a view form entry as given; no duplicate check is made.
        /// </summary>
        public void AddViewForm(string id, string type)
        {
            string functionName = "v2019.ExportPackageBuilder.AddViewForm";
            Logger.MethodStart(functionName);

            try
            {
                SPViewForm viewForm = new SPViewForm();
                viewForm.Id = id;
                viewForm.Type = type;
                this.viewForms.Add(viewForm);
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Records a list id for GetLookupLists only; it does not create a lookup map entry.
        /// </summary>
        public void AddLookupListMap(Guid listId)
        {
            if (!lookupLists.Contains(listId))
            {
                lookupLists.Add(listId);
            }
        }

        /// <summary>
        /// Creates a lookup map entry for a list once. Later calls for the same id leave the first
        /// entry's URL and included flag unchanged.
        /// </summary>
        public void AddLookupListMapToFile(Guid id, string url, bool isIncluded)
        {
            string functionName = "v2019.ExportPackageBuilder.AddLookupListMapToFile";
            Logger.MethodStart(functionName);

            try
            {
                if (!lookupListMap.ContainsKey(id))
                {
                    SPLookupList list = new SPLookupList();
                    list.Id = id.ToString();
                    list.Url = url;
                    list.Included = isIncluded;
                    list.IncludedSpecified = true;
                    // Starting with an empty array lets AddLookupItem and MergePackage read Length
                    // and enumerate without a null check.
                    list.LookupItems = new SPLookupItem[0];
                    this.lookupListMap.Add(id, list);
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Appends a lookup item to a list's entry that was registered earlier; for an unknown list
        /// id nothing happens. rowId and docId must both have values, since both are read through
        /// .Value.
        /// </summary>
        public void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName)
        {
            string functionName = "v2019.ExportPackageBuilder.AddLookupItem";
            Logger.MethodStart(functionName);

            try
            {
                if (this.lookupListMap.ContainsKey(id))
                {
                    List<SPLookupItem> itemList = new List<SPLookupItem>();
                    // A null item array skips the whole addition; entries made by
                    // AddLookupListMapToFile start with an empty array, so they pass.
                    if (lookupListMap[id].LookupItems != null)
                    {
                        foreach (SPLookupItem lookupItemToCheckIfAlreadyAdded in lookupListMap[id].LookupItems)
                        {
                            // An item counts as a duplicate only when both the row id and the doc
                            // id text match an existing item; a duplicate returns early without
                            // changes.
                            if (lookupItemToCheckIfAlreadyAdded.Id == rowId.Value.ToString())
                            {
                                //prevent adding duplicate items
                                if (lookupItemToCheckIfAlreadyAdded.DocId == docId.Value.ToString())
                                    return;
                            }
                        }
                        itemList.AddRange(lookupListMap[id].LookupItems);

                        // Now add the lookup item
                        SPLookupItem lookupItem = new SPLookupItem();
                        lookupItem.DocId = docId.Value.ToString();
                        lookupItem.Id = rowId.Value.ToString();
                        lookupItem.Included = isIncluded;
                        lookupItem.IncludedSpecified = true;

                        // "Url" is the url to the item. If this item is a document instead the url is the doc lib's
                        // URL + the document's file name.  The combination of this Url and DocId are cross-checked
                        // in the SPLookupListMapManager object to determine if the webs should be included.
                        if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(docLeafName))
                        {
                            // The URL is the list URL joined with the document's leaf name; for
                            // example url "Lists/Docs" and leaf "a.docx" combine to the path of
                            // that document. Only when both are empty is the URL set to an empty
                            // string.
                            lookupItem.Url = SharePointStaticFunctions.CombineSharePointPaths(url, docLeafName);
                        }
                        else
                        {
                            lookupItem.Url = string.Empty;
                        }

                        itemList.Add(lookupItem);
                        // The array is rebuilt with the new item at the end, keeping the order in
                        // which items were added.
                        lookupListMap[id].LookupItems = itemList.ToArray();
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Returns a copy of the set, so later calls to AddLookupListMap do not change the returned
        /// collection. Its order is the set's enumeration order.
        /// </summary>
        public ReadOnlyCollection<Guid> GetLookupLists()
        {
            return this.lookupLists.ToList().AsReadOnly();
        }

        /// <summary>
        /// Folds another builder's data into this one. Manifest objects and view forms are appended
        /// as is; requirements, users, groups and lookup items are added only when not already
        /// present; field template XML from the other builder overwrites this builder's. Root
        /// objects, export objects, files, folders, roles, role assignments, content types and
        /// lookup list ids are not merged.
        /// </summary>
        public void MergePackage(IExportPackageBuilder otherBuilder)
        {
            string functionName = "v2019.ExportPackageBuilder.MergePackage";
            Logger.MethodStart(functionName);

            try
            {
                // A builder that is not an ExportPackageBuilder is ignored without any log entry.
                ExportPackageBuilder builder = otherBuilder as ExportPackageBuilder;
                if (builder == null)
                {
                    return;
                }

                // Manifest objects are appended without a duplicate check, so an object present in
                // both builders appears twice until sorting or writing.
                this.manifestObjects.AddRange(builder.manifestObjects);

                // Add unique requirements to list.
                if (this.requirementObjects.Count <= 0)
                {
                    this.requirementObjects.AddRange(builder.requirementObjects);
                }
                else if (builder.requirementObjects.Count > 0)
                {
                    foreach (SPRequirement otherReq in builder.requirementObjects)
                    {
                        bool found = false;
                        foreach (SPRequirement thisReq in this.requirementObjects)
                        {
                            // A requirement counts as present only when both Id and Data match,
                            // ignoring case; the same Id with different Data is added.
                            if (String.Compare(thisReq.Id, otherReq.Id, true) == 0 && String.Compare(thisReq.Data, otherReq.Data, true) == 0)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            this.requirementObjects.Add(otherReq);
                    }
                }

                // For users and groups this builder's entry wins; the other builder's entry is
                // used only for ids missing here.
                foreach (int id in builder.users.Keys)
                {
                    if (!this.users.ContainsKey(id))
                        this.users.Add(id, builder.users[id]);
                }
                foreach (int id in builder.groups.Keys)
                {
                    if (!this.groups.ContainsKey(id))
                        this.groups.Add(id, builder.groups[id]);
                }
                this.viewForms.AddRange(builder.viewForms);
                foreach (Guid id in builder.lookupListMap.Keys)
                {
                    // A list id missing here takes the other builder's entry whole; for an
                    // existing id only its lookup items are merged, and this builder's URL and
                    // included flag are kept.
                    if (!this.lookupListMap.ContainsKey(id))
                        this.lookupListMap.Add(id, builder.lookupListMap[id]);
                    else
                    {
                        //need to get the lookupitems and check for duplication
                        if (builder.lookupListMap[id].LookupItems.Length > 0)
                        {
                            List<SPLookupItem> itemList = new List<SPLookupItem>();
                            // When this entry has no items yet, all incoming items are taken
                            // without comparison.
                            if (this.lookupListMap[id].LookupItems.Length == 0)
                            {
                                //simple copy
                                itemList.AddRange(builder.lookupListMap[id].LookupItems);
                            }
                            else
                            {
                                itemList.AddRange(lookupListMap[id].LookupItems);
                                //need to compare to remove duplicates
                                foreach (SPLookupItem lookupItemBeingAdded in builder.lookupListMap[id].LookupItems)
                                {
                                    bool skipAdd = false;
                                    // Incoming items are compared only with the items this builder
                                    // already had, on DocId, Id and Url together, so two identical
                                    // incoming items are both added.
                                    foreach (SPLookupItem lookupItemAlreadyExist in lookupListMap[id].LookupItems)
                                    {
                                        if (lookupItemBeingAdded.DocId == lookupItemAlreadyExist.DocId &&
                                            lookupItemBeingAdded.Id == lookupItemAlreadyExist.Id &&
                                            lookupItemBeingAdded.Url == lookupItemAlreadyExist.Url)
                                        {
                                            skipAdd = true;
                                            break;
                                        }
                                    }
                                    if (!skipAdd)
                                        itemList.Add(lookupItemBeingAdded);
                                }
                            }
                            // The array is replaced only when the merged list is non-empty.
                            if (itemList.Count > 0)
                                lookupListMap[id].LookupItems = itemList.ToArray();
                        }
                    }
                }
                // Add the site field templates to this builder's site field xml
                foreach (KeyValuePair<Guid, string> siteField in builder.siteFieldTemplatesXml)
                {
                    // On a key present in both builders the other builder's XML replaces this
                    // one's.
                    if (this.siteFieldTemplatesXml.ContainsKey(siteField.Key))
                    {
                        this.siteFieldTemplatesXml[siteField.Key] = siteField.Value;
                    }
                    else
                    {
                        this.siteFieldTemplatesXml.Add(siteField.Key, siteField.Value);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(functionName);
            }
        }

        /// <summary>
        /// Removes the builder's temporary folder through the base class, including any content
        /// files returned by AddFile.
        /// </summary>
        public void Cleanup()
        {
            this.DeleteTemporaryFolder();
        }

        #endregion // IExportPackageBuilder Members

        /// <summary>
        /// For each lookup list whose id is among the manifest's lists, marks the list as included
        /// with the list's manifest URL, and marks each of its items included when a manifest list
        /// item has the item's DocId. Lookups to lists not in the manifest keep the values given
        /// when they were added.
        /// </summary>
        protected override void CleanupLookupLists()
        {
            // Lookup Lists: go through each identified map, and replace the included/url properties
            // for SPLookupItems based on whether or not the item is included in the export package.
            if (lookupListMap.Count > 0)
            {
                // Lists are keyed by parsed Guid and list items by DocId text; Dictionary.Add
                // throws if two manifest objects share a list id or a DocId, and new Guid throws
                // on an Id that is not GUID text.
                Dictionary<Guid, SPGenericObjectFlyweight> lists = new Dictionary<Guid, SPGenericObjectFlyweight>();
                Dictionary<string, SPGenericObjectFlyweight> listItems = new Dictionary<string, SPGenericObjectFlyweight>();
                foreach (SPGenericObjectFlyweight sgo in this.manifestObjects)
                {
                    if (sgo.ObjectType == SPObjectType.SPDocumentLibrary || sgo.ObjectType == SPObjectType.SPList || sgo.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        lists.Add(new Guid(sgo.Id), sgo);
                    }
                    else if (sgo.ObjectType == SPObjectType.SPListItem)
                    {
                        SPListItemFlyweight listItem = sgo as SPListItemFlyweight;
                        listItems.Add(listItem.DocId, sgo);
                    }
                }

                foreach (Guid id in lookupListMap.Keys)
                {
                    // If we're including the list to be looked up, then go through each list item and check to see if the lookupped item is included.
                    if (lists.ContainsKey(id))
                    {
                        // The map entry is changed in place, so the values set here appear the
                        // next time CreateLookupListMap serializes it.
                        SPLookupList lookup = this.lookupListMap[id];
                        lookup.Included = true;
                        lookup.IncludedSpecified = true;
                        lookup.Url = lists[id].Url;

                        // With no list items in the manifest at all, the items keep their earlier
                        // included flags and URLs.
                        if (listItems.Count > 0)
                        {
                            foreach (SPLookupItem lookupItem in lookup.LookupItems)
                            {
                                // The DocId match is exact text, so a DocId that differs only in
                                // letter case from the manifest's is not marked included.
                                if (listItems.ContainsKey(lookupItem.DocId))
                                {
                                    lookupItem.Included = true;
                                    lookupItem.IncludedSpecified = true;
                                    lookupItem.Url = listItems[lookupItem.DocId].Url;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
