// Deployment side-file schema types the other targets share with v2016: the export settings file
// (urn:deployment-exportsettings-schema) and the object type enumerations of the root object map, system data and requirements files.
using System;
using System.Xml.Serialization;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ExportSettings
{
    /// <summary>
    /// Root of the export settings file: the serializer reads and writes it as an ExportSettings
    /// element in urn:deployment-exportsettings-schema, with each scalar below as an attribute and
    /// only the object list as child elements.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    [XmlRoot("ExportSettings", Namespace = "urn:deployment-exportsettings-schema", IsNullable = false)]
    public class SPExportSettings
    {
        /// <summary>
        /// Written as an ExportObjects wrapper holding one DeploymentObject element per entry; null
        /// entries are skipped rather than written as nil, and a null array leaves the wrapper out.
        /// </summary>
        [XmlArrayItem("DeploymentObject", IsNullable = false)] public SPExportObject[] ExportObjects { get; set; }
        [XmlAttribute] public string SiteUrl { get; set; }
        [XmlAttribute] public string FileLocation { get; set; }
        [XmlAttribute] public string BaseFileName { get; set; }
        [XmlAttribute] public SPIncludeSecurity IncludeSecurity { get; set; }
        /// <summary>
        /// XmlSerializer writes IncludeSecurity only while this is true, and sets it to true when
        /// it reads the attribute; All is the enum's only member and also its default, so this flag
        /// alone decides whether the attribute appears.
        /// </summary>
        [XmlIgnore] public bool IncludeSecuritySpecified { get; set; }
        [XmlAttribute] public SPIncludeVersions IncludeVersions { get; set; }
        [XmlIgnore] public bool IncludeVersionsSpecified { get; set; }
        [XmlAttribute] public SPExportMethodType ExportMethod { get; set; }
        [XmlIgnore] public bool ExportMethodSpecified { get; set; }
        [XmlAttribute] public bool ExcludeDependencies { get; set; }
        [XmlIgnore] public bool ExcludeDependenciesSpecified { get; set; }
        /// <summary>
        /// This has no Specified partner, so the attribute is always written, as false when it was
        /// never set.
        /// </summary>
        [XmlAttribute] public bool ExportPublicSchema { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public class SPExportObject
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public SPDeploymentObjectType Type { get; set; }
        /// <summary>
        /// Without this flag a new object would be written with Type Site, the enum's zero member;
        /// leaving it false omits the Type attribute.
        /// </summary>
        [XmlIgnore] public bool TypeSpecified { get; set; }
        [XmlAttribute] public string ParentId { get; set; }
    }

    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public enum SPDeploymentObjectType { Site, Web, List, ListItem, Folder, File }

    /// <summary>
    /// A single-member enum: All is the only text the serializer writes or accepts, and any other
    /// attribute text makes deserialization throw.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public enum SPIncludeSecurity { All }

    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public enum SPIncludeVersions { All }

    [Serializable, XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    public enum SPExportMethodType { ExportAll }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap
{
    /// <summary>
    /// Same members in the same order as the export settings enum, but a separate type so each file
    /// keeps its own XML namespace; converting between them takes a cast through the underlying
    /// int.
    /// </summary>
    [Serializable, XmlType(Namespace = "urn:deployment-rootobjectmap-schema")]
    public enum SPDeploymentObjectType { Site, Web, List, ListItem, Folder, File }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData
{
    [Serializable, XmlType(Namespace = "urn:deployment-systemdata-schema")]
    public enum SPDeploymentObjectType { Site, Web, List, ListItem, Folder, File }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements
{
    [Serializable, XmlType(Namespace = "urn:deployment-requirements-schema")]
    public enum SPRequirementObjectType { FeatureDefinition }
}
