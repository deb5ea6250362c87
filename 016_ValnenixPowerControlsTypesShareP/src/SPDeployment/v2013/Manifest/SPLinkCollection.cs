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
    public partial class SPLinkCollection
    {
        private SPLink[] linkField;

        /// <remarks/>
        [XmlElementAttribute("Link")]
        public SPLink[] Link
        {
            get
            {
                return this.linkField;
            }
            set
            {
                this.linkField = value;
            }
        }
    }
}
