using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>
    /// Site export package builder.
    /// </summary>
    internal class ExportSitePackageBuilder : ExportPackageBuilder, IExportSitePackageBuilder
    {
        /// <summary>
        /// The deployment web structure.
        /// </summary>
        private Manifest.DeploymentWebStructure webStructure = null;
        /// <summary>
        /// The site.
        /// </summary>
        private Manifest.SPWeb site = new Manifest.SPWeb();
        /// <summary>
        /// The properties.
        /// </summary>
        private List<DictionaryEntry> properties = new List<DictionaryEntry>();
        /// <summary>
        /// The features.
        /// </summary>
        private List<SPFeature> features = new List<SPFeature>();
        /// <summary>
        /// The site event receivers.
        /// </summary>
        private List<v2013.Manifest.SPEventReceiverDefinition> siteEventReceivers = new List<v2013.Manifest.SPEventReceiverDefinition>();
        /// <summary>
        /// The event receivers.
        /// </summary>
        private List<v2013.Manifest.SPEventReceiverDefinition> eventReceivers = new List<v2013.Manifest.SPEventReceiverDefinition>();
        /// <summary>
        /// The user resource values.
        /// </summary>
        private List<v2013.Manifest.SPUserResourceDefinition> userResourceValues = new List<v2013.Manifest.SPUserResourceDefinition>();
        /// <summary>
        /// The user custom actions.
        /// </summary>
        private List<v2013.Manifest.SPUserCustomActionDefinition> userCustomActions = new List<v2013.Manifest.SPUserCustomActionDefinition>();
        /// <summary>
        /// The root element.
        /// </summary>
        private List<Manifest.DeploymentWebStructureElement> rootElement = new List<Manifest.DeploymentWebStructureElement>();
        /// <summary>
        /// The child element.
        /// </summary>
        private List<Manifest.DeploymentWebStructureElement> childElement = new List<Manifest.DeploymentWebStructureElement>();
        /// <summary>
        /// The isolated element.
        /// </summary>
        private Dictionary<Manifest.DeploymentWebStructureElement, Int32> isolatedElement = new Dictionary<Manifest.DeploymentWebStructureElement, Int32>();
        /// <summary>
        /// The field templates.
        /// </summary>
        private List<v2010.Manifest.DeploymentFieldTemplate> fieldTemplates = new List<v2010.Manifest.DeploymentFieldTemplate>();
        /// <summary>
        /// The parent web URL.
        /// </summary>
        private String parentWebUrl = String.Empty;
        /// <summary>
        /// The root folder identifier.
        /// </summary>
        private Guid rootFolderId = Guid.Empty;
        /// <summary>
        /// The welcome page URL of the root folder.
        /// </summary>
        private String rootFolderWelcomePageUrl = String.Empty;


        /// <summary>
        /// Initializes a new instance of the ExportSitePackageBuilder class.
        /// </summary>
        /// <param name="targetInformation">Information about the target.</param>
        /// <param name="temporaryFolder">The temporary folder.</param>
        /// <param name="siteId">Identifier for the site.</param>
        /// <param name="siteCollectionUrl">URL of the site collection.</param>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="name">The name.</param>
        /// <param name="title">The title.</param>
        /// <param name="authorId">Identifier for the author.</param>
        /// <param name="language">The language.</param>
        /// <param name="locale">The locale.</param>
        /// <param name="timeZone">The time zone.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="timeCreated">The time created.</param>
        /// <param name="currencyLocaleIdField">The currency locale identifier field.</param>
        /// <param name="regionalSettingsLocaleIdField">The regional settings locale identifier field.</param>
        /// <param name="requestAccessEmailField">The request access email field.</param>
        /// <param name="timeZoneIdField">Time zone identifier field.</param>
        /// <param name="time24Field">The time 24 field.</param>
        /// <param name="calendarTypeField">Type of the calendar.</param>
        /// <param name="adjustHijriDaysField">The adjust hijri days field.</param>
        /// <param name="collationField">The collation field.</param>
        /// <param name="alternateCalendarTypeField">Type of the alternate calendar.</param>
        /// <param name="showWeeksField">The show weeks field.</param>
        /// <param name="firstWeekOfYearField">The first week of year field.</param>
        /// <param name="workDaysField">The work days field.</param>
        /// <param name="workDayStartHourField">The work day start hour field.</param>
        /// <param name="workDayEndHourField">The work day end hour field.</param>
        /// <param name="firstDayOfWeekField">The first day of week field.</param>
        /// <param name="descriptionField">The description field.</param>
        /// <param name="alternateHeaderField">The alternate header field.</param>
        /// <param name="configurationField">The configuration field.</param>
        /// <param name="hasUniqueRoleAssignmentsField">The has unique role assignments field.</param>
        /// <param name="hasUniqueRoleDefinitionsField">The has unique role definitions field.</param>
        /// <param name="themeCompositeField">The theme composite field.</param>
        /// <param name="themedCssFolderUrlField">URL of the themed CSS folder field.</param>
        /// <param name="webTemplateField">The web template field.</param>
        /// <param name="anonymousStateField">State of the anonymous field.</param>
        /// <param name="systemCatalogsIncludedField">The system catalogs included field.</param>
        /// <param name="welcomePageUrlField">URL of the welcome page field.</param>
        /// <param name="alternateCssUrlField">URL of the alternate CSS field.</param>
        /// <param name="customizedCssFilesField">The customized CSS files field.</param>
        /// <param name="customJSUrlField">URL of the custom js field.</param>
        /// <param name="includeSupportingFoldersField">The include supporting folders field.</param>
        /// <param name="securityProviderField">The security provider field.</param>
        /// <param name="masterUrlField">URL of the master field.</param>
        /// <param name="customMasterUrlField">URL of the custom master field.</param>
        /// <param name="siteLogoUrlField">URL of the site logo field.</param>
        /// <param name="siteLogoDescriptionField">The site logo description field.</param>
        /// <param name="useSharedNavigationField">The use shared navigation field.</param>
        /// <param name="uIVersionField">The ui version field.</param>
        /// <param name="clientTagField">The client tag field.</param>
        /// <param name="isMultilingualField">The is multilingual field.</param>
        /// <param name="alternateUICulturesField">The alternate ui cultures field.</param>
        /// <param name="overwriteTranslationsOnChangeField">The overwrite translations on change field.</param>
        /// <param name="noCrawlField">The no craw field.</param>
        /// <param name="allowAutomaticASPXPageIndexingField">The allow automatic aspx page indexing field.</param>
        /// <param name="presenceEnabledField">The presence enabled field.</param>
        /// <param name="syndicationEnabledField">The syndication enabled field.</param>
        /// <param name="quickLaunchEnabledField">The quick launch enabled field.</param>
        /// <param name="treeViewEnabledField">The tree view enabled field.</param>
        /// <param name="parserEnabledField">The parser enabled field.</param>
        /// <param name="provisionedField">The provisioned field.</param>
        /// <param name="cacheAllSchemaField">The cache all schema field.</param>
        /// <param name="aSPXPageIndexModeField">The aspx page index mode field.</param>
        /// <param name="uIVersionConfigurationEnabledField">The ui version configuration enabled field.</param>
        /// <param name="excludeFromOfflineClientField">The exclude from offline client field.</param>
        /// <param name="enableMinimalDownload">True if minimal download is enabled.</param>
        /// <param name="cache">The deployment cache.</param>
        internal ExportSitePackageBuilder(Service.Types.TargetInformation targetInformation, String temporaryFolder, Guid siteId, String siteCollectionUrl, String dirName, String name, String title,
            int? authorId, Int64 language, String locale, Int32 timeZone, String properties, DateTime timeCreated, Int32 currencyLocaleIdField, Int64 regionalSettingsLocaleIdField, String requestAccessEmailField,
            Int32 timeZoneIdField, Boolean time24Field, Int32 calendarTypeField, Int32 adjustHijriDaysField, Int32 collationField, Int16 alternateCalendarTypeField, Boolean showWeeksField, Int16 firstWeekOfYearField,
            Int16 workDaysField, Int16 workDayStartHourField, Int16 workDayEndHourField, Int64 firstDayOfWeekField, String descriptionField, String alternateHeaderField, Int32 configurationField,
            Boolean hasUniqueRoleAssignmentsField, Boolean hasUniqueRoleDefinitionsField, String themeCompositeField, String themedCssFolderUrlField, String webTemplateField, String anonymousStateField,
            Boolean systemCatalogsIncludedField, String welcomePageUrlField, String alternateCssUrlField, String customizedCssFilesField, String customJSUrlField, Boolean includeSupportingFoldersField,
            String securityProviderField, String masterUrlField, String customMasterUrlField, String siteLogoUrlField, String siteLogoDescriptionField, Boolean useSharedNavigationField, Int32 uIVersionField,
            Int16 clientTagField, Boolean isMultilingualField, String alternateUICulturesField, Boolean overwriteTranslationsOnChangeField, Boolean noCrawlField, Boolean allowAutomaticASPXPageIndexingField,
            Boolean presenceEnabledField, Boolean syndicationEnabledField, Boolean quickLaunchEnabledField, Boolean treeViewEnabledField, Boolean parserEnabledField, Boolean provisionedField, Boolean cacheAllSchemaField,
            String aSPXPageIndexModeField, Boolean uIVersionConfigurationEnabledField, Boolean excludeFromOfflineClientField, Boolean enableMinimalDownload,
            IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.Web, siteCollectionUrl, cache)
        {
            site.IsRootWeb = String.IsNullOrEmpty(name);
            var parentId = site.IsRootWeb ? Guid.Empty : Guid.NewGuid();
            site.ParentId = parentId.ToString();
            site.Id = siteId.ToString();
            site.Title = title;
            site.Name = name;

            site.Language = language;
            site.Locale = locale.ToString();

            site.TimeZoneId = timeZone;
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
            site.ThemedCssFolderUrl = themedCssFolderUrlField;
            site.WebTemplate = webTemplateField;

            // 2020: Node was removed in the v2019 schema, so the node is ignored.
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

            // 2020: Node was removed in the v2019 schema, for now we have to ignore the node - keep the same value as incoming source.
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
            site.ASPXPageIndexMode = aSPXPageIndexModeField == "Always" ? WebASPXPageIndexMode.Always : aSPXPageIndexModeField == "Never" ? WebASPXPageIndexMode.Never : WebASPXPageIndexMode.All;
            site.ASPXPageIndexModeSpecified = true;
            site.UIVersionConfigurationEnabled = uIVersionConfigurationEnabledField;
            site.UIVersionConfigurationEnabledSpecified = true;
            site.ExcludeFromOfflineClient = excludeFromOfflineClientField;
            site.ExcludeFromOfflineClientSpecified = true;
            site.EnableMinimalDownloadSpecified = true;
            site.EnableMinimalDownload = enableMinimalDownload;
            if (!String.IsNullOrEmpty(properties))
            {
                var siteProperties = ParseMetaInfo(properties);
                foreach (var p in siteProperties)
                {
                    if (p.Name.Equals("NoCrawl", StringComparison.CurrentCultureIgnoreCase) && p.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        site.NoCrawl = true;
                        site.NoCrawlSpecified = true;
                        break;
                    }
                }

                site.Properties =  siteProperties.ToArray();
            }

            this.parentWebUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, name);
            rootFolderWelcomePageUrl = welcomePageUrlField;
            site.ServerRelativeUrl = SharePointStaticFunctions.PrependSlash(this.parentWebUrl);
            site.LanguageSpecified = site.TimeZoneIdSpecified = true;

            // Record this web as an exported object using the web ID only
            AddExportObject(DeploymentObjectType.Web, siteId);

            // Record this web as a site collection root object with its server relative URL
            AddRootObject(DeploymentObjectType.Web, siteId, this.parentWebUrl, parentId, this.parentWebUrl);
        }

        /// <summary>
        /// Constructs the SPDeploymentObject manifest items needed which afterward can be built in to the manifest.xml(.cab) file.
        /// Once the manifest has been created, the Builder is ready to be closed
        /// </summary>
        public override void CreateManifest()
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.CreateManifest";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                // The manifest objects have already been created
                if (manifestObjects.Count > 0)
                {
                    return;
                }

                site.Properties = properties.ToArray();
                if (siteEventReceivers.Count > 0)
                {
                    site.SiteEventReceivers = siteEventReceivers.ToArray();
                }
                site.EventReceivers = eventReceivers.ToArray();
                site.Resources = userResourceValues.ToArray();
                site.UserCustomActions = userCustomActions.ToArray();

                // Add the web information
                Manifest.SPGenericObject obj = new Manifest.SPGenericObject();
                obj.ObjectType = SPObjectType.SPWeb;
                obj.Id = site.Id;
                obj.ObjectTypeSpecified = true;
                obj.ParentId = site.ParentId;
                obj.ParentWebId = site.Id;
                obj.ParentWebUrl = parentWebUrl;
                obj.Url = parentWebUrl;
                obj.Item = site;
                manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));

                // Add all the folders
                String emptyGuid;
                emptyGuid = Guid.Empty.ToString();
                foreach (SPFolder fol in folders.Values)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.ObjectType = SPObjectType.SPFolder;
                    obj.ObjectTypeSpecified = true;
                    obj.Id = fol.Id;
                    obj.ParentId = fol.ParentFolderId == emptyGuid ? String.Empty : fol.ParentFolderId;
                    obj.ParentWebId = fol.ParentWebId;
                    obj.ParentWebUrl = fol.ParentWebUrl;
                    obj.Url = SharePointStaticFunctions.CombineSharePointPaths(fol.ParentWebUrl, fol.Url);
                    obj.Item = fol;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }

                // Add all the files
                foreach (v2013.Manifest.SPFile fil in files.Values)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.Id = fil.Id;
                    obj.ObjectType = SPObjectType.SPFile;
                    obj.ObjectTypeSpecified = true;
                    obj.ParentId = fil.ParentId;
                    obj.ParentWebId = fil.ParentWebId;
                    obj.ParentWebUrl = fil.ParentWebUrl;
                    obj.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, fil.Url);
                    obj.Item = fil;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }

                // Add field templates
                foreach (v2010.Manifest.DeploymentFieldTemplate fld in fieldTemplates)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.Id = Guid.NewGuid().ToString();
                    obj.ObjectType = SPObjectType.DeploymentFieldTemplate;
                    obj.ObjectTypeSpecified = true;
                    obj.ParentId = site.Id;
                    obj.ParentWebId = site.Id;
                    obj.ParentWebUrl = site.ServerRelativeUrl;
                    obj.Url = site.ServerRelativeUrl;
                    obj.Item = fld;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }

                // Add custom content types from this web
                foreach (v2010.Manifest.SPContentType ct in contentTypes)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.Id = Guid.NewGuid().ToString();
                    obj.ObjectType = SPObjectType.SPContentType;
                    obj.ObjectTypeSpecified = true;
                    obj.ParentId = ct.ParentWebId;
                    obj.ParentWebId = ct.ParentWebId;
                    obj.ParentWebUrl = ct.Scope;
                    obj.Url = ct.Scope;
                    obj.Item = ct;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }

                // Add roles
                obj = new Manifest.SPGenericObject();
                obj.Id = Guid.NewGuid().ToString();
                obj.ObjectType = SPObjectType.DeploymentRoles;
                obj.ObjectTypeSpecified = true;
                obj.ParentId = site.Id;
                obj.ParentWebId = site.Id;
                obj.ParentWebUrl = site.ServerRelativeUrl;
                if (roles.Count > 0)
                {
                    DeploymentRoles rls = new DeploymentRoles();
                    rls.Role = roles.ToArray();
                    obj.Item = rls;
                }
                manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));

                // Add role assignments
                obj = new Manifest.SPGenericObject();
                obj.Id = Guid.NewGuid().ToString();
                obj.ObjectType = SPObjectType.DeploymentRoleAssignments;
                obj.ObjectTypeSpecified = true;
                obj.ParentId = site.Id;
                obj.ParentWebId = site.Id;
                obj.ParentWebUrl = site.ServerRelativeUrl;
                if (roleAssignments.Count > 0)
                {
                    DeploymentRoleAssignments ras = new DeploymentRoleAssignments();
                    ras.RoleAssignment = roleAssignments.ToArray();
                    obj.Item = ras;
                }
                manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));

                // Add the web structure (if any data was captured)
                if (webStructure != null)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.Id = Guid.NewGuid().ToString();
                    obj.ObjectType = SPObjectType.DeploymentWebStructure;
                    obj.ObjectTypeSpecified = true;
                    obj.ParentId = site.Id;
                    obj.ParentWebId = site.Id;
                    obj.ParentWebUrl = site.ServerRelativeUrl;
                    obj.Item = webStructure;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }

                // Add features
                foreach (SPFeature feat in features)
                {
                    obj = new Manifest.SPGenericObject();
                    obj.Id = feat.Id;
                    obj.ObjectType = SPObjectType.SPFeature;
                    obj.ObjectTypeSpecified = true;
                    obj.ParentId = String.Empty;
                    if (!String.IsNullOrEmpty(feat.WebId))
                    {
                        obj.ParentWebId = site.Id;
                    }
                    obj.Item = feat;
                    manifestObjects.Add(cache.AddItem<Manifest.SPGenericObject>(obj));
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }

        /// <summary>
        /// Gets an existing web structure element
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <param name="elements">The elements to search recursively.</param>
        /// <returns>The matching element, or null.</returns>
        private Manifest.DeploymentWebStructureElement GetExistingWebStructureElement(Int32 id, Manifest.DeploymentWebStructureElement[] elements)
        {
            foreach (Manifest.DeploymentWebStructureElement el in elements)
            {

                if (el.Id == id) return el;
                if (el.Element != null)
                    if (el.Element != null && el.Element.Length > 0)
                    {
                        Manifest.DeploymentWebStructureElement foundEl = GetExistingWebStructureElement(id, el.Element);
                        if (foundEl != null) return foundEl;
                    }
            }
            return null;
        }

        private MetaDictionaryMetaKey[] AddMetaKey(Dictionary<String, String> metakeyNameValue)
        {
            List<MetaDictionaryMetaKey> mtKeys = new List<MetaDictionaryMetaKey>();
            MetaDictionaryMetaKey mtKey = null;

            foreach (KeyValuePair<String, String> item in metakeyNameValue)
            {
                mtKey = new MetaDictionaryMetaKey();
                mtKey.Name = item.Key;
                mtKey.Value = item.Value;
                mtKeys.Add(mtKey);
                mtKey = null;
            }

            return mtKeys.ToArray();

        }

        /// <summary>
        /// Builds a web structure element.
        /// </summary>
        /// <param name="id">The element identifier.</param>
        /// <param name="parentTime">The time the element was parented.</param>
        /// <param name="elementType">The element type (0 for a document, otherwise a web).</param>
        /// <param name="name">The name.</param>
        /// <param name="nameResource">The name resource.</param>
        /// <param name="url">The URL.</param>
        /// <param name="metakeyNameValue">The meta key names and values.</param>
        /// <returns>The built element.</returns>
        private Manifest.DeploymentWebStructureElement BuildWebStructureElement(Int32 id, DateTime parentTime, byte elementType, String name, String nameResource, String url, Dictionary<String, String> metakeyNameValue)
        {

            Manifest.DeploymentWebStructureElement el = new Manifest.DeploymentWebStructureElement { Id = id };

            String tsTimeZone;
            tsTimeZone = parentTime.ToString("zzz");
            tsTimeZone = tsTimeZone.Replace(":", string.Empty);
            el.DateTimeParented = string.Format("{0:dd MMM yyyy HH:mm:ss} {1}", parentTime, tsTimeZone);


            el.Type = (elementType == 0 ? DeploymentWebStructureElementType.Document : DeploymentWebStructureElementType.Web);
            el.Name = name;
            el.NameResource = nameResource;
            el.Url = url;

            //add meta keys

            el.MetaInfo = AddMetaKey(metakeyNameValue);

            return el;
        }

        /// <summary>
        /// Adds the properties.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="filterPagesListId">Will remove the PageListId property if PAgesListName is part of the payload, they are not supposed to be together.</param>
        public void AddProperties(IDataReader reader, bool filterPagesListId = false)
        {
            using (reader)
            {
                while (reader.Read())
                {

                    List<DictionaryEntry> newProperties = ParseMetaInfo(Valnenix.Data.DbConvert.To<string>(reader["MetaInfo"], Encoding.UTF8));

                    if (filterPagesListId)
                    {
                        var containsPageListId = false;
                        var containsPageListName = false;

                        
                        foreach (var identDictionaryEntry in newProperties)
                        {
                            if (identDictionaryEntry.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase))
                            {
                                containsPageListId = true;
                            }

                            if (identDictionaryEntry.Name.Equals("__pageslistname", StringComparison.InvariantCultureIgnoreCase))
                            {
                                containsPageListName = true;
                            }                            
                        
                        }
                        if (containsPageListId && !containsPageListName)
                        {
                            
                            foreach (var identDictionaryEntry in newProperties)
                            {
                                if (identDictionaryEntry.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    newProperties.Remove(identDictionaryEntry);
                                    break;
                                }
                            }
                        }
                    }

                    
                    this.properties = newProperties;
                }
            }
        }

        /// <summary>
        /// Adds the custom resource.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void AddCustomResource(IDataReader reader)
        {
            Dictionary<string, Dictionary<Boolean, List<v2013.Manifest.SPUserResourceValues>>> userResources = new Dictionary<string, Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>>>();

            // Extract the custom resources from the database result feed
            while (reader.Read())
            {
                string resName = Valnenix.Data.DbConvert.To<string>(reader["ResourceName"]);
                bool bitType = Valnenix.Data.DbConvert.To<bool>(reader["BitType"]);

                // Initialise the dictionary item for this resource name
                // The resource name is used as the main unique indicator (although, the following secondary indicators apply; LCID, BitType)
                if (userResources.ContainsKey(resName) == false)
                {
                    userResources.Add(resName, new Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>>());
                }

                Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>> userResourceItem = null;
                if (userResources.TryGetValue(resName, out userResourceItem))
                {

                    // At this point, the resource name has been registered, now we need to check if the data type has been registered
                    // If the data type has not yet been registered, create a list for that data type under the current resource name
                    if (userResourceItem.ContainsKey(bitType) == false)
                    {
                        userResourceItem.Add(bitType, new List<v2013.Manifest.SPUserResourceValues>());
                    }

                    // Now that the sub dictionary has been created, we can obtain a reference to the data type list
                    List<v2013.Manifest.SPUserResourceValues> userResourceData = null;
                    if (userResourceItem.TryGetValue(bitType, out userResourceData))
                    {
                        v2013.Manifest.SPUserResourceValues value = new v2013.Manifest.SPUserResourceValues();
                        value.Language = Valnenix.Data.DbConvert.To<Int32>(reader["LCID"]);
                        value.Dirty = Valnenix.Data.DbConvert.To<Boolean>(reader["BitDirty"]) == true ? 1 : 0;

                        // If the byte type is true, get data from NTEXT field, otherwise, will be NVARCHAR
                        if (bitType)
                        {
                            value.Value = Valnenix.Data.DbConvert.To<String>(reader["NtextVal"]) ?? "";
                        }
                        else
                        {
                            value.Value = Valnenix.Data.DbConvert.To<String>(reader["NvarcharVal"]) ?? "";
                        }

                        // Add the resource data
                        userResourceData.Add(value);
                    }
                }
            }

            foreach (KeyValuePair<string, Dictionary<Boolean, List<v2013.Manifest.SPUserResourceValues>>> resItem in userResources)
            {
                // Iterate through the data types (represented as the key of a dictionary construct)
                foreach (KeyValuePair<Boolean, List<v2013.Manifest.SPUserResourceValues>> item in resItem.Value)
                {
                    // SiteUserResource
                    v2013.Manifest.SPUserResourceDefinition sps = new v2013.Manifest.SPUserResourceDefinition();
                    sps.Name = resItem.Key;

                    sps.Type = item.Key ? 1 : 0;

                    v2013.Manifest.SPUserResourceValues[] vals = new v2013.Manifest.SPUserResourceValues[item.Value.Count];
                    item.Value.CopyTo(vals, 0);
                    sps.Data = vals;

                    userResourceValues.Add(sps);
                }
            }
        }

        /// <summary>
        /// Adds the event receiver.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="webId">Identifier for the web.</param>
        /// <param name="hostId">Identifier for the host.</param>
        /// <param name="hostType">Type of the host.</param>
        /// <param name="synchronization">The synchronization.</param>
        /// <param name="type">The type.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="className">Name of the class.</param>
        /// <param name="data">The data.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="credential">The credential.</param>
        /// <param name="isSite">True to is site.</param>
        /// <param name="url">URL of the document.</param>
        public void AddEventReceiver(Guid id, String name, Guid webId, Guid hostId, Int32 hostType, Int32 synchronization, Int32 type, Int32 sequenceNumber, String assembly, String className, String data, String filter, Int32 credential, Boolean isSite, String url)
        {
            v2013.Manifest.SPEventReceiverDefinition sped = new v2013.Manifest.SPEventReceiverDefinition();
            sped.Id = id.ToString();
            sped.Name = name;
            sped.WebId = webId.ToString();
            sped.HostId = hostId.ToString();
            sped.HostType = (SPEventHostType)hostType;
            sped.Synchronization = (SPEventReceiverSynchronization)synchronization;
            sped.SynchronizationSpecified = true;
            sped.Type = (SPEventReceiverType)type;
            sped.SequenceNumber = sequenceNumber;
            if (!String.IsNullOrEmpty(url))
            {
                sped.Url = url;
            }
            else
            {
                sped.Assembly = assembly;
                sped.Class = className;
            }
            if (data != null) sped.Data = data;
            if (filter != null) sped.Filter = filter;
            sped.Credential = credential;
            sped.CredentialSpecified = true;
            if (isSite)
            {
                siteEventReceivers.Add(sped);
            }
            else
            {
                eventReceivers.Add(sped);
            }
        }

        /// <summary>
        /// Gets the root folder identifier.
        /// </summary>
        public Guid RootFolderId
        {
            get { return rootFolderId; }
        }

        /// <summary>
        /// Adds the root folder.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="timeCreated">The time created.</param>
        /// <param name="timeLastModified">The time last modified.</param>
        public void AddRootFolder(Guid id, String properties, DateTime timeCreated, DateTime timeLastModified)
        {
            rootFolderId = id;
            SPFolder rootFolder = new SPFolder();
            rootFolder.Id = id.ToString();
            rootFolder.Url = String.Empty;
            rootFolder.Name = site.Name;
            if (String.IsNullOrEmpty(rootFolder.Name))
            {
                String[] parts = parentWebUrl.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 0)
                {
                    rootFolder.Name = parts[parts.Length - 1];
                }
            }
            rootFolder.ParentFolderId = site.ParentId;
            rootFolder.ParentWebId = site.Id;
            rootFolder.ParentWebUrl = parentWebUrl;
            rootFolder.TimeCreated = timeCreated;
            rootFolder.TimeLastModified = timeLastModified;
            rootFolder.TimeCreatedSpecified = rootFolder.TimeLastModifiedSpecified = true;
            if (!String.IsNullOrEmpty(properties))
            {
                rootFolder.Properties = ParseMetaInfo(properties).ToArray();
            }

            // 2019: v3 schema defines sorting as string, the values are non-deterministic in relation to v2, so prop generic default v2 == v3 value
            rootFolder.SortBehavior = "2";

            if (!String.IsNullOrEmpty(rootFolderWelcomePageUrl))
            {
                rootFolder.WelcomePageUrl = rootFolderWelcomePageUrl;
            }

            // Update the site (the id of the root folder must be specified on the web entry)
            site.RootFolderId = rootFolder.Id;
            // Capture this folder/list item
            folders.Add(id, rootFolder);
        }

        /// <summary>
        /// Adds the feature.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="webId">Identifier for the web.</param>
        /// <param name="definitionName">Name of the definition.</param>
        /// <param name="version">The version.</param>
        /// <param name="properties">The properties.</param>
        /// <param name="isUserSolutionFeature">True if this object is user solution feature.</param>
        /// <param name="featureDefinitionScope">The feature definition scope.</param>
        public void AddFeature(Guid id, Guid webId, String definitionName, String version, String properties, Boolean isUserSolutionFeature, Int32 featureDefinitionScope)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddFeature";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                SPFeature feature = new SPFeature();
                feature.Id = id.ToString();
                feature.FeatureDefinitionName = definitionName;
                feature.IsUserSolutionFeature = isUserSolutionFeature;
                feature.IsUserSolutionFeatureSpecified = true;
                if (!String.IsNullOrEmpty(version))
                {
                    feature.Version = version;
                }
                feature.VersionFieldSpecified = !String.IsNullOrEmpty(version);
                feature.FeatureDefinitionScope = featureDefinitionScope;
                if (webId != Guid.Empty)
                {
                    feature.WebId = webId.ToString();
                }
                else
                {
                    feature.WebId = null;
                }
                if (!String.IsNullOrEmpty(properties))
                {
                    feature.Properties = properties;
                }
                features.Add(feature);
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }

        /// <summary>
        /// Add this web structure element.
        /// </summary>
        /// <param name="parentID">The parent element identifier (0 for a root element).</param>
        /// <param name="prevParentID">The parent identifier of the previous row.</param>
        /// <param name="id">The element identifier.</param>
        /// <param name="parentTime">The time the element was parented.</param>
        /// <param name="elementType">The element type.</param>
        /// <param name="name">The name.</param>
        /// <param name="nameResource">The name resource.</param>
        /// <param name="url">The URL.</param>
        /// <param name="numChildren">The number of children.</param>
        /// <param name="lastRow">True if this is the last row.</param>
        /// <param name="metakeyNameValue">The meta key names and values.</param>
        public void AddWebStructureElement(Int32 parentID, Int32 prevParentID, Int32 id, DateTime parentTime, byte elementType, String name, String nameResource, String url, Int32 numChildren, bool lastRow, Dictionary<String, String> metakeyNameValue)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddWebStructureElement";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                Manifest.DeploymentWebStructureElement ret = null;

                if (parentID > 0)
                {

                    if (prevParentID > 0 && prevParentID != parentID && childElement != null && childElement.Count > 0)
                    {
                        GetExistingWebStructureElement(prevParentID, rootElement.ToArray()).Element = childElement.ToArray();
                        childElement.Clear();
                    }

                    if (GetExistingWebStructureElement(parentID, rootElement.ToArray()) != null)
                    {
                        ret = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
                        List<Manifest.DeploymentWebStructureElement> elList = new List<Manifest.DeploymentWebStructureElement>();

                        if (numChildren > 0)
                        {
                            if (isolatedElement != null && isolatedElement.Count > 0)
                            {
                                foreach (KeyValuePair<Manifest.DeploymentWebStructureElement, Int32> item in isolatedElement)
                                {
                                    if (id == item.Value)
                                    {
                                        elList.Add(item.Key);
                                    }
                                }
                            }
                        }

                        ret.Element = elList.ToArray();
                        childElement.Add(ret);
                        ret = null;
                    }
                    else
                    {
                        //add isolated Element
                        ret = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
                        isolatedElement.Add(ret, parentID);
                        ret = null;
                    }

                }
                else
                {

                    ret = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
                    rootElement.Add(ret);
                }

                //after recursion, last row
                if (lastRow && childElement.Count > 0)
                {
                    Manifest.DeploymentWebStructureElement lastParent = GetExistingWebStructureElement(parentID, rootElement.ToArray()) ?? GetExistingWebStructureElement(prevParentID, rootElement.ToArray());
                    if (lastParent != null)
                    {
                        lastParent.Element = childElement.ToArray();
                    }
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }

        /// <summary>
        /// Adds the web structure element.
        /// </summary>
        /// <param name="useSharedNavigation">True if this object is use shared navigation.</param>
        public void AddWebStructure(bool useSharedNavigation)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddWebStructure";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                webStructure = new Manifest.DeploymentWebStructure();
                webStructure.WebId = site.Id;
                webStructure.WebUrl = this.parentWebUrl;
                webStructure.UseSharedNavigation = useSharedNavigation;
                webStructure.UseSharedNavigationSpecified = true;
                webStructure.Data = new Manifest.DeploymentWebStructureData();
                webStructure.Data.Structure = rootElement.ToArray();
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }

        /// <summary>
        /// Adds the web part.
        /// </summary>
        /// <param name="fileId">Identifier for the file.</param>
        /// <param name="webPartDisplayName">Display name of the web part.</param>
        /// <param name="webPartId">Identifier for the web part.</param>
        /// <param name="webPartTypeId">Identifier for the web part type.</param>
        /// <param name="webPartType">Type of the web part.</param>
        /// <param name="userOrAuthorId">Identifier for the user or author.</param>
        /// <param name="webPartFrameState">State of the web part frame.</param>
        /// <param name="webPartWebPartOrder">The web part web part order.</param>
        /// <param name="webPartZoneId">Identifier for the web part zone.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="baseViewId">Identifier for the base view.</param>
        /// <param name="webPartIdProperty">The web part identifier property.</param>
        /// <param name="contentTypeId">Identifier for the content type.</param>
        /// <param name="tpView">The tp view.</param>
        /// <param name="listId">Identifier for the list.</param>
        /// <param name="listRootFolderUrl">URL of the list root folder.</param>
        /// <param name="allUsersProperties">The all users properties.</param>
        /// <param name="perUserProperties">The per user properties.</param>
        /// <param name="solutionId">Identifier for the solution.</param>
        /// <param name="assembly">The assembly.</param>
        /// <param name="tpClass">The tp class.</param>
        /// <param name="source">Source for the.</param>
        /// <param name="version">The version.</param>
        /// <param name="level">The level.</param>
        public void AddWebPart(Guid fileId, String webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType,
            int? userOrAuthorId, byte webPartFrameState, int? webPartWebPartOrder, String webPartZoneId, int? flags, byte? baseViewId,
            String webPartIdProperty, String contentTypeId, String tpView, Guid? listId, String listRootFolderUrl, String allUsersProperties,
            String perUserProperties, Guid? solutionId, String assembly, String tpClass, String source, int? version, int level)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddWebPart";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                v2013.Manifest.SPFile file = files[fileId];
                String listIdText = !listId.HasValue ? null : listId.ToString();
                v2013.Manifest.SPWebPart wp = CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, userOrAuthorId,
                    webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId,
                    webPartIdProperty, contentTypeId, tpView, listIdText, listRootFolderUrl, allUsersProperties,
                    perUserProperties, solutionId, assembly, tpClass, source, version, level);
                List<v2013.Manifest.SPWebPart> partList = new List<v2013.Manifest.SPWebPart>();
                if (file.WebParts != null && file.WebParts.Length > 0)
                {
                    partList.AddRange(file.WebParts);
                }
                partList.Add(wp);
                file.WebParts = partList.ToArray();
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }


        }

        /// <summary>
        /// Adds the field template.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="description">The description.</param>
        /// <param name="fieldSchemaXML">The field schema xml.</param>
        /// <param name="groupName">Name of the group.</param>
        /// <param name="name">The name.</param>
        /// <param name="parentWebId">Identifier for the parent web.</param>
        /// <param name="scope">The scope.</param>
        public void AddFieldTemplate(Guid id, String description, String fieldSchemaXML, String groupName, String name, Guid parentWebId, String scope)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddFieldTemplate";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
                v2010.Manifest.SPField field = new v2010.Manifest.SPField();
                Guid fileName = Guid.NewGuid();
                field.ID = ExportPackageBuilderBase.GetFieldTemplatePlaceHolder(fileName);

                Boolean emptyField = false;
                if (fieldSchemaXML.Length > 0)
                using (StringReader tr = new StringReader(fieldSchemaXML))
                {
                    using (System.Xml.XmlReader r = System.Xml.XmlReader.Create(tr))
                    {
                        r.MoveToContent();
                        if (String.IsNullOrEmpty(r.ReadInnerXml()))
                        {
                            emptyField = true;
                        }
                    }
                }

                if (emptyField)
                {
                    fieldSchemaXML = fieldSchemaXML.Replace("></Field>", "/>");
                }

                // Write the file contents to the temporary folder
                if (fieldSchemaXML.Length > 0)
                {
                    System.IO.File.WriteAllText(System.IO.Path.Combine(GetTemporaryFolder(), $"{fileName}.xml"), fieldSchemaXML.ToString());
                }

                var fld = new v2010.Manifest.DeploymentFieldTemplate();
                fld.Description = description;
                fld.Field = field;
                fld.Group = groupName;
                fld.Id = id.ToString();
                fld.Name = name;
                fld.ParentWebId = parentWebId.ToString();
                fld.Scope = scope;
                fieldTemplates.Add(fld);
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }

        public Boolean InheritsCustomMasterUrl()
        {
            Boolean ret = true;
            if (site.Properties != null)
            {
                foreach (DictionaryEntry de in site.Properties)
                {
                    if (de.Name == "__InheritsCustomMasterUrl" && de.Value == "False")
                    {
                        ret = false;
                    }
                }
            }

            return ret;
        }

        public Boolean InheritsMasterUrl()
        {
            Boolean ret = true;
            if (site.Properties != null)
            {
                foreach (DictionaryEntry de in site.Properties)
                {
                    if (de.Name == "__InheritsMasterUrl" && de.Value == "False")
                    {
                        ret = false;
                    }
                }
            }

            return ret;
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
        /// Adds the list field XML.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="xml">The XML.</param>
        public void AddListFieldXml(Guid id, String xml)
        {
            String strMethodName = "v2019.ExportSitePackageBuilder.AddListFieldXml";
            Valnenix.Diagnostics.Logger.MethodStart(strMethodName);

            try
            {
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
                Valnenix.Diagnostics.Logger.MethodEnd(strMethodName);
            }
        }
    }
}
