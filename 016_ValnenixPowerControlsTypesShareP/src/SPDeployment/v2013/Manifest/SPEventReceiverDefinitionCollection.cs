using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPEventReceiverDefinitionCollection
    {
        private SPEventReceiverDefinition[] eventReceiverField;

        /// <remarks/>
        [XmlElementAttribute("EventReceiver")]
        public SPEventReceiverDefinition[] EventReceiver
        {
            get
            {
                return this.eventReceiverField;
            }
            set
            {
                this.eventReceiverField = value;
            }
        }
    }
}
