using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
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
