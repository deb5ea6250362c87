using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ComponentModel;
using System.Diagnostics;
using System;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public partial class SPWeb {
        
        private DictionaryEntry[] propertiesField;
        
        private SPEventReceiverDefinition[] siteEventReceiversField;
        
        private SPEventReceiverDefinition[] eventReceiversField;
        
        private SPUserCustomActionDefinition[] userCustomActionsField;
        
        private SPUserResourceDefinition[] resourcesField;
        
        private SPUserSolution[] userSolutionsField;
        
        private string idField;
        
        private string parentIdField;
        
        private string nameField;
        
        private string titleField;
        
        private string localeField;
        
        private long languageField;
        
        private bool languageFieldSpecified;
        
        private bool isRootWebField;
        
        private string serverRelativeUrlField;
        
        private int currencyLocaleIdField;
        
        private bool currencyLocaleIdFieldSpecified;
        
        private long regionalSettingsLocaleIdField;
        
        private bool regionalSettingsLocaleIdFieldSpecified;
        
        private string requestAccessEmailField;
        
        private int timeZoneIdField;
        
        private bool timeZoneIdFieldSpecified;
        
        private bool time24Field;
        
        private bool time24FieldSpecified;
        
        private int calendarTypeField;
        
        private bool calendarTypeFieldSpecified;
        
        private int adjustHijriDaysField;
        
        private bool adjustHijriDaysFieldSpecified;
        
        private int collationField;
        
        private bool collationFieldSpecified;
        
        private short alternateCalendarTypeField;
        
        private bool alternateCalendarTypeFieldSpecified;
        
        private bool showWeeksField;
        
        private bool showWeeksFieldSpecified;
        
        private short firstWeekOfYearField;
        
        private bool firstWeekOfYearFieldSpecified;
        
        private short workDaysField;
        
        private bool workDaysFieldSpecified;
        
        private short workDayStartHourField;
        
        private bool workDayStartHourFieldSpecified;
        
        private short workDayEndHourField;
        
        private bool workDayEndHourFieldSpecified;
        
        private long firstDayOfWeekField;
        
        private bool firstDayOfWeekFieldSpecified;
        
        private string descriptionField;
        
        private string alternateHeaderField;
        
        private string authorField;
        
        private int configurationField;
        
        private bool configurationFieldSpecified;
        
        private bool hasUniqueRoleAssignmentsField;
        
        private bool hasUniqueRoleAssignmentsFieldSpecified;
        
        private bool hasUniqueRoleDefinitionsField;
        
        private bool hasUniqueRoleDefinitionsFieldSpecified;
        
        private System.DateTime createdField;
        
        private bool createdFieldSpecified;
        
        private string themeCompositeField;
        
        private string themedCssFolderUrlField;
        
        private string webTemplateField;
        
        private AnonymousState anonymousStateField;
        
        private bool anonymousStateFieldSpecified;
        
        private string rootFolderIdField;
        
        private bool systemCatalogsIncludedField;
        
        private bool systemCatalogsIncludedFieldSpecified;
        
        private string welcomePageUrlField;
        
        private string alternateCssUrlField;
        
        private string customizedCssFilesField;
        
        private string customJSUrlField;
        
        private bool includeSupportingFoldersField;
        
        private bool includeSupportingFoldersFieldSpecified;
        
        private string securityProviderField;
        
        private string masterUrlField;
        
        private string customMasterUrlField;
        
        private string siteLogoUrlField;
        
        private string siteLogoDescriptionField;
        
        private bool useSharedNavigationField;
        
        private bool useSharedNavigationFieldSpecified;
        
        private int uIVersionField;
        
        private bool uIVersionFieldSpecified;
        
        private short clientTagField;
        
        private bool clientTagFieldSpecified;
        
        private bool isMultilingualField;
        
        private bool isMultilingualFieldSpecified;
        
        private string alternateUICulturesField;
        
        private bool overwriteTranslationsOnChangeField;
        
        private bool overwriteTranslationsOnChangeFieldSpecified;
        
        private string appInstanceIdField;
        
        private string appWebDomainIdField;
        
        private bool noCrawlField;
        
        private bool noCrawlFieldSpecified;
        
        private bool allowAutomaticASPXPageIndexingField;
        
        private bool allowAutomaticASPXPageIndexingFieldSpecified;
        
        private bool presenceEnabledField;
        
        private bool presenceEnabledFieldSpecified;
        
        private bool syndicationEnabledField;
        
        private bool syndicationEnabledFieldSpecified;
        
        private bool quickLaunchEnabledField;
        
        private bool quickLaunchEnabledFieldSpecified;
        
        private bool treeViewEnabledField;
        
        private bool treeViewEnabledFieldSpecified;
        
        private bool parserEnabledField;
        
        private bool parserEnabledFieldSpecified;
        
        private bool provisionedField;
        
        private bool provisionedFieldSpecified;
        
        private bool cacheAllSchemaField;
        
        private bool cacheAllSchemaFieldSpecified;
        
        private WebASPXPageIndexMode aSPXPageIndexModeField;
        
        private bool aSPXPageIndexModeFieldSpecified;
        
        private bool uIVersionConfigurationEnabledField;
        
        private bool uIVersionConfigurationEnabledFieldSpecified;
        
        private bool excludeFromOfflineClientField;
        
        private bool excludeFromOfflineClientFieldSpecified;
        
        private bool enableMinimalDownloadField;
        
        private bool enableMinimalDownloadFieldSpecified;
        
        private bool hideSiteContentsLinkField;
        
        private bool hideSiteContentsLinkFieldSpecified;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Property", IsNullable=false)]
        public DictionaryEntry[] Properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("EventReceiver", IsNullable=false)]
        public SPEventReceiverDefinition[] SiteEventReceivers {
            get {
                return this.siteEventReceiversField;
            }
            set {
                this.siteEventReceiversField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("EventReceiver", IsNullable=false)]
        public SPEventReceiverDefinition[] EventReceivers {
            get {
                return this.eventReceiversField;
            }
            set {
                this.eventReceiversField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("UserCustomAction", IsNullable=false)]
        public SPUserCustomActionDefinition[] UserCustomActions {
            get {
                return this.userCustomActionsField;
            }
            set {
                this.userCustomActionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Resource", IsNullable=false)]
        public SPUserResourceDefinition[] Resources {
            get {
                return this.resourcesField;
            }
            set {
                this.resourcesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("UserSolution", IsNullable=false)]
        public SPUserSolution[] UserSolutions {
            get {
                return this.userSolutionsField;
            }
            set {
                this.userSolutionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Locale {
            get {
                return this.localeField;
            }
            set {
                this.localeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LanguageSpecified {
            get {
                return this.languageFieldSpecified;
            }
            set {
                this.languageFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsRootWeb {
            get {
                return this.isRootWebField;
            }
            set {
                this.isRootWebField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ServerRelativeUrl {
            get {
                return this.serverRelativeUrlField;
            }
            set {
                this.serverRelativeUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CurrencyLocaleId {
            get {
                return this.currencyLocaleIdField;
            }
            set {
                this.currencyLocaleIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrencyLocaleIdSpecified {
            get {
                return this.currencyLocaleIdFieldSpecified;
            }
            set {
                this.currencyLocaleIdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long RegionalSettingsLocaleId {
            get {
                return this.regionalSettingsLocaleIdField;
            }
            set {
                this.regionalSettingsLocaleIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegionalSettingsLocaleIdSpecified {
            get {
                return this.regionalSettingsLocaleIdFieldSpecified;
            }
            set {
                this.regionalSettingsLocaleIdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestAccessEmail {
            get {
                return this.requestAccessEmailField;
            }
            set {
                this.requestAccessEmailField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeZoneId {
            get {
                return this.timeZoneIdField;
            }
            set {
                this.timeZoneIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeZoneIdSpecified {
            get {
                return this.timeZoneIdFieldSpecified;
            }
            set {
                this.timeZoneIdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Time24 {
            get {
                return this.time24Field;
            }
            set {
                this.time24Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Time24Specified {
            get {
                return this.time24FieldSpecified;
            }
            set {
                this.time24FieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CalendarType {
            get {
                return this.calendarTypeField;
            }
            set {
                this.calendarTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalendarTypeSpecified {
            get {
                return this.calendarTypeFieldSpecified;
            }
            set {
                this.calendarTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AdjustHijriDays {
            get {
                return this.adjustHijriDaysField;
            }
            set {
                this.adjustHijriDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdjustHijriDaysSpecified {
            get {
                return this.adjustHijriDaysFieldSpecified;
            }
            set {
                this.adjustHijriDaysFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Collation {
            get {
                return this.collationField;
            }
            set {
                this.collationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CollationSpecified {
            get {
                return this.collationFieldSpecified;
            }
            set {
                this.collationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short AlternateCalendarType {
            get {
                return this.alternateCalendarTypeField;
            }
            set {
                this.alternateCalendarTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlternateCalendarTypeSpecified {
            get {
                return this.alternateCalendarTypeFieldSpecified;
            }
            set {
                this.alternateCalendarTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ShowWeeks {
            get {
                return this.showWeeksField;
            }
            set {
                this.showWeeksField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowWeeksSpecified {
            get {
                return this.showWeeksFieldSpecified;
            }
            set {
                this.showWeeksFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short FirstWeekOfYear {
            get {
                return this.firstWeekOfYearField;
            }
            set {
                this.firstWeekOfYearField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstWeekOfYearSpecified {
            get {
                return this.firstWeekOfYearFieldSpecified;
            }
            set {
                this.firstWeekOfYearFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDays {
            get {
                return this.workDaysField;
            }
            set {
                this.workDaysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDaysSpecified {
            get {
                return this.workDaysFieldSpecified;
            }
            set {
                this.workDaysFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDayStartHour {
            get {
                return this.workDayStartHourField;
            }
            set {
                this.workDayStartHourField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDayStartHourSpecified {
            get {
                return this.workDayStartHourFieldSpecified;
            }
            set {
                this.workDayStartHourFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDayEndHour {
            get {
                return this.workDayEndHourField;
            }
            set {
                this.workDayEndHourField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDayEndHourSpecified {
            get {
                return this.workDayEndHourFieldSpecified;
            }
            set {
                this.workDayEndHourFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long FirstDayOfWeek {
            get {
                return this.firstDayOfWeekField;
            }
            set {
                this.firstDayOfWeekField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstDayOfWeekSpecified {
            get {
                return this.firstDayOfWeekFieldSpecified;
            }
            set {
                this.firstDayOfWeekFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateHeader {
            get {
                return this.alternateHeaderField;
            }
            set {
                this.alternateHeaderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConfigurationSpecified {
            get {
                return this.configurationFieldSpecified;
            }
            set {
                this.configurationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasUniqueRoleAssignments {
            get {
                return this.hasUniqueRoleAssignmentsField;
            }
            set {
                this.hasUniqueRoleAssignmentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasUniqueRoleAssignmentsSpecified {
            get {
                return this.hasUniqueRoleAssignmentsFieldSpecified;
            }
            set {
                this.hasUniqueRoleAssignmentsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasUniqueRoleDefinitions {
            get {
                return this.hasUniqueRoleDefinitionsField;
            }
            set {
                this.hasUniqueRoleDefinitionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasUniqueRoleDefinitionsSpecified {
            get {
                return this.hasUniqueRoleDefinitionsFieldSpecified;
            }
            set {
                this.hasUniqueRoleDefinitionsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreatedSpecified {
            get {
                return this.createdFieldSpecified;
            }
            set {
                this.createdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ThemeComposite {
            get {
                return this.themeCompositeField;
            }
            set {
                this.themeCompositeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ThemedCssFolderUrl {
            get {
                return this.themedCssFolderUrlField;
            }
            set {
                this.themedCssFolderUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebTemplate {
            get {
                return this.webTemplateField;
            }
            set {
                this.webTemplateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AnonymousState AnonymousState {
            get {
                return this.anonymousStateField;
            }
            set {
                this.anonymousStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnonymousStateSpecified {
            get {
                return this.anonymousStateFieldSpecified;
            }
            set {
                this.anonymousStateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RootFolderId {
            get {
                return this.rootFolderIdField;
            }
            set {
                this.rootFolderIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SystemCatalogsIncluded {
            get {
                return this.systemCatalogsIncludedField;
            }
            set {
                this.systemCatalogsIncludedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemCatalogsIncludedSpecified {
            get {
                return this.systemCatalogsIncludedFieldSpecified;
            }
            set {
                this.systemCatalogsIncludedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WelcomePageUrl {
            get {
                return this.welcomePageUrlField;
            }
            set {
                this.welcomePageUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateCssUrl {
            get {
                return this.alternateCssUrlField;
            }
            set {
                this.alternateCssUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomizedCssFiles {
            get {
                return this.customizedCssFilesField;
            }
            set {
                this.customizedCssFilesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomJSUrl {
            get {
                return this.customJSUrlField;
            }
            set {
                this.customJSUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludeSupportingFolders {
            get {
                return this.includeSupportingFoldersField;
            }
            set {
                this.includeSupportingFoldersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludeSupportingFoldersSpecified {
            get {
                return this.includeSupportingFoldersFieldSpecified;
            }
            set {
                this.includeSupportingFoldersFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecurityProvider {
            get {
                return this.securityProviderField;
            }
            set {
                this.securityProviderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MasterUrl {
            get {
                return this.masterUrlField;
            }
            set {
                this.masterUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomMasterUrl {
            get {
                return this.customMasterUrlField;
            }
            set {
                this.customMasterUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteLogoUrl {
            get {
                return this.siteLogoUrlField;
            }
            set {
                this.siteLogoUrlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteLogoDescription {
            get {
                return this.siteLogoDescriptionField;
            }
            set {
                this.siteLogoDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseSharedNavigation {
            get {
                return this.useSharedNavigationField;
            }
            set {
                this.useSharedNavigationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseSharedNavigationSpecified {
            get {
                return this.useSharedNavigationFieldSpecified;
            }
            set {
                this.useSharedNavigationFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int UIVersion {
            get {
                return this.uIVersionField;
            }
            set {
                this.uIVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UIVersionSpecified {
            get {
                return this.uIVersionFieldSpecified;
            }
            set {
                this.uIVersionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short ClientTag {
            get {
                return this.clientTagField;
            }
            set {
                this.clientTagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientTagSpecified {
            get {
                return this.clientTagFieldSpecified;
            }
            set {
                this.clientTagFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsMultilingual {
            get {
                return this.isMultilingualField;
            }
            set {
                this.isMultilingualField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMultilingualSpecified {
            get {
                return this.isMultilingualFieldSpecified;
            }
            set {
                this.isMultilingualFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateUICultures {
            get {
                return this.alternateUICulturesField;
            }
            set {
                this.alternateUICulturesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverwriteTranslationsOnChange {
            get {
                return this.overwriteTranslationsOnChangeField;
            }
            set {
                this.overwriteTranslationsOnChangeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwriteTranslationsOnChangeSpecified {
            get {
                return this.overwriteTranslationsOnChangeFieldSpecified;
            }
            set {
                this.overwriteTranslationsOnChangeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AppInstanceId {
            get {
                return this.appInstanceIdField;
            }
            set {
                this.appInstanceIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AppWebDomainId {
            get {
                return this.appWebDomainIdField;
            }
            set {
                this.appWebDomainIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoCrawl {
            get {
                return this.noCrawlField;
            }
            set {
                this.noCrawlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoCrawlSpecified {
            get {
                return this.noCrawlFieldSpecified;
            }
            set {
                this.noCrawlFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowAutomaticASPXPageIndexing {
            get {
                return this.allowAutomaticASPXPageIndexingField;
            }
            set {
                this.allowAutomaticASPXPageIndexingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowAutomaticASPXPageIndexingSpecified {
            get {
                return this.allowAutomaticASPXPageIndexingFieldSpecified;
            }
            set {
                this.allowAutomaticASPXPageIndexingFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PresenceEnabled {
            get {
                return this.presenceEnabledField;
            }
            set {
                this.presenceEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PresenceEnabledSpecified {
            get {
                return this.presenceEnabledFieldSpecified;
            }
            set {
                this.presenceEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SyndicationEnabled {
            get {
                return this.syndicationEnabledField;
            }
            set {
                this.syndicationEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SyndicationEnabledSpecified {
            get {
                return this.syndicationEnabledFieldSpecified;
            }
            set {
                this.syndicationEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool QuickLaunchEnabled {
            get {
                return this.quickLaunchEnabledField;
            }
            set {
                this.quickLaunchEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuickLaunchEnabledSpecified {
            get {
                return this.quickLaunchEnabledFieldSpecified;
            }
            set {
                this.quickLaunchEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TreeViewEnabled {
            get {
                return this.treeViewEnabledField;
            }
            set {
                this.treeViewEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TreeViewEnabledSpecified {
            get {
                return this.treeViewEnabledFieldSpecified;
            }
            set {
                this.treeViewEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ParserEnabled {
            get {
                return this.parserEnabledField;
            }
            set {
                this.parserEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParserEnabledSpecified {
            get {
                return this.parserEnabledFieldSpecified;
            }
            set {
                this.parserEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Provisioned {
            get {
                return this.provisionedField;
            }
            set {
                this.provisionedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProvisionedSpecified {
            get {
                return this.provisionedFieldSpecified;
            }
            set {
                this.provisionedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CacheAllSchema {
            get {
                return this.cacheAllSchemaField;
            }
            set {
                this.cacheAllSchemaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CacheAllSchemaSpecified {
            get {
                return this.cacheAllSchemaFieldSpecified;
            }
            set {
                this.cacheAllSchemaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public WebASPXPageIndexMode ASPXPageIndexMode {
            get {
                return this.aSPXPageIndexModeField;
            }
            set {
                this.aSPXPageIndexModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ASPXPageIndexModeSpecified {
            get {
                return this.aSPXPageIndexModeFieldSpecified;
            }
            set {
                this.aSPXPageIndexModeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UIVersionConfigurationEnabled {
            get {
                return this.uIVersionConfigurationEnabledField;
            }
            set {
                this.uIVersionConfigurationEnabledField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UIVersionConfigurationEnabledSpecified {
            get {
                return this.uIVersionConfigurationEnabledFieldSpecified;
            }
            set {
                this.uIVersionConfigurationEnabledFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool ExcludeFromOfflineClient {
            get {
                return this.excludeFromOfflineClientField;
            }
            set {
                this.excludeFromOfflineClientField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeFromOfflineClientSpecified {
            get {
                return this.excludeFromOfflineClientFieldSpecified;
            }
            set {
                this.excludeFromOfflineClientFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableMinimalDownload {
            get {
                return this.enableMinimalDownloadField;
            }
            set {
                this.enableMinimalDownloadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableMinimalDownloadSpecified {
            get {
                return this.enableMinimalDownloadFieldSpecified;
            }
            set {
                this.enableMinimalDownloadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HideSiteContentsLink {
            get {
                return this.hideSiteContentsLinkField;
            }
            set {
                this.hideSiteContentsLinkField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HideSiteContentsLinkSpecified {
            get {
                return this.hideSiteContentsLinkFieldSpecified;
            }
            set {
                this.hideSiteContentsLinkFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public partial class SPSite {
        
        private SPUserCustomActionDefinition[] userCustomActionsField;
        
        private string idField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("UserCustomAction", IsNullable=false)]
        public SPUserCustomActionDefinition[] UserCustomActions {
            get {
                return this.userCustomActionsField;
            }
            set {
                this.userCustomActionsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public partial class DeploymentWebStructureElement {
        
        private MetaDictionaryMetaKey[] metaInfoField;
        
        private DeploymentWebStructureElement[] elementField;
        
        private int idField;
        
        private string dateTimeParentedField;
        
        private DeploymentWebStructureElementType typeField;
        
        private string nameField;
        
        private string nameResourceField;
        
        private string urlField;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("MetaKey", IsNullable=false)]
        public MetaDictionaryMetaKey[] MetaInfo {
            get {
                return this.metaInfoField;
            }
            set {
                this.metaInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Element")]
        public DeploymentWebStructureElement[] Element {
            get {
                return this.elementField;
            }
            set {
                this.elementField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeParented {
            get {
                return this.dateTimeParentedField;
            }
            set {
                this.dateTimeParentedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DeploymentWebStructureElementType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NameResource {
            get {
                return this.nameResourceField;
            }
            set {
                this.nameResourceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
}
