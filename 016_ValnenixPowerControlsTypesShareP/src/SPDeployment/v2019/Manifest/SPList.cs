using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPViewCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPViewCollection1;
using ValidationDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.ValidationDefinition;
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SPDocumentLibrary))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SPPictureLibrary))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPList
    {

        private object[] itemsField;

        private string idField;

        private string titleField;

        private string rootFolderIdField;

        private string rootFolderUrlField;

        private string parentWebIdField;

        private string parentWebUrlField;

        private SPBaseType baseTypeField;

        private bool baseTypeFieldSpecified;

        private string baseTemplateField;

        private string templateFeatureIdField;

        private string descriptionField;

        private string directionField;

        private string documentTemplateIdField;

        private string eventSinkAssemblyField;

        private string sendToLocationNameField;

        private string sendToLocationUrlField;

        private string eventSinkClassField;

        private string eventSinkDataField;

        private string imageUrlField;

        private bool allowDeletionField;

        private bool allowDeletionFieldSpecified;

        private bool allowMultiResponsesField;

        private bool allowMultiResponsesFieldSpecified;

        private bool enableAttachmentsField;

        private bool enableAttachmentsFieldSpecified;

        private bool enableModerationField;

        private bool enableModerationFieldSpecified;

        private bool enableVersioningField;

        private bool enableVersioningFieldSpecified;

        private bool enableMinorVersionsField;

        private bool enableMinorVersionsFieldSpecified;

        private bool requestAccessEnabledField;

        private bool requestAccessEnabledFieldSpecified;

        private DraftVisibilityType draftVersionVisibilityField;

        private bool draftVersionVisibilityFieldSpecified;

        private bool forceCheckoutField;

        private bool forceCheckoutFieldSpecified;

        private bool excludeFromTemplateField;

        private bool excludeFromTemplateFieldSpecified;

        private bool hiddenField;

        private bool hiddenFieldSpecified;

        private bool multipleDataListField;

        private bool multipleDataListFieldSpecified;

        private bool orderedField;

        private bool orderedFieldSpecified;

        private bool showUserField;

        private bool showUserFieldSpecified;

        private bool enablePeopleSelectorField;

        private bool enablePeopleSelectorFieldSpecified;

        private bool enableResourceSelectorField;

        private bool enableResourceSelectorFieldSpecified;

        private bool noThrottleListOperationsField;

        private bool noThrottleListOperationsFieldSpecified;

        private string authorField;

        private System.DateTime createdField;

        private bool createdFieldSpecified;

        private bool onQuickLaunchField;

        private bool onQuickLaunchFieldSpecified;

        private int readSecurityField;

        private bool readSecurityFieldSpecified;

        private int writeSecurityField;

        private bool writeSecurityFieldSpecified;

        private int versionField;

        private bool versionFieldSpecified;

        private int majorVersionLimitField;

        private bool majorVersionLimitFieldSpecified;

        private int majorWithMinorVersionsLimitField;

        private bool majorWithMinorVersionsLimitFieldSpecified;

        private string emailAliasField;

        private bool enableContentTypesField;

        private bool enableContentTypesFieldSpecified;

        private bool navigateForFormsPagesField;

        private bool navigateForFormsPagesFieldSpecified;

        private bool needUpdateSiteClientTagField;

        private bool needUpdateSiteClientTagFieldSpecified;

        private bool enableDeployWithDependentListField;

        private bool enableDeployWithDependentListFieldSpecified;

        private bool enableFolderCreationField;

        private bool enableFolderCreationFieldSpecified;

        private DefaultItemOpen defaultItemOpenField;

        private bool defaultItemOpenFieldSpecified;

        private string defaultContentApprovalWorkflowIdField;

        private bool enableAssignToEmailField;

        private bool enableAssignToEmailFieldSpecified;

        private bool enableSyndicationField;

        private bool enableSyndicationFieldSpecified;

        private bool irmEnabledField;

        private bool irmEnabledFieldSpecified;

        private bool irmExpireField;

        private bool irmExpireFieldSpecified;

        private bool irmRejectField;

        private bool irmRejectFieldSpecified;

        private bool noCrawlField;

        private bool noCrawlFieldSpecified;

        private bool enforceDataValidationField;

        private bool enforceDataValidationFieldSpecified;

        private bool preserveEmptyValuesField;

        private bool preserveEmptyValuesFieldSpecified;

        private bool strictTypeCoercionField;

        private bool strictTypeCoercionFieldSpecified;

        private string titleResourceField;

        private string descriptionResourceField;

        private string dataSourceField;

        private string validationFormulaField;

        private string validationMessageField;

        private bool disableGridEditingField;

        private bool disableGridEditingFieldSpecified;

        private SPBrowserFileHandling browserFileHandlingField;

        private bool browserFileHandlingFieldSpecified;

        private bool hasUniqueRoleAssignmentsField;

        private bool hasUniqueRoleAssignmentsFieldSpecified;

        private bool readOnlyUIField;

        private bool readOnlyUIFieldSpecified;

        private System.DateTime modifiedField;

        private bool modifiedFieldSpecified;

        private bool followableField;

        private bool followableFieldSpecified;

        private bool includedInMyFilesScopeField;

        private bool includedInMyFilesScopeFieldSpecified;

        private bool enabledManagedIndexesField;

        private bool enabledManagedIndexesFieldSpecified;

        private bool parserDisabledField;

        private bool parserDisabledFieldSpecified;

        private bool crawlNonDefaultViewsField;

        private bool crawlNonDefaultViewsFieldSpecified;

        private bool fileSavePostProcessingEnabledField;

        private bool fileSavePostProcessingEnabledFieldSpecified;

        private System.Xml.XmlAttribute[] anyAttrField;

        private string listDefaultComplianceTagField;

        private int listDefaultComplianceFlagsField;

        private bool listDefaultComplianceFlagsFieldSpecified;

        private int listDefaultComplianceTagUserIdField;

        private bool listDefaultComplianceTagUserIdFieldSpecified;

        private System.DateTime listDefaultComplianceTagWrittenTimeField;

        private bool listDefaultComplianceTagWrittenTimeFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("ContentTypes", typeof(SPContentTypeCollection))]
        [System.Xml.Serialization.XmlElementAttribute("DeletedContentTypes", typeof(ListDeletedContentTypes))]
        [System.Xml.Serialization.XmlElementAttribute("DeletedFields", typeof(ListDeletedFields))]
        [System.Xml.Serialization.XmlElementAttribute("DeletedViews", typeof(ListDeletedViews))]
        [System.Xml.Serialization.XmlElementAttribute("EventReceivers", typeof(SPEventReceiverDefinitionCollection))]
        [System.Xml.Serialization.XmlElementAttribute("FieldIndexes", typeof(SPFieldIndexCollection))]
        [System.Xml.Serialization.XmlElementAttribute("Fields", typeof(SPFieldCollection))]
        [System.Xml.Serialization.XmlElementAttribute("Forms", typeof(SPFormCollection))]
        [System.Xml.Serialization.XmlElementAttribute("Resources", typeof(SPUserResourceCollection))]
        [System.Xml.Serialization.XmlElementAttribute("UserCustomActions", typeof(SPUserCustomActionCollection))]
        [System.Xml.Serialization.XmlElementAttribute("Validation", typeof(ValidationDefinition))]
        [System.Xml.Serialization.XmlElementAttribute("Views", typeof(SPViewCollection1))]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                this.titleField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RootFolderId
        {
            get
            {
                return this.rootFolderIdField;
            }
            set
            {
                this.rootFolderIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RootFolderUrl
        {
            get
            {
                return this.rootFolderUrlField;
            }
            set
            {
                this.rootFolderUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentWebId
        {
            get
            {
                return this.parentWebIdField;
            }
            set
            {
                this.parentWebIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentWebUrl
        {
            get
            {
                return this.parentWebUrlField;
            }
            set
            {
                this.parentWebUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SPBaseType BaseType
        {
            get
            {
                return this.baseTypeField;
            }
            set
            {
                this.baseTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BaseTypeSpecified
        {
            get
            {
                return this.baseTypeFieldSpecified;
            }
            set
            {
                this.baseTypeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BaseTemplate
        {
            get
            {
                return this.baseTemplateField;
            }
            set
            {
                this.baseTemplateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TemplateFeatureId
        {
            get
            {
                return this.templateFeatureIdField;
            }
            set
            {
                this.templateFeatureIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Direction
        {
            get
            {
                return this.directionField;
            }
            set
            {
                this.directionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DocumentTemplateId
        {
            get
            {
                return this.documentTemplateIdField;
            }
            set
            {
                this.documentTemplateIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventSinkAssembly
        {
            get
            {
                return this.eventSinkAssemblyField;
            }
            set
            {
                this.eventSinkAssemblyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SendToLocationName
        {
            get
            {
                return this.sendToLocationNameField;
            }
            set
            {
                this.sendToLocationNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SendToLocationUrl
        {
            get
            {
                return this.sendToLocationUrlField;
            }
            set
            {
                this.sendToLocationUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventSinkClass
        {
            get
            {
                return this.eventSinkClassField;
            }
            set
            {
                this.eventSinkClassField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EventSinkData
        {
            get
            {
                return this.eventSinkDataField;
            }
            set
            {
                this.eventSinkDataField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ImageUrl
        {
            get
            {
                return this.imageUrlField;
            }
            set
            {
                this.imageUrlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowDeletion
        {
            get
            {
                return this.allowDeletionField;
            }
            set
            {
                this.allowDeletionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowDeletionSpecified
        {
            get
            {
                return this.allowDeletionFieldSpecified;
            }
            set
            {
                this.allowDeletionFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowMultiResponses
        {
            get
            {
                return this.allowMultiResponsesField;
            }
            set
            {
                this.allowMultiResponsesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowMultiResponsesSpecified
        {
            get
            {
                return this.allowMultiResponsesFieldSpecified;
            }
            set
            {
                this.allowMultiResponsesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableAttachments
        {
            get
            {
                return this.enableAttachmentsField;
            }
            set
            {
                this.enableAttachmentsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableAttachmentsSpecified
        {
            get
            {
                return this.enableAttachmentsFieldSpecified;
            }
            set
            {
                this.enableAttachmentsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableModeration
        {
            get
            {
                return this.enableModerationField;
            }
            set
            {
                this.enableModerationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableModerationSpecified
        {
            get
            {
                return this.enableModerationFieldSpecified;
            }
            set
            {
                this.enableModerationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableVersioning
        {
            get
            {
                return this.enableVersioningField;
            }
            set
            {
                this.enableVersioningField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableVersioningSpecified
        {
            get
            {
                return this.enableVersioningFieldSpecified;
            }
            set
            {
                this.enableVersioningFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableMinorVersions
        {
            get
            {
                return this.enableMinorVersionsField;
            }
            set
            {
                this.enableMinorVersionsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableMinorVersionsSpecified
        {
            get
            {
                return this.enableMinorVersionsFieldSpecified;
            }
            set
            {
                this.enableMinorVersionsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RequestAccessEnabled
        {
            get
            {
                return this.requestAccessEnabledField;
            }
            set
            {
                this.requestAccessEnabledField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequestAccessEnabledSpecified
        {
            get
            {
                return this.requestAccessEnabledFieldSpecified;
            }
            set
            {
                this.requestAccessEnabledFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DraftVisibilityType DraftVersionVisibility
        {
            get
            {
                return this.draftVersionVisibilityField;
            }
            set
            {
                this.draftVersionVisibilityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DraftVersionVisibilitySpecified
        {
            get
            {
                return this.draftVersionVisibilityFieldSpecified;
            }
            set
            {
                this.draftVersionVisibilityFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ForceCheckout
        {
            get
            {
                return this.forceCheckoutField;
            }
            set
            {
                this.forceCheckoutField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForceCheckoutSpecified
        {
            get
            {
                return this.forceCheckoutFieldSpecified;
            }
            set
            {
                this.forceCheckoutFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeFromTemplate
        {
            get
            {
                return this.excludeFromTemplateField;
            }
            set
            {
                this.excludeFromTemplateField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExcludeFromTemplateSpecified
        {
            get
            {
                return this.excludeFromTemplateFieldSpecified;
            }
            set
            {
                this.excludeFromTemplateFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Hidden
        {
            get
            {
                return this.hiddenField;
            }
            set
            {
                this.hiddenField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenSpecified
        {
            get
            {
                return this.hiddenFieldSpecified;
            }
            set
            {
                this.hiddenFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool MultipleDataList
        {
            get
            {
                return this.multipleDataListField;
            }
            set
            {
                this.multipleDataListField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MultipleDataListSpecified
        {
            get
            {
                return this.multipleDataListFieldSpecified;
            }
            set
            {
                this.multipleDataListFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Ordered
        {
            get
            {
                return this.orderedField;
            }
            set
            {
                this.orderedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrderedSpecified
        {
            get
            {
                return this.orderedFieldSpecified;
            }
            set
            {
                this.orderedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ShowUser
        {
            get
            {
                return this.showUserField;
            }
            set
            {
                this.showUserField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ShowUserSpecified
        {
            get
            {
                return this.showUserFieldSpecified;
            }
            set
            {
                this.showUserFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnablePeopleSelector
        {
            get
            {
                return this.enablePeopleSelectorField;
            }
            set
            {
                this.enablePeopleSelectorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnablePeopleSelectorSpecified
        {
            get
            {
                return this.enablePeopleSelectorFieldSpecified;
            }
            set
            {
                this.enablePeopleSelectorFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableResourceSelector
        {
            get
            {
                return this.enableResourceSelectorField;
            }
            set
            {
                this.enableResourceSelectorField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableResourceSelectorSpecified
        {
            get
            {
                return this.enableResourceSelectorFieldSpecified;
            }
            set
            {
                this.enableResourceSelectorFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoThrottleListOperations
        {
            get
            {
                return this.noThrottleListOperationsField;
            }
            set
            {
                this.noThrottleListOperationsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoThrottleListOperationsSpecified
        {
            get
            {
                return this.noThrottleListOperationsFieldSpecified;
            }
            set
            {
                this.noThrottleListOperationsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Author
        {
            get
            {
                return this.authorField;
            }
            set
            {
                this.authorField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Created
        {
            get
            {
                return this.createdField;
            }
            set
            {
                this.createdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreatedSpecified
        {
            get
            {
                return this.createdFieldSpecified;
            }
            set
            {
                this.createdFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OnQuickLaunch
        {
            get
            {
                return this.onQuickLaunchField;
            }
            set
            {
                this.onQuickLaunchField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OnQuickLaunchSpecified
        {
            get
            {
                return this.onQuickLaunchFieldSpecified;
            }
            set
            {
                this.onQuickLaunchFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReadSecurity
        {
            get
            {
                return this.readSecurityField;
            }
            set
            {
                this.readSecurityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadSecuritySpecified
        {
            get
            {
                return this.readSecurityFieldSpecified;
            }
            set
            {
                this.readSecurityFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int WriteSecurity
        {
            get
            {
                return this.writeSecurityField;
            }
            set
            {
                this.writeSecurityField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool WriteSecuritySpecified
        {
            get
            {
                return this.writeSecurityFieldSpecified;
            }
            set
            {
                this.writeSecurityFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VersionSpecified
        {
            get
            {
                return this.versionFieldSpecified;
            }
            set
            {
                this.versionFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MajorVersionLimit
        {
            get
            {
                return this.majorVersionLimitField;
            }
            set
            {
                this.majorVersionLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MajorVersionLimitSpecified
        {
            get
            {
                return this.majorVersionLimitFieldSpecified;
            }
            set
            {
                this.majorVersionLimitFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MajorWithMinorVersionsLimit
        {
            get
            {
                return this.majorWithMinorVersionsLimitField;
            }
            set
            {
                this.majorWithMinorVersionsLimitField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MajorWithMinorVersionsLimitSpecified
        {
            get
            {
                return this.majorWithMinorVersionsLimitFieldSpecified;
            }
            set
            {
                this.majorWithMinorVersionsLimitFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EmailAlias
        {
            get
            {
                return this.emailAliasField;
            }
            set
            {
                this.emailAliasField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableContentTypes
        {
            get
            {
                return this.enableContentTypesField;
            }
            set
            {
                this.enableContentTypesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableContentTypesSpecified
        {
            get
            {
                return this.enableContentTypesFieldSpecified;
            }
            set
            {
                this.enableContentTypesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NavigateForFormsPages
        {
            get
            {
                return this.navigateForFormsPagesField;
            }
            set
            {
                this.navigateForFormsPagesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NavigateForFormsPagesSpecified
        {
            get
            {
                return this.navigateForFormsPagesFieldSpecified;
            }
            set
            {
                this.navigateForFormsPagesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NeedUpdateSiteClientTag
        {
            get
            {
                return this.needUpdateSiteClientTagField;
            }
            set
            {
                this.needUpdateSiteClientTagField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NeedUpdateSiteClientTagSpecified
        {
            get
            {
                return this.needUpdateSiteClientTagFieldSpecified;
            }
            set
            {
                this.needUpdateSiteClientTagFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableDeployWithDependentList
        {
            get
            {
                return this.enableDeployWithDependentListField;
            }
            set
            {
                this.enableDeployWithDependentListField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableDeployWithDependentListSpecified
        {
            get
            {
                return this.enableDeployWithDependentListFieldSpecified;
            }
            set
            {
                this.enableDeployWithDependentListFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableFolderCreation
        {
            get
            {
                return this.enableFolderCreationField;
            }
            set
            {
                this.enableFolderCreationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableFolderCreationSpecified
        {
            get
            {
                return this.enableFolderCreationFieldSpecified;
            }
            set
            {
                this.enableFolderCreationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DefaultItemOpen DefaultItemOpen
        {
            get
            {
                return this.defaultItemOpenField;
            }
            set
            {
                this.defaultItemOpenField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultItemOpenSpecified
        {
            get
            {
                return this.defaultItemOpenFieldSpecified;
            }
            set
            {
                this.defaultItemOpenFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultContentApprovalWorkflowId
        {
            get
            {
                return this.defaultContentApprovalWorkflowIdField;
            }
            set
            {
                this.defaultContentApprovalWorkflowIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableAssignToEmail
        {
            get
            {
                return this.enableAssignToEmailField;
            }
            set
            {
                this.enableAssignToEmailField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableAssignToEmailSpecified
        {
            get
            {
                return this.enableAssignToEmailFieldSpecified;
            }
            set
            {
                this.enableAssignToEmailFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnableSyndication
        {
            get
            {
                return this.enableSyndicationField;
            }
            set
            {
                this.enableSyndicationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableSyndicationSpecified
        {
            get
            {
                return this.enableSyndicationFieldSpecified;
            }
            set
            {
                this.enableSyndicationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IrmEnabled
        {
            get
            {
                return this.irmEnabledField;
            }
            set
            {
                this.irmEnabledField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IrmEnabledSpecified
        {
            get
            {
                return this.irmEnabledFieldSpecified;
            }
            set
            {
                this.irmEnabledFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IrmExpire
        {
            get
            {
                return this.irmExpireField;
            }
            set
            {
                this.irmExpireField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IrmExpireSpecified
        {
            get
            {
                return this.irmExpireFieldSpecified;
            }
            set
            {
                this.irmExpireFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IrmReject
        {
            get
            {
                return this.irmRejectField;
            }
            set
            {
                this.irmRejectField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IrmRejectSpecified
        {
            get
            {
                return this.irmRejectFieldSpecified;
            }
            set
            {
                this.irmRejectFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoCrawl
        {
            get
            {
                return this.noCrawlField;
            }
            set
            {
                this.noCrawlField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NoCrawlSpecified
        {
            get
            {
                return this.noCrawlFieldSpecified;
            }
            set
            {
                this.noCrawlFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnforceDataValidation
        {
            get
            {
                return this.enforceDataValidationField;
            }
            set
            {
                this.enforceDataValidationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnforceDataValidationSpecified
        {
            get
            {
                return this.enforceDataValidationFieldSpecified;
            }
            set
            {
                this.enforceDataValidationFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PreserveEmptyValues
        {
            get
            {
                return this.preserveEmptyValuesField;
            }
            set
            {
                this.preserveEmptyValuesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PreserveEmptyValuesSpecified
        {
            get
            {
                return this.preserveEmptyValuesFieldSpecified;
            }
            set
            {
                this.preserveEmptyValuesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool StrictTypeCoercion
        {
            get
            {
                return this.strictTypeCoercionField;
            }
            set
            {
                this.strictTypeCoercionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StrictTypeCoercionSpecified
        {
            get
            {
                return this.strictTypeCoercionFieldSpecified;
            }
            set
            {
                this.strictTypeCoercionFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TitleResource
        {
            get
            {
                return this.titleResourceField;
            }
            set
            {
                this.titleResourceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DescriptionResource
        {
            get
            {
                return this.descriptionResourceField;
            }
            set
            {
                this.descriptionResourceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DataSource
        {
            get
            {
                return this.dataSourceField;
            }
            set
            {
                this.dataSourceField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ValidationFormula
        {
            get
            {
                return this.validationFormulaField;
            }
            set
            {
                this.validationFormulaField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ValidationMessage
        {
            get
            {
                return this.validationMessageField;
            }
            set
            {
                this.validationMessageField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DisableGridEditing
        {
            get
            {
                return this.disableGridEditingField;
            }
            set
            {
                this.disableGridEditingField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DisableGridEditingSpecified
        {
            get
            {
                return this.disableGridEditingFieldSpecified;
            }
            set
            {
                this.disableGridEditingFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SPBrowserFileHandling BrowserFileHandling
        {
            get
            {
                return this.browserFileHandlingField;
            }
            set
            {
                this.browserFileHandlingField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BrowserFileHandlingSpecified
        {
            get
            {
                return this.browserFileHandlingFieldSpecified;
            }
            set
            {
                this.browserFileHandlingFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool HasUniqueRoleAssignments
        {
            get
            {
                return this.hasUniqueRoleAssignmentsField;
            }
            set
            {
                this.hasUniqueRoleAssignmentsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasUniqueRoleAssignmentsSpecified
        {
            get
            {
                return this.hasUniqueRoleAssignmentsFieldSpecified;
            }
            set
            {
                this.hasUniqueRoleAssignmentsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReadOnlyUI
        {
            get
            {
                return this.readOnlyUIField;
            }
            set
            {
                this.readOnlyUIField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadOnlyUISpecified
        {
            get
            {
                return this.readOnlyUIFieldSpecified;
            }
            set
            {
                this.readOnlyUIFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime Modified
        {
            get
            {
                return this.modifiedField;
            }
            set
            {
                this.modifiedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModifiedSpecified
        {
            get
            {
                return this.modifiedFieldSpecified;
            }
            set
            {
                this.modifiedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Followable
        {
            get
            {
                return this.followableField;
            }
            set
            {
                this.followableField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FollowableSpecified
        {
            get
            {
                return this.followableFieldSpecified;
            }
            set
            {
                this.followableFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludedInMyFilesScope
        {
            get
            {
                return this.includedInMyFilesScopeField;
            }
            set
            {
                this.includedInMyFilesScopeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludedInMyFilesScopeSpecified
        {
            get
            {
                return this.includedInMyFilesScopeFieldSpecified;
            }
            set
            {
                this.includedInMyFilesScopeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool EnabledManagedIndexes
        {
            get
            {
                return this.enabledManagedIndexesField;
            }
            set
            {
                this.enabledManagedIndexesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnabledManagedIndexesSpecified
        {
            get
            {
                return this.enabledManagedIndexesFieldSpecified;
            }
            set
            {
                this.enabledManagedIndexesFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ParserDisabled
        {
            get
            {
                return this.parserDisabledField;
            }
            set
            {
                this.parserDisabledField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParserDisabledSpecified
        {
            get
            {
                return this.parserDisabledFieldSpecified;
            }
            set
            {
                this.parserDisabledFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CrawlNonDefaultViews
        {
            get
            {
                return this.crawlNonDefaultViewsField;
            }
            set
            {
                this.crawlNonDefaultViewsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CrawlNonDefaultViewsSpecified
        {
            get
            {
                return this.crawlNonDefaultViewsFieldSpecified;
            }
            set
            {
                this.crawlNonDefaultViewsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FileSavePostProcessingEnabled
        {
            get
            {
                return this.fileSavePostProcessingEnabledField;
            }
            set
            {
                this.fileSavePostProcessingEnabledField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FileSavePostProcessingEnabledSpecified
        {
            get
            {
                return this.fileSavePostProcessingEnabledFieldSpecified;
            }
            set
            {
                this.fileSavePostProcessingEnabledFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ListDefaultComplianceTag
        {
            get
            {
                return this.listDefaultComplianceTagField;
            }
            set
            {
                this.listDefaultComplianceTagField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ListDefaultComplianceFlags
        {
            get
            {
                return this.listDefaultComplianceFlagsField;
            }
            set
            {
                this.listDefaultComplianceFlagsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListDefaultComplianceFlagsSpecified
        {
            get
            {
                return this.listDefaultComplianceFlagsFieldSpecified;
            }
            set
            {
                this.listDefaultComplianceFlagsFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ListDefaultComplianceTagUserId
        {
            get
            {
                return this.listDefaultComplianceTagUserIdField;
            }
            set
            {
                this.listDefaultComplianceTagUserIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListDefaultComplianceTagUserIdSpecified
        {
            get
            {
                return this.listDefaultComplianceTagUserIdFieldSpecified;
            }
            set
            {
                this.listDefaultComplianceTagUserIdFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime ListDefaultComplianceTagWrittenTime
        {
            get
            {
                return this.listDefaultComplianceTagWrittenTimeField;
            }
            set
            {
                this.listDefaultComplianceTagWrittenTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ListDefaultComplianceTagWrittenTimeSpecified
        {
            get
            {
                return this.listDefaultComplianceTagWrittenTimeFieldSpecified;
            }
            set
            {
                this.listDefaultComplianceTagWrittenTimeFieldSpecified = value;
            }
        }
    }
}
