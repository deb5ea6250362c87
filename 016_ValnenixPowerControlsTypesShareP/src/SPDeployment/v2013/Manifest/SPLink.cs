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
    public partial class SPLink
    {

        private string targetIdField;

        private string targetUrlField;

        private bool isDirtyField;

        private string webPartIdField;

        private int linkNumberField;

        private bool linkNumberFieldSpecified;

        private byte typeField;

        private bool typeFieldSpecified;

        private byte securityField;

        private bool securityFieldSpecified;

        private byte dynamicField;

        private bool dynamicFieldSpecified;

        private bool serverRelField;

        private bool serverRelFieldSpecified;

        private byte levelField;

        private bool levelFieldSpecified;

        private string searchField;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string TargetId
        {
            get
            {
                return this.targetIdField;
            }
            set
            {
                this.targetIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string TargetUrl
        {
            get
            {
                return this.targetUrlField;
            }
            set
            {
                this.targetUrlField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool IsDirty
        {
            get
            {
                return this.isDirtyField;
            }
            set
            {
                this.isDirtyField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebPartId
        {
            get
            {
                return this.webPartIdField;
            }
            set
            {
                this.webPartIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int LinkNumber
        {
            get
            {
                return this.linkNumberField;
            }
            set
            {
                this.linkNumberField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool LinkNumberSpecified
        {
            get
            {
                return this.linkNumberFieldSpecified;
            }
            set
            {
                this.linkNumberFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public byte Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool TypeSpecified
        {
            get
            {
                return this.typeFieldSpecified;
            }
            set
            {
                this.typeFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public byte Security
        {
            get
            {
                return this.securityField;
            }
            set
            {
                this.securityField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SecuritySpecified
        {
            get
            {
                return this.securityFieldSpecified;
            }
            set
            {
                this.securityFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public byte Dynamic
        {
            get
            {
                return this.dynamicField;
            }
            set
            {
                this.dynamicField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool DynamicSpecified
        {
            get
            {
                return this.dynamicFieldSpecified;
            }
            set
            {
                this.dynamicFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool ServerRel
        {
            get
            {
                return this.serverRelField;
            }
            set
            {
                this.serverRelField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ServerRelSpecified
        {
            get
            {
                return this.serverRelFieldSpecified;
            }
            set
            {
                this.serverRelFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public byte Level
        {
            get
            {
                return this.levelField;
            }
            set
            {
                this.levelField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool LevelSpecified
        {
            get
            {
                return this.levelFieldSpecified;
            }
            set
            {
                this.levelFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Search
        {
            get
            {
                return this.searchField;
            }
            set
            {
                this.searchField = value;
            }
        }
    }
}
