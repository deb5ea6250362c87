namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.LookupListMap {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-lookuplistmap-schema")]
    [System.Xml.Serialization.XmlRootAttribute("LookupLists", Namespace="urn:deployment-lookuplistmap-schema", IsNullable=false)]
    public partial class SPLookupLists {

        private SPLookupList[] lookupListField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LookupList")]
        public SPLookupList[] LookupList {
            get {
                return this.lookupListField;
            }
            set {
                this.lookupListField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-lookuplistmap-schema")]
    public partial class SPLookupList {

        private SPLookupItem[] lookupItemsField;

        private string idField;

        private string urlField;

        private bool includedField;
        
        private bool includedFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("LookupItem", typeof(SPLookupItem), IsNullable=false)]
        public SPLookupItem[] LookupItems {
            get {
                return this.lookupItemsField;
            }
            set {
                this.lookupItemsField = value;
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
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Included {
            get {
                return this.includedField;
            }
            set {
                this.includedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludedSpecified {
            get {
                return this.includedFieldSpecified;
            }
            set {
                this.includedFieldSpecified = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-lookuplistmap-schema")]
    public partial class SPLookupItem {

        private string idField;

        private string docIdField;

        private string urlField;

        private bool includedField;
        
        private bool includedFieldSpecified;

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
        public string DocId {
            get {
                return this.docIdField;
            }
            set {
                this.docIdField = value;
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
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Included {
            get {
                return this.includedField;
            }
            set {
                this.includedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IncludedSpecified {
            get {
                return this.includedFieldSpecified;
            }
            set {
                this.includedFieldSpecified = value;
            }
        }
    }
}
