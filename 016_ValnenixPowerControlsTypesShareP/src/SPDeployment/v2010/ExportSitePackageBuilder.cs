/*
 * Builds the manifest for exporting one SharePoint 2010 web into a deployment package. The
 * constructor copies the web's settings into an SPWeb manifest element and registers the web with
 * the base builder. The Add methods are then called to collect properties, custom resources, event
 * receivers, the root folder, features, web parts on files already added, field templates, list
 * field XML and navigation rows into private lists and inherited collections.
 * AddWebStructureElement must receive every navigation row before AddWebStructure snapshots the
 * tree. CreateManifest runs once at the end: it attaches the collected sub-elements to the web,
 * wraps each exported object in an SPGenericObject, passes it through the cache, and appends the
 * result to manifestObjects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Linq;
using System.IO;

using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPWeb = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPWeb;
using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceDefinition;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;
using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceValues;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    /// <summary>
    /// Helper class used to create a deployment package for a SharePoint 2010 Subweb.
    /// </summary>
    /// <remarks>
    /// DataAccess 4.3.0
	/// Manifest 4.3.0 
    /// </remarks>
    internal class ExportSitePackageBuilder : ExportPackageBuilder, IExportSitePackageBuilder
    {
        // Teamsites
        private DeploymentWebStructure webStructure;

        /// <summary>
        /// Manifest element for the exported web. The constructor fills it, and CreateManifest
        /// attaches the collected child arrays to it and emits it as the first manifest object.
        /// </summary>
        private SPWeb site = new SPWeb();
        /// <summary>
        /// Web property bag entries, replaced wholesale by AddProperties. CreateManifest copies
        /// this list over site.Properties, so the constructor-parsed entries stay in place only
        /// until then.
        /// </summary>
        private List<DictionaryEntry> properties = new List<DictionaryEntry>();
        private List<SPFeature> features = new List<SPFeature>();
        /// <summary>
        /// Receivers added with isSite true. CreateManifest sets SiteEventReceivers only when this
        /// list is non-empty, so an empty list leaves that element unset rather than empty.
        /// </summary>
        private List<SPEventReceiverDefinition> siteEventReceivers = new List<SPEventReceiverDefinition>();
        private List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
        private List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();
        private List<SPUserCustomActionDefinition> userCustomActions = new List<SPUserCustomActionDefinition>();
        /// <summary>
        /// Top-level navigation elements. Child elements are attached beneath these in place, so a
        /// search of this list reaches the whole built tree.
        /// </summary>
        private List<DeploymentWebStructureElement> rootElement = new List<DeploymentWebStructureElement>();
        /// <summary>
        /// Buffer of children for the parent currently being read. It is moved onto that parent's
        /// Element array when the parent id changes or on the last row.
        /// </summary>
        private List<DeploymentWebStructureElement> childElement = new List<DeploymentWebStructureElement>();
        /// <summary>
        /// Elements whose parent was not yet in the tree when they arrived, each mapped to its
        /// parent id. They are attached when an element with that id is built with numChildren
        /// above zero. Entries are never removed.
        /// </summary>
        private Dictionary<DeploymentWebStructureElement,int> isolatedElement = new Dictionary<DeploymentWebStructureElement, int>();
        private List<DeploymentFieldTemplate> fieldTemplates = new List<DeploymentFieldTemplate>();

        /// <summary>
        /// Web URL built from dirName and name. It is used, without a leading slash, as the Url and
        /// ParentWebUrl of the web, its root folder, its files and the web structure.
        /// </summary>
        private string parentWebUrl = string.Empty;
        /// <summary>
        /// Stays Guid.Empty until AddRootFolder runs.
        /// </summary>
        private Guid rootFolderId = Guid.Empty;
        /// <summary>
        /// Kept from the constructor's welcome page argument so AddRootFolder can copy it onto the
        /// root folder.
        /// </summary>
        private string rootFolderWelcomePageUrl = string.Empty;

        /// <summary>
        /// Copies the web's settings into the SPWeb element and sets each matching Specified flag
        /// to true, except for AnonymousState and NoCrawl. Inside this constructor, properties
        /// refers to the string parameter, not the field of the same name.
        /// </summary>
        internal ExportSitePackageBuilder(Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid siteId, string siteCollectionUrl, string dirName, string name, string title,
            int? authorId, long language, string locale, int timeZone, string properties, DateTime timeCreated, int currencyLocaleIdField, long regionalSettingsLocaleIdField, string requestAccessEmailField,
            int timeZoneIdField, bool time24Field, int calendarTypeField, int adjustHijriDaysField, int collationField, short alternateCalendarTypeField, bool showWeeksField, short firstWeekOfYearField,
            short workDaysField, short workDayStartHourField, short workDayEndHourField, long firstDayOfWeekField, string descriptionField, string alternateHeaderField, int configurationField,
            bool hasUniqueRoleAssignmentsField, bool hasUniqueRoleDefinitionsField, string themeCompositeField, string themedCssFolderUrlField, string webTemplateField, string anonymousStateField,
            bool systemCatalogsIncludedField, string welcomePageUrlField, string alternateCssUrlField, string customizedCssFilesField, string customJSUrlField, bool includeSupportingFoldersField,
            string securityProviderField, string masterUrlField, string customMasterUrlField, string siteLogoUrlField, string siteLogoDescriptionField, bool useSharedNavigationField, int uIVersionField,
            short clientTagField, bool isMultilingualField, string alternateUICulturesField, bool overwriteTranslationsOnChangeField, bool noCrawlField, bool allowAutomaticASPXPageIndexingField,
            bool presenceEnabledField, bool syndicationEnabledField, bool quickLaunchEnabledField, bool treeViewEnabledField, bool parserEnabledField, bool provisionedField, bool cacheAllSchemaField,
            string aSPXPageIndexModeField, bool uIVersionConfigurationEnabledField, bool excludeFromOfflineClientField, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.Web, siteCollectionUrl, cache)
        {
            // An empty or null name marks the root web. Its parent id is the empty Guid, while a
            // sub-web gets a freshly generated parent id that changes on every construction.
            site.IsRootWeb = string.IsNullOrEmpty(name);
            Guid parentWebId = site.IsRootWeb ? Guid.Empty : Guid.NewGuid();
            site.ParentId = parentWebId.ToString();
            site.Id = siteId.ToString();

            site.Title = title;
            site.Name = name;
            site.Language = language;
            site.Locale = locale.ToString();
            site.TimeZoneId = timeZone;
            // Author is left unset when no author id is supplied.
            if (authorId.HasValue)
            {
                site.Author = authorId.Value.ToString();
            }
            site.LanguageSpecified = true;

            site.CurrencyLocaleId = currencyLocaleIdField;
            site.CurrencyLocaleIdSpecified = true;
            site.RegionalSettingsLocaleId = regionalSettingsLocaleIdField;
            site.RegionalSettingsLocaleIdSpecified = true;
            site.RequestAccessEmail = requestAccessEmailField;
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
            site.UIVersion = uIVersionField;
            site.UIVersionSpecified = true;
            site.ClientTag = clientTagField;
            site.ClientTagSpecified = true;
            site.IsMultilingual = isMultilingualField;
            site.IsMultilingualSpecified = true;
            site.AlternateUICultures = alternateUICulturesField;
            site.OverwriteTranslationsOnChange = overwriteTranslationsOnChangeField;
            site.OverwriteTranslationsOnChangeSpecified = true;
            site.NoCrawl = noCrawlField;
            // NoCrawl stays unspecified unless the property bag below carries NoCrawl=true, so a
            // false value from the argument is not written as specified.
            site.NoCrawlSpecified = false;
            site.AllowAutomaticASPXPageIndexing = allowAutomaticASPXPageIndexingField;
            site.AllowAutomaticASPXPageIndexingSpecified = true;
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
            site.CacheAllSchema = cacheAllSchemaField;
            site.CacheAllSchemaSpecified = true;
            // The match is exact and case-sensitive: "Always" and "Never" map to their values, and
            // anything else becomes Default. For example, "always" or an empty string yields
            // Default.
            site.ASPXPageIndexMode = aSPXPageIndexModeField == "Always" ? WebASPXPageIndexMode.Always : aSPXPageIndexModeField == "Never" ? WebASPXPageIndexMode.Never : WebASPXPageIndexMode.Default;
            site.ASPXPageIndexModeSpecified = true;
            site.UIVersionConfigurationEnabled = uIVersionConfigurationEnabledField;
            site.UIVersionConfigurationEnabledSpecified = true;
            site.ExcludeFromOfflineClient = excludeFromOfflineClientField;
            site.ExcludeFromOfflineClientSpecified = true;

            // Parses the raw property string into entries and stores them on the web.
            // InheritsMasterUrl and InheritsCustomMasterUrl read these entries until
            // CreateManifest replaces them.
            if (!string.IsNullOrEmpty(properties))
            {
                List<DictionaryEntry> entries = ParseMetaInfo(properties);
                site.Properties = entries.ToArray();

                foreach (DictionaryEntry entry in entries)
                {
                    // The name and value checks ignore case, so "nocrawl" with "TRUE" also turns
                    // NoCrawl on. The loop stops at the first match.
                    if (entry.Name.Equals("NoCrawl", StringComparison.CurrentCultureIgnoreCase) && entry.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        site.NoCrawl = true;
                        site.NoCrawlSpecified = true;
                        break;
                    }
                }
            }

            // ServerRelativeUrl is the same combined path with a leading slash added. Manifest
            // objects that use site.ServerRelativeUrl therefore differ in form from those that use
            // parentWebUrl.
            parentWebUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, name);
            rootFolderWelcomePageUrl = welcomePageUrlField;
            site.ServerRelativeUrl = SharePointStaticFunctions.PrependSlash(parentWebUrl);
            site.LanguageSpecified = site.TimeZoneIdSpecified = true;

            // Registers the web as both an export object and a root object, with parentWebId as
            // its parent.
            AddExportObject(DeploymentObjectType.Web, siteId);
            AddRootObject(DeploymentObjectType.Web, siteId, parentWebUrl, parentWebId, parentWebUrl);
        }

        /// <summary>
        /// Does intermediate work to create the manifest and save it in the deployment package.
        /// </summary>
        /// <remarks>
        /// DataAccess 4.3.0
		/// Manifest 4.3.0 
        /// </remarks>
        public override void CreateManifest()
        {
            // Wraps the collected data into manifest objects in a fixed order: web, folders,
            // files, field templates, content types, roles, role assignments, web structure, then
            // features. The Add methods must run before this call, because later additions are not
            // picked up.
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.CreateManifest";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);
            try
            {
                //If the manifest has already been created, return
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                // Add Sub Elements to WebElement
                site.Properties = properties.ToArray();

                if (siteEventReceivers.Count > 0) { site.SiteEventReceivers = siteEventReceivers.ToArray(); }
                // Unlike site receivers, these three arrays are always assigned, even when empty.
                site.EventReceivers = eventReceivers.ToArray();
                site.Resources = userResourceValues.ToArray();
                site.UserCustomActions = userCustomActions.ToArray();

                SPGenericObject genericObject = new SPGenericObject();
                genericObject.ObjectType = SPObjectType.SPWeb;
                genericObject.Id = site.Id;
                genericObject.ObjectTypeSpecified = true;
                genericObject.ParentId = site.ParentId;
                // For the web object, the parent web id is the web's own id.
                genericObject.ParentWebId = site.Id;
                genericObject.ParentWebUrl = parentWebUrl;
                genericObject.Url = parentWebUrl;
                genericObject.Item = site;
                // The object returned by cache.AddItem is what gets stored, not necessarily
                // genericObject itself.
                manifestObjects.Add(cache.AddItem(genericObject));

                string empty = Guid.Empty.ToString();
                foreach (SPFolder folder in folders.Values)
                {
                    SPGenericObject folderO = new SPGenericObject();
                    folderO.ObjectType = SPObjectType.SPFolder;
                    folderO.ObjectTypeSpecified = true;
                    folderO.Id = folder.Id;
                    // A parent id equal to the empty-Guid string becomes an empty string. This
                    // covers the root folder of a root web, whose parent id comes from
                    // site.ParentId.
                    folderO.ParentId = folder.ParentFolderId == empty ? string.Empty : folder.ParentFolderId;
                    folderO.ParentWebId = folder.ParentWebId;
                    folderO.ParentWebUrl = folder.ParentWebUrl;
                    // A folder's Url is combined with that folder's own ParentWebUrl, whereas a
                    // file's Url below is combined with this builder's parentWebUrl.
                    folderO.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
                    folderO.Item = folder;

                    manifestObjects.Add(cache.AddItem(folderO));
                }

                foreach (SPFile file in files.Values)
                {
                    SPGenericObject fileO = new SPGenericObject();
                    fileO.Id = file.Id;
                    fileO.ObjectType = SPObjectType.SPFile;
                    fileO.ObjectTypeSpecified = true;
                    fileO.ParentId = file.ParentId;
                    fileO.ParentWebId = file.ParentWebId;
                    fileO.ParentWebUrl = file.ParentWebUrl;
                    fileO.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, file.Url);
                    fileO.Item = file;

                    manifestObjects.Add(cache.AddItem(fileO));
                }

                foreach (DeploymentFieldTemplate fieldTemplate in fieldTemplates)
                {
                    SPGenericObject fieldTemplateO = new SPGenericObject();
                    // Field templates and content types get a newly generated wrapper id each
                    // time, so their manifest ids are not stable across exports.
                    fieldTemplateO.Id = Guid.NewGuid().ToString();
                    fieldTemplateO.ObjectType = SPObjectType.DeploymentFieldTemplate;
                    fieldTemplateO.ObjectTypeSpecified = true;
                    fieldTemplateO.ParentId = site.Id;
                    fieldTemplateO.ParentWebId = site.Id;
                    fieldTemplateO.ParentWebUrl = site.ServerRelativeUrl;
                    fieldTemplateO.Url = site.ServerRelativeUrl;
                    fieldTemplateO.Item = fieldTemplate;

                    manifestObjects.Add(cache.AddItem(fieldTemplateO));
                }

                foreach (SPContentType contentType in contentTypes)
                {
                    SPGenericObject ctO = new SPGenericObject();

                    ctO.Id = Guid.NewGuid().ToString();
                    ctO.ObjectType = SPObjectType.SPContentType;
                    ctO.ObjectTypeSpecified = true;
                    ctO.ParentId = contentType.ParentWebId;
                    ctO.ParentWebId = contentType.ParentWebId;
                    // A content type's Scope is used as both its parent web URL and its URL.
                    ctO.ParentWebUrl = contentType.Scope;
                    ctO.Url = contentType.Scope;
                    ctO.Item = contentType;

                    manifestObjects.Add(cache.AddItem(ctO));
                }

                genericObject = new SPGenericObject();
                genericObject.Id = Guid.NewGuid().ToString();
                genericObject.ObjectType = SPObjectType.DeploymentRoles;
                genericObject.ObjectTypeSpecified = true;
                genericObject.ParentId = site.Id;
                genericObject.ParentWebId = site.Id;
                genericObject.ParentWebUrl = site.ServerRelativeUrl;
                // The roles object is added even when there are no roles. In that case its Item is
                // left unset.
                if (roles.Count > 0)
                {
                    DeploymentRoles deploymentRoles = new DeploymentRoles();
                    deploymentRoles.Role = roles.ToArray();
                    genericObject.Item = deploymentRoles;
                }

                manifestObjects.Add(cache.AddItem(genericObject));

                genericObject = new SPGenericObject();
                genericObject.Id = Guid.NewGuid().ToString();
                genericObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
                genericObject.ObjectTypeSpecified = true;
                genericObject.ParentId = site.Id;
                genericObject.ParentWebId = site.Id;
                genericObject.ParentWebUrl = site.ServerRelativeUrl;
                if (roleAssignments.Count > 0)
                {
                    DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
                    deploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
                    genericObject.Item = deploymentRoleAssignments;
                }

                manifestObjects.Add(cache.AddItem(genericObject));

                // Emitted only if AddWebStructure ran before this method.
                if (webStructure != null)
                {
                    genericObject = new SPGenericObject();
                    genericObject.Id = Guid.NewGuid().ToString();
                    genericObject.ObjectType = SPObjectType.DeploymentWebStructure;
                    genericObject.ObjectTypeSpecified = true;
                    genericObject.ParentId = site.Id;
                    genericObject.ParentWebId = site.Id;
                    genericObject.ParentWebUrl = site.ServerRelativeUrl;
                    genericObject.Item = webStructure;

                    manifestObjects.Add(cache.AddItem(genericObject));
                }

                foreach (SPFeature feature in features)
                {
                    genericObject = new SPGenericObject();
                    genericObject.Id = feature.Id;
                    genericObject.ObjectType = SPObjectType.SPFeature;
                    genericObject.ObjectTypeSpecified = true;
                    genericObject.ParentId = string.Empty;
                    // Only features with a WebId, meaning AddFeature received a non-empty web id,
                    // are tied to this web. Others keep ParentWebId unset.
                    if (!string.IsNullOrEmpty(feature.WebId))
                    {
                        genericObject.ParentWebId = site.Id;
                    }
                    genericObject.Item = feature;

                    manifestObjects.Add(cache.AddItem(genericObject));
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        /// <summary>
        /// Depth-first search of the element tree, recursing into each element's children before
        /// moving to its next sibling. It returns the first element with a matching id, or null if
        /// none matches.
        /// </summary>
        private DeploymentWebStructureElement GetExistingWebStructureElement(int id, DeploymentWebStructureElement[] elements)
        {
            foreach (DeploymentWebStructureElement element in elements)
            {
                if (element.Id == id)
                {
                    return element;
                }
                else
                {
                    if (element.Element != null && element.Element.Length > 0)
                    {
                        DeploymentWebStructureElement existingElement = GetExistingWebStructureElement(id, element.Element);
                        if (existingElement != null)
                        {
                            return existingElement;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Turns each name/value pair into a MetaDictionaryMetaKey in dictionary enumeration order.
        /// An empty dictionary yields an empty array.
        /// </summary>
        private MetaDictionaryMetaKey[] AddMetaKey(Dictionary<string, string> metakeyNameValue)
        {
            List<MetaDictionaryMetaKey> metaKeys = new List<MetaDictionaryMetaKey>();
            MetaDictionaryMetaKey metaKey = null;
            foreach (KeyValuePair<string, string> metaKeyItem in metakeyNameValue)
            {
                metaKey = new MetaDictionaryMetaKey();
                metaKey.Name = metaKeyItem.Key;
                metaKey.Value = metaKeyItem.Value;
                metaKeys.Add(metaKey);
                metaKey = null;
            }
            return metaKeys.ToArray();
        }

        /// <summary>
        /// Creates one navigation element with no children. Callers set Element afterwards.
        /// </summary>
        private DeploymentWebStructureElement BuildWebStructureElement(int id, DateTime parentTime, byte elementType, string name, string nameResource, string url, Dictionary<string, string> metakeyNameValue)
        {
            DeploymentWebStructureElement webStructureElement = new DeploymentWebStructureElement { Id = id };

            // The "zzz" offset loses its colon, so +05:30 becomes +0530 in the DateTimeParented
            // text. The month abbreviation comes from the current culture, because string.Format
            // is given no format provider.
            string timeZoneString = parentTime.ToString("zzz");
            timeZoneString = timeZoneString.Replace(":", string.Empty);

            webStructureElement.DateTimeParented = string.Format("{0:dd MMM yyyy HH:mm:ss} {1}", parentTime, timeZoneString);
            // An element type of 0 maps to Page, and every other value maps to Header.
            webStructureElement.Type = elementType == 0 ? DeploymentWebStructureElementType.Page : DeploymentWebStructureElementType.Header;
            webStructureElement.Name = name;
            webStructureElement.NameResource = nameResource;
            webStructureElement.Url = url;
            webStructureElement.MetaInfo = AddMetaKey(metakeyNameValue);

            return webStructureElement;
        }

        /// <summary>
        /// Add data properties to the SharePoint 2010 Subweb package.
        /// </summary>
        /// <param name="reader">The DataReader used to read in the data.</param>
        /// <remarks>
        /// DataAccess 4.3.0
		/// Manifest 4.3.0 
        /// </remarks>
        public void AddProperties(IDataReader reader, bool filterPagesListId = false)
        {
            // Disposes the reader when done. Each row replaces the whole list, so only the last
            // row's MetaInfo is kept, and no rows leaves the list as it was.
            using (reader)
            {
                while (reader.Read())
                {
                    properties = ParseMetaInfo(Valnenix.Data.DbConvert.To<string>(reader["MetaInfo"], System.Text.Encoding.UTF8));
                }
            }
        }

        /// <summary>
        /// Add custom resource values to the SharePoint 2010 Subweb package.
        /// </summary>
        /// <param name="reader">The DataReader used to read in the data.</param>
        /// <remarks>
        /// DataAccess 4.3.0
		/// Manifest 4.3.0 
        /// </remarks>
        public void AddCustomResource(IDataReader reader)
        {
            // Groups rows by resource name and then by BitType, producing one resource definition
            // for each name and type pair. For example, rows (Title, false, 1033), (Title, false,
            // 1031) and (Title, true, 1033) produce a Title definition of type 0 with two values
            // and one of type 1 with one value. The reader is not disposed here.
            Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>> custResHolder = new Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>>();

            while (reader.Read())
            {
                string name = Valnenix.Data.DbConvert.To<string>(reader["ResourceName"]);
                bool bitType = Valnenix.Data.DbConvert.To<bool>(reader["BitType"]);
                
                if (!custResHolder.ContainsKey(name))
                {
                    custResHolder.Add(name, new Dictionary<bool, List<SPUserResourceValues>>());
                }

                Dictionary<bool, List<SPUserResourceValues>> resources;
                if (custResHolder.TryGetValue(name, out resources))
                {
                    if (!resources.ContainsKey(bitType))
                    {
                        resources.Add(bitType, new List<SPUserResourceValues>());
                    }

                    List<SPUserResourceValues> lSPURV;
                    if (resources.TryGetValue(bitType, out lSPURV))
                    {
                        SPUserResourceValues _SPUserResourceValues = new SPUserResourceValues();
                        _SPUserResourceValues.Language = Valnenix.Data.DbConvert.To<int>(reader["LCID"]);
                        
                        _SPUserResourceValues.Dirty = (Valnenix.Data.DbConvert.To<bool>(reader["BitDirty"])) ? 1 : 0;
                        
                        // BitType chooses the source column: NtextVal when true, NvarcharVal when
                        // false. A null value becomes an empty string.
                        if (bitType)
                        {
                            _SPUserResourceValues.Value = Valnenix.Data.DbConvert.To<string>(reader["NtextVal"]) ?? "";
                        }
                        else
                        {
                            _SPUserResourceValues.Value = Valnenix.Data.DbConvert.To<string>(reader["NvarcharVal"]) ?? "";
                        }
                        lSPURV.Add(_SPUserResourceValues);
                    }
                }
            }

            foreach (KeyValuePair<string, Dictionary<bool, List<SPUserResourceValues>>> kvp in custResHolder)
            {
                
                foreach (KeyValuePair<bool, List<SPUserResourceValues>> kvpT in kvp.Value)
                {
                    SPUserResourceDefinition _SPUserResourceDefinition = new SPUserResourceDefinition();
                    _SPUserResourceDefinition.Name = kvp.Key;
                    // A BitType of true is written as Type 1, and false as Type 0.
                    _SPUserResourceDefinition.Type = (kvpT.Key) ? 1 : 0;

                    SPUserResourceValues[] data = new SPUserResourceValues[kvpT.Value.Count];
                    kvpT.Value.CopyTo(data, 0);
                    _SPUserResourceDefinition.Data = data;

                    this.userResourceValues.Add(_SPUserResourceDefinition);
                }
            }
        }

        /// <summary>
        /// Add event receiver data to the SharePoint 2010 Subweb package.
        /// </summary>
        /// <remarks>
        /// DataAccess 4.3.0
		/// Manifest 4.3.0 
        /// </remarks>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int synchronization, int type, int sequenceNumber, string assembly, string className, string data, string filter, int credential, bool isSite, string url)
        {
            // Build Element
            SPEventReceiverDefinition evrD = new SPEventReceiverDefinition();
            evrD.Id = id.ToString();
            evrD.Name = name;
            evrD.WebId = webId.ToString();
            evrD.HostId = hostId.ToString();
            // The integer arguments are cast directly to the enum types. A value outside the
            // defined members still casts and is stored as an unnamed enum value.
            evrD.HostType = (SPEventHostType)hostType;
            evrD.Synchronization = (SPEventReceiverSynchronization)synchronization;
            evrD.SynchronizationSpecified = true;
            evrD.Type = (SPEventReceiverType)type;
            evrD.SequenceNumber = sequenceNumber;
            evrD.Assembly = assembly;
            evrD.Class = className;
            // Data and Filter are left unset when null.
            if (data != null) { evrD.Data = data; }
            if (filter != null) { evrD.Filter = filter; }
            evrD.Credential = credential;
            evrD.CredentialSpecified = true;

            // Add Element to siteEventReceivers
            if (isSite)
            {
                siteEventReceivers.Add(evrD);
            }
            else
            {
                eventReceivers.Add(evrD);
            }
        }

        /// <summary>
        /// Id of the root folder set by AddRootFolder, or Guid.Empty before that call.
        /// </summary>
        public Guid RootFolderId
        {
            get { return rootFolderId; }
        }

        /// <summary>
        /// Creates the web's root folder, links it to the web through site.RootFolderId, and adds
        /// it to folders so CreateManifest emits it. It has an empty Url, so its manifest Url is
        /// just parentWebUrl.
        /// </summary>
        public void AddRootFolder(Guid id, string properties, DateTime timeCreated, DateTime timeLastModified)
        {
            rootFolderId = id;
            SPFolder rootFolder = new SPFolder();

            rootFolder.Id = id.ToString();
            rootFolder.Url = string.Empty;
            rootFolder.Name = site.Name;
            // A root web has no name, so the last segment of parentWebUrl is used instead. For
            // example, sites/team gives team. If parentWebUrl has no segments, the name stays
            // empty.
            if (string.IsNullOrEmpty(rootFolder.Name))
            {
                string[] parts = parentWebUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    rootFolder.Name = parts[parts.Length - 1];
                }
            }
            // For a root web this is the empty-Guid string, which CreateManifest turns into an
            // empty parent id.
            rootFolder.ParentFolderId = site.ParentId;
            rootFolder.ParentWebId = site.Id;
            rootFolder.ParentWebUrl = parentWebUrl;
            rootFolder.TimeCreated = timeCreated;
            rootFolder.TimeLastModified = timeLastModified;
            rootFolder.TimeCreatedSpecified = rootFolder.TimeLastModifiedSpecified = true;
            if (!string.IsNullOrEmpty(properties))
            {
                rootFolder.Properties = ParseMetaInfo(properties).ToArray();
            }
            rootFolder.SortBehavior = "2";
            // The welcome page is copied only when the constructor received a non-empty one.
            if (!string.IsNullOrEmpty(rootFolderWelcomePageUrl))
            {
                rootFolder.WelcomePageUrl = rootFolderWelcomePageUrl;
            }
            site.RootFolderId = rootFolder.Id;

            this.folders.Add(id, rootFolder);
        }

        /// <summary>
        /// Add feature metadata to the SharePoint 2010 Subweb package.
        /// </summary>
        /// <remarks>
        /// DataAccess 4.3.0
		/// Manifest 4.3.0 
        /// </remarks>
        public void AddFeature(Guid id, Guid webId, string definitionName, string version, string properties, bool isUserSolutionFeature, int featureDefinitionScope)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddFeature";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);

            try
            {
                SPFeature feature = new SPFeature();
                feature.Id = id.ToString();
                feature.FeatureDefinitionName = definitionName;
                feature.IsUserSolutionFeature = isUserSolutionFeature;
                feature.IsUserSolutionFeatureSpecified = true;
                // An empty version leaves Version unset and its Specified flag false.
                if (!string.IsNullOrEmpty(version))
                {
                    feature.Version = version;
                }
                feature.VersionFieldSpecified = !string.IsNullOrEmpty(version);
                // An empty web id stores null, which makes CreateManifest leave the feature's
                // ParentWebId unset.
                if (webId != Guid.Empty)
                {
                    feature.WebId = webId.ToString();
                }
                else
                {
                    feature.WebId = null;
                }
                if (!string.IsNullOrEmpty(properties))
                {
                    feature.Properties = properties;
                }
                this.features.Add(feature);
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        /// <summary>
        /// Builds the navigation tree from rows read in sequence, where prevParentID is the
        /// previous row's parent. A parent of 0 or less makes a root element. Children of a parent
        /// already in the tree are buffered in childElement, and the buffer moves onto the previous
        /// parent when the parent id changes and again on the last row. Children whose parent is
        /// not yet in the tree wait in isolatedElement. For example, rows (0,1), (1,2), (1,3) with
        /// lastRow on the third build root 1 and then attach elements 2 and 3 under it.
        /// </summary>
        public void AddWebStructureElement(int parentID, int prevParentID, int id, DateTime parentTime, byte elementType, string name, string nameResource, string url, int numChildren, bool lastRow, Dictionary<string, string> metakeyNameValue)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddWebStructureElement";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);

            try
            {
                DeploymentWebStructureElement webStructureElement = null;

                if (parentID > 0)
                {
                    // The previous parent's group has ended, so its buffered children are written
                    // to it before the new group starts. Writing replaces any Element array
                    // already on that parent.
                    if (prevParentID > 0 && prevParentID != parentID)
                    {
                        if (childElement != null && childElement.Count > 0)
                        {
                            // updated previous element with child element(s)
                            GetExistingWebStructureElement(prevParentID, rootElement.ToArray()).Element = childElement.ToArray();
                            childElement.Clear();
                        }
                    }

                    // Only elements already reachable from rootElement count. A parent still
                    // sitting in the childElement buffer is not found, so its children go to
                    // isolatedElement.
                    if (GetExistingWebStructureElement(parentID, rootElement.ToArray()) != null) // if parent exits build the child element
                    {
                        webStructureElement = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);

                        List<DeploymentWebStructureElement> isolatedChilds = new List<DeploymentWebStructureElement>();

                        // Waiting elements are attached only when this row reports children.
                        // Matching is on the waiting element's recorded parent id equal to this
                        // element's id.
                        if (numChildren > 0 && isolatedElement != null && isolatedElement.Count > 0)
                        {
                            foreach (KeyValuePair<DeploymentWebStructureElement, int> keyvalue in isolatedElement)
                            {
                                if (id == keyvalue.Value)
                                {
                                    isolatedChilds.Add(keyvalue.Key);
                                }
                            }
                        }

                        webStructureElement.Element = isolatedChilds.ToArray();
                        childElement.Add(webStructureElement);
                        webStructureElement = null;
                    }
                    else
                    {
                        // keep the element until its parent element is built
                        webStructureElement = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
                        isolatedElement.Add(webStructureElement, parentID);
                        webStructureElement = null;
                    }
                }
                else
                {
                    // build the root element 
                    webStructureElement = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
                    rootElement.Add(webStructureElement);
                }

                // The final flush goes to the current parent if it is found, otherwise to the
                // previous one. The buffer is not cleared afterwards.
                if (lastRow && childElement.Count > 0)
                {
                    DeploymentWebStructureElement lastParent = GetExistingWebStructureElement(parentID, rootElement.ToArray()) ?? GetExistingWebStructureElement(prevParentID, rootElement.ToArray());
                    if (lastParent != null)
                    {
                        lastParent.Element = childElement.ToArray();
                    }
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        /// <summary>
        /// Takes a snapshot of the root list into a new web structure. It must follow the last
        /// AddWebStructureElement row, because roots added later are missing from the array,
        /// although changes to elements already in it still show. It must also precede
        /// CreateManifest.
        /// </summary>
        public void AddWebStructure(bool useSharedNavigation)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddWebStructure";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);

            try
            {
                webStructure = new DeploymentWebStructure();
                webStructure.WebId = site.Id;
                webStructure.WebUrl = parentWebUrl;
                webStructure.UseSharedNavigation = useSharedNavigation;
                webStructure.UseSharedNavigationSpecified = true;
                webStructure.Data = new DeploymentWebStructureData();
                webStructure.Data.Structure = rootElement.ToArray();
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        public void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId, string assembly, string tpClass, string source, int? version, int level)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddWebPart";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);

            try
            {
                // The file must already have been added under fileId before its web parts are
                // added.
                SPFile file = this.files[fileId];
                string webPartListID = listId != null ? listId.ToString() : null;

                SPWebPart webPart = CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, userOrAuthorId, webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId, webPartIdProperty, contentTypeId, tpView, webPartListID, listRootFolderUrl, allUsersProperties, perUserProperties, solutionId, assembly, tpClass, source, version, level);

                // Web parts build up one call at a time: the existing array is copied, the new
                // part is appended, and the array is replaced.
                List<SPWebPart> webParts = new List<SPWebPart>();
                if (file.WebParts != null && file.WebParts.Length > 0)
                {
                    webParts.AddRange(file.WebParts);
                }
                webParts.Add(webPart);

                file.WebParts = webParts.ToArray();
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        public void AddFieldTemplate(Guid id, string description, string fieldSchemaXML, string groupName, string name, Guid parentWebId, string scope)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddFieldTemplate";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);

            try
            {
                // The field's ID is a placeholder built from a fresh Guid. The same Guid names the
                // schema file written to the temporary folder, and it is separate from the
                // template id argument.
                SPField field = new SPField();
                Guid fieldId = Guid.NewGuid();
                field.ID = ExportPackageBuilderBase.GetFieldTemplatePlaceHolder(fieldId);

                bool breakTag = false;
                // The if statement without braces guards the whole using block, so an empty schema
                // is not parsed. When the root element has no inner XML, the explicit closing tag
                // is collapsed, turning <Field Name="X"></Field> into <Field Name="X"/>.
                if (fieldSchemaXML.Length > 0)
                using (StringReader stringReader = new StringReader(fieldSchemaXML))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader))
                    {
                        xmlReader.MoveToContent();
                        if (string.IsNullOrEmpty(xmlReader.ReadInnerXml()))
                        {
                            breakTag = true;
                        }
                    }
                }

                if (breakTag)
                {
                    fieldSchemaXML = fieldSchemaXML.Replace("></Field>", "/>");
                }

                // Nothing is written for an empty schema, but the template is still added with its
                // placeholder ID.
                if (fieldSchemaXML.Length > 0)
                {
                    File.WriteAllText(Path.Combine(GetTemporaryFolder(), fieldId + ".xml"), fieldSchemaXML.ToString());
                }

                DeploymentFieldTemplate fieldTemplate = new DeploymentFieldTemplate();
                fieldTemplate.Description = description;
                fieldTemplate.Field = field;
                fieldTemplate.Group = groupName;
                fieldTemplate.Id = id.ToString();
                fieldTemplate.Name = name;
                fieldTemplate.ParentWebId = parentWebId.ToString();
                fieldTemplate.Scope = scope;

                this.fieldTemplates.Add(fieldTemplate);
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }

        /// <summary>
        /// Returns true unless the web's property entries contain __InheritsCustomMasterUrl set to
        /// False. The comparison is case-sensitive, unlike the NoCrawl check. No entries means
        /// true.
        /// </summary>
        public bool InheritsCustomMasterUrl()
        {
            bool customInherits = true;
            if (site.Properties != null)
            {
                foreach (DictionaryEntry item in site.Properties)
                {
                    if (item.Name == "__InheritsCustomMasterUrl" && item.Value == "False")
                    {
                        customInherits = false;
                    }
                }
            }
            return customInherits;
        }

        /// <summary>
        /// Same rule as InheritsCustomMasterUrl, applied to the __InheritsMasterUrl entry.
        /// </summary>
        public bool InheritsMasterUrl()
        {
            bool inherits = true;
            if (site.Properties != null)
            {
                foreach (DictionaryEntry item in site.Properties)
                {
                    if (item.Name == "__InheritsMasterUrl" && item.Value == "False")
                    {
                        inherits = false;
                    }
                }
            }
            return inherits;
        }

        public void SetMasterUrl(string masterUrl)
        {
            site.MasterUrl = masterUrl;
        }

        public void SetCustomMasterUrl(string customMasterUrl)
        {
            site.CustomMasterUrl = customMasterUrl;
        }

        /// <summary>
        /// Adds the schema XML of a SPListField
        /// </summary>
        /// <param name="id">The ID of this object.</param>
        /// <param name="xml">The schema Xml for this object.</param>
        /// <remarks>
        /// DataAccess 4.3.0
        /// Manifest 4.3.0 
        /// </remarks>
        public void AddListFieldXml(Guid id, string xml)
        {
            const string THIS_METHODNAME = "v2010.ExportSitePackageBuilder.AddListFieldXml";
            Valnenix.Diagnostics.Logger.MethodStart(THIS_METHODNAME);
            try
            {
                // Stores or replaces the schema for the id, so the last call for a given id wins.
                if (listFieldsXml.ContainsKey(id))
                {
                    listFieldsXml[id] = xml;
                }
                else
                {
                    listFieldsXml.Add(id, xml);
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(THIS_METHODNAME);
            }
        }
    }
}
