/*
 * Builds the export manifest for a single SharePoint web. The constructor turns a flat list of
 * scalar settings into an SPWeb and registers the web as the export root. Callers then feed data
 * through the Add methods, in any order: properties, user resources, event receivers, the root
 * folder, features, web-structure rows, web parts, field templates and list field XML. Everything
 * is kept in fields of this class or of the base builder. CreateManifest then wraps the web, its
 * folders, files, field templates, content types, roles, role assignments, web structure and
 * features in SPGenericObject entries. It adds them through the cache to manifestObjects.
 * AddWebPart needs its file to be in files already, and AddWebStructure snapshots the root
 * elements built so far by AddWebStructureElement.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Data;
using System.Text;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPWeb = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPWeb;
using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceDefinition;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPGenericObject;
using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceValues;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
	/// <summary>
	/// Holds the per-web manifest data until CreateManifest turns it into manifest objects; the
	/// base builder supplies the folders, files, content types, roles and caching it shares.
	/// </summary>
	class ExportSitePackageBuilder : ExportPackageBuilder, IExportSitePackageBuilder
	{
		/// <summary>
		/// The web itself, filled by the constructor and completed with the collected lists in
		/// CreateManifest.
		/// </summary>
		private SPWeb site = new SPWeb();
		/// <summary>
		/// Replaced wholesale by each AddProperties row; CreateManifest copies it over
		/// site.Properties, even when it is empty.
		/// </summary>
		private List<DictionaryEntry> properties = new List<DictionaryEntry>();
		private List<SPFeature> features = new List<SPFeature>();
		private List<SPEventReceiverDefinition> siteEventReceivers = new List<SPEventReceiverDefinition>();
		/// <summary>
		/// Web-level receivers; site-level ones go to siteEventReceivers, chosen by the isSite flag
		/// in AddEventReceiver.
		/// </summary>
		private List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
		private List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();
		private List<SPUserCustomActionDefinition> userCustomActions = new List<SPUserCustomActionDefinition>();
		/// <summary>
		/// Top-level web-structure elements (parent id 0 or less); later children are attached into
		/// this tree by reference.
		/// </summary>
		private List<DeploymentWebStructureElement> rootElement = new List<DeploymentWebStructureElement>();
		/// <summary>
		/// Children collected for the current parent id; they are flushed onto that parent when the
		/// parent id changes or on the last row.
		/// </summary>
		private List<DeploymentWebStructureElement> childElement = new List<DeploymentWebStructureElement>();
		/// <summary>
		/// Elements whose parent was not yet findable in the tree, mapped to that parent id so a
		/// later element with that id can adopt them.
		/// </summary>
		private Dictionary<DeploymentWebStructureElement, int> isolatedElement = new Dictionary<DeploymentWebStructureElement, int>();
		private List<DeploymentFieldTemplate> fieldTemplates = new List<DeploymentFieldTemplate>();
		/// <summary>
		/// Stays null until AddWebStructure runs, in which case CreateManifest emits no
		/// web-structure object.
		/// </summary>
		private DeploymentWebStructure webStructure;
		private string parentWebUrl = string.Empty;
		/// <summary>
		/// Remains Guid.Empty until AddRootFolder is called; exposed through RootFolderId.
		/// </summary>
		private Guid rootFolderId = Guid.Empty;
		/// <summary>
		/// Copied from the constructor's welcome page so AddRootFolder can give the root folder the
		/// same welcome page.
		/// </summary>
		private string rootFolderWelcomePageUrl = string.Empty;

		/// <summary>
		/// Copies every setting onto the SPWeb and sets most matching Specified flags to true so
		/// the values are serialized; AnonymousState and NoCrawl start unspecified.
		/// </summary>
		internal ExportSitePackageBuilder(
			Service.Types.TargetInformation targetInformation,
			string temporaryFolder,
			Guid siteId,
			string siteCollectionUrl,
			string dirName,
			string name,
			string title,
			int? authorId,
			long language,
			string locale,
			int timeZone,
			string properties,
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
			long firstDayOfWeekField,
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
			// A web with an empty name is treated as the root web.
			site.IsRootWeb = string.IsNullOrEmpty(name);
			// The root web gets the empty GUID as parent; any other web gets a fresh random GUID
			// rather than a looked-up parent id.
			var parentWebId = site.IsRootWeb ? Guid.Empty : Guid.NewGuid();
			site.ParentId = parentWebId.ToString();
			site.Id = siteId.ToString();
			site.Title = title;
			site.Name = name;
			site.Language = language;
			site.Locale = locale.ToString();
			site.TimeZoneId = timeZone;
			if (authorId.HasValue) site.Author = authorId.Value.ToString();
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
			// Maps the text mode: "Always" gives Always, "Never" gives Never, and any other value,
			// null included, gives WhenCustomized.
			site.ASPXPageIndexMode = aSPXPageIndexModeField == "Always" ? WebASPXPageIndexMode.Always : (aSPXPageIndexModeField == "Never" ? WebASPXPageIndexMode.Never : WebASPXPageIndexMode.WhenCustomized);
			site.ASPXPageIndexModeSpecified = true;
			site.UIVersionConfigurationEnabled = uIVersionConfigurationEnabledField;
			site.UIVersionConfigurationEnabledSpecified = true;
			site.ExcludeFromOfflineClient = excludeFromOfflineClientField;
			site.ExcludeFromOfflineClientSpecified = true;
			site.EnableMinimalDownloadSpecified = true;
			site.EnableMinimalDownload = enableMinimalDownload;

			// Parsed properties are stored on the web here, but CreateManifest later replaces them
			// with the list collected by AddProperties.
			if (!string.IsNullOrEmpty(properties))
			{
				var metaInfo = ParseMetaInfo(properties);
				foreach (var md in metaInfo)
				{
					// NoCrawl is only marked specified when a property named NoCrawl has the value
					// true, compared ignoring case; the first such match ends the scan.
					if (md.Name.Equals("NoCrawl", StringComparison.CurrentCultureIgnoreCase) && md.Value.Equals("true", StringComparison.CurrentCultureIgnoreCase))
					{
						site.NoCrawl = true;
						site.NoCrawlSpecified = true;
						break;
					}
				}
				site.Properties = metaInfo.ToArray();
			}

			// The combined directory and name become the web URL used for the root object,
			// folders, files and the web-structure entry.
			this.parentWebUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, name);
			this.rootFolderWelcomePageUrl = welcomePageUrlField;
			site.ServerRelativeUrl = SharePointStaticFunctions.PrependSlash(this.parentWebUrl);
			site.LanguageSpecified = site.TimeZoneIdSpecified = true;
			// Registers the web both as an exported object and as the package root, using the same
			// URL twice.
			base.AddExportObject(DeploymentObjectType.Web, siteId);
			base.AddRootObject(DeploymentObjectType.Web, siteId, this.parentWebUrl, parentWebId, this.parentWebUrl);
		}

		#region IManifestBuilderBase Members

		/// <summary>
		/// Runs once: each section wraps one kind of collected data in an SPGenericObject, passes
		/// it through cache.AddItem and appends the result to manifestObjects.
		/// </summary>
		public override void CreateManifest()
		{
			const string methodName = "v2013.ExportSitePackageBuilder.CreateManifest";
			Logger.MethodStart(methodName);

			try
			{
				// Returns without change when manifestObjects already has entries, so a repeated
				// call does not add duplicates.
				if (this.manifestObjects.Count > 0) return;

				// populate site
				site.Properties = properties.ToArray();
				// Site-level receivers are only attached when there is at least one, while web
				// receivers, resources and custom actions are always set, possibly as empty
				// arrays.
				if (siteEventReceivers.Count > 0) site.SiteEventReceivers = siteEventReceivers.ToArray();
				site.EventReceivers = eventReceivers.ToArray();
				site.Resources = userResourceValues.ToArray();
                site.UserCustomActions = userCustomActions.ToArray();

				// web to manifest
				SPGenericObject go = new SPGenericObject();
				// The web entry uses its own id as ParentWebId and the combined web URL for both
				// URLs.
				go.ObjectType = SPObjectType.SPWeb;
				go.Id = site.Id;
				go.ObjectTypeSpecified = true;
				go.ParentId = site.ParentId;
				go.ParentWebId = site.Id;
				go.ParentWebUrl = this.parentWebUrl;
				go.Url = this.parentWebUrl;
				go.Item = site;
				this.manifestObjects.Add(this.cache.AddItem(go));

				// folders to manifest
				string rootFolderGuid;
				// A folder whose parent id is the empty GUID is written with an empty ParentId, so
				// the root folder of a root web gets no parent.
				rootFolderGuid = Guid.Empty.ToString();

				foreach (SPFolder folder in folders.Values)
				{
					go = new SPGenericObject();
					go.ObjectType = SPObjectType.SPFolder;
					go.ObjectTypeSpecified = true;
					go.Id = folder.Id;
					go.ParentId = folder.ParentFolderId ==  rootFolderGuid? string.Empty : folder.ParentFolderId;
					go.ParentWebId = folder.ParentWebId;
					go.ParentWebUrl = folder.ParentWebUrl;
					// Folder URLs are made absolute against each folder's own web URL, whereas
					// file URLs below use this web's URL.
					go.Url = SharePointStaticFunctions.CombineSharePointPaths(folder.ParentWebUrl, folder.Url);
					go.Item = folder;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}

				// files to manifest
				foreach (SPFile file in files.Values)
				{
					go = new SPGenericObject();
					go.Id = file.Id;
					go.ObjectType = SPObjectType.SPFile;
					go.ObjectTypeSpecified = true;
					go.ParentId = file.ParentId;
					go.ParentWebId = file.ParentWebId;
					go.ParentWebUrl = file.ParentWebUrl;
					go.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, file.Url);
					go.Item = file;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}

				// field templates to manifest
				foreach (DeploymentFieldTemplate fieldTemplate in fieldTemplates)
				{
					go = new SPGenericObject();
					// Field templates, content types, roles, role assignments and the web
					// structure get a freshly generated manifest id on every call, not a stored
					// one.
					go.Id = Guid.NewGuid().ToString();
					go.ObjectType = SPObjectType.DeploymentFieldTemplate;
					go.ObjectTypeSpecified = true;
					go.ParentId = site.Id;
					go.ParentWebId = site.Id;
					go.ParentWebUrl = site.ServerRelativeUrl;
					go.Url = site.ServerRelativeUrl;
					go.Item = fieldTemplate;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}

				// content types to manifest
				foreach (SPContentType contentType in contentTypes)
				{
					go = new SPGenericObject();
					go.Id = Guid.NewGuid().ToString();
					go.ObjectType = SPObjectType.SPContentType;
					go.ObjectTypeSpecified = true;
					// Content types use their Scope as the URL and their own ParentWebId as
					// parent.
					go.ParentId = contentType.ParentWebId;
					go.ParentWebId = contentType.ParentWebId;
					go.ParentWebUrl = contentType.Scope;
					go.Url = contentType.Scope;
					go.Item = contentType;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}

				// roles to manifest
				go = new SPGenericObject();
				go.Id = Guid.NewGuid().ToString();
				go.ObjectType = SPObjectType.DeploymentRoles;
				go.ObjectTypeSpecified = true;
				go.ParentId = site.Id;
				go.ParentWebId = site.Id;
				go.ParentWebUrl = site.ServerRelativeUrl;

				// The roles entry is added even when no roles were collected; its Item is then
				// left unset.
				if (roles.Count > 0)
				{
					DeploymentRoles drs = new DeploymentRoles();
					drs.Role = roles.ToArray();
					go.Item = drs;
				}

				// Role assignments follow the same pattern: the entry is always added and only
				// carries data when the list is non-empty.
				this.manifestObjects.Add(this.cache.AddItem(go));

				// role assignments to manifest
				go = new SPGenericObject();
				go.Id = Guid.NewGuid().ToString();
				go.ObjectType = SPObjectType.DeploymentRoleAssignments;
				go.ObjectTypeSpecified = true;
				go.ParentId = site.Id;
				go.ParentWebId = site.Id;
				go.ParentWebUrl = site.ServerRelativeUrl;

				if (roleAssignments.Count > 0)
				{
					DeploymentRoleAssignments dra = new DeploymentRoleAssignments();
					dra.RoleAssignment = roleAssignments.ToArray();
					go.Item = dra;
				}

				this.manifestObjects.Add(this.cache.AddItem(go));

				// web structure to manifest
				if (this.webStructure != null)
				{
					// Only present when AddWebStructure was called.
					go = new SPGenericObject();
					go.Id = Guid.NewGuid().ToString();
					go.ObjectType = SPObjectType.DeploymentWebStructure;
					go.ObjectTypeSpecified = true;
					go.ParentId = site.Id;
					go.ParentWebId = site.Id;
					go.ParentWebUrl = site.ServerRelativeUrl;
					go.Item = this.webStructure;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}

				// features to manifest
				foreach (SPFeature feature in features)
				{
					go = new SPGenericObject();
					go.Id = feature.Id;
					go.ObjectType = SPObjectType.SPFeature;
					go.ObjectTypeSpecified = true;
					go.ParentId = string.Empty;
					// Only web-scoped features, those with a WebId from AddFeature, get this web
					// as ParentWebId; the others keep it unset.
					if (!string.IsNullOrEmpty(feature.WebId)) go.ParentWebId = site.Id;
					go.Item = feature;
					this.manifestObjects.Add(this.cache.AddItem(go));
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		#endregion

		#region Implementation of IExportSitePackageBuilder

		/// <summary>
		/// Depth-first search by id through the elements and their nested Element arrays; returns
		/// the first match or null, so the same id at several places resolves to the earliest one.
		/// </summary>
		private DeploymentWebStructureElement GetExistingWebStructureElement(int id, DeploymentWebStructureElement[] elements)
		{
			foreach (DeploymentWebStructureElement dwse in elements)
			{
				if (dwse.Id == id) return dwse;
				if (dwse.Element != null && dwse.Element.Length > 0)
				{
					DeploymentWebStructureElement child = GetExistingWebStructureElement(id, dwse.Element);
					if (child != null) return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Converts the name/value dictionary into meta keys in the dictionary's enumeration order;
		/// an empty dictionary yields an empty array.
		/// </summary>
		private MetaDictionaryMetaKey[] AddMetaKey(Dictionary<string, string> metakeyNameValue)
		{
			List<MetaDictionaryMetaKey> keys = new List<MetaDictionaryMetaKey>();
			MetaDictionaryMetaKey metaKey = null;

			foreach (KeyValuePair<string, string> entry in metakeyNameValue)
			{
				metaKey = new MetaDictionaryMetaKey();
				metaKey.Name = entry.Key;
				metaKey.Value = entry.Value;
				keys.Add(metaKey);
				metaKey = null;
			}

			return keys.ToArray();
		}

		/// <summary>
		/// Creates a detached element; the caller decides whether it becomes a root, a pending
		/// child or an isolated element.
		/// </summary>
		private DeploymentWebStructureElement BuildWebStructureElement(int id, DateTime parentTime, byte elementType, string name, string nameResource, string url, Dictionary<string, string> metakeyNameValue)
		{
			DeploymentWebStructureElement element = new DeploymentWebStructureElement()
			{
				Id = id,
			};

			// The "zzz" offset is stripped of its colon, so an offset of +01:00 is written as
			// +0100 after the "dd MMM yyyy HH:mm:ss" date.
			string zone = parentTime.ToString("zzz");
			zone = zone.Replace(":", string.Empty);
			element.DateTimeParented = string.Format("{0:dd MMM yyyy HH:mm:ss} {1}", parentTime, zone);
			// An element type of 0 means Folder; every other value maps to Other.
			element.Type = elementType == 0 ? DeploymentWebStructureElementType.Folder : DeploymentWebStructureElementType.Other;
			element.Name = name;
			element.NameResource = nameResource;
			element.Url = url;
			element.MetaInfo = this.AddMetaKey(metakeyNameValue);

			return element;
		}

		/// <summary>
		/// The reader is disposed when done; each row's MetaInfo replaces the properties list, so
		/// with several rows only the last row's properties remain.
		/// </summary>
		public void AddProperties(IDataReader reader, bool filterPagesListId = false)
		{
			using (reader)
			{
				while (reader.Read())
				{
					var propertiesList = ParseMetaInfo(DbConvert.To<string>(reader["MetaInfo"], Encoding.UTF8));
					// When filtering, __PagesListId is dropped only if no __pageslistname entry is
					// present; names are compared ignoring case, and only the first matching entry
					// is removed.
					if (filterPagesListId)
					{
						bool hasPagesListId = false;
						bool hasPageLibName = false;
						foreach (DictionaryEntry p in propertiesList)
						{
							if (p.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase)) hasPagesListId = true;
							if (p.Name.Equals("__pageslistname", StringComparison.InvariantCultureIgnoreCase)) hasPageLibName = true;
						}
						if (hasPagesListId && !hasPageLibName)
						{
							foreach (DictionaryEntry p in propertiesList)
							{
								if (p.Name.Equals("__PagesListId", StringComparison.InvariantCultureIgnoreCase))
								{
									propertiesList.Remove(p);
									break;
								}
							}
						}
					}
					this.properties = propertiesList;
				}
			}
		}

		/// <summary>
		/// Groups rows by resource name and then by BitType, so each (name, BitType) pair becomes
		/// one definition holding all its language values.
		/// </summary>
		public void AddCustomResource(IDataReader reader)
		{
			// map users properties to their language and if the value is dirty
			Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>> lookup = new Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>>();
			// Example: rows (Title, false, 1033), (Title, false, 1031) and (Title, true, 1033)
			// yield two definitions: Title type 0 with two values and Title type 1 with one.
			while (reader.Read())
			{
				string resourceName = DbConvert.To<string>(reader["ResourceName"]);
				bool bitType = DbConvert.To<bool>(reader["BitType"]);
				
				// insert new resource name
				if (!lookup.ContainsKey(resourceName)) lookup.Add(resourceName, new Dictionary<bool, List<SPUserResourceValues>>());

				Dictionary<bool, List<SPUserResourceValues>> dict;
				// The key was just added when missing, so this lookup always succeeds.
				if (lookup.TryGetValue(resourceName, out dict))
				{
					if (!dict.ContainsKey(bitType)) dict.Add(bitType, new List<SPUserResourceValues>());
					List<SPUserResourceValues> list;
					if (dict.TryGetValue(bitType, out list))
					{
						SPUserResourceValues urv = new SPUserResourceValues();
						urv.Language = DbConvert.To<int>(reader["LCID"]);
						urv.Dirty = DbConvert.To<bool>(reader["BitDirty"]) ? 1 : 0;
						if (bitType)
						{
							// BitType true reads the NtextVal column and false reads NvarcharVal;
							// a null value is stored as an empty string.
							urv.Value = DbConvert.To<string>(reader["NtextVal"]) ?? string.Empty;
						}
						else
						{
							urv.Value = DbConvert.To<string>(reader["NvarcharVal"]) ?? string.Empty;
						}
						list.Add(urv);
					}
				}
			}

			foreach (KeyValuePair<string, Dictionary<bool, List<SPUserResourceValues>>> resource in lookup)
			{
				foreach (var bitTypeValues in resource.Value)
				{
					SPUserResourceDefinition urf = new SPUserResourceDefinition();
					urf.Name = resource.Key;
					// Type records which column the values came from: 1 for BitType true, 0 for
					// false.
					urf.Type = (bitTypeValues.Key ? 1 : 0);

					// store array of user language specific values
					SPUserResourceValues[] language = new SPUserResourceValues[bitTypeValues.Value.Count];
					bitTypeValues.Value.CopyTo(language, 0);
					urf.Data = language;
					this.userResourceValues.Add(urf);
				}
			}
		}

		/// <summary>
		/// The integer codes are cast straight to the manifest enum types without range checks.
		/// </summary>
		public void AddEventReceiver(
			Guid id,
			string name,
			Guid webId,
			Guid hostId,
			int hostType,
			int synchronization,
			int type,
			int sequenceNumber,
			string assembly,
			string className,
			string data,
			string filter,
			int credential,
			bool isSite,
			string url)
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

			// A non-empty url stores a URL-based receiver and leaves Assembly and Class unset;
			// otherwise the assembly and class name are used.
			if (!string.IsNullOrEmpty(url))
			{
				eventReceiver.Url = url;
			}
			else
			{
				eventReceiver.Assembly = assembly;
				eventReceiver.Class = className;
			}

			if (data != null) eventReceiver.Data = data;
			if (filter != null) eventReceiver.Filter = filter;
			eventReceiver.Credential = credential;
			eventReceiver.CredentialSpecified = true;

			// isSite decides whether the receiver lands in the site list or the web list;
			// CreateManifest emits them separately.
			if (isSite)
			{
				this.siteEventReceivers.Add(eventReceiver);
			}
			else
			{
				this.eventReceivers.Add(eventReceiver);
			}
		}

		/// <summary>
		/// Creates the web's root folder, stores it in the shared folders dictionary keyed by id
		/// and links it to the web through RootFolderId.
		/// </summary>
		public void AddRootFolder(Guid id, string properties, DateTime timeCreated, DateTime timeLastModified)
		{
			this.rootFolderId = id;
			SPFolder folder = new SPFolder();
			folder.Id = id.ToString();
			folder.Url = string.Empty;
			folder.Name = this.site.Name;
			// A root web has an empty name, so the folder takes the last URL segment: a web URL of
			// sites/team gives team; if there is no segment, the name stays empty.
			if (string.IsNullOrEmpty(folder.Name))
			{
				var split = this.parentWebUrl.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				if (split.Length > 0) folder.Name = split[split.Length - 1];
			}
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

			folder.SortBehavior = "2";
			
			// Only sets a welcome page when the constructor received a non-empty one.
			if(!string.IsNullOrEmpty(this.rootFolderWelcomePageUrl))
			{
				folder.WelcomePageUrl = this.rootFolderWelcomePageUrl;
			}
			
			// Both the web's RootFolderId and the RootFolderId property reflect the last call.
			this.site.RootFolderId = folder.Id;
			folders.Add(id, folder);
		}

		/// <summary>
		/// Stores the feature for CreateManifest; the manifest id is the feature id itself.
		/// </summary>
		public void AddFeature(
			Guid id,
			Guid webId,
			string definitionName,
			string version,
			string properties,
			bool isUserSolutionFeature,
			int featureDefinitionScope)
		{
			const string methodName = "v2013.ExportSitePackageBuilder.AddFeature";
			Logger.MethodStart(methodName);

			try
			{
				SPFeature feature = new SPFeature();
				feature.Id = id.ToString();
				feature.FeatureDefinitionName = definitionName;
				feature.IsUserSolutionFeature = isUserSolutionFeature;
				feature.IsUserSolutionFeatureSpecified = true;
				// An empty version leaves Version unset and marks it unspecified, so nothing is
				// serialized for it.
				if (!string.IsNullOrEmpty(version)) feature.Version = version;
				feature.VersionFieldSpecified = !string.IsNullOrEmpty(version);
				feature.FeatureDefinitionScope = featureDefinitionScope;
				// The empty GUID stores a null WebId, which CreateManifest reads to leave the
				// feature without a parent web.
				if (webId != Guid.Empty)
				{
					feature.WebId = webId.ToString();
				}
				else
				{
					feature.WebId = null;
				}
				if (!string.IsNullOrEmpty(properties)) feature.Properties = properties;
				features.Add(feature);
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Builds the navigation tree from rows grouped by parent. Example rows (parent 0, id 1),
		/// (1, 2), (1, 3), (2, 4, last): 1 becomes a root; 2 and 3 wait in childElement; row 4's
		/// parent change attaches [2, 3] to 1; 4 then waits and is attached to 2 on the last row.
		/// </summary>
		public void AddWebStructureElement(int parentID, int prevParentID, int id, DateTime parentTime, byte elementType, string name, string nameResource, string url, int numChildren, bool lastRow, Dictionary<string, string> metakeyNameValue)
		{
			const string methodName = "v2013.ExportSitePackageBuilder.AddWebStructureElement";
			Logger.MethodStart(methodName);

			try
			{
				DeploymentWebStructureElement element = null;

				// A parent id of 0 or less marks a root element.
				if (parentID > 0)
				{
					// A change of parent id flushes the pending children onto the previous parent
					// before any new child is handled.
					if (prevParentID > 0 && prevParentID != parentID && childElement != null && childElement.Count > 0)
					{
						GetExistingWebStructureElement(prevParentID, rootElement.ToArray()).Element = childElement.ToArray();
						childElement.Clear();
					}

					// The parent must already be reachable from the root tree; pending children
					// are not searched until they are flushed.
					if (GetExistingWebStructureElement(parentID, rootElement.ToArray()) != null)
					{
						element = this.BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
						var nextISO = new List<DeploymentWebStructureElement>();
						// numChildren only controls whether isolated elements waiting for this id
						// are adopted as its children; they stay in isolatedElement afterwards.
						if (numChildren > 0 && isolatedElement != null && isolatedElement.Count > 0)
						{
							foreach (KeyValuePair<DeploymentWebStructureElement, int> dwse in isolatedElement)
							{
								if (id == dwse.Value)
								{
									nextISO.Add(dwse.Key);
								}
							}
						}
						element.Element = nextISO.ToArray();

						childElement.Add(element);
						element = null;
					}
					else
					{
						// A parent not yet in the tree parks the element in isolatedElement under
						// that parent id.
						element = this.BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
						isolatedElement.Add(element, parentID);
						element = null;
					}
				}
				else
				{
					element = this.BuildWebStructureElement(id, parentTime, elementType, name, nameResource, url, metakeyNameValue);
					rootElement.Add(element);
				}

				// The last row flushes the remaining children onto the current parent, falling
				// back to the previous parent when the current one cannot be found.
				if (lastRow && childElement.Count > 0)
				{
					DeploymentWebStructureElement lastParent = GetExistingWebStructureElement(parentID, rootElement.ToArray()) ?? GetExistingWebStructureElement(prevParentID, rootElement.ToArray());
					if (lastParent != null) lastParent.Element = childElement.ToArray();
				}
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Should run after all AddWebStructureElement rows: it snapshots the root array, so roots
		/// added later are not included, while children attached to existing roots still appear.
		/// </summary>
		public void AddWebStructure(bool useSharedNavigation)
		{
			const string methodName = "v2013.ExportSitePackageBuilder.AddWebStructure";
			Logger.MethodStart(methodName);

			try
			{
				webStructure = new DeploymentWebStructure();
				webStructure.WebId = site.Id;
				webStructure.WebUrl = this.parentWebUrl;
				webStructure.UseSharedNavigation = useSharedNavigation;
				webStructure.UseSharedNavigationSpecified = true;
				webStructure.Data = new DeploymentWebStructureData();
				webStructure.Data.Structure = rootElement.ToArray();
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Appends one web part to an existing file's array by copying it into a list and writing a
		/// new array back.
		/// </summary>
		public void AddWebPart(
			Guid fileId,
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
			Guid? listId,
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
			const string methodName = "v2013.ExportSitePackageBuilder.AddWebPart";
			Logger.MethodStart(methodName);

			try
			{
				// The file must already be in files under fileId.
				SPFile file = files[fileId];
				string listIdString = listId == null ? null : listId.ToString();
				SPWebPart webPart = ExportPackageBuilder.CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, userOrAuthorId, webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId, webPartIdProperty, contentTypeId, tpView, listIdString, listRootFolderUrl, allUsersProperties, perUserProperties, solutionId, assembly, tpClass, source, version, level);				

				List<SPWebPart> webParts = new List<SPWebPart>();
				if (file.WebParts != null && file.WebParts.Length > 0) webParts.AddRange(file.WebParts);
				webParts.Add(webPart);
				file.WebParts = webParts.ToArray();
			}
			finally
			{
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Writes the field schema to a temporary XML file and records a field template whose Field
		/// ID is a placeholder derived from that file's id.
		/// </summary>
		public void AddFieldTemplate(Guid id, string description, string fieldSchemaXML, string groupName, string name, Guid parentWebId, string scope)
		{
			const string methodName = "v2013.ExportSitePackageBuilder.AddFieldTemplate";
			Logger.MethodStart(methodName);

			try
			{
				SPField field = new SPField();
				Guid fileId = Guid.NewGuid();
				field.ID = ExportPackageBuilderBase.GetFieldTemplatePlaceHolder(fileId);
				bool isNull = false;

				// MOSS media data in field template can hold Xml image data stored in Ntext format as string 'null' in DB 
				if (fieldSchemaXML.Length > 0)
				using (StringReader sr = new StringReader(fieldSchemaXML))
				{
					// Parses only as far as the root element; an empty inner content marks the
					// field as empty, and malformed XML throws out of this method.
					using (XmlReader xr = XmlReader.Create(sr))
					{
						xr.MoveToContent();
						string element = xr.ReadInnerXml();
						if (string.IsNullOrEmpty(element)) isNull = true;
					}
				}
				// Turns an empty element into a self-closing one, so <Field Name="X"></Field>
				// becomes <Field Name="X"/>; every occurrence of the pattern is replaced.
				if (isNull) fieldSchemaXML = fieldSchemaXML.Replace("></Field>", "/>");
				
				// An empty schema writes no file, but the template is still recorded with its
				// placeholder ID.
				if (fieldSchemaXML.Length > 0) File.WriteAllText(Path.Combine(this.GetTemporaryFolder(), fileId.ToString() + ".xml"), fieldSchemaXML.ToString());
				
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
				Logger.MethodEnd(methodName);
			}
		}

		/// <summary>
		/// Returns true unless a property named exactly __InheritsCustomMasterUrl has the exact
		/// value False; before CreateManifest this reads the properties parsed in the constructor.
		/// </summary>
		public bool InheritsCustomMasterUrl()
		{
			bool inheritsCustomMasterUrl = true;

			if (site.Properties != null)
			{
				foreach (var md in site.Properties)
				{
					// The comparison is case-sensitive, so a value of "false" keeps the result
					// true.
					if (md.Name == "__InheritsCustomMasterUrl" && md.Value == "False")
					{
						inheritsCustomMasterUrl = false;
					}
				}
			}
			return inheritsCustomMasterUrl;
		}

		/// <summary>
		/// Same rule as InheritsCustomMasterUrl, checked against the __InheritsMasterUrl property.
		/// </summary>
		public bool InheritsMasterUrl()
		{
			bool inheritsMasterUrl = true;

			if (site.Properties != null)
			{
				foreach (var md in site.Properties)
				{
					if (md.Name == "__InheritsMasterUrl" && md.Value == "False")
					{
						inheritsMasterUrl = false;
					}
				}
			}
			return inheritsMasterUrl;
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
		/// Guid.Empty until AddRootFolder has run.
		/// </summary>
		public Guid RootFolderId { get { return rootFolderId; } }

		/// <summary>
		/// Stores list field XML by list id; a repeated id replaces the earlier XML, so the last
		/// call wins.
		/// </summary>
		public void AddListFieldXml(Guid id, string xml)
		{
			const string methodName = "v2013.ExportSitePackageBuilder.AddListFieldXml";
			Logger.MethodStart(methodName);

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
				Logger.MethodEnd(methodName);
			}
		}

		#endregion
	}
}
