using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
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

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Property", IsNullable=false)]
        public DictionaryEntry[] Properties {
            get {
                return this.propertiesField;
            }
            set {
                this.propertiesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("EventReceiver", IsNullable=false)]
        public SPEventReceiverDefinition[] SiteEventReceivers {
            get {
                return this.siteEventReceiversField;
            }
            set {
                this.siteEventReceiversField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("EventReceiver", IsNullable=false)]
        public SPEventReceiverDefinition[] EventReceivers {
            get {
                return this.eventReceiversField;
            }
            set {
                this.eventReceiversField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("UserCustomAction", IsNullable=false)]
        public SPUserCustomActionDefinition[] UserCustomActions {
            get {
                return this.userCustomActionsField;
            }
            set {
                this.userCustomActionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Resource", IsNullable=false)]
        public SPUserResourceDefinition[] Resources {
            get {
                return this.resourcesField;
            }
            set {
                this.resourcesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentId {
            get {
                return this.parentIdField;
            }
            set {
                this.parentIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Locale {
            get {
                return this.localeField;
            }
            set {
                this.localeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LanguageSpecified {
            get {
                return this.languageFieldSpecified;
            }
            set {
                this.languageFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsRootWeb {
            get {
                return this.isRootWebField;
            }
            set {
                this.isRootWebField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ServerRelativeUrl {
            get {
                return this.serverRelativeUrlField;
            }
            set {
                this.serverRelativeUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CurrencyLocaleId {
            get {
                return this.currencyLocaleIdField;
            }
            set {
                this.currencyLocaleIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CurrencyLocaleIdSpecified {
            get {
                return this.currencyLocaleIdFieldSpecified;
            }
            set {
                this.currencyLocaleIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long RegionalSettingsLocaleId {
            get {
                return this.regionalSettingsLocaleIdField;
            }
            set {
                this.regionalSettingsLocaleIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegionalSettingsLocaleIdSpecified {
            get {
                return this.regionalSettingsLocaleIdFieldSpecified;
            }
            set {
                this.regionalSettingsLocaleIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestAccessEmail {
            get {
                return this.requestAccessEmailField;
            }
            set {
                this.requestAccessEmailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int TimeZoneId {
            get {
                return this.timeZoneIdField;
            }
            set {
                this.timeZoneIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeZoneIdSpecified {
            get {
                return this.timeZoneIdFieldSpecified;
            }
            set {
                this.timeZoneIdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Time24 {
            get {
                return this.time24Field;
            }
            set {
                this.time24Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Time24Specified {
            get {
                return this.time24FieldSpecified;
            }
            set {
                this.time24FieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int CalendarType {
            get {
                return this.calendarTypeField;
            }
            set {
                this.calendarTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CalendarTypeSpecified {
            get {
                return this.calendarTypeFieldSpecified;
            }
            set {
                this.calendarTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AdjustHijriDays {
            get {
                return this.adjustHijriDaysField;
            }
            set {
                this.adjustHijriDaysField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AdjustHijriDaysSpecified {
            get {
                return this.adjustHijriDaysFieldSpecified;
            }
            set {
                this.adjustHijriDaysFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Collation {
            get {
                return this.collationField;
            }
            set {
                this.collationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CollationSpecified {
            get {
                return this.collationFieldSpecified;
            }
            set {
                this.collationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short AlternateCalendarType {
            get {
                return this.alternateCalendarTypeField;
            }
            set {
                this.alternateCalendarTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AlternateCalendarTypeSpecified {
            get {
                return this.alternateCalendarTypeFieldSpecified;
            }
            set {
                this.alternateCalendarTypeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ShowWeeks {
            get {
                return this.showWeeksField;
            }
            set {
                this.showWeeksField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowWeeksSpecified {
            get {
                return this.showWeeksFieldSpecified;
            }
            set {
                this.showWeeksFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short FirstWeekOfYear {
            get {
                return this.firstWeekOfYearField;
            }
            set {
                this.firstWeekOfYearField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstWeekOfYearSpecified {
            get {
                return this.firstWeekOfYearFieldSpecified;
            }
            set {
                this.firstWeekOfYearFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDays {
            get {
                return this.workDaysField;
            }
            set {
                this.workDaysField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDaysSpecified {
            get {
                return this.workDaysFieldSpecified;
            }
            set {
                this.workDaysFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDayStartHour {
            get {
                return this.workDayStartHourField;
            }
            set {
                this.workDayStartHourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDayStartHourSpecified {
            get {
                return this.workDayStartHourFieldSpecified;
            }
            set {
                this.workDayStartHourFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short WorkDayEndHour {
            get {
                return this.workDayEndHourField;
            }
            set {
                this.workDayEndHourField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WorkDayEndHourSpecified {
            get {
                return this.workDayEndHourFieldSpecified;
            }
            set {
                this.workDayEndHourFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long FirstDayOfWeek {
            get {
                return this.firstDayOfWeekField;
            }
            set {
                this.firstDayOfWeekField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FirstDayOfWeekSpecified {
            get {
                return this.firstDayOfWeekFieldSpecified;
            }
            set {
                this.firstDayOfWeekFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateHeader {
            get {
                return this.alternateHeaderField;
            }
            set {
                this.alternateHeaderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Configuration {
            get {
                return this.configurationField;
            }
            set {
                this.configurationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConfigurationSpecified {
            get {
                return this.configurationFieldSpecified;
            }
            set {
                this.configurationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasUniqueRoleAssignments {
            get {
                return this.hasUniqueRoleAssignmentsField;
            }
            set {
                this.hasUniqueRoleAssignmentsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasUniqueRoleAssignmentsSpecified {
            get {
                return this.hasUniqueRoleAssignmentsFieldSpecified;
            }
            set {
                this.hasUniqueRoleAssignmentsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasUniqueRoleDefinitions {
            get {
                return this.hasUniqueRoleDefinitionsField;
            }
            set {
                this.hasUniqueRoleDefinitionsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasUniqueRoleDefinitionsSpecified {
            get {
                return this.hasUniqueRoleDefinitionsFieldSpecified;
            }
            set {
                this.hasUniqueRoleDefinitionsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Created {
            get {
                return this.createdField;
            }
            set {
                this.createdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreatedSpecified {
            get {
                return this.createdFieldSpecified;
            }
            set {
                this.createdFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ThemeComposite {
            get {
                return this.themeCompositeField;
            }
            set {
                this.themeCompositeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ThemedCssFolderUrl {
            get {
                return this.themedCssFolderUrlField;
            }
            set {
                this.themedCssFolderUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebTemplate {
            get {
                return this.webTemplateField;
            }
            set {
                this.webTemplateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public AnonymousState AnonymousState {
            get {
                return this.anonymousStateField;
            }
            set {
                this.anonymousStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnonymousStateSpecified {
            get {
                return this.anonymousStateFieldSpecified;
            }
            set {
                this.anonymousStateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RootFolderId {
            get {
                return this.rootFolderIdField;
            }
            set {
                this.rootFolderIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SystemCatalogsIncluded {
            get {
                return this.systemCatalogsIncludedField;
            }
            set {
                this.systemCatalogsIncludedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SystemCatalogsIncludedSpecified {
            get {
                return this.systemCatalogsIncludedFieldSpecified;
            }
            set {
                this.systemCatalogsIncludedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WelcomePageUrl {
            get {
                return this.welcomePageUrlField;
            }
            set {
                this.welcomePageUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateCssUrl {
            get {
                return this.alternateCssUrlField;
            }
            set {
                this.alternateCssUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomizedCssFiles {
            get {
                return this.customizedCssFilesField;
            }
            set {
                this.customizedCssFilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomJSUrl {
            get {
                return this.customJSUrlField;
            }
            set {
                this.customJSUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludeSupportingFolders {
            get {
                return this.includeSupportingFoldersField;
            }
            set {
                this.includeSupportingFoldersField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludeSupportingFoldersSpecified {
            get {
                return this.includeSupportingFoldersFieldSpecified;
            }
            set {
                this.includeSupportingFoldersFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SecurityProvider {
            get {
                return this.securityProviderField;
            }
            set {
                this.securityProviderField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MasterUrl {
            get {
                return this.masterUrlField;
            }
            set {
                this.masterUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CustomMasterUrl {
            get {
                return this.customMasterUrlField;
            }
            set {
                this.customMasterUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteLogoUrl {
            get {
                return this.siteLogoUrlField;
            }
            set {
                this.siteLogoUrlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteLogoDescription {
            get {
                return this.siteLogoDescriptionField;
            }
            set {
                this.siteLogoDescriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UseSharedNavigation {
            get {
                return this.useSharedNavigationField;
            }
            set {
                this.useSharedNavigationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseSharedNavigationSpecified {
            get {
                return this.useSharedNavigationFieldSpecified;
            }
            set {
                this.useSharedNavigationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int UIVersion {
            get {
                return this.uIVersionField;
            }
            set {
                this.uIVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UIVersionSpecified {
            get {
                return this.uIVersionFieldSpecified;
            }
            set {
                this.uIVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public short ClientTag {
            get {
                return this.clientTagField;
            }
            set {
                this.clientTagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClientTagSpecified {
            get {
                return this.clientTagFieldSpecified;
            }
            set {
                this.clientTagFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsMultilingual {
            get {
                return this.isMultilingualField;
            }
            set {
                this.isMultilingualField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsMultilingualSpecified {
            get {
                return this.isMultilingualFieldSpecified;
            }
            set {
                this.isMultilingualFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternateUICultures {
            get {
                return this.alternateUICulturesField;
            }
            set {
                this.alternateUICulturesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OverwriteTranslationsOnChange {
            get {
                return this.overwriteTranslationsOnChangeField;
            }
            set {
                this.overwriteTranslationsOnChangeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OverwriteTranslationsOnChangeSpecified {
            get {
                return this.overwriteTranslationsOnChangeFieldSpecified;
            }
            set {
                this.overwriteTranslationsOnChangeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoCrawl {
            get {
                return this.noCrawlField;
            }
            set {
                this.noCrawlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoCrawlSpecified {
            get {
                return this.noCrawlFieldSpecified;
            }
            set {
                this.noCrawlFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowAutomaticASPXPageIndexing {
            get {
                return this.allowAutomaticASPXPageIndexingField;
            }
            set {
                this.allowAutomaticASPXPageIndexingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowAutomaticASPXPageIndexingSpecified {
            get {
                return this.allowAutomaticASPXPageIndexingFieldSpecified;
            }
            set {
                this.allowAutomaticASPXPageIndexingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PresenceEnabled {
            get {
                return this.presenceEnabledField;
            }
            set {
                this.presenceEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PresenceEnabledSpecified {
            get {
                return this.presenceEnabledFieldSpecified;
            }
            set {
                this.presenceEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SyndicationEnabled {
            get {
                return this.syndicationEnabledField;
            }
            set {
                this.syndicationEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SyndicationEnabledSpecified {
            get {
                return this.syndicationEnabledFieldSpecified;
            }
            set {
                this.syndicationEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool QuickLaunchEnabled {
            get {
                return this.quickLaunchEnabledField;
            }
            set {
                this.quickLaunchEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QuickLaunchEnabledSpecified {
            get {
                return this.quickLaunchEnabledFieldSpecified;
            }
            set {
                this.quickLaunchEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TreeViewEnabled {
            get {
                return this.treeViewEnabledField;
            }
            set {
                this.treeViewEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TreeViewEnabledSpecified {
            get {
                return this.treeViewEnabledFieldSpecified;
            }
            set {
                this.treeViewEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ParserEnabled {
            get {
                return this.parserEnabledField;
            }
            set {
                this.parserEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParserEnabledSpecified {
            get {
                return this.parserEnabledFieldSpecified;
            }
            set {
                this.parserEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Provisioned {
            get {
                return this.provisionedField;
            }
            set {
                this.provisionedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProvisionedSpecified {
            get {
                return this.provisionedFieldSpecified;
            }
            set {
                this.provisionedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CacheAllSchema {
            get {
                return this.cacheAllSchemaField;
            }
            set {
                this.cacheAllSchemaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CacheAllSchemaSpecified {
            get {
                return this.cacheAllSchemaFieldSpecified;
            }
            set {
                this.cacheAllSchemaFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public WebASPXPageIndexMode ASPXPageIndexMode {
            get {
                return this.aSPXPageIndexModeField;
            }
            set {
                this.aSPXPageIndexModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ASPXPageIndexModeSpecified {
            get {
                return this.aSPXPageIndexModeFieldSpecified;
            }
            set {
                this.aSPXPageIndexModeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool UIVersionConfigurationEnabled {
            get {
                return this.uIVersionConfigurationEnabledField;
            }
            set {
                this.uIVersionConfigurationEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UIVersionConfigurationEnabledSpecified {
            get {
                return this.uIVersionConfigurationEnabledFieldSpecified;
            }
            set {
                this.uIVersionConfigurationEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeFromOfflineClient {
            get {
                return this.excludeFromOfflineClientField;
            }
            set {
                this.excludeFromOfflineClientField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeFromOfflineClientSpecified {
            get {
                return this.excludeFromOfflineClientFieldSpecified;
            }
            set {
                this.excludeFromOfflineClientFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public partial class SPSite {

        private SPUserCustomActionDefinition[] userCustomActionsField;

        private string idField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("UserCustomAction", IsNullable=false)]
        public SPUserCustomActionDefinition[] UserCustomActions {
            get {
                return this.userCustomActionsField;
            }
            set {
                this.userCustomActionsField = value;
            }
        }
        
        /// <remarks/>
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
}
