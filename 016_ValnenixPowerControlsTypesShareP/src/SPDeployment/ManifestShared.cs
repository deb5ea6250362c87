// Deployment manifest schema types (urn:deployment-manifest-schema) that write the same XML for every target version;
// the per-version namespaces find them through this enclosing namespace.
using System;
using System.Xml;
using System.Xml.Serialization;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>
    /// Mirrors one list item element of the deployment manifest; the version list under Items nests
    /// further SPListItem objects, one per version.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPListItem
    {
        /// <summary>
        /// XmlSerializer names each entry's element by its runtime type, e.g. an
        /// SPAttachmentCollection entry becomes Attachments; an entry of any type not listed here
        /// makes serialization throw, and array order is element order.
        /// </summary>
        [XmlElement("Fields", typeof(SPFieldCollection))]
        [XmlElement("Versions", typeof(SPListItemVersionCollection))]
        [XmlElement("Attachments", typeof(SPAttachmentCollection))]
        [XmlElement("Links", typeof(SPLinkCollection))]
        [XmlElement("EventReceivers", typeof(SPEventReceiverDefinitionCollection))]
        [XmlElement("Comments", typeof(SPCommentCollection))]
        public object[] Items { get; set; }
        /// <summary>
        /// Ids are kept as strings, and XmlSerializer leaves out any string attribute that is null,
        /// so unset ids simply do not appear.
        /// </summary>
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentListId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string DirName { get; set; }
        /// <summary>
        /// IntId is written only when IntIdSpecified is true, by XmlSerializer's Specified
        /// convention; setting IntId alone leaves it out.
        /// </summary>
        [XmlAttribute] public int IntId { get; set; }
        [XmlIgnore] public bool IntIdSpecified { get; set; }
        /// <summary>
        /// No Specified flag, so DocType is always written; an item left at the default is written
        /// as File.
        /// </summary>
        [XmlAttribute] public ListItemDocType DocType { get; set; }
        [XmlAttribute] public string Version { get; set; }
        /// <summary>
        /// XmlSerializer writes DateTime attributes as xs:dateTime, and the value's Kind decides
        /// whether a Z, an offset or nothing follows the time.
        /// </summary>
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        /// <summary>
        /// Shares its numbers with ModerationStatusType, so a cast between the two keeps the state,
        /// e.g. Draft is 3 in both; it still needs ModerationStatusSpecified to appear.
        /// </summary>
        [XmlAttribute] public SPModerationStatusType ModerationStatus { get; set; }
        [XmlIgnore] public bool ModerationStatusSpecified { get; set; }
        [XmlAttribute] public string ContentTypeId { get; set; }
        [XmlAttribute] public string Author { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
        [XmlAttribute] public string FileUrl { get; set; }
        [XmlAttribute] public string DocId { get; set; }
        [XmlAttribute] public string ParentFolderId { get; set; }
        [XmlAttribute] public string ThreadIndex { get; set; }
        [XmlAttribute] public string GroupName { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPListItemVersionCollection
    {
        /// <summary>
        /// Without a wrapper attribute, the array is written as repeated ListItem children directly
        /// inside the Versions element.
        /// </summary>
        [XmlElement("ListItem")] public SPListItem[] ListItem { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFolder
    {
        /// <summary>
        /// Written as a Properties element holding one Property element per entry; with IsNullable
        /// false, null entries are skipped, and a null array omits the whole Properties element.
        /// </summary>
        [XmlArrayItem("Property", IsNullable = false)] public DictionaryEntry[] Properties { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string ParentFolderId { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string ContainingDocumentLibrary { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
        [XmlAttribute] public string SortBehavior { get; set; }
        [XmlAttribute] public string WelcomePageUrl { get; set; }
        /// <summary>
        /// The folder's list item id appears only when ListItemIntIdSpecified is set, so a folder
        /// without a list item leaves both at their defaults.
        /// </summary>
        [XmlAttribute] public int ListItemIntId { get; set; }
        [XmlIgnore] public bool ListItemIntIdSpecified { get; set; }
        [XmlAttribute] public string Author { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
    }

    /// <summary>
    /// Follows the same attribute pattern as SPFolder: string ids are omitted when null, and
    /// timestamps are gated by their Specified flags.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPAttachment
    {
        [XmlArrayItem("Property", IsNullable = false)] public DictionaryEntry[] Properties { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string FileValue { get; set; }
        [XmlAttribute] public string Author { get; set; }
        [XmlAttribute] public string ModifiedBy { get; set; }
        [XmlAttribute] public DateTime TimeCreated { get; set; }
        [XmlIgnore] public bool TimeCreatedSpecified { get; set; }
        [XmlAttribute] public DateTime TimeLastModified { get; set; }
        [XmlIgnore] public bool TimeLastModifiedSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPAttachmentCollection
    {
        [XmlElement("Attachment")] public SPAttachment[] Attachment { get; set; }
    }

    /// <summary>
    /// One feature activation record; Properties is a single attribute string here, not a list of
    /// DictionaryEntry.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFeature
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string FeatureDefinitionName { get; set; }
        [XmlAttribute] public string Version { get; set; }
        [XmlIgnore] public bool VersionFieldSpecified { get; set; }
        [XmlAttribute] public string WebId { get; set; }
        /// <summary>
        /// An int without a Specified flag, so it is always written, and an unset scope goes out as
        /// 0.
        /// </summary>
        [XmlAttribute] public int FeatureDefinitionScope { get; set; }
        [XmlAttribute] public string Properties { get; set; }
        /// <summary>
        /// Written only when IsUserSolutionFeatureSpecified is true, so false can be stated
        /// explicitly or left out.
        /// </summary>
        [XmlAttribute] public bool IsUserSolutionFeature { get; set; }
        [XmlIgnore] public bool IsUserSolutionFeatureSpecified { get; set; }
    }

    /// <summary>
    /// Inside this namespace the name means this class; code that also imports System.Collections
    /// must qualify DictionaryEntry to avoid ambiguity.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DictionaryEntry
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
        [XmlAttribute] public string Value2 { get; set; }
        /// <summary>
        /// Access and Type have no Specified flag, so both are always written; an untouched entry
        /// says ReadOnly and String, the first members.
        /// </summary>
        [XmlAttribute] public SPDictionaryEntryAccess Access { get; set; }
        [XmlAttribute] public SPDictionaryEntryValueType Type { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentRoles
    {
        /// <summary>
        /// Repeated Role elements with no wrapper, directly inside the roles element.
        /// </summary>
        [XmlElement("Role")] public DeploymentRole[] Role { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentRole
    {
        /// <summary>
        /// Numeric values such as the id, permission mask, order and type are held as strings, so
        /// any conversion from numbers happens before assignment.
        /// </summary>
        [XmlAttribute] public string RoleId { get; set; }
        [XmlAttribute] public string Title { get; set; }
        [XmlAttribute] public string Description { get; set; }
        [XmlAttribute] public string PermMask { get; set; }
        /// <summary>
        /// Hidden is a bool without a Specified flag and is always written.
        /// </summary>
        [XmlAttribute] public bool Hidden { get; set; }
        [XmlAttribute] public string RoleOrder { get; set; }
        [XmlAttribute] public string Type { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentRoleAssignments
    {
        [XmlElement("RoleAssignment")] public DeploymentRoleAssignment[] RoleAssignment { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentRoleAssignment
    {
        /// <summary>
        /// Each Assignment pairs one role id with one principal id for this scope.
        /// </summary>
        [XmlElement("Assignment")] public DeploymentAssignment[] Assignment { get; set; }
        [XmlAttribute] public string ScopeId { get; set; }
        [XmlAttribute] public string RoleDefWebId { get; set; }
        [XmlAttribute] public string RoleDefWebUrl { get; set; }
        [XmlAttribute] public string ObjectId { get; set; }
        [XmlAttribute] public string ObjectType { get; set; }
        [XmlAttribute] public string ObjectUrl { get; set; }
        /// <summary>
        /// Kept as text, like PermMask on DeploymentRole.
        /// </summary>
        [XmlAttribute] public string AnonymousPermMask { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentAssignment
    {
        [XmlAttribute] public string RoleId { get; set; }
        [XmlAttribute] public string PrincipalId { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class MetaDictionaryMetaKey
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFormCollection
    {
        [XmlElement("Form")] public SPForm[] Form { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPForm
    {
        [XmlAttribute] public string FileId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// Type and Flags are strings, and this class does no conversion from the byte-based
        /// WebPartTypes enum.
        /// </summary>
        [XmlAttribute] public string Type { get; set; }
        [XmlAttribute] public string Url { get; set; }
        [XmlAttribute] public string Flags { get; set; }
        [XmlAttribute] public string WebPartTypeId { get; set; }
        /// <summary>
        /// XmlSerializer honours a Specified flag on reference types too: WebPartTypeId is omitted
        /// while the flag is false, even if the string is set.
        /// </summary>
        [XmlIgnore] public bool WebPartTypeIdSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFieldIndexCollection
    {
        [XmlElement("Index")] public SPFieldIndex[] Index { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFieldIndex
    {
        /// <summary>
        /// An index lists its columns as repeated FieldRef elements, each holding one field ID.
        /// </summary>
        [XmlElement("FieldRef")] public SPFieldIndexColumn[] FieldRef { get; set; }
        [XmlAttribute] public string ID { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPFieldIndexColumn
    {
        [XmlAttribute] public string ID { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPContentTypeCollection
    {
        /// <summary>
        /// Content type definitions travel as raw elements: on write each XmlElement is copied out
        /// unchanged, and on read every child element is caught here whatever its name.
        /// </summary>
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    /// <summary>
    /// AnonymousType keeps the type out of the schema as a named type; like the two below, it only
    /// carries raw child elements.
    /// </summary>
    [Serializable, XmlType(AnonymousType = true, Namespace = "urn:deployment-manifest-schema")]
    public class ListDeletedContentTypes
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [Serializable, XmlType(AnonymousType = true, Namespace = "urn:deployment-manifest-schema")]
    public class ListDeletedFields
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [Serializable, XmlType(AnonymousType = true, Namespace = "urn:deployment-manifest-schema")]
    public class ListDeletedViews
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPPersonalization
    {
        /// <summary>
        /// Only arbitrary attributes are kept; XmlSerializer fills this array from any attribute
        /// not mapped elsewhere and writes each back out.
        /// </summary>
        [XmlAnyAttribute] public XmlAttribute[] AnyAttr { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPCommentCollection
    {
        [XmlElement("Comment")] public SPComment[] Comment { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPComment
    {
        /// <summary>
        /// Every number and date here has a Specified flag, so each must be set alongside its value
        /// or the attribute is dropped; Text and Location are strings and drop only when null.
        /// </summary>
        [XmlAttribute] public int Id { get; set; }
        [XmlIgnore] public bool IdSpecified { get; set; }
        [XmlAttribute] public int ParentId { get; set; }
        [XmlIgnore] public bool ParentIdSpecified { get; set; }
        [XmlAttribute] public int UserId { get; set; }
        [XmlIgnore] public bool UserIdSpecified { get; set; }
        [XmlAttribute] public string Text { get; set; }
        [XmlAttribute] public DateTime Created { get; set; }
        [XmlIgnore] public bool CreatedSpecified { get; set; }
        [XmlAttribute] public int UIVersion { get; set; }
        [XmlIgnore] public bool UIVersionSpecified { get; set; }
        [XmlAttribute] public int ModifiedBy { get; set; }
        [XmlIgnore] public bool ModifiedBySpecified { get; set; }
        [XmlAttribute] public DateTime ModifiedDate { get; set; }
        [XmlIgnore] public bool ModifiedDateSpecified { get; set; }
        [XmlAttribute] public string Location { get; set; }
    }

    /// <summary>
    /// XmlSerializer writes enum members by name, so these names are the wire values; renaming one
    /// changes the manifest.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPObjectType
    {
        /// <summary>
        /// SPDocumentLibrary and SPPictureLibrary are separate members from SPList, so a test for
        /// SPList alone does not match them.
        /// </summary>
        SPSite, SPWeb, SPList, SPDocumentLibrary, SPPictureLibrary, SPListItem, SPFolder, SPFile, SPContentType, SPFeature,
        DeploymentFieldTemplate, DeploymentRoles, DeploymentRoleAssignments, DeploymentWebStructure,
        // compared against by the builders, never written
        Unknown, DeploymentSystem, WebStructure
    }

    /// <summary>Numeric as the content database's tp_BaseType.</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPBaseType { UnspecifiedBaseType = -1, GenericList = 0, DocumentLibrary = 1, DiscussionBoard = 3, Survey = 4, Issue = 5 }

    /// <summary>
    /// Written as the text TRUE or FALSE; the default value 0 is TRUE, so a field of this type that
    /// is never set is written as TRUE.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum TRUEFALSE { TRUE, FALSE }

    /// <summary>
    /// Default is Reader, the first member.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum DraftVisibilityType { Reader, Author, Approver }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum DefaultItemOpen { PreferClient, Browser }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum AnonymousState { Disabled, Enabled, On }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum WebASPXPageIndexMode { Default, Always, Never, WhenCustomized, All }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPBrowserFileHandling { Permissive, Strict }

    /// <summary>
    /// Used by SPListItem.DocType, which is always written.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum ListItemDocType { File, Folder }

    /// <summary>
    /// Default is Default, the first member, which XmlSerializer writes as the text Default.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPViewScope { Default, Recursive, RecursiveAll, FilesOnly }

    /// <summary>Numeric as the content database's tp_ModerationStatus.</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPModerationStatusType { Approved = 0, Denied = 1, Pending = 2, Draft = 3, Scheduled = 4 }

    /// <summary>Numeric as the platform's event receiver type codes stored in the content database.</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPEventReceiverType
    {
        /// <summary>
        /// The -ing codes sit below 10000, and the matching -ed code is the same number plus 10000,
        /// e.g. ItemAdding 1 and ItemAdded 10001, ListAdding 104 and ListAdded 10104.
        /// </summary>
        InvalidReceiver = -1, ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemCheckingIn = 4, ItemCheckingOut = 5,
        ItemUncheckingOut = 6, ItemAttachmentAdding = 7, ItemAttachmentDeleting = 8, ItemFileMoving = 9, ItemVersionDeleting = 11,
        FieldAdding = 101, FieldUpdating = 102, FieldDeleting = 103, ListAdding = 104, ListDeleting = 105,
        SiteDeleting = 201, WebDeleting = 202, WebMoving = 203, WebAdding = 204,
        GroupAdding = 301, GroupUpdating = 302, GroupDeleting = 303, GroupUserAdding = 304, GroupUserDeleting = 305,
        RoleDefinitionAdding = 306, RoleDefinitionUpdating = 307, RoleDefinitionDeleting = 308,
        RoleAssignmentAdding = 309, RoleAssignmentDeleting = 310, InheritanceBreaking = 311, InheritanceResetting = 312,
        /// <summary>
        /// Because XmlSerializer writes names, a stored code with no member here, e.g. 10, cannot
        /// be serialized once cast to this enum.
        /// </summary>
        WorkflowStarting = 501, ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004,
        ItemCheckedOut = 10005, ItemUncheckedOut = 10006, ItemAttachmentAdded = 10007, ItemAttachmentDeleted = 10008,
        ItemFileMoved = 10009, ItemFileConverted = 10010, ItemVersionDeleted = 10011,
        FieldAdded = 10101, FieldUpdated = 10102, FieldDeleted = 10103, ListAdded = 10104, ListDeleted = 10105,
        SiteDeleted = 10201, WebDeleted = 10202, WebMoved = 10203, WebProvisioned = 10204,
        GroupAdded = 10301, GroupUpdated = 10302, GroupDeleted = 10303, GroupUserAdded = 10304, GroupUserDeleted = 10305,
        RoleDefinitionAdded = 10306, RoleDefinitionUpdated = 10307, RoleDefinitionDeleted = 10308,
        RoleAssignmentAdded = 10309, RoleAssignmentDeleted = 10310, InheritanceBroken = 10311, InheritanceReset = 10312,
        /// <summary>
        /// EmailReceived 20000 and ContextEvent 32766 stand outside the pairing above.
        /// </summary>
        WorkflowStarted = 10501, WorkflowPostponed = 10502, WorkflowCompleted = 10503, EmailReceived = 20000, ContextEvent = 32766
    }

    /// <summary>Numeric as the platform's event host type codes stored in the content database.</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPEventHostType { Site = 0, Web = 1, List = 2, ListItem = 3, Feature = 4, ContentType = 5, Workflow = 6 }

    /// <summary>
    /// Default is 0, so an uninitialised value reads as Default.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPEventReceiverSynchronization { Default = 0, Synchronous = 1, Asynchronous = 2 }

    /// <summary>
    /// Has the same two names as DictionaryEntryAccess; the Ignore letter of
    /// MetaInfoDictionaryEntryAccess has no member here.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPDictionaryEntryAccess { ReadOnly, ReadWrite }

    /// <summary>
    /// Member names match MetaInfoDictionaryEntryValueType, so a type letter maps by name, e.g. 'I'
    /// is Integer there and Integer, value 1, here.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum SPDictionaryEntryValueType { String, Integer, Boolean, Time, Double, StringVector }

    /// <summary>
    /// Default is Web, the first member.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public enum DeploymentWebStructureElementType { Web, Document, Folder, Page, Header, Other }

    /// <summary>Element names of SPWebPart.Items (v2013 SPWebPart).</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema", IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        /// <summary>
        /// Each member name is an element name, so renaming or dropping one changes which element
        /// names this enum can express.
        /// </summary>
        Aggregations, CalendarSettings, CalendarViewStyles, Formats, GroupByFooter, GroupByHeader, InlineEdit, JS, JSLink, Joins, List,
        ListFormBody, MetaData, Method, Mobile, MobileItemLimit, OpenApplicationExtension, PagedClientCallbackRowset, PagedRecurrenceRowset,
        PagedRowset, ParameterBindings, ProjectedFields, Query, RowLimit, RowLimitExceeded, Script, Toolbar, View, ViewBidiHeader, ViewBody,
        ViewData, ViewEmpty, ViewFields, ViewFooter, ViewHeader, ViewStyle, WebParts, Xsl, XslLink
    }

    /// <summary>Element names of SPView.Items (v2010 SPView).</summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema", IncludeInSchema = false)]
    public enum ItemsChoiceType1
    {
        /// <summary>
        /// Has the same names as ItemsChoiceType without JS, JSLink, Joins and ProjectedFields, so
        /// the numbers differ, e.g. List is 10 there and 7 here; convert between the two by name,
        /// not by cast.
        /// </summary>
        Aggregations, CalendarSettings, CalendarViewStyles, Formats, GroupByFooter, GroupByHeader, InlineEdit, List, ListFormBody, MetaData,
        Method, Mobile, MobileItemLimit, OpenApplicationExtension, PagedClientCallbackRowset, PagedRecurrenceRowset, PagedRowset,
        ParameterBindings, Query, RowLimit, RowLimitExceeded, Script, Toolbar, View, ViewBidiHeader, ViewBody, ViewData, ViewEmpty,
        ViewFields, ViewFooter, ViewHeader, ViewStyle, WebParts, Xsl, XslLink
    }
}
