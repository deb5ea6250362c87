using System;
using System.Xml;
using System.Xml.Serialization;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016 {
    internal class SPGenericObjectFlyweight {
        private Type originalType;
        private FixedDiskCacheReference offset;
        private SPObjectType objectType;
        private string id;
        private string parentWebId;
        private string url;

        internal SPGenericObjectFlyweight(Type originalType, FixedDiskCacheReference offset, SPObjectType objectType, string id, string parentWebId, string url) {
            this.originalType = originalType;
            this.offset = offset;
            this.objectType = objectType;
            this.id = id;
            this.parentWebId = parentWebId;
            this.url = url;
        }

        internal Type OriginalType { get { return this.originalType; } }
        internal FixedDiskCacheReference Offset { get { return this.offset; } }
        internal SPObjectType ObjectType { get { return this.objectType; } }
        internal string Id { get { return this.id; } }
        internal string ParentWebId { get { return this.parentWebId; } }
        internal string Url { get { return this.url; } }
    }

    internal class SPFolderFlyweight : SPGenericObjectFlyweight {
        private string containingDocumentLibrary;

        internal SPFolderFlyweight(Type originalType, FixedDiskCacheReference offset, SPObjectType objectType, string id, string parentWebId, string url, string containingDocumentLibrary) : base(originalType, offset, objectType, id, parentWebId, url) {
            this.containingDocumentLibrary = containingDocumentLibrary;
        }

        internal string ContainingDocumentLibrary { get { return this.containingDocumentLibrary; } }
    }

    internal class SPListItemFlyweight : SPGenericObjectFlyweight {
        private string docId;

        internal SPListItemFlyweight(Type originalType, FixedDiskCacheReference offset, SPObjectType objectType, string id, string parentWebId, string url, string docId) : base(originalType, offset, objectType, id, parentWebId, url) {
            this.docId = docId;
        }

        internal string DocId { get { return this.docId; } }
    }

    internal class SPFileFlyweight : SPGenericObjectFlyweight {
        private string listId;

        internal SPFileFlyweight(Type originalType, FixedDiskCacheReference offset, SPObjectType objectType, string id, string parentWebId, string url, string listId) : base(originalType, offset, objectType, id, parentWebId, url) {
            this.listId = listId;
        }

        internal string ListId { get { return this.listId; } }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.ViewFormsList {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-viewformlist-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ViewFormsList", Namespace = "urn:deployment-viewformlist-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPViewFormsList {
        [XmlElement("ViewForm")]
        public SPViewForm[] ViewForm { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-viewformlist-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPViewForm {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type { get; set; }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.UserGroupMap {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("UserGroupMap", Namespace = "urn:deployment-usergroupmap-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class DeploymentUserGroupMap {
        [System.Xml.Serialization.XmlArrayItemAttribute("User", IsNullable=false)]
        public DeploymentUser[] Users { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("Group", IsNullable=false)]
        public DeploymentGroup[] Groups { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class DeploymentUser {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Login { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Email { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsDomainGroup { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsDomainGroupSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsSiteAdmin { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSiteAdminSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SystemId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsDeleted { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MobilePhone { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Flags { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FlagsSpecified { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class DeploymentGroupMember {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UserId { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-usergroupmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class DeploymentGroup {
        [System.Xml.Serialization.XmlElementAttribute("Member")]
        public DeploymentGroupMember[] Member { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Owner { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OwnerIsUser { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OnlyAllowMembersViewMembership { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OnlyAllowMembersViewMembershipSpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowMembersEditMembership { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowMembersEditMembershipSpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AllowRequestToJoinLeave { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowRequestToJoinLeaveSpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutoAcceptRequestToJoinLeaveSpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestToJoinLeaveEmailSetting { get; set; }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.SystemData {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("SystemData", Namespace = "urn:deployment-systemdata-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPSystemData {
        public SPSchemaVersion SchemaVersion { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("ManifestFile", IsNullable=false)]
        public SPManifestFile[] ManifestFiles { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("SystemObject", IsNullable=false)]
        public SPSystemObject[] SystemObjects { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("List", IsNullable=false)]
        public SPList[] RootWebOnlyLists { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPSchemaVersion {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Build { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatabaseVersion { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SiteVersion { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ObjectsProcessed { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ObjectsProcessedSpecified { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPList {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPSystemObject {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SPDeploymentObjectType Type { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeSpecified { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-systemdata-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPManifestFile {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get; set; }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.RootObjectMap {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-rootobjectmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("RootObjects", Namespace = "urn:deployment-rootobjectmap-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPRootObjects {
        [System.Xml.Serialization.XmlElementAttribute("RootObject")]
        public SPRootObject[] RootObject { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-rootobjectmap-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPRootObject {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }

        [XmlAttributeAttribute]
        public SPDeploymentObjectType Type { get; set; }

        [XmlIgnoreAttribute()]
        public bool TypeSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentId { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebUrl { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IsDependency { get; set; }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsDependencySpecified { get; set; }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Requirements {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-requirements-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("Requirements", Namespace = "urn:deployment-requirements-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPImportRequirements {
        [System.Xml.Serialization.XmlElementAttribute("Requirement")]
        public SPRequirement[] Requirement { get; set; }
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:deployment-requirements-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPRequirement {
        [XmlAttributeAttribute]
        public SPRequirementObjectType Type { get; set; }
        [XmlIgnoreAttribute()]
        public bool TypeSpecified { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Data { get; set; }
    }
}

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest {
    [System.Xml.Serialization.XmlTypeAttribute(TypeName = "SPGenericObjectCollection", Namespace = "urn:deployment-manifest-schema")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("SPObjects", Namespace = "urn:deployment-manifest-schema", IsNullable = false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [Serializable]
    public class SPGenericObjectCollection1 {
        [System.Xml.Serialization.XmlElementAttribute("SPObject")]
        public SPGenericObject[] SPObject { get; set; }
    }
}
