#pragma warning disable 1591

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest {
    using System.Xml.Serialization;
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public partial class SPUserResourceCollection {
        
        private SPUserResourceDefinition[] resourceField;
        
        [System.Xml.Serialization.XmlElementAttribute("Resource")]
        public SPUserResourceDefinition[] Resource {
            get {
                return this.resourceField;
            }
            set {
                this.resourceField = value;
            }
        }
    }
}
