namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using SPGenericObjectCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObjectCollection1;

    /// <summary>
    /// Manager of the package export for SharePoint 2016 and above
    /// </summary>
    internal abstract class ExportPackageBuilder : ExportPackageBuilderBase, IExportPackageBuilder
    {
        /// <summary>Assists with writing package files that may be of considerable size.</summary>
        protected ManifestObjectCache cache;

        /// <summary>The collection of root objects</summary>
        private List<SPRootObject> rootObjects = new List<SPRootObject>();

        /// <summary>The collection of manifest files</summary>
        protected List<SPManifestFile> manifestFiles = new List<SPManifestFile>();

        /// <summary>A collection of the objects to be exported</summary>
        private List<SPExportObject> exportObjects = new List<SPExportObject>();

        /// <summary>A collection of the users included in the package</summary>
        private SortedDictionary<int, DeploymentUser> users = new SortedDictionary<int, DeploymentUser>();

        /// <summary>A collection of the groups included in the package</summary>
        private SortedDictionary<int, DeploymentGroup> groups = new SortedDictionary<int, DeploymentGroup>();

        /// <summary>A collections of the requirements used to import the package</summary>
        private List<SPRequirement> requirementObjects = new List<SPRequirement>();

        /// <summary>A collections of the view forms included in the manifest</summary>
        private List<SPViewForm> viewForms = new List<SPViewForm>();

        /// <summary>A collection of look up lists to be exported</summary>
        private Dictionary<Guid, SPLookupList> lookupListMap = new Dictionary<Guid, SPLookupList>();

        /// <summary>A collection of the files included in the package</summary>
        protected Dictionary<Guid, SPFile> files = new Dictionary<Guid, SPFile>();

        /// <summary>A collection of the folders included in the package</summary>
        protected Dictionary<Guid, SPFolder> folders = new Dictionary<Guid, SPFolder>();

        /// <summary>A collection of the manifest objects in as they are added</summary>
        protected List<SPGenericObjectFlyweight> manifestObjects = new List<SPGenericObjectFlyweight>();

        /// <summary>A collection of roles for the package</summary>
        protected List<DeploymentRole> roles = new List<DeploymentRole>();

        /// <summary>A collection of the role assignments</summary>
        protected List<DeploymentRoleAssignment> roleAssignments = new List<DeploymentRoleAssignment>();

        /// <summary>A collection of the site fields included in the package</summary>
        protected Dictionary<Guid, string> siteFieldTemplatesXml = new Dictionary<Guid, string>();

        /// <summary>A collection of the site fields included in the package</summary>
        protected Dictionary<Guid, string> listFieldsXml = new Dictionary<Guid, string>();

        /// <summary>A collection of content types included in the package</summary>
        protected List<SPContentType> contentTypes = new List<SPContentType>();

        /// <summary>A collection of the lookup list ids</summary>
        protected HashSet<Guid> lookupLists = new HashSet<Guid>();

        /// <summary>
        /// Initializes a new instance of the ExportPackageBuilder class.
        /// </summary>
        /// <param name="targetInformation">bulid and database version info for the target SharePoint.</param>
        /// <param name="temporaryFolder">Unique folder created to hold the objects during packaging process</param>
        /// <param name="type">The type of deployment to create</param>
        /// <param name="siteUrl">The URL to the site the container holds</param>
        /// <param name="cache">Assists with writing package files that may be of considerable size.  Optional.</param>
        protected ExportPackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, DeploymentObjectType type, string siteUrl, IManifestObjectCache cache)
           : base(temporaryFolder, type, new Version(15, 0, 0, 0), targetInformation.SharePointBuildVersion, targetInformation.SharePointDataBaseVersion, siteUrl)
        {
            this.cache = cache as ManifestObjectCache;
        }

        /// <summary>
        /// Creates and loads the export settings file
        /// </summary>
        /// <returns>The new export settings file as a string</returns>
        public override string CreateExportSettings()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateExportSettings";
            Logger.MethodStart(methodName);

            try
            {
                SPExportSettings exportSettings = new SPExportSettings();

                // when the base file name is empty, the export will use the deployment type, which is okay.
                exportSettings.BaseFileName = string.Empty;
                exportSettings.ExcludeDependencies = true;
                exportSettings.ExportMethod = SPExportMethodType.ExportAll;
                exportSettings.ExportPublicSchema = false;
                // file location can be empty since we're only using the stream to write the export.
                exportSettings.FileLocation = string.Empty;
                exportSettings.IncludeSecurity = SPIncludeSecurity.All;
                exportSettings.IncludeVersions = SPIncludeVersions.All;
                exportSettings.SiteUrl = this.siteUrl;
                exportSettings.ExcludeDependenciesSpecified = exportSettings.ExportMethodSpecified = exportSettings.IncludeVersionsSpecified = exportSettings.IncludeSecuritySpecified = true;
                exportSettings.ExportObjects = this.exportObjects.ToArray();

                return this.Serialize(exportSettings, DeploymentFileType.ExportSettings);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the requirements file
        /// </summary>
        /// <returns>The new requirements file as a string</returns>
        public override string CreateRequirements()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateRequirements";
            Logger.MethodStart(methodName);

            try
            {
                SPImportRequirements requirements = new SPImportRequirements();
                requirements.Requirement = this.requirementObjects.ToArray();
                return this.Serialize(requirements, DeploymentFileType.Requirements);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the root object map file
        /// </summary>
        /// <returns>The new root object map file as a string</returns>
        public override string CreateRootObjects()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateRootObjects";
            Logger.MethodStart(methodName);

            try
            {
                SPRootObjects rootObjectMap = new SPRootObjects();

                // for all cases, we want to ensure that the file specifies the IsDependency and the Type attribute 
                // for root objects in an export.
                foreach (SPRootObject r in this.rootObjects)
                {
                    r.IsDependencySpecified = true;
                    r.TypeSpecified = true;
                }

                rootObjectMap.RootObject = this.rootObjects.ToArray();
                return this.Serialize(rootObjectMap, DeploymentFileType.RootObjectMap);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the system data file
        /// </summary>
        /// <returns>The new system file as a string</returns>
        public override string CreateSystemData()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateSystemData";
            Logger.MethodStart(methodName);

            try
            {
                SPSystemData systemData = new SPSystemData();

                if (this.manifestFiles.Count <= 0)
                {
                    SPManifestFile manifestFile = new SPManifestFile();
                    manifestFile.Name = string.Format("{0}.xml", DeploymentFileType.Manifest);
                    this.manifestFiles.Add(manifestFile);
                }

                systemData.ManifestFiles = this.manifestFiles.ToArray();

                systemData.SchemaVersion = new SPSchemaVersion();
                systemData.SchemaVersion.Version = this.sharePointVersion.ToString();
                systemData.SchemaVersion.Build = this.sharePointBuildVersion.ToString();
                systemData.SchemaVersion.DatabaseVersion = this.sharePointDataBaseVersion.ToString();
                systemData.SchemaVersion.SiteVersion = "0";

                systemData.SystemObjects = new SPSystemObject[0];
                return this.Serialize(systemData, DeploymentFileType.SystemData);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the user group file
        /// </summary>
        /// <returns>The new user group file as a string</returns>
        public override string CreateUserGroup()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateUserGroup";
            Logger.MethodStart(methodName);

            try
            {
                DeploymentUserGroupMap userMap = new DeploymentUserGroupMap();
                userMap.Users = new DeploymentUser[this.users.Count];
                this.users.Values.CopyTo(userMap.Users, 0);

                userMap.Groups = new DeploymentGroup[this.groups.Count];
                this.groups.Values.CopyTo(userMap.Groups, 0);
                return this.Serialize(userMap, DeploymentFileType.UserGroup);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the view forms file
        /// </summary>
        /// <returns>The new view forms file as a string</returns>
        public override string CreateViewForms()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateViewForms";
            Logger.MethodStart(methodName);

            try
            {
                string viewFormsString = null;

                if (this.viewForms.Count > 0)
                {
                    SPViewFormsList viewFormsList = new SPViewFormsList();
                    viewFormsList.ViewForm = this.viewForms.ToArray();
                    viewFormsString = this.Serialize(viewFormsList, DeploymentFileType.ViewFormsList);
                }

                return viewFormsString;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates and loads the lookup list map file
        /// </summary>
        /// <returns>The new lookup list map file as a string</returns>
        public override string CreateLookupListMap()
        {
            string methodName = "v2016.ExportPackageBuilder.CreateLookupListMap";
            Logger.MethodStart(methodName);

            try
            {
                string lookupListMapString = null;
                if (this.lookupListMap.Count > 0)
                {
                    SPLookupLists lookupLists = new SPLookupLists();
                    lookupLists.LookupList = this.lookupListMap.Values.ToArray();
                    lookupListMapString = this.Serialize(lookupLists, DeploymentFileType.LookupListMap);
                }

                return lookupListMapString;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a root object to the root object map file
        /// </summary>
        /// <param name="type">The type of the root object being added</param>
        /// <param name="id">The identifier for the root object being added</param>
        /// <param name="url">The URL to item relative to the web for the root object being added</param>
        /// <param name="parentId">The parent identifier for the root object being added</param>
        /// <param name="webUrl">The URL of the web the root object being added resides in</param>
        protected void AddRootObject(DeploymentObjectType type, Guid id, string url, Guid parentId, string webUrl)
        {
            string methodName = "v2016.ExportPackageBuilder.AddRootObject";
            Logger.MethodStart(methodName);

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
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds an object to the export settings file
        /// </summary>
        /// <param name="type">The type of object to export</param>
        /// <param name="objectId">The identifier of the object to export</param>
        protected void AddExportObject(DeploymentObjectType type, Guid objectId)
        {
            string methodName = "v2016.ExportPackageBuilder.AddExportObject";
            Logger.MethodStart(methodName);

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
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the root object type for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The root object type</returns>
        protected static RootObjectMap.SPDeploymentObjectType GetRootObjectType(DeploymentObjectType type)
        {
            return (RootObjectMap.SPDeploymentObjectType)Enum.Parse(typeof(RootObjectMap.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Gets the system data object type for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The system data object type</returns>
        protected static SystemData.SPDeploymentObjectType GetSystemDataObjectType(DeploymentObjectType type)
        {
            return (SystemData.SPDeploymentObjectType)Enum.Parse(typeof(SystemData.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Gets the export settings object type for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The export settings object type</returns>
        protected static ExportSettings.SPDeploymentObjectType GetExportSettingsObjectType(DeploymentObjectType type)
        {
            return (ExportSettings.SPDeploymentObjectType)Enum.Parse(typeof(ExportSettings.SPDeploymentObjectType), type.ToString());
        }

        /// <summary>
        /// Gets the requirements object type for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="type">The type to convert</param>
        /// <returns>The requirements object type</returns>
        protected static SPRequirementObjectType GetRequirementsObjectType(RequirementObjectType type)
        {
            return (SPRequirementObjectType)Enum.Parse(typeof(SPRequirementObjectType), type.ToString());
        }

        /// <summary>
        /// Gets the access setting for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="access">The access setting to convert</param>
        /// <returns>The access setting for the object</returns>
        protected static SPDictionaryEntryAccess GetManifestDictionaryEntryAccess(DictionaryEntryAccess access)
        {
            return (SPDictionaryEntryAccess)Enum.Parse(typeof(SPDictionaryEntryAccess), access.ToString());
        }

        /// <summary>
        /// Gets the moderation status for the SharePoint 2016 manifest
        /// </summary>
        /// <param name="status">The moderation status to convert</param>
        /// <returns>The moderation status for the object</returns>
        protected static SPModerationStatusType GetManifestModerationStatusType(ModerationStatusType status)
        {
            return (SPModerationStatusType)Enum.Parse(typeof(SPModerationStatusType), status.ToString());
        }

        /// <summary>
        /// Parses the meta information into a list of dictionary entries
        /// </summary>
        /// <param name="metaInfo">The meta information to parse</param>
        /// <returns>A list of dictionary entries for the meta information</returns>
        protected List<DictionaryEntry> ParseMetaInfo(string metaInfo)
        {
            string methodName = "v2016.ExportPackageBuilder.ParseMetaInfo";
            Logger.MethodStart(methodName);

            try
            {
                List<DictionaryEntry> metaInfoCollection = new List<DictionaryEntry>();

                if (!string.IsNullOrEmpty(metaInfo))
                {
                    string[] metaInfoList = Regex.Split(metaInfo, "\r\n");
                    foreach (string m in metaInfoList)
                    {
                        if (!string.IsNullOrEmpty(m))
                        {
                            // cross-version support is not in play with the SharePoint 2016 development, 
                            // so we won't need to try any "special cases" as is needed in SharePoint 2007 
                            // and beyond.
                            MetaDict metaDict = MetaDict.Parse(m);
                            if (metaDict != null)
                            {
                                if (metaDict.Access != MetaInfoDictionaryEntryAccess.Ignore)
                                {
                                    DictionaryEntry entry = new DictionaryEntry();
                                    entry.Name = metaDict.Name;
                                    entry.Value = metaDict.Value;
                                    entry.Type = (SPDictionaryEntryValueType)Enum.Parse(typeof(SPDictionaryEntryValueType), metaDict.Type.ToString(), true);

                                    // change \r\n back to CrLf
                                    if (!string.IsNullOrEmpty(metaDict.Value))
                                    {
                                        if (entry.Type == SPDictionaryEntryValueType.String)
                                        {
                                            if (metaDict.Value.Contains("\\r\\n"))
                                            {
                                                string value = metaDict.Value.Replace("\\r\\n", "\r\n");

                                                try
                                                {
                                                    XmlDocument xmlDoc = new XmlDocument();
                                                    xmlDoc.LoadXml(value);

                                                    // use the replaced CRLF value
                                                    entry.Value = value;
                                                    Logger.Write(string.Format("{0} - Replaced \\r\\n in a MetaInfo string value", methodName), TraceLevel.Verbose);
                                                }
                                                catch
                                                {
                                                    Logger.Write(string.Format("{0} - Found \\r\\n in a MetaInfo string value, but the value it is not XML.  Leaving the value as is.  Value: '{1}'", methodName, metaDict.Value), TraceLevel.Info);
                                                }
                                            }
                                        }
                                    }

                                    entry.Value2 = metaDict.Value2;
                                    entry.Access = metaDict.Access == MetaInfoDictionaryEntryAccess.ReadWrite ? SPDictionaryEntryAccess.ReadWrite : SPDictionaryEntryAccess.ReadOnly;
                                    metaInfoCollection.Add(entry);
                                }
                            }
                        }
                    }
                }

                return metaInfoCollection;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Creates an empty view
        /// </summary>
        /// <param name="webPartTypeId">The web part type identifier for the view.  Only used for web pages.</param>
        /// <param name="webPartZoneId">The web part zone identifier for the view.  Only used for web pages.</param>
        /// <param name="flags">The flags for the view.  Only used for list views.</param>
        /// <param name="baseViewId">The base view identifier for the view.  Only used for list views.</param>
        /// <param name="webPartIdProperty">The web part identifier property for the view.  Only used for web pages.</param>
        /// <param name="contentTypeId">The content type identifier for the view.  Only used for list views.</param>
        /// <param name="tpView">The web part view contents to set</param>
        /// <returns>The view for the SharePoint manifest</returns>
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

            if (flags.HasValue)
            {
                ViewFlags.Flag vFlags = (ViewFlags.Flag)flags.Value;

                view.Personal = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.PersonalView);
                view.PersonalSpecified = true;

                view.Hidden = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.HiddenView);
                view.HiddenSpecified = true;

                view.Threaded = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ThreadedView);
                view.ThreadedSpecified = true;

                view.FPModified = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FPModified);
                view.FPModifiedSpecified = true;

                view.ReadOnly = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ReadOnlyView);
                view.ReadOnlySpecified = true;

                view.RecurrenceRowset = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecurrenceView);
                view.RecurrenceRowsetSpecified = true;

                if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ModeratorInModeratedView))
                {
                    view.ModerationType = "Moderator";
                }
                else if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ContributorInModeratedView))
                {
                    view.ModerationType = "Contributor";
                }
                else
                {
                    view.ModerationType = string.Empty;
                }

                view.OrderedView = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.OrderedView);
                view.OrderedViewSpecified = true;

                // we'll populate the view scope, and explicitly not specify FileOnly, Recurrence, or RecurrenceAll.
                view.ScopeSpecified = true;
                if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.FilesOnly;
                }
                else if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.Recursive;
                }
                else if (!ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                {
                    view.Scope = SPViewScope.RecursiveAll;
                }
                else
                {
                    view.ScopeSpecified = false;
                }
            }

            if (baseViewId.HasValue)
            {
                view.BaseViewID = baseViewId.ToString();
            }

            if (!string.IsNullOrEmpty(webPartZoneId))
            {
                view.WebPartZoneID = webPartZoneId;
            }

            if (webPartTypeId.HasValue)
            {
                view.WebPartTypeId = webPartTypeId.ToString();
            }

            if (!string.IsNullOrEmpty(tpView))
            {
                view.Any = ExportPackageBuilderBase.GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }

            return view;
        }

        /// <summary>
        /// Creates an empty web part
        /// </summary>
        /// <param name="webPartDisplayName">The display name of the web part</param>
        /// <param name="webPartId">The web part identifier</param>
        /// <param name="webPartTypeId">The web part type identifier</param>
        /// <param name="webPartType">The web part type</param>
        /// <param name="userOrAuthorId">The user identifier or author identifier</param>
        /// <param name="webPartFrameState">The web part framestate</param>
        /// <param name="webPartWebPartOrder">The web part order</param>
        /// <param name="webPartZoneId">The web part zone identifier</param>
        /// <param name="flags">The flags for the web part</param>
        /// <param name="baseViewId">The base view identifier</param>
        /// <param name="webPartIdProperty">The web part id property</param>
        /// <param name="contentTypeId">The web part content type identifier</param>
        /// <param name="tpView">The web part view</param>
        /// <param name="listId">The list identifier for the web part</param>
        /// <param name="listRootFolderUrl">The root folder url for the web part</param>
        /// <param name="allUsersProperties">The all users properties to apply to the web part</param>
        /// <param name="perUserProperties">The per user properties to apply to the web part</param>
        /// <param name="solutionId">The identifier for the solution the web part is in</param>
        /// <param name="assembly">The assembly of the web part</param>
        /// <param name="tpClass">The class of the web part</param>
        /// <param name="source">The source of the web part</param>
        /// <param name="version">The web part version</param>
        /// <param name="level">The web part personalization level</param>
        /// <returns>The web part object created</returns>
        protected static SPWebPart CreateWebPart(string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, string listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level)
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

            if (!string.IsNullOrEmpty(assembly))
            {
                webPart.Assembly = assembly;
            }

            if (!string.IsNullOrEmpty(tpClass))
            {
                webPart.Class = tpClass;
            }

            if (solutionId.HasValue)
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
                if (flags.Value != 0)
                {
                    webPart.Flags = flags.ToString();

                    ViewFlags.Flag vFlags = (ViewFlags.Flag)flags.Value;

                    webPart.Personal = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.PersonalView);
                    webPart.PersonalSpecified = true;

                    webPart.Hidden = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.HiddenView);
                    webPart.HiddenSpecified = true;

                    webPart.Threaded = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ThreadedView);
                    webPart.ThreadedSpecified = true;

                    webPart.FPModified = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FPModified);
                    webPart.FPModifiedSpecified = true;

                    webPart.ReadOnly = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ReadOnlyView);
                    webPart.ReadOnlySpecified = true;

                    webPart.RecurrenceRowset = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecurrenceView);
                    webPart.RecurrenceRowsetSpecified = true;

                    if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ModeratorInModeratedView))
                    {
                        webPart.ModerationType = "Moderator";
                    }
                    else if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.ContributorInModeratedView))
                    {
                        webPart.ModerationType = "Contributor";
                    }
                    else
                    {
                        webPart.ModerationType = string.Empty;
                    }

                    webPart.OrderedView = ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.OrderedView);
                    webPart.OrderedViewSpecified = true;

                    if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && !ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "FilesOnly";
                    }
                    else if (ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "Recursive";
                    }
                    else if (!ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.FilesOnly) && ViewFlags.IsBitSet(vFlags, ViewFlags.Flag.RecursiveView))
                    {
                        webPart.Scope = "RecursiveAll";
                    }
                }
            }

            if (webPartDisplayName != null)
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
                webPart.WebPartTypeId = webPartTypeId.ToString();
            }

            if (webPartWebPartOrder.HasValue)
            {
                webPart.WebPartOrder = webPartWebPartOrder.ToString();
            }

            webPart.IsIncluded = "true";
            webPart.FrameState = webPartFrameState.ToString();

            if (!string.IsNullOrEmpty(tpView))
            {
                webPart.Any = ExportPackageBuilderBase.GetXmlElementsFromXmlBlob(tpView, DeploymentFileType.Manifest);
            }

            return webPart;
        }

        /// <summary>
        /// Sorts the manifest objects for ordering in the manifest
        /// </summary>
        protected void SortManifestObjects()
        {
            string methodName = "v2016.ExportPackageBuilder.SortManifestObjects";
            Logger.MethodStart(methodName);

            try
            {                
                List<SPGenericObjectFlyweight> sortedManifestObjects = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> nullParents = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> subwebs = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> subfolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> files = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> fieldTemplates = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> contentTypes = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> dependencyListFolders = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> dependencyListFiles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> dependencyLists = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> dependencyListItems = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> deploymentRoles = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> deploymentRoleAssignments = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> deploymentFeatures = new List<SPGenericObjectFlyweight>();
                List<SPGenericObjectFlyweight> deploymentWebStructures = new List<SPGenericObjectFlyweight>();

                // separate out all the NULL parents except the SPFeatures to a different list than the 
                // regular "write" lists
                for (int index = 0; index < this.manifestObjects.Count; index++)
                {
                    SPGenericObjectFlyweight item = this.manifestObjects[index];

                    if (item.ObjectType == SPObjectType.DeploymentSystem)
                    {
                        // the deployment system object goes to the front of the sorted list.
                        sortedManifestObjects.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                        continue;
                    }
                    else if (item.ObjectType == SPObjectType.SPWeb && string.Compare(item.ParentWebId, item.Id, true) == 0)
                    {
                        // don't add the parent to the null parent list
                        // leave the item in the manifest objects list for use later
                        continue;
                    }

                    if (item.ObjectType == SPObjectType.SPFeature)
                    {
                        deploymentFeatures.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                        continue;
                    }

                    // exploded files were contained in list folders but were still attached to the website,
                    // so we'll check to see if there are any remaining object that thinks the current one
                    // is its parent web.  like below, if there are none, we'll add it to the temporary collection
                    // to facilitate the below one-time sorting.
                    bool foundRemainingWebParent = false;
                    foreach (SPGenericObjectFlyweight newObj in this.manifestObjects)
                    {
                        if (item.Id != newObj.Id)
                        {
                            if (string.Compare(item.ParentWebId, newObj.Id, true) == 0)
                            {
                                foundRemainingWebParent = true;
                                break;
                            }
                        }
                    }

                    if (!foundRemainingWebParent)
                    {
                        nullParents.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                    }
                }

                // handle the document libraries and lists that don't have specified parents, but instead
                // have their web identifier set as the parent
                for (int index = 0; index < nullParents.Count; index++)
                {
                    SPGenericObjectFlyweight item = nullParents[index];
                    if (item.ObjectType == SPObjectType.SPDocumentLibrary ||
                        item.ObjectType == SPObjectType.SPList ||
                        item.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        dependencyLists.Add(item);
                        nullParents.Remove(item);
                        index--;
                    }
                    else if (item.ObjectType == SPObjectType.SPListItem)
                    {
                        dependencyListItems.Add(item);
                        nullParents.Remove(item);
                        index--;
                    }
                }

                // continue with the rest of the NULL parents and then write them out prior
                // to adding them to the "write" list of manifest objects.
                while (nullParents.Count > 0)
                {
                    SPGenericObjectFlyweight item = nullParents[0];

                    switch (item.ObjectType)
                    {
                        case SPObjectType.SPWeb:
                            subwebs.Add(item);
                            break;
                        case SPObjectType.SPFolder:
                            SPFolderFlyweight folder = item as SPFolderFlyweight;

                            // make sure this folder isn't owned by a document library first!
                            bool foundDocumentLibrary = false;
                            foreach (SPGenericObjectFlyweight f in dependencyLists)
                            {
                                if (string.Compare(f.Id, folder.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight obj in dependencyListItems)
                                    {
                                        if (string.Compare((obj as SPListItemFlyweight).DocId, item.Id, true) == 0)
                                        {
                                            foundDocumentLibrary = true;
                                            break;
                                        }
                                    }
                                }

                                if (foundDocumentLibrary)
                                {
                                    break;
                                }
                            }

                            if (!foundDocumentLibrary)
                            {
                                subfolders.Add(item);
                            }
                            else
                            {
                                dependencyListFolders.Add(item);
                            }

                            break;
                        case SPObjectType.SPFile:
                            SPFileFlyweight file = item as SPFileFlyweight;

                            // make sure this file isn't owned by a document library first!
                            bool foundSPFileParentList = false;
                            foreach (SPGenericObjectFlyweight f in dependencyLists)
                            {
                                if (string.Compare(f.Id, file.ListId, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight obj in dependencyListItems)
                                    {
                                        if (string.Compare((obj as SPListItemFlyweight).DocId, item.Id, true) == 0)
                                        {
                                            foundSPFileParentList = true;
                                            break;
                                        }
                                    }
                                }

                                if (foundSPFileParentList)
                                {
                                    break;
                                }
                            }

                            if (!foundSPFileParentList)
                            {
                                files.Add(item);
                            }
                            else
                            {
                                dependencyListFiles.Add(item);
                            }

                            break;
                        case SPObjectType.DeploymentRoles:
                                deploymentRoles.Add(item);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                                deploymentRoleAssignments.Add(item);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplates.Add(item);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypes.Add(item);
                            break;
                        default:
                            Logger.Write(
                                string.Format("{0} - Unexpected element type in parentless object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", 
                                methodName, item.ObjectType, item.Offset, item.Id, item.Url),
                                TraceLevel.Warning);
                            sortedManifestObjects.Add(item);
                            break;
                    }

                    nullParents.Remove(item);
                }

                // for each object with a null parent, we'll move those WebParent and ListIds for sub-objects 
                // before their parents
                subwebs.AddRange(subfolders);
                subwebs.Sort(CompareGenericObjectUrl);
                files.Sort(CompareGenericObjectUrl);
                fieldTemplates.Sort(CompareGenericObjectUrl);
                contentTypes.Sort(CompareGenericObjectUrl);
                dependencyLists.Sort(CompareGenericObjectUrl);
                dependencyListFolders.Sort(CompareGenericObjectUrl);
                dependencyListFiles.Sort(CompareGenericObjectUrl);
                dependencyListItems.Sort(CompareGenericObjectUrl);

                sortedManifestObjects.AddRange(subwebs);
                sortedManifestObjects.AddRange(files);
                sortedManifestObjects.AddRange(fieldTemplates);
                sortedManifestObjects.AddRange(contentTypes);
                sortedManifestObjects.AddRange(dependencyLists);
                sortedManifestObjects.AddRange(dependencyListFolders);
                sortedManifestObjects.AddRange(dependencyListFiles);
                sortedManifestObjects.AddRange(dependencyListItems);
                sortedManifestObjects.AddRange(deploymentRoles);
                sortedManifestObjects.AddRange(deploymentRoleAssignments);

                subwebs.Clear();
                subfolders.Clear();
                files.Clear();
                fieldTemplates.Clear();
                contentTypes.Clear();
                dependencyLists.Clear();
                dependencyListFolders.Clear();
                dependencyListFiles.Clear();
                dependencyListItems.Clear();
                deploymentRoles.Clear();
                deploymentRoleAssignments.Clear();

                for (int index = 0; index < this.manifestObjects.Count; index++)
                {
                    SPGenericObjectFlyweight item = this.manifestObjects[index];
                    if (item.ObjectType == SPObjectType.SPWeb)
                    {
                        subwebs.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                    }
                    else if (item.ObjectType == SPObjectType.SPDocumentLibrary ||
                            item.ObjectType == SPObjectType.SPList ||
                            item.ObjectType == SPObjectType.SPPictureLibrary)
                    {
                        dependencyLists.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                    }
                    else if (item.ObjectType == SPObjectType.SPListItem)
                    {
                        dependencyListItems.Add(item);
                        this.manifestObjects.Remove(item);
                        index--;
                    }
                }

                while (this.manifestObjects.Count > 0)
                {
                    SPGenericObjectFlyweight item = this.manifestObjects[0];

                    switch (item.ObjectType)
                    {
                        case SPObjectType.SPFolder:
                            SPFolderFlyweight folder = item as SPFolderFlyweight;

                            // make sure this folder isn't owned by a document library first!
                            bool foundDocumentLibrary = false;
                            foreach (SPGenericObjectFlyweight f in dependencyLists)
                            {
                                if (string.Compare(f.Id, folder.ContainingDocumentLibrary, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight obj in dependencyListItems)
                                    {
                                        if (string.Compare((obj as SPListItemFlyweight).DocId, item.Id, true) == 0)
                                        {
                                            foundDocumentLibrary = true;
                                            break;
                                        }
                                    }
                                }

                                if (foundDocumentLibrary)
                                {
                                    break;
                                }
                            }

                            if (!foundDocumentLibrary)
                            {
                                subfolders.Add(item);
                            }
                            else
                            {
                                dependencyListFolders.Add(item);
                            }

                            break;
                        case SPObjectType.SPFile:
                            SPFileFlyweight file = item as SPFileFlyweight;

                            // make sure this file isn't owned by a document library first!
                            bool foundSPFileParentList = false;
                            foreach (SPGenericObjectFlyweight f in dependencyLists)
                            {
                                if (string.Compare(f.Id, file.ListId, true) == 0)
                                {
                                    foreach (SPGenericObjectFlyweight obj in dependencyListItems)
                                    {
                                        if (string.Compare((obj as SPListItemFlyweight).DocId, item.Id, true) == 0)
                                        {
                                            foundSPFileParentList = true;
                                            break;
                                        }
                                    }
                                }

                                if (foundSPFileParentList)
                                {
                                    break;
                                }
                            }

                            if (!foundSPFileParentList)
                            {
                                files.Add(item);
                            }
                            else
                            {
                                dependencyListFiles.Add(item);
                            }

                            break;
                        case SPObjectType.DeploymentRoles:
                            deploymentRoles.Add(item);
                            break;
                        case SPObjectType.DeploymentRoleAssignments:
                            deploymentRoleAssignments.Add(item);
                            break;
                        case SPObjectType.DeploymentWebStructure:
                            deploymentWebStructures.Add(item);
                            break;
                        case SPObjectType.DeploymentFieldTemplate:
                            fieldTemplates.Add(item);
                            break;
                        case SPObjectType.SPContentType:
                            contentTypes.Add(item);
                            break;
                        default:
                            Logger.Write(
                                string.Format("{0} - Unexpected element type in object sort. Object Type:{1}, Offset:{2}, ID:{3}, URL:{4}", methodName, item.ObjectType, item.Offset, item.Id, item.Url),
                                TraceLevel.Warning);
                            sortedManifestObjects.Add(item);
                            break;
                    }

                    this.manifestObjects.Remove(item);
                }

                subwebs.Sort(CompareGenericObjectUrl);
                subfolders.Sort(CompareGenericObjectUrl);
                files.Sort(CompareGenericObjectUrl);
                fieldTemplates.Sort(CompareGenericObjectUrl);
                contentTypes.Sort(CompareGenericObjectUrl);
                dependencyLists.Sort(CompareGenericObjectUrl);
                dependencyListFolders.Sort(CompareGenericObjectUrl);
                dependencyListFiles.Sort(CompareGenericObjectUrl);
                dependencyListItems.Sort(CompareGenericObjectUrl);

                foreach (SPGenericObjectFlyweight web in subwebs)
                {
                    sortedManifestObjects.Add(web);

                    for (int index = 0; index < subfolders.Count; index++)
                    {
                        SPGenericObjectFlyweight folder = subfolders[index];

                        if (string.Compare(folder.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(folder);
                            subfolders.Remove(folder);
                            index--;
                        }
                    }

                    for (int index = 0; index < files.Count; index++)
                    {
                        SPGenericObjectFlyweight f = files[index];

                        if (string.Compare(f.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(f);
                            files.Remove(f);
                            index--;
                        }
                    }

                    for (int index = 0; index < fieldTemplates.Count; index++)
                    {
                        SPGenericObjectFlyweight fieldTemplate = fieldTemplates[index];

                        if (string.Compare(fieldTemplate.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(fieldTemplate);
                            fieldTemplates.Remove(fieldTemplate);
                            index--;
                        }
                    }

                    for (int index = 0; index < contentTypes.Count; index++)
                    {
                        SPGenericObjectFlyweight contentType = contentTypes[index];

                        if (string.Compare(contentType.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(contentType);
                            contentTypes.Remove(contentType);
                            index--;
                        }
                    }

                    for (int index = 0; index < dependencyLists.Count; index++)
                    {
                        SPGenericObjectFlyweight dependencyList = dependencyLists[index];

                        if (string.Compare(dependencyList.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(dependencyList);
                            dependencyLists.Remove(dependencyList);
                            index--;
                        }
                    }

                    for (int index = 0; index < dependencyListFolders.Count; index++)
                    {
                        SPGenericObjectFlyweight dependencyListFolder = dependencyListFolders[index];

                        if (string.Compare(dependencyListFolder.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(dependencyListFolder);
                            dependencyListFolders.Remove(dependencyListFolder);
                            index--;
                        }
                    }

                    for (int index = 0; index < dependencyListFiles.Count; index++)
                    {
                        SPGenericObjectFlyweight dependencyListFile = dependencyListFiles[index];

                        if (string.Compare(dependencyListFile.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(dependencyListFile);
                            dependencyListFiles.Remove(dependencyListFile);
                            index--;
                        }
                    }

                    for (int index = 0; index < dependencyListItems.Count; index++)
                    {
                        SPGenericObjectFlyweight dependencyListItem = dependencyListItems[index];

                        if (string.Compare(dependencyListItem.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(dependencyListItem);
                            dependencyListItems.Remove(dependencyListItem);
                            index--;
                        }
                    }

                    for (int index = 0; index < deploymentRoles.Count; index++)
                    {
                        SPGenericObjectFlyweight deploymentRole = deploymentRoles[index];

                        if (string.Compare(deploymentRole.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(deploymentRole);
                            deploymentRoles.Remove(deploymentRole);
                            index--;
                        }
                    }

                    for (int index = 0; index < deploymentRoleAssignments.Count; index++)
                    {
                        SPGenericObjectFlyweight deploymentRoleAssignment = deploymentRoleAssignments[index];

                        if (string.Compare(deploymentRoleAssignment.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(deploymentRoleAssignment);
                            deploymentRoleAssignments.Remove(deploymentRoleAssignment);
                            index--;
                        }
                    }

                    for (int index = 0; index < deploymentWebStructures.Count; index++)
                    {
                        SPGenericObjectFlyweight webStructure = deploymentWebStructures[index];

                        if (string.Compare(webStructure.ParentWebId, web.Id, true) == 0)
                        {
                            sortedManifestObjects.Add(webStructure);
                            deploymentWebStructures.Remove(webStructure);
                            index--;
                        }
                    }
                }

                sortedManifestObjects.AddRange(subfolders);
                sortedManifestObjects.AddRange(files);
                sortedManifestObjects.AddRange(fieldTemplates);
                sortedManifestObjects.AddRange(contentTypes);
                sortedManifestObjects.AddRange(dependencyLists);
                sortedManifestObjects.AddRange(dependencyListFolders);
                sortedManifestObjects.AddRange(dependencyListFiles);
                sortedManifestObjects.AddRange(dependencyListItems);
                sortedManifestObjects.AddRange(deploymentRoles);
                sortedManifestObjects.AddRange(deploymentRoleAssignments);
                sortedManifestObjects.AddRange(deploymentWebStructures);

                // add the deploymentFeatures objects to the end of the list.
                sortedManifestObjects.AddRange(deploymentFeatures);

                this.manifestObjects = sortedManifestObjects;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Compares the URLs of two generic objects for sorting
        /// </summary>
        /// <param name="item1">The first item to compare</param>
        /// <param name="item2">The second item to compare</param>
        /// <returns>A string that indicates the relative values of xText and yText, as shown in the following table:  Less than zero xText is less than yText.  Zero xText equals yText.  Greater than zero xText is greater than yText.</returns>
        private static int CompareGenericObjectUrl(SPGenericObjectFlyweight item1, SPGenericObjectFlyweight item2)
        {
            return string.Compare(item1.Url, item2.Url);
        }

        /// <summary>
        /// Sets the content type information for the manifest for the content type
        /// </summary>
        /// <param name="contentTypeId">The content type identifier the content type node is for</param>
        /// <param name="contentTypeNode">The content type child node to parse</param>
        /// <param name="parentWebId">The parent web identifier the content type is in</param>
        /// <param name="parentListId">The parent list identifier the content type is in</param>
        /// <param name="dirName">The hierarchical parent object of list or site</param>
        private void AddContentTypeInfo(string contentTypeId, XmlElement contentTypeNode, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            string methodName = "v2016.ExportPackageBuilder.SetContentTypeInfo";
            Logger.MethodStart(methodName);

            try
            {
                if (contentTypeNode != null)
                {
                    SPContentType contentType = new SPContentType();
                    contentType.ID = contentTypeId;

                    // since content types can be in webs, lists, or sites, the last call to the content types in manifest
                    // will have the parents sent as null for the ones the content type cannot maintain a parent.
                    contentType.ParentWebId = parentWebId.HasValue ? parentWebId.Value.ToString() : null;
                    contentType.ListId = parentListId.HasValue ? parentListId.Value.ToString() : null;
                    contentType.Scope = dirName;

                    // set the direct attributes first
                    contentType.Name = contentTypeNode.GetAttribute("Name");

                    string group = contentTypeNode.GetAttribute("Group");
                    if (!string.IsNullOrEmpty(group))
                    {
                        contentType.Group = group;
                    }

                    contentType.Description = contentTypeNode.GetAttribute("Description");

                    string nextChildByteAttribute = contentTypeNode.GetAttribute("NextChildByte");
                    if (nextChildByteAttribute.Length > 0)
                    {
                        short nextChildByte = short.Parse(nextChildByteAttribute);
                        contentType.NextChildByte = nextChildByte;
                        contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        contentType.NextChildByteSpecified = false;
                    }

                    nextChildByteAttribute = contentTypeNode.GetAttribute("Hidden");
                    if (nextChildByteAttribute.Length > 0)
                    {
                        bool hidden = GetBoolean(nextChildByteAttribute, false);
                        contentType.Hidden = (hidden ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                        contentType.HiddenSpecified = true;
                    }
                    else
                    {
                        contentType.Hidden = TRUEFALSE.FALSE;
                        contentType.HiddenSpecified = false;
                    }

                    nextChildByteAttribute = contentTypeNode.GetAttribute("ReadOnly");
                    if (nextChildByteAttribute.Length > 0)
                    {
                        bool nextChildByte = bool.Parse(nextChildByteAttribute);
                        contentType.ReadOnly = nextChildByte ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                        contentType.ReadOnlySpecified = true;
                    }
                    else
                    {
                        contentType.ReadOnly = TRUEFALSE.FALSE;
                        contentType.ReadOnlySpecified = false;
                    }

                    nextChildByteAttribute = contentTypeNode.GetAttribute("PushDownChanges");
                    if (nextChildByteAttribute.Length > 0)
                    {
                        contentType.PushDownChanges = bool.Parse(nextChildByteAttribute);
                        contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        contentType.PushDownChanges = false;
                        contentType.PushDownChangesSpecified = false;
                    }

                    contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    if (contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    XmlDocument xmlDoc = new XmlDocument();
                    int fieldCount = 3;
                    string featureIdAttr = contentTypeNode.GetAttribute("FeatureId");
                    if (!string.IsNullOrEmpty(featureIdAttr))
                    {
                        fieldCount = 4;
                    }

                    XmlAttribute[] anyAttrArray = new XmlAttribute[fieldCount];

                    anyAttrArray[0] = xmlDoc.CreateAttribute("Version");                    
                    anyAttrArray[0].Value = contentTypeNode.GetAttribute("Version");

                    anyAttrArray[1] = xmlDoc.CreateAttribute("NewDocumentControl");
                    anyAttrArray[1].Value = contentTypeNode.GetAttribute("NewDocumentControl");

                    anyAttrArray[2] = xmlDoc.CreateAttribute("Sealed");
                    anyAttrArray[2].Value = contentTypeNode.GetAttribute("Sealed");

                    if (!string.IsNullOrEmpty(featureIdAttr))
                    {
                        anyAttrArray[3] = xmlDoc.CreateAttribute("FeatureId");
                        if (featureIdAttr.StartsWith("{"))
                        {
                            anyAttrArray[3].Value = featureIdAttr;
                        }
                        else
                        {
                            // if there are no wrapping curly braces, add them
                            anyAttrArray[3].Value = "{" + featureIdAttr + "}";
                        }
                    }

                    contentType.AnyAttr = anyAttrArray;

                    // all other child nodes need to be stored in _any
                    XmlNodeList childNodes = contentTypeNode.ChildNodes;
                    contentType.Any = new XmlElement[childNodes.Count];
                    int index = 0;
                    foreach (XmlElement node in childNodes)
                    {
                        contentType.Any[index++] = node;
                    }

                    // add it to the collection manager for when it's part of the files
                    this.contentTypes.Add(contentType);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Writes the serialized manifest file out to the disk splitting the manifest at the set number of objects per file.
        /// </summary>
        public override void WriteManifestToFile()
        {
            string methodName = "v2016.ExportPackageBuilder.WriteManifestToFile";
            Logger.MethodStart(methodName);

            try
            {
                // clear the manifest file list first.  Each time we export a package,
                // we should start with a fresh new list... :D
                this.manifestFiles.Clear();

                this.SortManifestObjects();

                string fieldTemplateReplaceText = GetFieldTemplateTextToReplace(Guid.Empty);
                string listFieldReplaceText = GetListFieldTextToReplace(Guid.Empty);
                int fileCount = 0;

                for (int offset = 0; offset < this.manifestObjects.Count;)
                {
                    int objsToWrite = this.manifestObjects.Count - offset < SharePointStaticFunctions.ManifestObjectsPerFile ? this.manifestObjects.Count - offset : SharePointStaticFunctions.ManifestObjectsPerFile;
                    string filePath = GetFilePath(DeploymentFileType.Manifest, fileCount);
                    fileCount++;

                    using (StreamWriter sw = File.CreateText(filePath))
                    {
                        SPGenericObjectCollection1 collectionManager = new SPGenericObjectCollection1();

                        // we want to ensure order is preserved across manifest files.
                        collectionManager.SPObject = this.cache.GetRange(this.manifestObjects, offset, objsToWrite);

                        string sxml = this.Serialize(collectionManager, DeploymentFileType.Manifest);

                        // replace the fake guids with CDATA stored elsewhere or in the files list.
                        int fieldTemplatePosition = sxml.IndexOf(fieldTemplateReplaceText);
                        int listFieldPosition = sxml.IndexOf(listFieldReplaceText);
                        while (fieldTemplatePosition >= 0 || listFieldPosition >= 0)
                        {
                            string textWithGuid = string.Empty;
                            string textToUse = string.Empty;
                            int indexOf = 0;
                            
                            if (fieldTemplatePosition >= 0 && ((listFieldPosition >= 0 && fieldTemplatePosition < listFieldPosition) || listFieldPosition < 0))
                            {
                                textWithGuid = sxml.Substring(fieldTemplatePosition + fieldTemplateReplaceText.Length, GuidStringLength);
                                indexOf = fieldTemplatePosition;

                                try
                                {
                                    textToUse = GetFieldTemplateTextToReplace(new Guid(textWithGuid));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(string.Format("{0} - Exception parsing GUID from {1}: {2}", methodName, textWithGuid, ex), true);
                                    throw;
                                }
                            }
                            else
                            {
                                textWithGuid = sxml.Substring(listFieldPosition + listFieldReplaceText.Length, GuidStringLength);
                                indexOf = listFieldPosition;

                                try
                                {
                                    textToUse = GetListFieldTextToReplace(new Guid(textWithGuid));
                                }
                                catch (Exception ex)
                                {
                                    Logger.Fail(string.Format("{0} - Exception parsing GUID from {1}: {2}", methodName, textWithGuid, ex), true);
                                    throw;
                                }
                            }

                            string firstHalf = sxml.Substring(0, indexOf);
                            firstHalf = CleanXml(firstHalf);
                            sw.Write(firstHalf);

                            sxml = sxml.Substring(indexOf + textToUse.Length);

                            string fileToScan = GetTempExportFilePath(textWithGuid);
                            if (!TempExportFileExists(fileToScan))
                            {
                                Logger.Write(string.Format("{0} - Expected temporary file does not exist: {1}", methodName, fileToScan));

                                // allow the loop to continue (leaving it out of the package) for DR purposes.
                            }
                            else
                            {
                                string fromJunkFile = File.ReadAllText(fileToScan);
                                fromJunkFile = CleanXml(fromJunkFile);
                                sw.Write(fromJunkFile);

                                File.Delete(fileToScan);
                            }

                            // find the next one (form or schema)
                            if (fieldTemplatePosition >= 0)
                            {
                                fieldTemplatePosition = sxml.IndexOf(fieldTemplateReplaceText);
                            }

                            if (listFieldPosition >= 0)
                            {
                                listFieldPosition = sxml.IndexOf(listFieldReplaceText);
                            }
                        }

                        sxml = CleanXml(sxml);
                        sw.Write(sxml);
                    }

                    SPManifestFile manifest = new SPManifestFile();
                    manifest.Name = Path.GetFileName(filePath);
                    this.manifestFiles.Add(manifest);

                    offset += objsToWrite;
                }
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception: {1}", methodName, ex), true);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a role for the package
        /// </summary>
        /// <param name="roleId">The identifier for the role</param>
        /// <param name="title">The title of the role</param>
        /// <param name="description">The description of the role</param>
        /// <param name="permMask">The permission mask for access to the role</param>
        /// <param name="hidden">Whether or not the role is hidden</param>
        /// <param name="roleType">The type of the role</param>
        /// <param name="roleOrder">The order in the set of roles to install</param>
        public void AddRole(int roleId, string title, string description, long permMask, bool hidden, short roleType, int roleOrder)
        {
            string methodName = "v2016.ExportPackageBuilder.AddRole";
            Logger.MethodStart(methodName);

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
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a role assignment for the package
        /// </summary>
        /// <param name="anonymousPermMask">The anonymous permission mask for access to the role</param>
        /// <param name="objectUrl">The URL to the object the role assignment is added to</param>
        /// <param name="roleDefinitionsWebId">The web identifier the web identifier the role definitions are located</param>
        /// <param name="roleDefnWebUrl">The web URL the role definitions are located</param>
        /// <param name="objectId">The identifier of the object the role assignment is added to</param>
        /// <param name="objectType">The type of object the role assignment is added to</param>
        /// <param name="scopeId">The scope identifier of the role assignment</param>
        /// <param name="roleIds">A list of role identifiers to be added for the target object</param>
        /// <param name="principalIds">A list of principals identifiers to be added for the target object</param>
        public void AddRoleAssignment(long anonymousPermMask, string objectUrl, Guid roleDefinitionsWebId, string roleDefnWebUrl, Guid objectId, int objectType, Guid scopeId, int[] roleIds, int[] principalIds)
        {
            string methodName = "v2016.ExportPackageBuilder.AddRoleAssignment";
            Logger.MethodStart(methodName);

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

                if (roleIds != null && principalIds != null && roleIds.Length == principalIds.Length)
                {
                    for (int index = 0; index < roleIds.Length; index++)
                    {
                        DeploymentAssignment assignment = new DeploymentAssignment();
                        assignment.RoleId = roleIds[index].ToString();
                        assignment.PrincipalId = principalIds[index].ToString();
                        assignments.Add(assignment);
                    }
                }

                roleAssignment.Assignment = assignments.ToArray();
                this.roleAssignments.Add(roleAssignment);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the URL of an object in the manifest files
        /// </summary>
        /// <param name="id">The identifier to match against in the manifest files</param>
        /// <returns>The URL of the object in the manifest file if found. Otherwise, an empty string.</returns>
        public string GetManifestObjectUrl(Guid id)
        {
            string methodName = "v2016.ExportPackageBuilder.GetManifestObjectUrl";
            Logger.MethodStart(methodName);

            try
            {
                string objUrl = string.Empty;
                string findMe = id.ToString();

                foreach (SPGenericObjectFlyweight obj in this.manifestObjects)
                {
                    if (string.Compare(findMe, obj.Id, true) == 0)
                    {
                        objUrl = obj.Url;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(objUrl))
                {
                    foreach (SPGenericObjectFlyweight obj in this.manifestObjects)
                    {
                        if (obj.ObjectType == SPObjectType.SPListItem)
                        {
                            SPListItemFlyweight listItem = obj as SPListItemFlyweight;
                            if (string.Compare(findMe, listItem.DocId, true) == 0)
                            {
                                objUrl = obj.Url;
                                break;
                            }
                        }
                    }
                }

                return objUrl;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a requirement to the collection
        /// </summary>
        /// <param name="id">The identifier for the requirement</param>
        /// <param name="name">The name for the requirement</param>
        /// <param name="data">The data for the requirement</param>
        /// <param name="type">The type of requirement</param>
        public void AddRequirement(Guid id, string name, string data, RequirementObjectType type)
        {
            string methodName = "v2016.ExportPackageBuilder.AddRequirement";
            Logger.MethodStart(methodName);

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
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets whether a user with the specified system identifier exists
        /// </summary>
        /// <param name="id">The id of the user record</param>
        /// <returns>True if the user exists in the users collection. Otherwise, false.</returns>
        public bool UserAdded(int id)
        {
            return this.users.ContainsKey(id);
        }

        /// <summary>
        /// Adds a user to the user collection in the group map file.
        /// </summary>
        /// <param name="systemId">The system identifier of the user</param>
        /// <param name="id">The id of the user (not the same as systemId)</param>
        /// <param name="name">The name of the user</param>
        /// <param name="login">The login name of the user</param>
        /// <param name="email">The email of the user</param>
        /// <param name="flags">The flags setting for the user</param>
        /// <param name="isDomainGroup">Whether or not the user is a domain group</param>
        /// <param name="isDeleted">Whether or not the user is deleted</param>
        /// <param name="mobilePhone">The mobile phone for the user</param>
        public void AddUser(string systemId, int id, string name, string login, string email, int flags, bool isDomainGroup, bool isDeleted, string mobilePhone)
        {
            string methodName = "v2016.ExportPackageBuilder.AddUser";
            Logger.MethodStart(methodName);

            try
            {
                if (!this.users.ContainsKey(id))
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
                    user.Flags = flags;
                    user.FlagsSpecified = true;
                    user.MobilePhone = mobilePhone;

                    this.users.Add(id, user);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets whether a group with the specified system identifier exists
        /// </summary>
        /// <param name="id">The id of the user record</param>
        /// <returns>True if the user exists in the users collection. Otherwise, false.</returns>
        public bool GroupAdded(int id)
        {
            return this.groups.ContainsKey(id);
        }

        /// <summary>
        /// Adds a group to the group collection in the group map file that doesn't exist in the target system, or allows for updating the group with a different ownerId from the target.
        /// </summary>
        /// <param name="id">The id of the group</param>
        /// <param name="title">The title of the group</param>
        /// <param name="description">The description of the group</param>
        /// <param name="ownerId">The ID of the group owner account</param>
        /// <param name="ownerIsUser">Indicate if ownerId is a UserID.  If false, then ownerId is a GroupId.</param>
        /// <param name="requestToJoinLeaveEmail">What email to send when a user requests to join or leave this group.</param>
        /// <param name="flags">Miscellaneous flags to define the behavior of the group.</param>
        public void AddOrUpdateGroup(int id, string title, string description, int ownerId, bool ownerIsUser, string requestToJoinLeaveEmail, int flags)
        {
            string methodName = "v2016.ExportPackageBuilder.AddOrUpdateGroup";
            Logger.MethodStart(methodName);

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

                if (flags != 0)
                {
                    if ((flags & 1) == 1)
                    {
                        group.OnlyAllowMembersViewMembershipSpecified = true;
                        group.OnlyAllowMembersViewMembership = true;
                    }

                    if ((flags & 2) == 2)
                    {
                        group.AllowMembersEditMembershipSpecified = true;
                        group.AllowMembersEditMembership = true;
                    }

                    if ((flags & 4) == 4)
                    {
                        group.AllowRequestToJoinLeaveSpecified = true;
                        group.AllowRequestToJoinLeave = true;
                    }

                    if ((flags & 8) == 8)
                    {
                        group.AutoAcceptRequestToJoinLeaveSpecified = true;
                        group.AutoAcceptRequestToJoinLeave = true;
                    }
                }
                
                if (!this.groups.ContainsKey(id))
                {
                    this.groups.Add(id, group);
                }
                else
                {
                    this.groups[id] = group;
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public int[] GetGroupIds()
        {
            return groups.Keys.ToArray();
        }

        /// <summary>
        /// Adds a group to the group collection in the group map file that doesn't exist in the target system, or allows for updating an existing group with a different ownerId from the target.
        /// </summary>
        /// <param name="id">The id of the group</param>
        /// <param name="ownerId">The ID of the group owner account</param>
        public void UpdateGroupOwnerId(int id, int ownerId)
        {
            if (this.groups.ContainsKey(id))
            {
                this.groups[id].Owner = ownerId.ToString();
            }
        }

        /// <summary>
        /// Gets a group id by matching the name passed with the group name
        /// </summary>
        /// <param name="name">The name of the group to match</param>
        /// <returns>The group id</returns>
        public int GetGroupId(string name)
        {
            foreach (DeploymentGroup group in this.groups.Values)
            {
                if (string.Compare(group.Name, name, true) == 0)
                {
                    return int.Parse(group.Id);
                }
            }

            return -1;
        }

        /// <summary>
        /// Adds a user to a group
        /// </summary>
        /// <param name="groupId">The id of the group</param>
        /// <param name="userId">The id of the user</param>
        public void AddMemberToGroup(int groupId, int userId)
        {
            string methodName = "v2016.ExportPackageBuilder.AddMemberToGroup";
            Logger.MethodStart(methodName);

            try
            {
                if (this.groups.ContainsKey(groupId))
                {
                    DeploymentGroup group = this.groups[groupId];
                    DeploymentGroupMember member = new DeploymentGroupMember();
                    member.UserId = userId.ToString();

                    List<DeploymentGroupMember> members = new List<DeploymentGroupMember>();
                    if (group.Member != null && group.Member.Length > 0)
                    {
                        members.AddRange(group.Member);
                    }

                    members.Add(member);
                    group.Member = members.ToArray();
                }
                else
                {
                    Logger.Write(string.Format("{0} - Attempted to add member {1} to group {2} but group does not exist.", methodName, userId, groupId), TraceLevel.Warning);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a file to the manifest
        /// </summary>
        /// <param name="id">The identifier of the file to add</param>
        /// <param name="webRelativeUrl">The URL of the file, relative to the web</param>
        /// <param name="name">The name of the file</param>
        /// <param name="parentId">The identifier of the parent folder of the file (or of the web root)</param>
        /// <param name="listId">The list id the parent of the file is in</param>
        /// <param name="version">The version of the file</param>
        /// <param name="ghosted">Whether the file is ghosted or not</param>
        /// <param name="setupPath">The setup path of the file</param>
        /// <param name="setupPathUserId">The setup path user identifier of the file</param>
        /// <param name="setupPathVersion">The setup path version of the file</param>
        /// <param name="properties">The properties of the file</param>
        /// <param name="parentWebId">The web identifier the file is in</param>
        /// <param name="parentWebUrl">The web URL the file is in</param>
        /// <param name="timeCreated">The time the file was created</param>
        /// <param name="timeLastModified">The time the file was last modified</param>
        /// <returns>The full path to the content file created on disk</returns>
        public string AddFile(Guid id, string webRelativeUrl, string name, Guid parentId, Guid? listId, string version, bool ghosted, string setupPath, int? setupPathUserId, byte setupPathVersion, string properties, Guid parentWebId, string parentWebUrl, DateTime timeCreated, DateTime timeLastModified)
        {
            string methodName = "v2016.ExportPackageBuilder.AddFile";
            Logger.MethodStart(methodName);
            
            try
            {
                string docPath = CreateFile();

                SPFile objFile = new SPFile();
                objFile.Id = id.ToString();
                objFile.Url = webRelativeUrl;
                objFile.Name = name;
                objFile.ParentWebId = parentWebId.ToString();
                objFile.ParentWebUrl = parentWebUrl;
                objFile.ParentId = parentId.ToString();
                if (listId.HasValue)
                {
                    objFile.ListId = listId.Value.ToString();
                }

                objFile.TimeCreated = timeCreated;
                objFile.TimeCreatedSpecified = true;
                objFile.TimeLastModified = timeLastModified;
                objFile.TimeLastModifiedSpecified = true;
                objFile.Version = version;
                objFile.IsGhosted = ghosted;
                objFile.IsGhostedSpecified = true;
                objFile.SetupPath = setupPath;
                if (setupPathUserId.HasValue)
                {
                    objFile.SetupPathUser = setupPathUserId.Value.ToString();
                }

                objFile.SetupPathVersion = (sbyte)setupPathVersion;
                objFile.Properties = ParseMetaInfo(properties).ToArray();
                if (objFile.Properties.Length == 0)
                {
                    objFile.Properties = null;
                }

                objFile.FileValue = Path.GetFileName(docPath);
                this.files.Add(id, objFile);

                return docPath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a folder to the manifest
        /// </summary>
        /// <param name="id">The identifier of the folder to add</param>
        /// <param name="webRelativeUrl">The URL to the folder relative to the web</param>
        /// <param name="folderName">The name of the folder</param>
        /// <param name="parentFolderId">The parent folder identifier of the folder being added</param>
        /// <param name="properties">The properties of the folder</param>
        /// <param name="authorId">The author identifier of the folder</param>
        /// <param name="editorId">The editor identifier of the folder</param>
        /// <param name="timeCreated">The time the folder was created</param>
        /// <param name="timeLastModified">The time the folder was last modified</param>
        /// <param name="welcomePageUrl">The welcome page URL of the folder</param>
        /// <param name="listItemIntId">The list item level ID to the folder</param>
        /// <param name="parentWebId">The web identifier the folder is in</param>
        /// <param name="parentWebUrl">The web URL the folder is in</param>
        /// <param name="containingDocumentLibraryId">The document library identifier the folder belongs to or NULL if it doesn't belong to that type</param>
        public void AddFolder(Guid id, string webRelativeUrl, string folderName, Guid parentFolderId, string properties, int? authorId, int? editorId, DateTime timeCreated, DateTime timeLastModified, string welcomePageUrl, int? listItemIntId, Guid parentWebId, string parentWebUrl, Guid? containingDocumentLibraryId)
        {
            string methodName = "v2016.ExportPackageBuilder.AddFolder";
            Logger.MethodStart(methodName);

            try
            {
                SPFolder objFolder = new SPFolder();
                objFolder.Id = id.ToString();
                objFolder.Url = SharePointStaticFunctions.CombineSharePointPaths(webRelativeUrl, folderName);
                objFolder.Name = folderName;
                objFolder.ParentFolderId = parentFolderId == Guid.Empty ? Guid.NewGuid().ToString() : parentFolderId.ToString();

                objFolder.TimeCreated = timeCreated;
                objFolder.TimeLastModified = timeLastModified;
                objFolder.TimeCreatedSpecified = objFolder.TimeLastModifiedSpecified = true;

                if (!string.IsNullOrEmpty(welcomePageUrl))
                {
                    objFolder.WelcomePageUrl = welcomePageUrl;
                }

                if (listItemIntId.HasValue)
                {
                    objFolder.ListItemIntId = listItemIntId.Value;
                }

                objFolder.ListItemIntIdSpecified = listItemIntId.HasValue;

                if (parentWebId != Guid.Empty)
                {
                    objFolder.ParentWebId = parentWebId.ToString();
                }

                if (!string.IsNullOrEmpty(parentWebUrl))
                {
                    objFolder.ParentWebUrl = parentWebUrl;
                }

                if (containingDocumentLibraryId.HasValue)
                {
                    objFolder.ContainingDocumentLibrary = containingDocumentLibraryId.ToString();
                }

                // for SharePoint 2007, we'll ensure we don't include the default admin identifier,
                // and cannot do that with SharePoint 2010, which always includes a valid identifier.
                if (authorId.HasValue && authorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    objFolder.Author = authorId.Value.ToString();
                }

                if (editorId.HasValue && editorId.Value != SharePointConstants.ADMIN_USER_ID)
                {
                    objFolder.ModifiedBy = editorId.Value.ToString();
                }

                if (!string.IsNullOrEmpty(properties))
                {
                    objFolder.Properties = ParseMetaInfo(properties).ToArray();
                }

                // we will replace these later in the package, but there's a restriction in the schema validation to have a value in here
                objFolder.SortBehavior = "1";

                this.folders.Add(id, objFolder);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a content type to the manifest
        /// </summary>
        /// <param name="contentTypeId">The identifier of the content type to add</param>
        /// <param name="contentTypeDefinition">The definition for the content type in the SharePoint content database</param>
        /// <param name="parentWebId">The parent web ID where the content type is located</param>
        /// <param name="parentListId">The parent list ID where the content type is located</param>
        /// <param name="dirName">The hierarchical parent object of list or site</param>
        public void AddContentType(string contentTypeId, string contentTypeDefinition, Guid? parentWebId, Guid? parentListId, string dirName)
        {
            string methodName = "v2016.ExportPackageBuilder.AddContentType";
            Logger.MethodStart(methodName);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(contentTypeDefinition);
                XmlNodeList childNodes = xmlDoc.GetElementsByTagName("ContentType");
                if (childNodes.Count > 0)
                {
                    AddContentTypeInfo(contentTypeId, (XmlElement)childNodes[0], parentWebId, parentListId, dirName);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a view form to the manifest
        /// </summary>
        /// <param name="id">The identifier of the form to add</param>
        /// <param name="type">The type of form to add</param>
        public void AddViewForm(string id, string type)
        {
            string methodName = "v2016.ExportPackageBuilder.AddViewForm";
            Logger.MethodStart(methodName);

            try
            {
                SPViewForm viewForm = new SPViewForm();
                viewForm.Id = id;
                viewForm.Type = type;
                this.viewForms.Add(viewForm);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds the identifier of a lookup list to deduplicate the lookup lists
        /// </summary>
        /// <param name="listId">The Guid of the list</param>
        public void AddLookupListMap(Guid listId)
        {
            if (!this.lookupLists.Contains(listId))
            {
                this.lookupLists.Add(listId);
            }
        }

        /// <summary>
        /// Adds the lookup list to the lookup list map file
        /// </summary>
        /// <param name="id">The identifier of the lookup map list to add</param>
        /// <param name="url">The URL of the lookup map list, relative to the root of the site</param>
        /// <param name="isIncluded">Whether or not the list is included in this package</param>
        public void AddLookupListMapToFile(Guid id, string url, bool isIncluded)
        {
            string methodName = "v2016.ExportPackageBuilder.AddLookupListMapToFile";
            Logger.MethodStart(methodName);
            try
            {
                if (!this.lookupListMap.ContainsKey(id))
                {
                    SPLookupList lookupList = new SPLookupList();
                    lookupList.Id = id.ToString();
                    lookupList.Url = url;
                    lookupList.Included = isIncluded;
                    lookupList.IncludedSpecified = true;
                    lookupList.LookupItems = new SPLookupItem[0];
                    this.lookupListMap.Add(id, lookupList);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds the lookup item to the lookup list map
        /// </summary>
        /// <param name="id">The identifier of the lookup item list to add</param>
        /// <param name="url">The URL of the lookup list item, relative to the root of the site</param>
        /// <param name="isIncluded">Whether or not the list item is included in this package</param>
        /// <param name="rowId">The identifier of the row item</param>
        /// <param name="docId">The identifier of the document of the list item</param>
        /// <param name="docLeafName">The name of the document for the list item</param>
        public void AddLookupItem(Guid id, string url, bool isIncluded, int? rowId, Guid? docId, string docLeafName)
        {
            string methodName = "v2016.ExportPackageBuilder.AddLookupItem";
            Logger.MethodStart(methodName);

            try
            {
                if (this.lookupListMap.ContainsKey(id))
                {
                    List<SPLookupItem> lookupItems = new List<SPLookupItem>();

                    if (this.lookupListMap[id].LookupItems != null)
                    {
                        foreach (SPLookupItem lookupItem in this.lookupListMap[id].LookupItems)
                        {
                            if (lookupItem.Id == rowId.Value.ToString())
                            {
                                if (lookupItem.DocId == docId.Value.ToString())
                                {
                                    return;
                                }
                            }
                        }

                        lookupItems.AddRange(this.lookupListMap[id].LookupItems);
                        SPLookupItem item = new SPLookupItem();
                        item.DocId = docId.Value.ToString();
                        item.Id = rowId.Value.ToString();
                        item.Included = isIncluded;
                        item.IncludedSpecified = true;

                        // assume, the URL is the direct path to the object (no "file.aspx?id=x" to parse)
                        if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(docLeafName))
                        {
                            item.Url = SharePointStaticFunctions.CombineSharePointPaths(url, docLeafName);
                        }
                        else
                        {
                            item.Url = string.Empty;
                        }

                        lookupItems.Add(item);
                        this.lookupListMap[id].LookupItems = lookupItems.ToArray();
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the collection of supported lookup lists in the package
        /// </summary>
        /// <returns>The collection of supported lookup lists in the package</returns>
        public ReadOnlyCollection<Guid> GetLookupLists()
        {
            return new List<Guid>(this.lookupLists).AsReadOnly();
        }

        /// <summary>
        /// Merges one package builder into this one
        /// </summary>
        /// <param name="otherBuilder">The package builder to merge from</param>
        public void MergePackage(IExportPackageBuilder otherBuilder)
        {
            string methodName = "v2016.ExportPackageBuilder.MergePackage";
            Logger.MethodStart(methodName);

            try
            {
                ExportPackageBuilder builder = otherBuilder as ExportPackageBuilder;
                if (builder == null)
                {
                    return;
                }

                // merge the manifest objects into the current list.
                // because of the dictionary structure, we're guaranteed unique ids within the manifest file
                this.manifestObjects.AddRange(builder.manifestObjects);

                // merge the requirements (a little more checking so we don't have duplicate entries)
                if (this.requirementObjects.Count <= 0)
                {
                    this.requirementObjects.AddRange(builder.requirementObjects);
                }
                else
                {
                    if (builder.requirementObjects.Count > 0)
                    {
                        foreach (SPRequirement otherRequirement in builder.requirementObjects)
                        {
                            bool foundRequirement = false;

                            foreach (SPRequirement requirement in this.requirementObjects)
                            {
                                if (string.Compare(requirement.Id, otherRequirement.Id, true) == 0)
                                {
                                    if (string.Compare(requirement.Data, otherRequirement.Data, true) == 0)
                                    {
                                        foundRequirement = true;
                                        break;
                                    }
                                }
                            }

                            if (!foundRequirement)
                            {
                                this.requirementObjects.Add(otherRequirement);
                            }
                        }
                    }
                }

                // make sure we only add the same user or group once
                foreach (int id in builder.users.Keys)
                {
                    if (!this.users.ContainsKey(id))
                    {
                        this.users.Add(id, builder.users[id]);
                    }
                }

                foreach (int id in builder.groups.Keys)
                {
                    if (!this.groups.ContainsKey(id))
                    {
                        this.groups.Add(id, builder.groups[id]);
                    }
                }

                // add the view forms, but we really don't need to confirm uniqueness since id guarantees that
                this.viewForms.AddRange(builder.viewForms);

                // add any site lookup mappings (using the identifier as the unique key) - combining lists means downloading it
                foreach (Guid id in builder.lookupListMap.Keys)
                {
                    if (!this.lookupListMap.ContainsKey(id))
                    {
                        this.lookupListMap.Add(id, builder.lookupListMap[id]);
                    }
                    else
                    {
                        // check the lookup list items to see if we can add anything to the list items
                        if (builder.lookupListMap[id].LookupItems.Length > 0)
                        {
                            List<SPLookupItem> lstSPItems = new List<SPLookupItem>();

                            if (this.lookupListMap[id].LookupItems.Length == 0)
                            {
                                // add them all since we don't have any items for this list in the other map
                                lstSPItems.AddRange(builder.lookupListMap[id].LookupItems);
                            }
                            else
                            {
                                lstSPItems.AddRange(this.lookupListMap[id].LookupItems);

                                foreach (SPLookupItem itemToAdd in builder.lookupListMap[id].LookupItems)
                                {
                                    bool foundAMatch = false;

                                    foreach (SPLookupItem preExistingItem in this.lookupListMap[id].LookupItems)
                                    {
                                        if (itemToAdd.DocId == preExistingItem.DocId && itemToAdd.Id == preExistingItem.Id && itemToAdd.Url == preExistingItem.Url)
                                        {
                                            foundAMatch = true;
                                            break;
                                        }
                                    }

                                    if (!foundAMatch)
                                    {
                                        lstSPItems.Add(itemToAdd);
                                    }
                                }
                            }

                            if (lstSPItems.Count > 0)
                            {
                                this.lookupListMap[id].LookupItems = lstSPItems.ToArray();
                            }
                        }
                    }
                }

                // add any site field templates
                foreach (KeyValuePair<Guid, string> fieldKeyValuePair in builder.siteFieldTemplatesXml)
                {
                    if (this.siteFieldTemplatesXml.ContainsKey(fieldKeyValuePair.Key))
                    {
                        this.siteFieldTemplatesXml[fieldKeyValuePair.Key] = fieldKeyValuePair.Value;
                    }
                    else
                    {
                        this.siteFieldTemplatesXml.Add(fieldKeyValuePair.Key, fieldKeyValuePair.Value);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Cleans up any files on disk from the temporary export
        /// </summary>
        public void Cleanup()
        {
            this.DeleteTemporaryFolder();
        }

        /// <summary>
        /// Cleans up the lookup lists to determine if they should be included in the manifest
        /// </summary>
        protected override void CleanupLookupLists()
        {
            // do nothing since we don't include lookup list maps through ($SPExport "type" "lookup")
            if (this.lookupListMap.Count <= 0)
            {
                return;
            }

            Dictionary<Guid, SPGenericObjectFlyweight> listDocuments = new Dictionary<Guid, SPGenericObjectFlyweight>();
            Dictionary<string, SPGenericObjectFlyweight> listDocIds = new Dictionary<string, SPGenericObjectFlyweight>();

            foreach (SPGenericObjectFlyweight objZero in this.manifestObjects)
            {
                if (objZero.ObjectType == SPObjectType.SPDocumentLibrary ||
                    objZero.ObjectType == SPObjectType.SPList ||
                    objZero.ObjectType == SPObjectType.SPPictureLibrary)
                {
                    listDocuments.Add(new Guid(objZero.Id), objZero);
                }
                else if (objZero.ObjectType == SPObjectType.SPListItem)
                {
                    SPListItemFlyweight item = objZero as SPListItemFlyweight;
                    listDocIds.Add(item.DocId, objZero);
                }
            }

            foreach (Guid key in this.lookupListMap.Keys)
            {
                if (listDocuments.ContainsKey(key))
                {
                    SPLookupList map = this.lookupListMap[key];
                    map.Included = true;
                    map.IncludedSpecified = true;
                    map.Url = listDocuments[key].Url;

                    if (listDocIds.Count > 0)
                    {
                        foreach (SPLookupItem lookupItem in map.LookupItems)
                        {
                            if (listDocIds.ContainsKey(lookupItem.DocId))
                            {
                                lookupItem.Included = true;
                                lookupItem.IncludedSpecified = true;
                                lookupItem.Url = listDocIds[lookupItem.DocId].Url;
                            }
                        }
                    }
                }
            }
        }
    }
}
