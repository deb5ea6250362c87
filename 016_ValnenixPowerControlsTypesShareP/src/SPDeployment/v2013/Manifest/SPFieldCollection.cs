using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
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
    public partial class SPFieldCollection
    {

        private SPFieldLink[] fieldRefField;

        private SPField[] fieldField;

        private string[] textField;

        /// <remarks/>
        [XmlElementAttribute("FieldRef")]
        public SPFieldLink[] FieldRef
        {
            get
            {
                return this.fieldRefField;
            }
            set
            {
                this.fieldRefField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("Field")]
        public SPField[] Field
        {
            get
            {
                return this.fieldField;
            }
            set
            {
                this.fieldField = value;
            }
        }

        /// <remarks/>
        [XmlTextAttribute()]
        public string[] Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }
    }
}
