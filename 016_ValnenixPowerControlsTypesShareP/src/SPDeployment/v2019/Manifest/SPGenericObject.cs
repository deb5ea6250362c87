// Deployment manifest types of the v2019 target that hold this version's SPSite, SPWeb and SPList types.
using System;
using System.Xml.Serialization;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest
{
    /// <summary>
    /// Same shape as the v2016 SPGenericObject, but its element types resolve to this namespace's
    /// own SPDocumentLibrary, SPPictureLibrary and DeploymentWebStructure; it too implements
    /// v2016.IManifestObject, so v2019.ManifestObjectCache reuses the generic v2016 cache.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPGenericObject : v2016.IManifestObject
    {
        /// <summary>
        /// Element name and runtime type map both ways; each listed type is matched exactly, so an
        /// SPPictureLibrary is written as PictureLibrary, and a type not listed makes serialization
        /// throw.
        /// </summary>
        [XmlElement("Site", typeof(SPSite))]
        [XmlElement("Web", typeof(SPWeb))]
        [XmlElement("List", typeof(SPList))]
        [XmlElement("DocumentLibrary", typeof(SPDocumentLibrary))]
        [XmlElement("PictureLibrary", typeof(SPPictureLibrary))]
        [XmlElement("ListItem", typeof(SPListItem))]
        [XmlElement("Folder", typeof(SPFolder))]
        [XmlElement("File", typeof(SPFile))]
        [XmlElement("ContentType", typeof(SPContentType))]
        [XmlElement("Feature", typeof(SPFeature))]
        [XmlElement("FieldTemplate", typeof(DeploymentFieldTemplate))]
        [XmlElement("Roles", typeof(DeploymentRoles))]
        [XmlElement("RoleAssignments", typeof(DeploymentRoleAssignments))]
        [XmlElement("WebStructure", typeof(DeploymentWebStructure))]
        public object Item { get; set; }
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public SPObjectType ObjectType { get; set; }
        /// <summary>
        /// ObjectType is written only while this is true; the cache reads ObjectType without this
        /// flag, so an object read without the attribute keeps the enum's default.
        /// </summary>
        [XmlIgnore] public bool ObjectTypeSpecified { get; set; }
        [XmlAttribute] public string ParentId { get; set; }
        [XmlAttribute] public string ParentWebId { get; set; }
        [XmlAttribute] public string ParentWebUrl { get; set; }
        [XmlAttribute] public string Url { get; set; }
    }

    /// <summary>
    /// Root of the manifest: an SPObjects element in urn:deployment-manifest-schema; TypeName keeps
    /// the schema type name as SPGenericObjectCollection, so the 1 in the class name never shows in
    /// the XML.
    /// </summary>
    [Serializable, XmlType(TypeName = "SPGenericObjectCollection", Namespace = "urn:deployment-manifest-schema")]
    [XmlRoot("SPObjects", Namespace = "urn:deployment-manifest-schema", IsNullable = false)]
    public class SPGenericObjectCollection1
    {
        /// <summary>
        /// XmlElement with no XmlArray puts each SPObject element straight under SPObjects, with no
        /// wrapper; a null array writes no children.
        /// </summary>
        [XmlElement("SPObject")] public SPGenericObject[] SPObject { get; set; }
    }

    /// <summary>
    /// XmlInclude lets the serializer accept an SPPictureLibrary wherever SPDocumentLibrary or
    /// SPList is the declared type.
    /// </summary>
    [Serializable, XmlInclude(typeof(SPPictureLibrary)), XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPDocumentLibrary : SPList
    {
        [XmlAttribute] public string DocumentTemplateUrl { get; set; }
        [XmlAttribute] public bool IsCatalog { get; set; }
        [XmlIgnore] public bool IsCatalogSpecified { get; set; }
        [XmlAttribute] public int ThumbnailSize { get; set; }
        /// <summary>
        /// Int attributes go out only when their Specified flag is set; without these flags every
        /// library would carry 0 for each of them.
        /// </summary>
        [XmlIgnore] public bool ThumbnailSizeSpecified { get; set; }
        [XmlAttribute] public int WebImageHeight { get; set; }
        [XmlIgnore] public bool WebImageHeightSpecified { get; set; }
        [XmlAttribute] public int WebImageWidth { get; set; }
        [XmlIgnore] public bool WebImageWidthSpecified { get; set; }
    }

    /// <summary>
    /// No members of its own; it gives the PictureLibrary element a distinct type.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPPictureLibrary : SPDocumentLibrary
    {
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentWebStructure
    {
        public DeploymentWebStructureData Data { get; set; }
        [XmlAttribute] public string WebId { get; set; }
        [XmlAttribute] public string WebUrl { get; set; }
        [XmlAttribute] public bool UseSharedNavigation { get; set; }
        [XmlIgnore] public bool UseSharedNavigationSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class DeploymentWebStructureData
    {
        [XmlArrayItem("Element", IsNullable = false)] public DeploymentWebStructureElement[] Structure { get; set; }
    }
}
