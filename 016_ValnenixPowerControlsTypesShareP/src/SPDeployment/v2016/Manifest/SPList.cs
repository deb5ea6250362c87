using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPViewCollection1 = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPViewCollection1;
using ValidationDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.ValidationDefinition;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest
{
    [Serializable]
    [XmlInclude(typeof(SPDocumentLibrary))]
    [XmlInclude(typeof(SPPictureLibrary))]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPList
    {
        [XmlElement("ContentTypes", typeof(SPContentTypeCollection))]
        [XmlElement("DeletedContentTypes", typeof(ListDeletedContentTypes))]
        [XmlElement("DeletedFields", typeof(ListDeletedFields))]
        [XmlElement("DeletedViews", typeof(ListDeletedViews))]
        [XmlElement("EventReceivers", typeof(SPEventReceiverDefinitionCollection))]
        [XmlElement("FieldIndexes", typeof(SPFieldIndexCollection))]
        [XmlElement("Fields", typeof(SPFieldCollection))]
        [XmlElement("Forms", typeof(SPFormCollection))]
        [XmlElement("Resources", typeof(SPUserResourceCollection))]
        [XmlElement("UserCustomActions", typeof(SPUserCustomActionCollection))]
        [XmlElement("Validation", typeof(ValidationDefinition))]
        [XmlElement("Views", typeof(SPViewCollection1))]
        public object[] Items { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string RootFolderId { get; set; }

        [XmlAttribute]
        public string RootFolderUrl { get; set; }

        [XmlAttribute]
        public string ParentWebId { get; set; }

        [XmlAttribute]
        public string ParentWebUrl { get; set; }

        [XmlAttribute]
        public SPBaseType BaseType { get; set; }

        [XmlIgnore]
        public bool BaseTypeSpecified { get; set; }

        [XmlAttribute]
        public string BaseTemplate { get; set; }

        [XmlAttribute]
        public string TemplateFeatureId { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string Direction { get; set; }

        [XmlAttribute]
        public string DocumentTemplateId { get; set; }

        [XmlAttribute]
        public string EventSinkAssembly { get; set; }

        [XmlAttribute]
        public string SendToLocationName { get; set; }

        [XmlAttribute]
        public string SendToLocationUrl { get; set; }

        [XmlAttribute]
        public string EventSinkClass { get; set; }

        [XmlAttribute]
        public string EventSinkData { get; set; }

        [XmlAttribute]
        public string ImageUrl { get; set; }

        [XmlAttribute]
        public bool AllowDeletion { get; set; }

        [XmlIgnore]
        public bool AllowDeletionSpecified { get; set; }

        [XmlAttribute]
        public bool AllowMultiResponses { get; set; }

        [XmlIgnore]
        public bool AllowMultiResponsesSpecified { get; set; }

        [XmlAttribute]
        public bool EnableAttachments { get; set; }

        [XmlIgnore]
        public bool EnableAttachmentsSpecified { get; set; }

        [XmlAttribute]
        public bool EnableModeration { get; set; }

        [XmlIgnore]
        public bool EnableModerationSpecified { get; set; }

        [XmlAttribute]
        public bool EnableVersioning { get; set; }

        [XmlIgnore]
        public bool EnableVersioningSpecified { get; set; }

        [XmlAttribute]
        public bool EnableMinorVersions { get; set; }

        [XmlIgnore]
        public bool EnableMinorVersionsSpecified { get; set; }

        [XmlAttribute]
        public bool RequestAccessEnabled { get; set; }

        [XmlIgnore]
        public bool RequestAccessEnabledSpecified { get; set; }

        [XmlAttribute]
        public DraftVisibilityType DraftVersionVisibility { get; set; }

        [XmlIgnore]
        public bool DraftVersionVisibilitySpecified { get; set; }

        [XmlAttribute]
        public bool ForceCheckout { get; set; }

        [XmlIgnore]
        public bool ForceCheckoutSpecified { get; set; }

        [XmlAttribute]
        public bool ExcludeFromTemplate { get; set; }

        [XmlIgnore]
        public bool ExcludeFromTemplateSpecified { get; set; }

        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlIgnore]
        public bool HiddenSpecified { get; set; }

        [XmlAttribute]
        public bool MultipleDataList { get; set; }

        [XmlIgnore]
        public bool MultipleDataListSpecified { get; set; }

        [XmlAttribute]
        public bool Ordered { get; set; }

        [XmlIgnore]
        public bool OrderedSpecified { get; set; }

        [XmlAttribute]
        public bool ShowUser { get; set; }

        [XmlIgnore]
        public bool ShowUserSpecified { get; set; }

        [XmlAttribute]
        public bool EnablePeopleSelector { get; set; }

        [XmlIgnore]
        public bool EnablePeopleSelectorSpecified { get; set; }

        [XmlAttribute]
        public bool EnableResourceSelector { get; set; }

        [XmlIgnore]
        public bool EnableResourceSelectorSpecified { get; set; }

        [XmlAttribute]
        public bool NoThrottleListOperations { get; set; }

        [XmlIgnore]
        public bool NoThrottleListOperationsSpecified { get; set; }

        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public DateTime Created { get; set; }

        [XmlIgnore]
        public bool CreatedSpecified { get; set; }

        [XmlAttribute]
        public bool OnQuickLaunch { get; set; }

        [XmlIgnore]
        public bool OnQuickLaunchSpecified { get; set; }

        [XmlAttribute]
        public int ReadSecurity { get; set; }

        [XmlIgnore]
        public bool ReadSecuritySpecified { get; set; }

        [XmlAttribute]
        public int WriteSecurity { get; set; }

        [XmlIgnore]
        public bool WriteSecuritySpecified { get; set; }

        [XmlAttribute]
        public int Version { get; set; }

        [XmlIgnore]
        public bool VersionSpecified { get; set; }

        [XmlAttribute]
        public int MajorVersionLimit { get; set; }

        [XmlIgnore]
        public bool MajorVersionLimitSpecified { get; set; }

        [XmlAttribute]
        public int MajorWithMinorVersionsLimit { get; set; }

        [XmlIgnore]
        public bool MajorWithMinorVersionsLimitSpecified { get; set; }

        [XmlAttribute]
        public string EmailAlias { get; set; }

        [XmlAttribute]
        public bool EnableContentTypes { get; set; }

        [XmlIgnore]
        public bool EnableContentTypesSpecified { get; set; }

        [XmlAttribute]
        public bool NavigateForFormsPages { get; set; }

        [XmlIgnore]
        public bool NavigateForFormsPagesSpecified { get; set; }

        [XmlAttribute]
        public bool NeedUpdateSiteClientTag { get; set; }

        [XmlIgnore]
        public bool NeedUpdateSiteClientTagSpecified { get; set; }

        [XmlAttribute]
        public bool EnableDeployWithDependentList { get; set; }

        [XmlIgnore]
        public bool EnableDeployWithDependentListSpecified { get; set; }

        [XmlAttribute]
        public bool EnableFolderCreation { get; set; }

        [XmlIgnore]
        public bool EnableFolderCreationSpecified { get; set; }

        [XmlAttribute]
        public DefaultItemOpen DefaultItemOpen { get; set; }

        [XmlIgnore]
        public bool DefaultItemOpenSpecified { get; set; }

        [XmlAttribute]
        public string DefaultContentApprovalWorkflowId { get; set; }

        [XmlAttribute]
        public bool EnableAssignToEmail { get; set; }

        [XmlIgnore]
        public bool EnableAssignToEmailSpecified { get; set; }

        [XmlAttribute]
        public bool EnableSyndication { get; set; }

        [XmlIgnore]
        public bool EnableSyndicationSpecified { get; set; }

        [XmlAttribute]
        public bool IrmEnabled { get; set; }

        [XmlIgnore]
        public bool IrmEnabledSpecified { get; set; }

        [XmlAttribute]
        public bool IrmExpire { get; set; }

        [XmlIgnore]
        public bool IrmExpireSpecified { get; set; }

        [XmlAttribute]
        public bool IrmReject { get; set; }

        [XmlIgnore]
        public bool IrmRejectSpecified { get; set; }

        [XmlAttribute]
        public bool NoCrawl { get; set; }

        [XmlIgnore]
        public bool NoCrawlSpecified { get; set; }

        [XmlAttribute]
        public bool EnforceDataValidation { get; set; }

        [XmlIgnore]
        public bool EnforceDataValidationSpecified { get; set; }

        [XmlAttribute]
        public bool PreserveEmptyValues { get; set; }

        [XmlIgnore]
        public bool PreserveEmptyValuesSpecified { get; set; }

        [XmlAttribute]
        public bool StrictTypeCoercion { get; set; }

        [XmlIgnore]
        public bool StrictTypeCoercionSpecified { get; set; }

        [XmlAttribute]
        public string TitleResource { get; set; }

        [XmlAttribute]
        public string DescriptionResource { get; set; }

        [XmlAttribute]
        public string DataSource { get; set; }

        [XmlAttribute]
        public string ValidationFormula { get; set; }

        [XmlAttribute]
        public string ValidationMessage { get; set; }

        [XmlAttribute]
        public bool DisableGridEditing { get; set; }

        [XmlIgnore]
        public bool DisableGridEditingSpecified { get; set; }

        [XmlAttribute]
        public SPBrowserFileHandling BrowserFileHandling { get; set; }

        [XmlIgnore]
        public bool BrowserFileHandlingSpecified { get; set; }

        [XmlAttribute]
        public bool HasUniqueRoleAssignments { get; set; }

        [XmlIgnore]
        public bool HasUniqueRoleAssignmentsSpecified { get; set; }

        [XmlAttribute]
        public bool ReadOnlyUI { get; set; }

        [XmlIgnore]
        public bool ReadOnlyUISpecified { get; set; }

        [XmlAttribute]
        public DateTime Modified { get; set; }

        [XmlIgnore]
        public bool ModifiedSpecified { get; set; }

        [XmlAttribute]
        public bool Followable { get; set; }

        [XmlIgnore]
        public bool FollowableSpecified { get; set; }

        [XmlAnyAttribute]
        public System.Xml.XmlAttribute[] AnyAttr { get; set; }

        [XmlAttribute]
        public bool IncludedInMyFilesScope { get; set; }

        [XmlIgnore]
        public bool IncludedInMyFilesScopeSpecified { get; set; }

        [XmlAttribute]
        public bool EnabledManagedIndexes { get; set; }

        [XmlIgnore]
        public bool EnabledManagedIndexesSpecified { get; set; }

        [XmlAttribute]
        public bool ParserDisabled { get; set; }

        [XmlIgnore]
        public bool ParserDisabledSpecified { get; set; }

        [XmlAttribute]
        public bool CrawlNonDefaultViews { get; set; }

        [XmlIgnore]
        public bool CrawlNonDefaultViewsSpecified { get; set; }

        [XmlAttribute]
        public bool FileSavePostProcessingEnabled { get; set; }

        [XmlIgnore]
        public bool FileSavePostProcessingEnabledSpecified { get; set; }

        public SPList()
        {
        }
    }
}
