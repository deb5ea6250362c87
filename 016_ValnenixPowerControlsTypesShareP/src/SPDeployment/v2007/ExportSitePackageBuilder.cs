/*
 * Collects the settings and contents of one web in the 2007 package layout and turns them into
 * manifest entries. The constructor fills an SPWeb from many settings and registers the web as an
 * export object and a root object. The Add methods then gather folders, features, event receivers,
 * field templates, web parts and navigation nodes into fields of this class and of the base
 * builder. CreateManifest runs last: it wraps each gathered object in an SPGenericObject, passes
 * it through the shared cache and appends the result to manifestObjects. Navigation nodes must all
 * be added before AddWebStructure takes its copy of the root list, and a web part's file must
 * already be in files.
 */
using System;
using System.Collections.Generic;
using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.Data;
using System.Data;
using System.IO;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPWeb = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPWeb;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
    /// <summary>
    /// Implements a container for generating a site package based on version 2007.
    /// </summary>
    internal class ExportSitePackageBuilder : ExportPackageBuilder, IExportSitePackageBuilder
    {
        #region Fields

        /// <summary>
        /// Stays null until AddWebStructure runs, and CreateManifest writes a web structure entry
        /// only when it is set.
        /// </summary>
        private DeploymentWebStructure webStructure;
        /// <summary>
        /// The single web described by this builder; the constructor, the Set methods and
        /// CreateManifest all write into this same instance.
        /// </summary>
        private SPWeb site = new SPWeb();
        /// <summary>
        /// Filled by AddProperties; CreateManifest copies this list into site.Properties, which
        /// replaces whatever the constructor parsed from its own properties string.
        /// </summary>
        private List<DictionaryEntry> properties = new List<DictionaryEntry>();
        private List<SPFeature> features = new List<SPFeature>();
        private List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
        /// <summary>
        /// Top-level navigation nodes (parent id zero or less), in arrival order; AddWebStructure
        /// copies this list into the web structure.
        /// </summary>
        private List<DeploymentWebStructureElement> rootElement = new List<DeploymentWebStructureElement>();
        /// <summary>
        /// Children of a root node that are still waiting for their parent; they are attached when
        /// the parent id changes or on the last row, and the list is then cleared.
        /// </summary>
        private List<DeploymentWebStructureElement> childElement = new List<DeploymentWebStructureElement>();
        /// <summary>
        /// Nodes whose parent is not yet in the tree, mapped to that parent's id; a later node with
        /// that id collects them as its children.
        /// </summary>
        private Dictionary<DeploymentWebStructureElement, int> isolatedElement = new Dictionary<DeploymentWebStructureElement, int>();
        private List<DeploymentFieldTemplate> fieldTemplates = new List<DeploymentFieldTemplate>();
        /// <summary>
        /// Site-relative path of the web, built from dirName and name; it is reused as the URL for
        /// the web, its root folder, its files and its web structure.
        /// </summary>
        private string parentWebUrl = string.Empty;
        /// <summary>
        /// Guid.Empty until AddRootFolder records the root folder id.
        /// </summary>
        private Guid rootFolderId = Guid.Empty;
        /// <summary>
        /// Keeps the constructor's welcome page URL so AddRootFolder can give it to the root
        /// folder.
        /// </summary>
        private string rootFolderWelcomePageUrl = string.Empty;

        #endregion Fields

        #region Constructors

        internal ExportSitePackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid siteId, string siteCollectionUrl, string dirName, string name, string title,
            int? authorId, long language, string locale, int timeZone, string properties, DateTime timeCreated,
            int currencyLocaleIdField, long regionalSettingsLocaleIdField, string requestAccessEmailField, int timeZoneIdField,
            bool time24Field, int calendarTypeField, int adjustHijriDaysField, int collationField, short alternateCalendarTypeField, bool showWeeksField,
            short firstWeekOfYearField, short workDaysField, short workDayStartHourField, short workDayEndHourField, long firstDayOfWeekField,
            string descriptionField, string alternateHeaderField, int configurationField, bool hasUniqueRoleAssignmentsField,
            bool hasUniqueRoleDefinitionsField, string themeCompositeField, string webTemplateField, string anonymousStateField,
            bool systemCatalogsIncludedField, string welcomePageUrlField, string alternateCssUrlField, string customizedCssFilesField, string customJSUrlField, bool includeSupportingFoldersField,
            string securityProviderField, string masterUrlField, string customMasterUrlField, string siteLogoUrlField, string siteLogoDescriptionField, bool useSharedNavigationField, bool presenceEnabledField, bool syndicationEnabledField, bool quickLaunchEnabledField, bool treeViewEnabledField,
            bool parserEnabledField, bool provisionedField, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.Web, siteCollectionUrl, cache)
        {
            // An empty or null name marks the web as the root web of the collection.
            site.IsRootWeb = string.IsNullOrEmpty(name);
            // A root web gets Guid.Empty as its parent id; any other web gets a new random Guid,
            // not the id of a real parent web.
            Guid parentId = site.IsRootWeb ? Guid.Empty : Guid.NewGuid();
            site.ParentId = parentId.ToString();
            site.Id = siteId.ToString();
            site.Title = title;
            site.Name = name;
            site.Language = language;
            // The companion Specified flags set below mark each value-type setting as present, so
            // serializers that follow the Specified pattern write it out.
            site.Locale = locale.ToString();
            // This value is overwritten later in the constructor by timeZoneIdField.
            site.TimeZoneId = timeZone;

            // With no author id, Author keeps its default value.
            if (authorId.HasValue)
            {
                site.Author = authorId.Value.ToString();
            }

            site.CurrencyLocaleId = currencyLocaleIdField;
            site.CurrencyLocaleIdSpecified = true;
            site.RegionalSettingsLocaleId = regionalSettingsLocaleIdField;
            site.RegionalSettingsLocaleIdSpecified = true;
            site.RequestAccessEmail = requestAccessEmailField;
            // Replaces the timeZone value assigned earlier, so timeZoneIdField is the value that
            // ends up on the web.
            site.TimeZoneId = timeZoneIdField;
            site.TimeZoneIdSpecified = true;
            site.Time24 = time24Field;
            site.Time24Specified = true;
            site.CalendarType = calendarTypeField;
            site.CalendarTypeSpecified = true;
            site.AdjustHijriDays = adjustHijriDaysField;
            site.AdjustHijriDaysSpecified = true;
            site.Collation = collationField;
            site.CollationSpecified = true;
            site.AlternateCalendarType = alternateCalendarTypeField;
            site.AlternateCalendarTypeSpecified = true;
            site.ShowWeeks = showWeeksField;
            site.ShowWeeksSpecified = true;
            site.FirstWeekOfYear = firstWeekOfYearField;
            site.FirstWeekOfYearSpecified = true;
            site.WorkDays = workDaysField;
            site.WorkDaysSpecified = true;
            site.WorkDayStartHour = workDayStartHourField;
            site.WorkDayStartHourSpecified = true;
            site.WorkDayEndHour = workDayEndHourField;
            site.WorkDayEndHourSpecified = true;
            site.FirstDayOfWeek = firstDayOfWeekField;
            site.FirstDayOfWeekSpecified = true;
            site.Description = descriptionField;
            site.AlternateHeader = alternateHeaderField;
            site.Configuration = configurationField;
            site.ConfigurationSpecified = true;
            site.HasUniqueRoleAssignments = hasUniqueRoleAssignmentsField;
            site.HasUniqueRoleAssignmentsSpecified = true;
            site.HasUniqueRoleDefinitions = hasUniqueRoleDefinitionsField;
            site.HasUniqueRoleDefinitionsSpecified = true;
            site.Created = timeCreated;
            site.CreatedSpecified = true;
            site.ThemeComposite = themeCompositeField;
            site.WebTemplate = webTemplateField;
            // AnonymousState is marked as not specified, so the serializer leaves it out.
            site.AnonymousStateSpecified = false;
            site.SystemCatalogsIncluded = systemCatalogsIncludedField;
            site.SystemCatalogsIncludedSpecified = true;
            site.WelcomePageUrl = welcomePageUrlField;
            site.AlternateCssUrl = alternateCssUrlField;
            site.CustomizedCssFiles = customizedCssFilesField;
            site.CustomJSUrl = customJSUrlField;
            site.IncludeSupportingFolders = includeSupportingFoldersField;
            site.IncludeSupportingFoldersSpecified = true;
            site.SecurityProvider = securityProviderField;
            site.MasterUrl = masterUrlField;
            site.CustomMasterUrl = customMasterUrlField;
            site.SiteLogoUrl = siteLogoUrlField;
            site.SiteLogoDescription = siteLogoDescriptionField;
            site.UseSharedNavigation = useSharedNavigationField;
            site.UseSharedNavigationSpecified = true;
            site.PresenceEnabled = presenceEnabledField;
            site.PresenceEnabledSpecified = true;
            site.SyndicationEnabled = syndicationEnabledField;
            site.SyndicationEnabledSpecified = true;
            site.QuickLaunchEnabled = quickLaunchEnabledField;
            site.QuickLaunchEnabledSpecified = true;
            site.TreeViewEnabled = treeViewEnabledField;
            site.TreeViewEnabledSpecified = true;
            site.ParserEnabled = parserEnabledField;
            site.ParserEnabledSpecified = true;
            site.Provisioned = provisionedField;
            site.ProvisionedSpecified = true;


            // A null or empty properties string leaves site.Properties unset here; CreateManifest
            // later replaces it with the properties list in any case.
            if (!string.IsNullOrEmpty(properties))
            {
                site.Properties = ParseMetaInfo(properties).ToArray();
            }

            // parentWebUrl has no leading slash, while ServerRelativeUrl below adds one; the two
            // forms are used in different parts of the manifest.
            this.parentWebUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, name);
            this.rootFolderWelcomePageUrl = welcomePageUrlField;
            site.ServerRelativeUrl = SharePointStaticFunctions.PrependSlash(this.parentWebUrl);
            // Registers the web with the base builder as an object to export and as the root
            // object, using the same parentId that was stored on the site.
            AddExportObject(DeploymentObjectType.Web, siteId);
            AddRootObject(DeploymentObjectType.Web, siteId, this.parentWebUrl, parentId, this.parentWebUrl);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Create the manifest discirbing web package.
        /// </summary>
        public override void CreateManifest()
        {
            const string methodName = "v2007.ExportSitePackageBuilder.CreateManifest";
            Logger.MethodStart(methodName);

            try
            {
                // must have unique manifest.
                if (this.manifestObjects.Count > 0)
                {
                    // A second call returns here, so the manifest is built only once and later Add
                    // calls do not reach it.
                    return;
                }

                // The properties gathered by AddProperties replace the ones parsed in the
                // constructor; if AddProperties was never called, this list is empty.
                this.site.Properties = this.properties.ToArray();
                this.site.EventReceivers = this.eventReceivers.ToArray();
                // One wrapper per manifest entry: the type tag, its own id, its parent id and web,
                // and its URL, with the payload in Item.
                SPGenericObject tmpSPGenericObject = new SPGenericObject();

                tmpSPGenericObject.ObjectType = SPObjectType.SPWeb;
                tmpSPGenericObject.Id = this.site.Id;
                tmpSPGenericObject.ObjectTypeSpecified = true;
                tmpSPGenericObject.ParentId = this.site.ParentId;
                // For the web entry, the parent web id is the web's own id.
                tmpSPGenericObject.ParentWebId = this.site.Id;
                tmpSPGenericObject.ParentWebUrl = this.parentWebUrl;
                tmpSPGenericObject.Url = this.parentWebUrl;
                tmpSPGenericObject.Item = this.site;

                // Entries are added in a fixed order: the web, folders, files, content types,
                // field templates, roles, role assignments, the web structure if one exists, then
                // features.
                this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));                

                // A folder whose parent id is the empty Guid string gets an empty ParentId; for a
                // root web this is the root folder, since AddRootFolder copies site.ParentId into
                // it.
                string rootParentId = Guid.Empty.ToString();

                foreach (SPFolder folder in this.folders.Values)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    tmpSPGenericObject.ObjectType = SPObjectType.SPFolder;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    tmpSPGenericObject.Id = folder.Id;
                    tmpSPGenericObject.ParentId = folder.ParentFolderId == rootParentId ? string.Empty : folder.ParentFolderId;
                    tmpSPGenericObject.ParentWebId = folder.ParentWebId;
                    tmpSPGenericObject.ParentWebUrl = folder.ParentWebUrl;
                    // do it this way for this version (do not refactor)
                    string folderBaseUrl = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    tmpSPGenericObject.Url = folderBaseUrl;
                    tmpSPGenericObject.Item = folder;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));                    
                }

                foreach (SPFile spFile in this.files.Values)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    tmpSPGenericObject.Id = spFile.Id;
                    tmpSPGenericObject.ObjectType = SPObjectType.SPFile;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    tmpSPGenericObject.ParentId = spFile.ParentId;
                    tmpSPGenericObject.ParentWebId = spFile.ParentWebId;
                    tmpSPGenericObject.ParentWebUrl = spFile.ParentWebUrl;
                    // do it this way for this version (do not refactor)
                    string fileBaseUrl = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, spFile.Url);
                    tmpSPGenericObject.Url = fileBaseUrl;
                    tmpSPGenericObject.Item = spFile;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));                    
                }

                foreach (SPContentType spContentType in this.contentTypes)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    // Content types and field templates get a new random wrapper id on each call,
                    // not an id taken from the object.
                    tmpSPGenericObject.Id = Guid.NewGuid().ToString();
                    tmpSPGenericObject.ObjectType = SPObjectType.SPContentType;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    tmpSPGenericObject.ParentId = spContentType.ParentWebId;
                    tmpSPGenericObject.ParentWebId = spContentType.ParentWebId;
                    // The content type's Scope serves as both its parent web URL and its URL.
                    tmpSPGenericObject.ParentWebUrl = spContentType.Scope;
                    tmpSPGenericObject.Url = spContentType.Scope;
                    tmpSPGenericObject.Item = spContentType;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));                    
                }

                foreach (DeploymentFieldTemplate fieldTemplate in this.fieldTemplates)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    tmpSPGenericObject.Id = Guid.NewGuid().ToString();
                    tmpSPGenericObject.ObjectType = SPObjectType.DeploymentFieldTemplate;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    tmpSPGenericObject.ParentId = this.site.Id;
                    tmpSPGenericObject.ParentWebId = this.site.Id;
                    tmpSPGenericObject.ParentWebUrl = this.site.ServerRelativeUrl;
                    tmpSPGenericObject.Url = this.site.ServerRelativeUrl;
                    tmpSPGenericObject.Item = fieldTemplate;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));                    
                }

                // The roles entry is written even when there are no roles; in that case Item stays
                // null.
                tmpSPGenericObject = new SPGenericObject();
                tmpSPGenericObject.Id = Guid.NewGuid().ToString();
                tmpSPGenericObject.ObjectType = SPObjectType.DeploymentRoles;
                tmpSPGenericObject.ObjectTypeSpecified = true;
                tmpSPGenericObject.ParentId = this.site.Id;
                tmpSPGenericObject.ParentWebId = this.site.Id;
                tmpSPGenericObject.ParentWebUrl = this.site.ServerRelativeUrl;
                if (this.roles.Count > 0)
                {
                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = this.roles.ToArray();
                    tmpSPGenericObject.Item = deploymentRoles;
                }
                this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));

                // Role assignments follow the same rule: the entry is always present, and Item is
                // set only when assignments were collected.
                tmpSPGenericObject = new SPGenericObject();
                tmpSPGenericObject.Id = Guid.NewGuid().ToString();
                tmpSPGenericObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                tmpSPGenericObject.ObjectTypeSpecified = true;
                tmpSPGenericObject.ParentId = this.site.Id;
                tmpSPGenericObject.ParentWebId = this.site.Id;
                tmpSPGenericObject.ParentWebUrl = this.site.ServerRelativeUrl;
                if (this.roleAssignments.Count > 0)
                {
                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = this.roleAssignments.ToArray();
                    tmpSPGenericObject.Item = deploymentRoleAssignments;
                }

                this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));

                // Only present after AddWebStructure has been called.
                if (this.webStructure != null)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    tmpSPGenericObject.Id = Guid.NewGuid().ToString();
                    tmpSPGenericObject.ObjectType = SPObjectType.DeploymentWebStructure;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    tmpSPGenericObject.ParentId = this.site.Id;
                    tmpSPGenericObject.ParentWebId = this.site.Id;
                    tmpSPGenericObject.ParentWebUrl = this.site.ServerRelativeUrl;
                    tmpSPGenericObject.Item = this.webStructure;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));
                }

                foreach (SPFeature spFeature in this.features)
                {
                    tmpSPGenericObject = new SPGenericObject();
                    tmpSPGenericObject.Id = spFeature.Id;
                    tmpSPGenericObject.ObjectType = SPObjectType.SPFeature;
                    tmpSPGenericObject.ObjectTypeSpecified = true;
                    // Features carry no parent object, and they get a parent web id only when
                    // AddFeature stored a web id, that is, when the feature was tied to a
                    // non-empty web Guid.
                    tmpSPGenericObject.ParentId = string.Empty;
                    if (!string.IsNullOrEmpty(spFeature.WebId))
                    {
                        tmpSPGenericObject.ParentWebId = this.site.Id;
                    }
                    tmpSPGenericObject.Item = spFeature;
                    this.manifestObjects.Add(this.cache.AddItem(tmpSPGenericObject));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds an addtional field xml for list field.
        /// </summary>
        /// <param name="id">The field id.</param>
        /// <param name="xml">The field xml.</param>
        public void AddListFieldXml(Guid id, string xml)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddListFieldXml";
            Logger.MethodStart(methodName);

            try
            {
                // Insert or replace: when the same id is added again, the later XML wins.
                if (this.listFieldsXml.ContainsKey(id))
                {
                    this.listFieldsXml[id] = xml;
                }
                else
                {
                    this.listFieldsXml.Add(id, xml);
                }                
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Depth-first search through the node tree: each node is checked before its children, and
        /// the first node with a matching id is returned, or null when there is none.
        /// </summary>
        private DeploymentWebStructureElement GetExistingWebStructureElement(int id, DeploymentWebStructureElement[] elements)
        {
            foreach (DeploymentWebStructureElement element in elements)
            {
                if (element.Id == id)
                {
                    return element;
                }

                if (element.Element != null && element.Element.Length > 0)
                {
                    DeploymentWebStructureElement foundChild = GetExistingWebStructureElement(id, element.Element);
                    if (foundChild != null)
                    {
                        return foundChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Turns each name and value pair into one meta key, in the dictionary's enumeration order;
        /// an empty dictionary gives an empty array.
        /// </summary>
        private MetaDictionaryMetaKey[] AddMetaKey(Dictionary<string, string> metakeyNameValue)
        {
            List<MetaDictionaryMetaKey> metaKeys = new List<MetaDictionaryMetaKey>();
            MetaDictionaryMetaKey metaKey = null;

            foreach (KeyValuePair<string, string> metaKeyResult in metakeyNameValue)
            {
                metaKey = new MetaDictionaryMetaKey();
                metaKey.Name = metaKeyResult.Key;
                metaKey.Value = metaKeyResult.Value;
                metaKeys.Add(metaKey);
                metaKey = null;
            }

            return metaKeys.ToArray();
        }

        /// <summary>
        /// Builds one navigation node without children; the caller decides where it goes in the
        /// tree.
        /// </summary>
        private DeploymentWebStructureElement BuildWebStructureElement(int id, DateTime parentTime, byte elementType, string name, string url, Dictionary<string, string> metakeyNameValue)
        {
            DeploymentWebStructureElement originalWSEElement = new DeploymentWebStructureElement();
            originalWSEElement.Id = id;
            // On a DateTime, "zzz" gives the offset as +hh:mm, and removing the colon turns an
            // offset of +02:00 into +0200.
            string timezoneOffset = parentTime.ToString("zzz");
            timezoneOffset = timezoneOffset.Replace(":", string.Empty);
            // Gives a two-digit day, the abbreviated month name in the current culture, a
            // four-digit year, 24-hour time and then the offset, such as +0200.
            string parentedDateTime = string.Format("{0:dd MMM yyyy HH:mm:ss} {1}", parentTime, timezoneOffset);
            originalWSEElement.DateTimeParented = parentedDateTime;
            // Only two node types come out: 0 stays 0, and any other byte, such as 2 or 255,
            // becomes 1.
            originalWSEElement.Type = (DeploymentWebStructureElementType)(elementType == 0 ? 0 : 1);
            originalWSEElement.Name = name;
            originalWSEElement.Url = url;
            originalWSEElement.MetaInfo = AddMetaKey(metakeyNameValue);
            return originalWSEElement;
        }

        /// <summary>
        /// Add properties for site.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="filterPagesListId"></param>
        public void AddProperties(IDataReader reader, bool filterPagesListId = false)
        {
            // The reader is disposed when this method returns, so the caller must not use it
            // afterwards.
            using (reader)
            {
                while (reader.Read())
                {
                    // Each row replaces the list, so when the reader returns several rows, the
                    // MetaInfo of the last row is what remains.
                    this.properties = ParseMetaInfo(DbConvert.To<string>(reader["MetaInfo"], System.Text.Encoding.UTF8));
                }
            }
        }

        /// <summary>
        /// Adds an event receiver for site.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="webId">The web id.</param>
        /// <param name="hostId">The host id.</param>
        /// <param name="hostType">The host type.</param>
        /// <param name="synchronization">The synchronization.</param>
        /// <param name="type">The type.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="className">The class name.</param>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="isSite">Is it a site receiver.</param>
        /// <param name="url"></param>
        public void AddEventReceiver(Guid id, string name, Guid webId,
            Guid hostId, int hostType, int synchronization, int type, int sequenceNumber,
            string assembly, string className, string data, string filter, int credential, bool isSite, string url)
        {
            SPEventReceiverDefinition er = new SPEventReceiverDefinition();
            er.Id = id.ToString();
            er.Name = name;
            er.WebId = webId.ToString();
            er.HostId = hostId.ToString();
            // The integer values are cast straight to the enums, so out-of-range numbers are kept
            // as they are.
            er.HostType = (SPEventHostType)hostType;
            er.Type = (SPEventReceiverType)type;
            er.SequenceNumber = sequenceNumber;
            er.Assembly = assembly;
            er.Class = className;
            // Null data or filter leaves the property at its default value.
            if (data != null) { er.Data = data; }
            if (filter != null) { er.Filter = filter; }
            er.Credential = credential;
            er.CredentialSpecified = true;

            // Receivers are only gathered here; CreateManifest copies them onto the web as one
            // array.
            this.eventReceivers.Add(er);
        }

        /// <summary>
        /// Returns root folder id.
        /// </summary>
        public Guid RootFolderId
        {
            get
            {
                return this.rootFolderId;
            }
        }

        /// <summary>
        /// Adds the root folder.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="timeCreated">The time created.</param>
        /// <param name="timeLastModified">The time last modified.</param>
        public void AddRootFolder(Guid id, string properties, DateTime timeCreated, DateTime timeLastModified)
        {
            // Recorded before the folder is built, so RootFolderId reflects the most recent call.
            this.rootFolderId = id;

            SPFolder folder = new SPFolder();
            folder.Id = id.ToString();
            folder.Url = string.Empty;
            folder.Name = this.site.Name;
            // for top root site, the name is null
            if ( string.IsNullOrEmpty(folder.Name))
            {
                // Uses the last non-empty path segment as the name: a parentWebUrl of "sites/team"
                // gives "team". An empty path leaves the name empty.
                string[] parts = parentWebUrl.Split(new char[]{'/'},StringSplitOptions.RemoveEmptyEntries);
                if ( parts != null && parts.Length > 0 )
                {
                    folder.Name = parts[parts.Length - 1];
                }
            }
            // root folder does not have a parent folder, process webs independently
            folder.ParentFolderId = this.site.ParentId;
            folder.ParentWebId = this.site.Id;
            folder.ParentWebUrl = this.parentWebUrl;
            folder.TimeCreated = timeCreated;
            folder.TimeLastModified = timeLastModified;
            folder.TimeCreatedSpecified = folder.TimeLastModifiedSpecified = true;

            if (!string.IsNullOrEmpty(properties))
            {
                folder.Properties = ParseMetaInfo(properties).ToArray();
            }

            // The web's welcome page from the constructor is applied only when it is not empty.
            if (!string.IsNullOrEmpty(this.rootFolderWelcomePageUrl))
            {
                folder.WelcomePageUrl = this.rootFolderWelcomePageUrl;
            }

            // Links the web to its root folder by id, so AddRootFolder must run before
            // CreateManifest for the web to carry the link.
            site.RootFolderId = folder.Id;

            this.folders.Add(id, folder);
        }

        /// <summary>
        /// Adds a feature.
        /// </summary>
        /// <param name="id">The feature id.</param>
        /// <param name="webId">The feature web id.</param>
        /// <param name="definitionName">The feature definition name.</param>
        /// <param name="version"></param>
        /// <param name="properties">The feature properties</param>
        /// <param name="isUserSolutionFeature"></param>
        /// <param name="featureDefinitionScope"></param>
        public void AddFeature(Guid id, Guid webId, string definitionName, string version, string properties, bool isUserSolutionFeature, int featureDefinitionScope)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddFeature";
            Logger.MethodStart(methodName);

            try
            {
                SPFeature feature = new SPFeature();
                feature.Id = id.ToString();
                feature.FeatureDefinitionName = definitionName;
                // The empty Guid is stored as a null WebId, and CreateManifest then gives that
                // feature no parent web id.
                if (webId != Guid.Empty)
                {
                    feature.WebId = webId.ToString();
                }
                else
                {
                    feature.WebId = null;
                }
                // Empty feature properties leave Properties at its default value.
                if (!string.IsNullOrEmpty(properties))
                {
                    feature.Properties = properties;
                }
                this.features.Add(feature);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Add a web structure element for site.
        /// </summary>
        /// <param name="parentID">The id of parent element.</param>
        /// <param name="prevParentID">The id of previous parent element.</param>
        /// <param name="id">The element id.</param>
        /// <param name="parentTime">The time when element is created.</param>
        /// <param name="elementType">The element type.</param>
        /// <param name="name">The element display name.</param>
        /// <param name="nameResource">The name resource.</param>
        /// <param name="url">The element url.</param>
        /// <param name="numChildren">The number of child element.</param>
        /// <param name="lastRow">Is this last row.</param>
        /// <param name="metakeyNameValue"></param>
        public void AddWebStructureElement(int parentID, int prevParentID, int id, System.DateTime parentTime,
            byte elementType, string name, string nameResource, string url, int numChildren, bool lastRow, Dictionary<string, string> metakeyNameValue)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddWebStructureElement";
            Logger.MethodStart(methodName);

            try
            {
                // The rows are expected in an order where a node's parent either is already in the
                // root tree or arrives later and collects it from isolatedElement. Example: a root
                // row with id 1, then a row with parent 7 and id 9 (stored in isolatedElement),
                // then the last row with parent 1, id 7 and one child. That last row builds node 7
                // with child 9 and attaches [7] to node 1.
                DeploymentWebStructureElement originalWSEElement = null;
                if (parentID > 0)
                {
                    //adding child to root element
                    if (prevParentID > 0 && prevParentID != parentID && this.childElement != null && this.childElement.Count > 0)
                    {
                        DeploymentWebStructureElement existingWSEElement = GetExistingWebStructureElement(prevParentID, this.rootElement.ToArray());
                        existingWSEElement.Element = this.childElement.ToArray();
                        //empty child element array for next iteration
                        this.childElement.Clear();
                    }

                    // The parent is already somewhere in the tree under rootElement, so this node
                    // joins the pending children of that parent.
                    if (GetExistingWebStructureElement(parentID, this.rootElement.ToArray()) != null)
                    {
                        originalWSEElement = BuildWebStructureElement(id, parentTime, elementType, name, url, metakeyNameValue);
                        List<DeploymentWebStructureElement> children = new List<DeploymentWebStructureElement>();
                        if (numChildren > 0)
                        {
                            // Every waiting node whose parent id equals this node's id becomes a
                            // child, but only when the row reports at least one child. The entries
                            // stay in isolatedElement afterwards.
                            if (this.isolatedElement != null && this.isolatedElement.Count > 0)
                            {
                                foreach (KeyValuePair<DeploymentWebStructureElement, int> item in this.isolatedElement)
                                {
                                    if (id == item.Value)
                                    {
                                        children.Add(item.Key);
                                    }
                                }
                            }
                        }

                        originalWSEElement.Element = children.ToArray();
                        // The new node waits in childElement until a later parent change or the
                        // last row attaches the whole list to the parent.
                        this.childElement.Add(originalWSEElement);

                        originalWSEElement = null;
                    }
                    else
                    {
                        //adding child to child element
                        originalWSEElement = BuildWebStructureElement(id, parentTime, elementType, name, url, metakeyNameValue);
                        // The parent is not in the tree yet, so the node waits here, keyed by the
                        // node itself, with its parent id as the value.
                        this.isolatedElement.Add(originalWSEElement, parentID);

                        originalWSEElement = null;
                    }
                }
                else
                {
                    //adding a directory  element to rootelement
                    originalWSEElement = BuildWebStructureElement(id, parentTime, elementType, name, url, metakeyNameValue);
                    // Root nodes go straight into rootElement.
                    this.rootElement.Add(originalWSEElement);
                }

                // The last row flushes the remaining children. It looks for the current parent
                // first and then for the previous one, and nothing is attached if neither is
                // found.
                if (lastRow && this.childElement.Count > 0)
                {
                    // With a root row as the last row (parent 0), the lookup for parent id 0 finds
                    // nothing unless a node has id 0, so the previous parent id is used instead.
                    DeploymentWebStructureElement existingWSEElement = GetExistingWebStructureElement(parentID, this.rootElement.ToArray()) ?? GetExistingWebStructureElement(prevParentID, this.rootElement.ToArray());
                    if (existingWSEElement != null)
                    {
                        existingWSEElement.Element = this.childElement.ToArray();
                    }
                }

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Add a web structure for case the site is navigation enabled.
        /// </summary>
        /// <param name="useSharedNavigation">Shared navigation boolean.</param>
        public void AddWebStructure(bool useSharedNavigation)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddWebStructure";
            Logger.MethodStart(methodName);

            try
            {
                this.webStructure = new DeploymentWebStructure();
                this.webStructure.WebId = this.site.Id;
                this.webStructure.WebUrl = this.parentWebUrl;
                this.webStructure.UseSharedNavigation = useSharedNavigation;
                this.webStructure.UseSharedNavigationSpecified = true;
                this.webStructure.Data = new DeploymentWebStructureData();
                // Takes a copy of the root list at this moment: roots added later are left out,
                // but changes to the child arrays of nodes already listed still show, because the
                // nodes are the same objects.
                this.webStructure.Data.Structure = rootElement.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a web part for site.
        /// </summary>
        /// <param name="fileId">The web part file id.</param>
        /// <param name="webPartDisplayName">The web part display name.</param>
        /// <param name="webPartId">The web part id.</param>
        /// <param name="webPartTypeId">The web part type id.</param>
        /// <param name="webPartType">The web part type.</param>
        /// <param name="userOrAuthorId">The user id.</param>
        /// <param name="webPartFrameState">The web part frame state.</param>
        /// <param name="webPartWebPartOrder">The web part order.</param>
        /// <param name="webPartZoneId">The web part zone id.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="baseViewId">The base view id.</param>
        /// <param name="webPartIdProperty">The web part id property.</param>
        /// <param name="contentTypeId">The content type if part of a list.</param>
        /// <param name="tpView">The view url in case the part is an XsltListViewWebPart</param>
        /// <param name="listId">The list id.</param>
        /// <param name="listRootFolderUrl">The list root folder url.</param>
        /// <param name="allUsersProperties">All users properties.</param>
        /// <param name="perUserProperties">Per user properties.</param>
        /// <param name="solutionId">The solution id.</param>
        /// <param name="assembly"></param>
        /// <param name="tpClass"></param>
        /// <param name="source"></param>
        /// <param name="version"></param>
        /// <param name="level"></param>
        public void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId,
            int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddWebPart";
            Logger.MethodStart(methodName);

            try
            {
                // The file must already be in files under fileId. The web part is added to that
                // file and not to the web.
                SPFile webPartFile = this.files[fileId];
                // A missing list id becomes a null string for the web part.
                string id = listId == null ? null : listId.ToString();
                SPWebPart webPart = ExportPackageBuilder.CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, userOrAuthorId, webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId,
                    contentTypeId, tpView, id, listRootFolderUrl, allUsersProperties, perUserProperties, source, version, level);

                // add web part to list
                List<SPWebPart> webParts = new List<SPWebPart>();
                // Arrays have a fixed size, so the existing parts are copied into a list, the new
                // one is appended and the array is replaced; parts keep the order of the calls.
                if (webPartFile.WebParts != null && webPartFile.WebParts.Length > 0)
                {
                    webParts.AddRange(webPartFile.WebParts);
                }
                webParts.Add(webPart);
                webPartFile.WebParts = webParts.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a field template.
        /// </summary>
        /// <param name="id">The field id.</param>
        /// <param name="description">The field description.</param>
        /// <param name="fieldSchemaXML">The field definition xml.</param>
        /// <param name="groupName">The field group name.</param>
        /// <param name="name">The field name.</param>
        /// <param name="parentWebId">The parent web id.</param>
        /// <param name="scope">The field scope.</param>
        public void AddFieldTemplate(Guid id, string description, string fieldSchemaXML, string groupName, string name,
            Guid parentWebId, string scope)
        {
            const string methodName = "v2007.ExportSitePackageBuilder.AddFieldTemplate";
            Logger.MethodStart(methodName);

            try
            {
                SPField field = new SPField();

                // generate random file id
                Guid fileId = Guid.NewGuid();

                // Get reference id to be used in the manifest
                field.ID = GetFieldTemplatePlaceHolder(fileId);

                // empty node problem
                // while the xml node is right after another xml node on the same indentation,
                // the empty node is treated as a adding into another node instead of open and close a node
                // it causes the field sample xml can't be parsed.
                // fix it by replace the empty node with self-closing tag
                bool isEmptyNode = false;
                // This if has no braces, so it controls the whole using block: an empty schema is
                // not parsed at all. Malformed XML throws from the reader and ends the method.
                if (fieldSchemaXML.Length > 0)
                using (StringReader sr = new StringReader(fieldSchemaXML))
                {
                    using (XmlReader reader = XmlReader.Create(sr))
                    {
                        reader.MoveToContent();
                        // True only when the root element has no content, for example <Field
                        // Name="A"></Field>.
                        if (string.IsNullOrEmpty(reader.ReadInnerXml()))
                        {
                            isEmptyNode = true;
                        }
                    }
                }
                if (isEmptyNode)
                {
                    // Turns <Field Name="A"></Field> into <Field Name="A"/>. Every occurrence of
                    // "></Field>" is replaced, and a root that is already self-closing has no such
                    // text and stays unchanged.
                    fieldSchemaXML = fieldSchemaXML.Replace("></Field>", "/>");
                }

                // An empty schema writes no file, although the field still has a placeholder id.
                if (fieldSchemaXML.Length > 0)
                {
                    System.IO.File.WriteAllText(
                        System.IO.Path.Combine(GetTemporaryFolder(), fileId.ToString() + ".xml"),
                        fieldSchemaXML.ToString());
                }

                DeploymentFieldTemplate deploymentFieldTemplate = new DeploymentFieldTemplate();
                deploymentFieldTemplate.Description = description;
                deploymentFieldTemplate.Field = field;
                deploymentFieldTemplate.Group = groupName;
                deploymentFieldTemplate.Id = id.ToString();
                deploymentFieldTemplate.Name = name;
                deploymentFieldTemplate.ParentWebId = parentWebId.ToString();
                deploymentFieldTemplate.Scope = scope;

                // Field templates are only gathered here; CreateManifest wraps each one under the
                // web's id and server-relative URL.
                this.fieldTemplates.Add(deploymentFieldTemplate);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Indicates wether the web's master page has custom masterpage url
        /// </summary>
        public bool InheritsCustomMasterUrl()
        {
            // Defaults to true. It becomes false only when an entry with exactly the name
            // "__InheritsCustomMasterUrl" has exactly the value "False"; any other value, such as
            // "false", keeps it true.
            bool inheritsCustomMasterUrl = true;
            // Reads site.Properties, which holds the constructor's parsed properties until
            // CreateManifest replaces them, so values loaded with AddProperties are not seen
            // before then.
            if (this.site.Properties != null)
            {
                foreach (DictionaryEntry entry in site.Properties)
                {
                    if (entry.Name == "__InheritsCustomMasterUrl")
                    {
                        if (entry.Value == "False")
                        {
                            inheritsCustomMasterUrl = false;
                        }
                    }
                }
            }

            return inheritsCustomMasterUrl;
        }


        /// <summary>
        /// Indicates wether the web's master page has using the root's master url
        /// </summary>
        public bool InheritsMasterUrl()
        {
            // Same rule as above, for the "__InheritsMasterUrl" entry: only the exact text "False"
            // turns the result to false.
            bool inheritsMasterUrl = true;
            if (this.site.Properties != null)
            {
                foreach (DictionaryEntry entry in site.Properties)
                {
                    if (entry.Name == "__InheritsMasterUrl")
                    {
                        if (entry.Value == "False")
                        {
                            inheritsMasterUrl = false;
                        }
                    }
                }
            }

            return inheritsMasterUrl;
        }

        /// <summary>
        /// Replaces the master page URL set by the constructor on the web object.
        /// </summary>
        public void SetMasterUrl(string masterUrl)
        {
            this.site.MasterUrl = masterUrl;
        }

        /// <summary>
        /// Replaces the custom master page URL set by the constructor on the web object.
        /// </summary>
        public void SetCustomMasterUrl(string customMasterUrl)
        {
            this.site.CustomMasterUrl = customMasterUrl;
        }

        #endregion Methods

        /// <summary>
        /// The 2007 package schema has no user resources (they came with 2010), so the resource rows stay out of the package.
        /// </summary>
        public void AddCustomResource(System.Data.IDataReader reader)
        {
            // Only writes an info trace. The reader is neither read nor disposed here, so the
            // caller still owns it.
            Logger.Write("v2007.ExportSitePackageBuilder.AddCustomResource - a 2007 package holds no user resources; skipped", System.Diagnostics.TraceLevel.Info);
        }
    }
}
