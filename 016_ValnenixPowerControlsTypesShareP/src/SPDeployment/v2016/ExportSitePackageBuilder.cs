/*
 * Builds the deployment-package manifest for one exported web: it collects the web's settings,
 * folders, files, features, navigation structure, field templates and related records, and turns
 * them into manifest objects. The constructor fills an SPWeb from column values and registers the
 * web as both export and root object. Callers then feed data through the Add methods, which put it
 * in private lists or in the inherited folders, files, contentTypes, roles and listFieldsXml
 * collections. CreateManifest runs afterwards and wraps each piece in an SPGenericObject passed
 * through the cache into manifestObjects. Data added after the first CreateManifest run is
 * ignored, because later runs return at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Valnenix.Data;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPWeb = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPWeb;
using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceDefinition;
using DeploymentWebStructure = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.DeploymentWebStructure;
using DeploymentWebStructureElement = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.DeploymentWebStructureElement;
using DeploymentWebStructureData = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.DeploymentWebStructureData;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObject;
using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceValues;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
	internal class ExportSitePackageBuilder : ExportPackageBuilder, IExportSitePackageBuilder
	{
		#region Field definitions
		/// <summary>
		/// Stays null until AddWebStructure runs; CreateManifest emits a web-structure object only
		/// when it is set.
		/// </summary>
		private DeploymentWebStructure webStructure;
		/// <summary>
		/// The single web described by this builder: the constructor fills it, several Add and Set
		/// methods update it, and CreateManifest wraps it as the first manifest object.
		/// </summary>
		private SPWeb site = new SPWeb();
		/// <summary>
		/// Replaced, not appended, by each row AddProperties reads. CreateManifest copies it over
		/// site.Properties, which discards the entries the constructor parsed; if AddProperties
		/// never ran, the web ends up with an empty property array.
		/// </summary>
		private List<DictionaryEntry> properties = new List<DictionaryEntry>();
		private List<SPFeature> features = new List<SPFeature>();
		/// <summary>
		/// Receivers passed to AddEventReceiver with isSite true; the next list holds those with
		/// isSite false.
		/// </summary>
		private List<SPEventReceiverDefinition> siteEventReceivers = new List<SPEventReceiverDefinition>();
		private List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
		/// <summary>
		/// One definition per distinct resource name and value-type pair, appended by
		/// AddCustomResource.
		/// </summary>
		private List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();
		private List<SPUserCustomActionDefinition> userCustomActions = new List<SPUserCustomActionDefinition>();
		/// <summary>
		/// Top-level navigation nodes, that is rows whose parent id is zero or less;
		/// AddWebStructure snapshots this list.
		/// </summary>
		private List<DeploymentWebStructureElement> rootElement = new List<DeploymentWebStructureElement>();
		/// <summary>
		/// Children of the parent currently being read, held back until the parent id changes or
		/// the last row arrives, then set as that parent's children.
		/// </summary>
		private List<DeploymentWebStructureElement> childElement = new List<DeploymentWebStructureElement>();
		/// <summary>
		/// Nodes whose parent could not yet be found in the tree, keyed by node with their parent
		/// id as value; a later node with that id and a non-zero child count takes them as its
		/// children.
		/// </summary>
		private Dictionary<DeploymentWebStructureElement, int> isolatedElement = new Dictionary<DeploymentWebStructureElement, int>();
		private List<DeploymentFieldTemplate> fieldTemplates = new List<DeploymentFieldTemplate>();
		/// <summary>
		/// The directory and name joined, used as the web's URL in the manifest and as a fallback
		/// name for the root folder.
		/// </summary>
		private String parentWebUrl = String.Empty;
		private Guid rootFolderId = Guid.Empty;
		/// <summary>
		/// Copied from the welcome page argument so AddRootFolder can put it on the root folder as
		/// well.
		/// </summary>
		private String rootFolderWelcomePageUrl = String.Empty;
		#endregion
		#region Constructor
		/// <summary>
		/// Every Specified flag is set true except AnonymousState and NoCrawl, so those two are
		/// left out of the manifest unless NoCrawl is turned on by the MetaInfo properties below.
		/// </summary>
		internal ExportSitePackageBuilder(TargetInformation targetInformation,
										  String temporaryFolder,
										  Guid siteId,
										  String siteCollectionUrl,
										  String dirName,
										  String name,
										  String title,
										  int? authorId,
										  Int64 language,
										  String locale,
										  Int32 timeZone,
										  String properties,
										  DateTime timeCreated,
										  int currencyLocaleIdField,
										  long regionalSettingsLocaleIdField,
										  string requestAccessEmailField,
										  int timeZoneIdField,
										  bool time24Field,
										  int calendarTypeField,
										  int adjustHijriDaysField,
										  int collationField,
										  short alternateCalendarTypeField,
										  bool showWeeksField,
										  short firstWeekOfYearField,
										  short workDaysField,
										  short workDayStartHourField,
										  short workDayEndHourField,
										  Int64 firstDayOfWeekField,
										  string descriptionField,
										  string alternateHeaderField,
										  int configurationField,
										  bool hasUniqueRoleAssignmentsField,
										  bool hasUniqueRoleDefinitionsField,
										  string themeCompositeField,
										  string themedCssFolderUrlField,
										  string webTemplateField,
										  string anonymousStateField,
										  bool systemCatalogsIncludedField,
										  string welcomePageUrlField,
										  string alternateCssUrlField,
										  string customizedCssFilesField,
										  string customJSUrlField,
										  bool includeSupportingFoldersField,
										  string securityProviderField,
										  string masterUrlField,
										  string customMasterUrlField,
										  string siteLogoUrlField,
										  string siteLogoDescriptionField,
										  bool useSharedNavigationField,
										  int uIVersionField,
										  short clientTagField,
										  bool isMultilingualField,
										  string alternateUICulturesField,
										  bool overwriteTranslationsOnChangeField,
										  bool noCrawlField,
										  bool allowAutomaticASPXPageIndexingField,
										  bool presenceEnabledField,
										  bool syndicationEnabledField,
										  bool quickLaunchEnabledField,
										  bool treeViewEnabledField,
										  bool parserEnabledField,
										  bool provisionedField,
										  bool cacheAllSchemaField,
										  string aSPXPageIndexModeField,
										  bool uIVersionConfigurationEnabledField,
										  bool excludeFromOfflineClientField,
										  bool enableMinimalDownload,
										  IManifestObjectCache cache)
			: base(targetInformation, temporaryFolder, DeploymentObjectType.Web, siteCollectionUrl, cache)
		{
			// A null or empty name marks the root web, which gets the empty Guid as parent; any
			// other web gets a freshly generated parent id, not the id of a real parent web.
			site.IsRootWeb = String.IsNullOrEmpty(name);
			Guid parentId = site.IsRootWeb ? Guid.Empty : Guid.NewGuid();
			site.ParentId = parentId.ToString();
			site.Id = siteId.ToString();
			site.Title = title;
			site.Name = name;
			site.Language = language;
			site.Locale = locale.ToString();
			// TimeZoneId is assigned again from timeZoneIdField further down, and that later value
			// is the one kept.
			site.TimeZoneId = timeZone;
			// Author is left unset when no author id is given; otherwise it holds the id's decimal
			// digits.
			if(authorId != null) site.Author = authorId.ToString(); 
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
			// anything else, including null or "always", becomes Default.
			site.ASPXPageIndexMode = aSPXPageIndexModeField == "Always" ? WebASPXPageIndexMode.Always : (aSPXPageIndexModeField == "Never" ? WebASPXPageIndexMode.Never : WebASPXPageIndexMode.Default);
			site.ASPXPageIndexModeSpecified = true;
			site.UIVersionConfigurationEnabled = uIVersionConfigurationEnabledField;
			site.UIVersionConfigurationEnabledSpecified = true;
			site.ExcludeFromOfflineClient = excludeFromOfflineClientField;
			site.ExcludeFromOfflineClientSpecified = true;
			site.EnableMinimalDownloadSpecified = true;
			site.EnableMinimalDownload = enableMinimalDownload;

			// The first entry named NoCrawl whose value is "true", in any case, turns NoCrawl on
			// and marks it specified; the loop stops there, and all parsed entries still become
			// the web's properties.
			if (!String.IsNullOrEmpty(properties))
			{
				List<DictionaryEntry> metaInfoProperties = ParseMetaInfo(properties);
				foreach (DictionaryEntry metaInfoProp in metaInfoProperties)
				{
					if (metaInfoProp.Name.Equals("NoCrawl", StringComparison.CurrentCultureIgnoreCase)
						&& metaInfoProp.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
					{
						site.NoCrawl = true;
						site.NoCrawlSpecified = true;
						break;
					}
				}
				site.Properties = metaInfoProperties.ToArray();
			}

			// The server-relative URL is the same joined path with a leading slash, while
			// parentWebUrl keeps the unslashed form used for the manifest Url fields.
			parentWebUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, name);
			rootFolderWelcomePageUrl = welcomePageUrlField;
			site.ServerRelativeUrl = SharePointStaticFunctions.PrependSlash(parentWebUrl);
			site.LanguageSpecified =site.TimeZoneIdSpecified = true;
			// Create the manifest object and corresponding ids
			AddExportObject(DeploymentObjectType.Web, siteId);
			AddRootObject(DeploymentObjectType.Web, siteId, parentWebUrl, parentId, parentWebUrl);
		}
		#endregion

		/// <summary>
		/// Any Add calls made after the first successful run are not reflected, since the early
		/// return below leaves the existing manifest objects as they are.
		/// </summary>
		public override void CreateManifest()
		{
			const String TAG = "v2013.ExportSitePackageBuilder.CreateManifest";
			Logger.MethodStart(TAG);
			try
			{
				// Check whether the package has already been created
				if (manifestObjects.Count > 0) return;

				// This overwrites the constructor's parsed properties with the list filled by
				// AddProperties.
				site.Properties = properties.ToArray();
				// SiteEventReceivers stays unset when there are none, while the other three arrays
				// are always assigned, possibly empty.
				if (siteEventReceivers.Count > 0)
				{
					site.SiteEventReceivers = siteEventReceivers.ToArray();
				}
				site.EventReceivers = eventReceivers.ToArray();
				site.Resources = userResourceValues.ToArray();
				site.UserCustomActions = userCustomActions.ToArray();

				// Build the manifest for all webs,folders and files
				
				SPGenericObject spGenericObject = new SPGenericObject();
				// Create global web object
				spGenericObject.ObjectType = SPObjectType.SPWeb;
				// The web entry names itself as its own parent web and uses the unslashed web URL.
				spGenericObject.Id = site.Id;
				spGenericObject.ObjectTypeSpecified = true;
				spGenericObject.ParentId = site.ParentId;
				spGenericObject.ParentWebId = site.Id;
				spGenericObject.ParentWebUrl = parentWebUrl;
				spGenericObject.Url = parentWebUrl;
				spGenericObject.Item = site;
				manifestObjects.Add(cache.AddItem(spGenericObject));

				// Create global folder objects
				String emptyGuidString = Guid.Empty.ToString();
				foreach (SPFolder spFolder in folders.Values)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.ObjectType = SPObjectType.SPFolder;
					spGenericObject.Id = spFolder.Id;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = spFolder.ParentFolderId == emptyGuidString ? String.Empty : spFolder.ParentFolderId;
					spGenericObject.ParentWebId = spFolder.ParentWebId;
					spGenericObject.ParentWebUrl = spFolder.ParentWebUrl;
					// Folder URLs join each folder's own parent web URL with its relative URL,
					// whereas the file entries below always join with this web's URL.
					spGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(spFolder.ParentWebUrl, spFolder.Url);
					spGenericObject.Item = spFolder;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}
				// Create global file objects
				foreach (SPFile spFile in files.Values)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.Id = spFile.Id;
					spGenericObject.ObjectType = SPObjectType.SPFile;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = spFile.ParentId;
					spGenericObject.ParentWebId = spFile.ParentWebId;
					spGenericObject.ParentWebUrl = spFile.ParentWebUrl;
					spGenericObject.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, spFile.Url);
					spGenericObject.Item = spFile;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}

				// Create specific manifest objects
				foreach (DeploymentFieldTemplate dft in fieldTemplates)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.Id = Guid.NewGuid().ToString();
					spGenericObject.ObjectType = SPObjectType.DeploymentFieldTemplate;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = site.Id;
					spGenericObject.ParentWebId = site.Id;
					spGenericObject.ParentWebUrl = site.ServerRelativeUrl;
					spGenericObject.Url = site.ServerRelativeUrl;
					spGenericObject.Item = dft;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}
				//export site content type
				foreach (SPContentType spContentType in contentTypes)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.Id = Guid.NewGuid().ToString();
					spGenericObject.ObjectType = SPObjectType.SPContentType;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = spContentType.ParentWebId;
					spGenericObject.ParentWebId = spContentType.ParentWebId;
					spGenericObject.ParentWebUrl = spContentType.Scope;
					spGenericObject.Url = spContentType.Scope;
					spGenericObject.Item = spContentType;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}

				// The roles entry is always written; when there are no roles its Item stays null.
				// The role-assignments entry below follows the same rule.
				spGenericObject = new SPGenericObject();
				spGenericObject.Id = Guid.NewGuid().ToString();
				spGenericObject.ObjectType = SPObjectType.DeploymentRoles;
				spGenericObject.ObjectTypeSpecified = true;
				spGenericObject.ParentId = site.Id;
				spGenericObject.ParentWebId = site.Id;
				spGenericObject.ParentWebUrl = site.ServerRelativeUrl;
				if (roles.Count > 0)
				{
					DeploymentRoles deploymentRoles = new DeploymentRoles();
					deploymentRoles.Role = roles.ToArray();
					spGenericObject.Item = deploymentRoles;
				}
				manifestObjects.Add(cache.AddItem(spGenericObject));

				spGenericObject = new SPGenericObject();
				spGenericObject.Id = Guid.NewGuid().ToString();
				spGenericObject.ObjectType = SPObjectType.DeploymentRoleAssignments;
				spGenericObject.ObjectTypeSpecified = true;
				spGenericObject.ParentId = site.Id;
				spGenericObject.ParentWebId = site.Id;
				spGenericObject.ParentWebUrl = site.ServerRelativeUrl;
				if (roleAssignments.Count > 0)
				{
					DeploymentRoleAssignments deploymentRoleAssignments = new DeploymentRoleAssignments();
					deploymentRoleAssignments.RoleAssignment = roleAssignments.ToArray();
					spGenericObject.Item = deploymentRoleAssignments;
				}
				manifestObjects.Add(cache.AddItem(spGenericObject));

				// Written only if AddWebStructure has run.
				if (webStructure != null)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.Id = Guid.NewGuid().ToString();
					spGenericObject.ObjectType = SPObjectType.DeploymentWebStructure;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = site.Id;
					spGenericObject.ParentWebId = site.Id;
					spGenericObject.ParentWebUrl = site.ServerRelativeUrl;
					spGenericObject.Item = webStructure;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}
				// Create feature objects
				foreach (SPFeature spFeature in features)
				{
					spGenericObject = new SPGenericObject();
					spGenericObject.Id = spFeature.Id;
					spGenericObject.ObjectType = SPObjectType.SPFeature;
					spGenericObject.ObjectTypeSpecified = true;
					spGenericObject.ParentId = String.Empty;
					if(!String.IsNullOrEmpty(spFeature.WebId))
						spGenericObject.ParentWebId = site.Id;
					
					spGenericObject.Item = spFeature;
					manifestObjects.Add(cache.AddItem(spGenericObject));
				}
			}
			finally
			{
				Logger.MethodEnd(TAG);
			}
		}


		/// <summary>
		/// Depth-first, pre-order search through the node tree that returns the first node with the
		/// given id, or null when none matches or the array is empty.
		/// </summary>
		private DeploymentWebStructureElement GetExistingWebStructureElement(int id, DeploymentWebStructureElement[] elements)
		{
			
			foreach (DeploymentWebStructureElement element in elements)
			{
				if (element.Id == id)
				{
					return element;
				}
				else if (element.Element != null && element.Element.Length > 0)
				{
					DeploymentWebStructureElement existing = GetExistingWebStructureElement(id, element.Element);
					if (existing != null)
						return existing;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds one detached navigation node; the caller decides whether it becomes a root, a
		/// buffered child or an isolated node.
		/// </summary>
		private DeploymentWebStructureElement BuildWebStructureElement(int id, DateTime parentTime, Byte elementType, string name, string nameResource, string url,Dictionary<string, string> metakeyNameValue)
		{
			var webstructureElement = new DeploymentWebStructureElement()
			{
				Id = id,
			};

			// The "zzz" offset loses its colon, so +05:30 becomes +0530. The date part uses
			// two-digit day, the current culture's three-letter month, four-digit year and 24-hour
			// time.
			string timeZone = parentTime.ToString("zzz");
			timeZone = timeZone.Replace(":", String.Empty);
			webstructureElement.DateTimeParented = String.Format("{0:dd MMM yyyy HH:mm:ss} {1}", parentTime, timeZone);
			// A type byte of 0 maps to enum value 0; every other byte, such as 1 or 7, maps to 1.
			webstructureElement.Type = (DeploymentWebStructureElementType)(elementType == 0 ? 0 : 1);
			webstructureElement.Name = name;
			webstructureElement.NameResource = nameResource;
			webstructureElement.Url = url;
			webstructureElement.MetaInfo = AddMetaKey(metakeyNameValue);
			return webstructureElement;
		}
		/// <summary>
		/// Turns each dictionary entry into one MetaInfo key with the same name and value; an empty
		/// dictionary gives an empty array.
		/// </summary>
		private MetaDictionaryMetaKey[] AddMetaKey(Dictionary<string, string> metakeyNameValue)
		{
			List<MetaDictionaryMetaKey> array = new List<MetaDictionaryMetaKey>();
			MetaDictionaryMetaKey arraymember = null;
			foreach (KeyValuePair<string, string> props in metakeyNameValue)
			{
				arraymember = new MetaDictionaryMetaKey();
				arraymember.Name = props.Key;
				arraymember.Value = props.Value;
				array.Add(arraymember);
				arraymember = null;
			}
			return array.ToArray();
		}
		
		/// <summary>
		/// The reader is disposed when the method ends. Each row's MetaInfo column is decoded as
		/// UTF-8 and parsed, and because every row replaces the list, only the last row's
		/// properties are kept.
		/// </summary>
		public void AddProperties(IDataReader reader, bool filterPagesListId = false)
		{
			using (reader)
			{
				while (reader.Read())
				{
					List<DictionaryEntry> properties = ParseMetaInfo(DbConvert.To<string>(reader["MetaInfo"], System.Text.Encoding.UTF8));
					// When filtering, a __PagesListId entry is dropped only if no __pageslistname
					// entry is present (both names are compared ignoring case); just the first
					// matching entry is removed, and the loop stops right after so the list is not
					// changed while it is being enumerated.
					if (filterPagesListId)
					{
						bool containsPagesListId = false;
						bool containsPagesListName = false;
						foreach (var entry in properties)
						{
							if (entry.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase))
								containsPagesListId = true;
							if (entry.Name.Equals("__pageslistname", StringComparison.InvariantCultureIgnoreCase))
								containsPagesListName = true;
						}

						if (containsPagesListId && !containsPagesListName)
						{
							foreach (var entry in properties)
							{
								if (entry.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase))
								{
									properties.Remove(entry);
									break;
								}
							}
						}
					}

					this.properties = properties;
				}
			}
		}

		/// <summary>
		/// Unlike AddProperties, this leaves the reader open for the caller to dispose. Rows are
		/// grouped first by ResourceName, then by BitType.
		/// </summary>
		public void AddCustomResource(IDataReader reader)
		{
			Dictionary<string, Dictionary<Boolean, List<SPUserResourceValues>>> tempResources = new Dictionary<string, Dictionary<Boolean, List<SPUserResourceValues>>>();

			while (reader.Read())
			{
				String key = DbConvert.To<String>(reader["ResourceName"]);
				Boolean type = DbConvert.To<Boolean>(reader["BitType"]);
				if (!tempResources.ContainsKey(key))
				{
					tempResources.Add(key, new Dictionary<Boolean, List<SPUserResourceValues>>());
				}
				Dictionary<Boolean, List<SPUserResourceValues>> typeList;
				if (tempResources.TryGetValue(key, out typeList))
				{
					if (!typeList.ContainsKey(type))
					{
						typeList.Add(type, new List<SPUserResourceValues>());
					}
					List<SPUserResourceValues> valueList;
					if (typeList.TryGetValue(type, out valueList))
					{
						SPUserResourceValues value = new SPUserResourceValues();
						value.Language = DbConvert.To<int>(reader["LCID"]);
						value.Dirty = DbConvert.To<Boolean>(reader["BitDirty"]) ? 1 : 0;
						// BitType selects which column holds the text: true reads NtextVal, false
						// reads NvarcharVal, and a null value becomes an empty string.
						if (type)
						{
							value.Value = DbConvert.To<String>(reader["NtextVal"]) ?? "";
						}
						else
						{
							value.Value = DbConvert.To<String>(reader["NvarcharVal"]) ?? "";
						}
						valueList.Add(value);
					}
				}
			}

			// Each name and type pair becomes one definition. For example, rows (Title, false,
			// 1033), (Title, false, 1031) and (Title, true, 1033) give two definitions: Title of
			// type 0 with two values and Title of type 1 with one value. Repeated calls append
			// further definitions.
			foreach (KeyValuePair<string, Dictionary<Boolean, List<SPUserResourceValues>>> resource in tempResources)
			{
				foreach (KeyValuePair<Boolean, List<SPUserResourceValues>> typeList in resource.Value)
				{
					SPUserResourceDefinition resourceDef = new SPUserResourceDefinition();
					resourceDef.Name = resource.Key;
					resourceDef.Type = typeList.Key ? (Byte)1 : (Byte)0;
					SPUserResourceValues[] values = new SPUserResourceValues[typeList.Value.Count];
					typeList.Value.CopyTo(values, 0);
					resourceDef.Data = values;
					userResourceValues.Add(resourceDef);
				}
			}
		}

		/// <summary>
		/// The isSite flag decides which of the two receiver lists gets the definition, and so
		/// whether it lands in SiteEventReceivers or EventReceivers of the web.
		/// </summary>
		public void AddEventReceiver(
			Guid id,
			string name,
			Guid webId,
			Guid hostId,
			int hostType,
			Int32 synchronization,
			Int32 type,
			Int32 sequenceNumber,
			String assembly,
			String className,
			String data,
			String filter,
			Int32 credential,
			bool isSite,
			String url)
		{
			SPEventReceiverDefinition eventReceiver = new SPEventReceiverDefinition();

			eventReceiver.Id = id.ToString();
			eventReceiver.Name = name;
			eventReceiver.WebId = webId.ToString();
			eventReceiver.HostId = hostId.ToString();
			eventReceiver.HostType = (SPEventHostType)hostType;
			eventReceiver.Synchronization = (SPEventReceiverSynchronization)synchronization;
			eventReceiver.SynchronizationSpecified = true;
			eventReceiver.Type = (SPEventReceiverType)type;
			eventReceiver.SequenceNumber = sequenceNumber;
			// A non-empty URL produces a receiver with only the URL; otherwise the assembly and
			// class name are stored and the URL is left unset.
			if (!String.IsNullOrEmpty(url))
			{
				eventReceiver.Url = url;
			}
			else
			{
				eventReceiver.Assembly = assembly;
				eventReceiver.Class = className;
			}
			if (data != null)	// data might be empty
			{
				eventReceiver.Data = data;
			}
			// As with data, a null filter leaves the field unset while an empty string is written
			// as given.
			if (filter != null)
			{
				eventReceiver.Filter = filter;
			}
			eventReceiver.Credential = credential;
			eventReceiver.CredentialSpecified = true;

			if (isSite)
			{
				siteEventReceivers.Add(eventReceiver);
			}
			else
			{
				eventReceivers.Add(eventReceiver);
			}
		}

		/// <summary>
		/// The empty Guid until AddRootFolder has run.
		/// </summary>
		public Guid RootFolderId
		{
			get
			{
				return this.rootFolderId;
			}
		}

		/// <summary>
		/// Besides creating the folder, this records its id on the web and in RootFolderId, and
		/// adds it to the inherited folder collection that CreateManifest walks.
		/// </summary>
		public void AddRootFolder(Guid id, String properties, DateTime timeCreated, DateTime timeLastModified)
		{
			rootFolderId = id;
			SPFolder spFolder = new SPFolder();
			spFolder.Id = id.ToString();
			spFolder.Url = String.Empty;
			spFolder.Name = site.Name;
			// Root site does not have a site name
			if (String.IsNullOrEmpty(spFolder.Name))
			{
				// For the root web the name falls back to the last segment of the web URL, so a
				// path ending in "/teams/sales" yields "sales"; a URL with no segments leaves the
				// name empty.
				String[] splitted = parentWebUrl.Split(new Char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (splitted.Length > 0)
				{
					spFolder.Name = splitted[splitted.Length - 1];
				}
			}
			// The folder's parent is the web's parent id, which is the empty Guid string for the
			// root web; CreateManifest turns that into an empty ParentId.
			spFolder.ParentFolderId = site.ParentId;
			spFolder.ParentWebId = site.Id;
			spFolder.ParentWebUrl = parentWebUrl;
			spFolder.TimeCreated = timeCreated;
			spFolder.TimeLastModified = timeLastModified;
			spFolder.TimeCreatedSpecified = spFolder.TimeLastModifiedSpecified = true;
			if (!String.IsNullOrEmpty(properties))
			{
				spFolder.Properties = ParseMetaInfo(properties).ToArray();
			}
			spFolder.SortBehavior = "2"; // srfsoNoPreference

			// Copies the welcome page given to the constructor, when there is one.
			if (!String.IsNullOrEmpty(rootFolderWelcomePageUrl))
			{
				spFolder.WelcomePageUrl = rootFolderWelcomePageUrl;
			}
			
			// Update required fields in the Web
			site.RootFolderId = spFolder.Id;

			// Place folder in folders
			folders.Add(id, spFolder);
		}

		/// <summary>
		/// The feature is only queued here and written to the manifest by CreateManifest.
		/// </summary>
		public void AddFeature(
			Guid id,
			Guid webId,
			String definitionName,
			String version,
			String properties,
			Boolean isUserSolutionFeature,
			int featureDefinitionScope)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddFeature";
			Logger.MethodStart(TAG);
			try
			{
				var spFeature = new SPFeature();
				spFeature.Id = id.ToString();
				spFeature.FeatureDefinitionName = definitionName;
				spFeature.IsUserSolutionFeature = isUserSolutionFeature;
				spFeature.IsUserSolutionFeatureSpecified = true;
				if (!String.IsNullOrEmpty(version))
				{
					spFeature.Version = version;
				}
				// The version is written only when non-empty, and its Specified flag follows that
				// same test.
				spFeature.VersionFieldSpecified = !String.IsNullOrEmpty(version);
				spFeature.FeatureDefinitionScope = featureDefinitionScope;
				// An empty web id leaves WebId null, which makes CreateManifest emit the feature
				// without a parent web.
				if (webId != Guid.Empty)
				{
					spFeature.WebId = webId.ToString();
				}
				else
				{
					spFeature.WebId = null;
				}

				if (!String.IsNullOrEmpty(properties))
				{
					spFeature.Properties = properties;
				}
				features.Add(spFeature);
			}
			finally
			{
				Logger.MethodEnd(TAG);
			}
		}

		/// <summary>
		/// Expects rows in parent order, with prevParentID holding the previous row's parent and
		/// lastRow marking the final call. For rows (parent 0, id 1), (1, 2), (1, 3), (2, 4, last):
		/// node 1 becomes a root, nodes 2 and 3 are buffered, the parent change on id 4 sets [2, 3]
		/// as node 1's children, node 4 is buffered, and the last row sets [4] as node 2's
		/// children.
		/// </summary>
		public void AddWebStructureElement(
			int parentID,
			int prevParentID,
			int id,
			DateTime parentTime,
			Byte elementType,
			String name,
			String nameResource,
			String url,
			Int32 numChildren,
			Boolean lastRow,
			Dictionary<string, string> metakeyNameValue)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddWebStructureElement";
			Logger.MethodStart(TAG);
			try
			{
				
				DeploymentWebStructureElement element = null;
				if (parentID > 0)
				{
					// When the parent id changes, the buffered children replace the previous
					// parent's child array before the current row is placed.
					if (prevParentID > 0 && prevParentID != parentID && childElement != null && childElement.Count > 0) {
						GetExistingWebStructureElement(prevParentID, rootElement.ToArray()).Element = childElement.ToArray();
						childElement.Clear();
					}
					// The parent must already be reachable from the roots; nodes still waiting in
					// the child buffer are not reachable yet, so a row whose parent is buffered
					// goes to the isolated set instead.
					if (GetExistingWebStructureElement(parentID, rootElement.ToArray()) != null)
					{
						element = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
						List<DeploymentWebStructureElement> tempElements = new List<DeploymentWebStructureElement>();
						// Isolated nodes recorded with this node's id as their parent become its
						// initial children, but only when the row reports children. They are never
						// taken out of the isolated set.
						if (numChildren > 0 && isolatedElement != null && isolatedElement.Count > 0) {
							foreach (var isolatedRecord in isolatedElement) {
								if (id == isolatedRecord.Value) {
									tempElements.Add(isolatedRecord.Key);
								}
							}
						}
						element.Element = tempElements.ToArray();
						childElement.Add(element);
						element = null;
					}
					else
					{
						element = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
						isolatedElement.Add(element, parentID);
						element = null;
					}
				}
				else
				{
					element = BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
					rootElement.Add(element);
				}
				// On the final row the buffer goes to the current parent if it can be found,
				// otherwise to the previous one.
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
				Logger.MethodEnd(TAG);
			}
		}

		/// <summary>
		/// The roots are copied into an array now, so roots added later are left out, while
		/// children set later on existing root nodes still appear because the array holds the same
		/// node objects.
		/// </summary>
		public void AddWebStructure(Boolean useSharedNavigation)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddWebStructure";
			Logger.MethodStart(TAG);
			try
			{
				webStructure = new DeploymentWebStructure();
				webStructure.WebId = site.Id;
				webStructure.WebUrl = this.parentWebUrl;
				webStructure.UseSharedNavigation = useSharedNavigation;
				webStructure.UseSharedNavigationSpecified = true;
				webStructure.Data = new DeploymentWebStructureData();
				webStructure.Data.Structure = this.rootElement.ToArray();
			}
			finally
			{
				Logger.MethodEnd(TAG);
			}
		}

		/// <summary>
		/// The file must already be in the inherited file collection under fileId. The new web part
		/// is appended by rebuilding the file's array, so earlier parts keep their order.
		/// </summary>
		public void AddWebPart(
			Guid fileId,
			String webPartDisplayName,
			Guid webPartId,
			Guid? webPartTypeId,
			Byte? webPartType,
			Int32? userOrAuthorId,
			Byte webPartFrameState,
			Int32? webPartWebPartOrder,
			String webPartZoneId,
			Int32? flags,
			Byte? baseViewId,
			String webPartIdProperty,
			String contentTypeId,
			String tpView,
			Guid? listId,
			String listRootFolderUrl,
			String allUsersProperties,
			String perUserProperties,
			Guid? solutionId,
			String assembly,
			String tpClass,
			String source,
			int? version,
			int level)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddWebPart";
			Logger.MethodStart(TAG);
			try
			{
				SPFile spFile = files[fileId];
				// A missing list id is passed on as null instead of a formatted Guid.
				String listIdString = !listId.HasValue ? null : listId.ToString();
				SPWebPart webPart = CreateWebPart(
					webPartDisplayName,
					webPartId,
					webPartTypeId,
					webPartType,
					userOrAuthorId,
					webPartFrameState,
					webPartWebPartOrder,
					webPartZoneId,
					flags,
					baseViewId,
					webPartIdProperty,
					contentTypeId,
					tpView,
					listIdString,
					listRootFolderUrl,
					allUsersProperties,
					perUserProperties,
					solutionId,
					assembly,
					tpClass,
					source,
					version,
					level);
				List<SPWebPart> webParts = new List<SPWebPart>();
				if (spFile.WebParts != null && spFile.WebParts.Length > 0)
				{
					webParts.AddRange(spFile.WebParts);
				}
				webParts.Add(webPart);
				spFile.WebParts = webParts.ToArray();
			}
			finally
			{
				Logger.MethodEnd(TAG);
			}
		}
		
		/// <summary>
		/// A fresh Guid links the field's placeholder ID to a temporary file named after that Guid,
		/// which holds the schema. The template's own id is kept separately, and CreateManifest
		/// assigns yet another id to the manifest entry.
		/// </summary>
		public void AddFieldTemplate(Guid id, string description, string fieldSchemaXML, string groupName, string name, Guid parentWebId, string scope)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddFieldTemplate";
			Logger.MethodStart(TAG);
			try
			{
				SPField field = new SPField();
				Guid absId = Guid.NewGuid();
				field.ID = GetFieldTemplatePlaceHolder(absId);
				bool isEmpty = false;
				// Reads the root element's inner XML to find out whether the element has no
				// content.
				if (fieldSchemaXML.Length > 0)
				using (StringReader sr = new StringReader(fieldSchemaXML))
				{
					using (XmlReader xReader = XmlReader.Create(sr))
					{
						xReader.MoveToContent();
						if (String.IsNullOrEmpty(xReader.ReadInnerXml()))
							isEmpty = true;
					}
				}

				// An element with no content is turned into self-closing form, so <Field
				// Name="X"></Field> becomes <Field Name="X"/>.
				if (isEmpty)
				{
					fieldSchemaXML = fieldSchemaXML.Replace("></Field>", "/>");
				}
				// An empty schema writes no file, though the template is still recorded.
				if (fieldSchemaXML.Length > 0)
				{
					File.WriteAllText(Path.Combine(GetTemporaryFolder(), absId.ToString() + ".xml"), fieldSchemaXML.ToString());
				}

				DeploymentFieldTemplate dfTemplate = new DeploymentFieldTemplate();
				dfTemplate.Description = description;
				dfTemplate.Field = field;
				dfTemplate.Group = groupName;
				dfTemplate.Id = id.ToString();
				dfTemplate.Name = name;
				dfTemplate.ParentWebId = parentWebId.ToString();
				dfTemplate.Scope = scope;
				this.fieldTemplates.Add(dfTemplate);
				
			}
			finally
			{
				Logger.MethodEnd(TAG);
			}
		}

		/// <summary>
		/// Returns true unless a property named exactly __InheritsCustomMasterUrl has the exact
		/// value "False". Before CreateManifest it reads the constructor's parsed properties;
		/// afterwards it reads the list from AddProperties.
		/// </summary>
		public bool InheritsCustomMasterUrl()
		{
			var result = true;
			if (site.Properties != null)
			{
				foreach (var prop in this.site.Properties)
				{
					if (prop.Name == "__InheritsCustomMasterUrl" && prop.Value == "False")
						result = false;
				}
			}
			
			return result;
		}
		/// <summary>
		/// Works like InheritsCustomMasterUrl, but checks the __InheritsMasterUrl property.
		/// </summary>
		public bool InheritsMasterUrl()
		{
			var result = true;
			if (site.Properties != null)
			{
				foreach (var prop in this.site.Properties)
				{
					if (prop.Name == "__InheritsMasterUrl" && prop.Value == "False")
						result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Replaces the master page URL given to the constructor.
		/// </summary>
		public void SetMasterUrl(string masterUrl)
		{
			this.site.MasterUrl = masterUrl;
		}

		/// <summary>
		/// Replaces the custom master page URL given to the constructor.
		/// </summary>
		public void SetCustomMasterUrl(string customMasterUrl)
		{
			this.site.CustomMasterUrl = customMasterUrl;
		}

		/// <summary>
		/// Adds or replaces the XML for the id, so the last value passed for an id wins.
		/// </summary>
		public void AddListFieldXml(Guid id, string xml)
		{
			const String TAG = "v2013.ExportSitePackageBuilder.AddListFieldXml";
			Logger.MethodStart(TAG);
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
				Logger.MethodEnd(TAG);
			}
		}
	}


}
