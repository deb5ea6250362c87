namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest {
    
    
    /// <remarks/>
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("MetaKey", IsNullable=false)]
        public MetaDictionaryMetaKey[] MetaInfo {
            get {
                return this.metaInfoField;
            }
            set {
                this.metaInfoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Element")]
        public DeploymentWebStructureElement[] Element {
            get {
                return this.elementField;
            }
            set {
                this.elementField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DateTimeParented {
            get {
                return this.dateTimeParentedField;
            }
            set {
                this.dateTimeParentedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DeploymentWebStructureElementType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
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
        public string NameResource {
            get {
                return this.nameResourceField;
            }
            set {
                this.nameResourceField = value;
            }
        }
        
        /// <remarks/>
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
