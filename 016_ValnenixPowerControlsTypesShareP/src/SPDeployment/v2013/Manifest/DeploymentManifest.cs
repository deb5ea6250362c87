using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest
{
    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserResourceDefinition
    {
        private SPUserResourceValues[] dataField;
        private string nameField;
        private int typeField;

        [XmlElement("Data")]
        public SPUserResourceValues[] Data
        {
            get { return dataField; }
            set { dataField = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlAttribute]
        public int Type
        {
            get { return typeField; }
            set { typeField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserResourceValues
    {
        private int languageField;
        private int dirtyField;
        private string valueField;

        [XmlAttribute]
        public int Language
        {
            get { return languageField; }
            set { languageField = value; }
        }

        [XmlAttribute]
        public int Dirty
        {
            get { return dirtyField; }
            set { dirtyField = value; }
        }

        [XmlAttribute]
        public string Value
        {
            get { return valueField; }
            set { valueField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserCustomActionCollection
    {
        private SPUserCustomActionDefinition[] userCustomActionField;

        [XmlElement("UserCustomAction")]
        public SPUserCustomActionDefinition[] UserCustomAction
        {
            get { return userCustomActionField; }
            set { userCustomActionField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserCustomActionDefinition
    {
        private XmlElement[] anyField;
        private string idField;
        private string versionField;

        [XmlAnyElement]
        public XmlElement[] Any
        {
            get { return anyField; }
            set { anyField = value; }
        }

        [XmlAttribute]
        public string Id
        {
            get { return idField; }
            set { idField = value; }
        }

        [XmlAttribute]
        public string Version
        {
            get { return versionField; }
            set { versionField = value; }
        }
    }

    [Serializable]
    [XmlInclude(typeof(SPPictureLibrary))]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPDocumentLibrary : SPList
    {
        private string documentTemplateUrlField;
        private bool isCatalogField;
        private bool isCatalogFieldSpecified;
        private int thumbnailSizeField;
        private bool thumbnailSizeFieldSpecified;
        private int webImageHeightField;
        private bool webImageHeightFieldSpecified;
        private int webImageWidthField;
        private bool webImageWidthFieldSpecified;

        [XmlAttribute]
        public string DocumentTemplateUrl
        {
            get { return documentTemplateUrlField; }
            set { documentTemplateUrlField = value; }
        }

        [XmlAttribute]
        public bool IsCatalog
        {
            get { return isCatalogField; }
            set { isCatalogField = value; }
        }

        [XmlIgnore]
        public bool IsCatalogSpecified
        {
            get { return isCatalogFieldSpecified; }
            set { isCatalogFieldSpecified = value; }
        }

        [XmlAttribute]
        public int ThumbnailSize
        {
            get { return thumbnailSizeField; }
            set { thumbnailSizeField = value; }
        }

        [XmlIgnore]
        public bool ThumbnailSizeSpecified
        {
            get { return thumbnailSizeFieldSpecified; }
            set { thumbnailSizeFieldSpecified = value; }
        }

        [XmlAttribute]
        public int WebImageHeight
        {
            get { return webImageHeightField; }
            set { webImageHeightField = value; }
        }

        [XmlIgnore]
        public bool WebImageHeightSpecified
        {
            get { return webImageHeightFieldSpecified; }
            set { webImageHeightFieldSpecified = value; }
        }

        [XmlAttribute]
        public int WebImageWidth
        {
            get { return webImageWidthField; }
            set { webImageWidthField = value; }
        }

        [XmlIgnore]
        public bool WebImageWidthSpecified
        {
            get { return webImageWidthFieldSpecified; }
            set { webImageWidthFieldSpecified = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPPictureLibrary : SPDocumentLibrary
    {
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPWebTemplate
    {
        private string descriptionField;
        private string idField;
        private string imageUrlField;
        private bool isCustomTemplateField;
        private bool isCustomTemplateFieldSpecified;
        private bool isHiddenField;
        private bool isHiddenFieldSpecified;
        private bool isUniqueField;
        private bool isUniqueFieldSpecified;
        private string nameField;
        private string titleField;

        [XmlAttribute]
        public string Description
        {
            get { return descriptionField; }
            set { descriptionField = value; }
        }

        [XmlAttribute]
        public string Id
        {
            get { return idField; }
            set { idField = value; }
        }

        [XmlAttribute]
        public string ImageUrl
        {
            get { return imageUrlField; }
            set { imageUrlField = value; }
        }

        [XmlAttribute]
        public bool IsCustomTemplate
        {
            get { return isCustomTemplateField; }
            set { isCustomTemplateField = value; }
        }

        [XmlIgnore]
        public bool IsCustomTemplateSpecified
        {
            get { return isCustomTemplateFieldSpecified; }
            set { isCustomTemplateFieldSpecified = value; }
        }

        [XmlAttribute]
        public bool IsHidden
        {
            get { return isHiddenField; }
            set { isHiddenField = value; }
        }

        [XmlIgnore]
        public bool IsHiddenSpecified
        {
            get { return isHiddenFieldSpecified; }
            set { isHiddenFieldSpecified = value; }
        }

        [XmlAttribute]
        public bool IsUnique
        {
            get { return isUniqueField; }
            set { isUniqueField = value; }
        }

        [XmlIgnore]
        public bool IsUniqueSpecified
        {
            get { return isUniqueFieldSpecified; }
            set { isUniqueFieldSpecified = value; }
        }

        [XmlAttribute]
        public string Name
        {
            get { return nameField; }
            set { nameField = value; }
        }

        [XmlAttribute]
        public string Title
        {
            get { return titleField; }
            set { titleField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserSolutionFile
    {
        private string contentDataMappingNameField;
        private string solutionFilePathField;
        private string flagsField;
        private string lastModifiedTimeField;
        private string featureIdField;

        [XmlAttribute]
        public string ContentDataMappingName
        {
            get { return contentDataMappingNameField; }
            set { contentDataMappingNameField = value; }
        }

        [XmlAttribute]
        public string SolutionFilePath
        {
            get { return solutionFilePathField; }
            set { solutionFilePathField = value; }
        }

        [XmlAttribute]
        public string Flags
        {
            get { return flagsField; }
            set { flagsField = value; }
        }

        [XmlAttribute]
        public string LastModifiedTime
        {
            get { return lastModifiedTimeField; }
            set { lastModifiedTimeField = value; }
        }

        [XmlAttribute]
        public string FeatureId
        {
            get { return featureIdField; }
            set { featureIdField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(Namespace = "urn:deployment-manifest-schema")]
    public class SPUserSolution
    {
        private SPUserSolutionFile[] solutionFilesField;
        private string solutionNameField;
        private string wSPFileField;
        private string webPartDataFileField;
        private string solutionIdField;
        private string solutionHashField;
        private string solutionLevelField;
        private string featureDefinitionScopeField;
        private bool hasAssembliesField;
        private string flagsField;

        [XmlArrayItem("SolutionFile", IsNullable = false)]
        public SPUserSolutionFile[] SolutionFiles
        {
            get { return solutionFilesField; }
            set { solutionFilesField = value; }
        }

        [XmlAttribute]
        public string SolutionName
        {
            get { return solutionNameField; }
            set { solutionNameField = value; }
        }

        [XmlAttribute]
        public string WSPFile
        {
            get { return wSPFileField; }
            set { wSPFileField = value; }
        }

        [XmlAttribute]
        public string WebPartDataFile
        {
            get { return webPartDataFileField; }
            set { webPartDataFileField = value; }
        }

        [XmlAttribute]
        public string SolutionId
        {
            get { return solutionIdField; }
            set { solutionIdField = value; }
        }

        [XmlAttribute]
        public string SolutionHash
        {
            get { return solutionHashField; }
            set { solutionHashField = value; }
        }

        [XmlAttribute]
        public string SolutionLevel
        {
            get { return solutionLevelField; }
            set { solutionLevelField = value; }
        }

        [XmlAttribute]
        public string FeatureDefinitionScope
        {
            get { return featureDefinitionScopeField; }
            set { featureDefinitionScopeField = value; }
        }

        [XmlAttribute]
        public bool HasAssemblies
        {
            get { return hasAssembliesField; }
            set { hasAssembliesField = value; }
        }

        [XmlAttribute]
        public string Flags
        {
            get { return flagsField; }
            set { flagsField = value; }
        }
    }
}
