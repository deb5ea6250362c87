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
    public partial class SPEventReceiverDefinition
    {

        private string idField;

        private string nameField;

        private string webIdField;

        private string hostIdField;

        private SPEventHostType hostTypeField;

        private SPEventReceiverSynchronization synchronizationField;

        private bool synchronizationFieldSpecified;

        private SPEventReceiverType typeField;

        private int sequenceNumberField;

        private string urlField;

        private string assemblyField;

        private string classField;

        private string solutionIdField;

        private string dataField;

        private string filterField;

        private int credentialField;

        private bool credentialFieldSpecified;

        private int itemIdField;

        private bool itemIdFieldSpecified;

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebId
        {
            get
            {
                return this.webIdField;
            }
            set
            {
                this.webIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string HostId
        {
            get
            {
                return this.hostIdField;
            }
            set
            {
                this.hostIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public SPEventHostType HostType
        {
            get
            {
                return this.hostTypeField;
            }
            set
            {
                this.hostTypeField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public SPEventReceiverSynchronization Synchronization
        {
            get
            {
                return this.synchronizationField;
            }
            set
            {
                this.synchronizationField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool SynchronizationSpecified
        {
            get
            {
                return this.synchronizationFieldSpecified;
            }
            set
            {
                this.synchronizationFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public SPEventReceiverType Type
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
        [XmlAttributeAttribute()]
        public int SequenceNumber
        {
            get
            {
                return this.sequenceNumberField;
            }
            set
            {
                this.sequenceNumberField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Assembly
        {
            get
            {
                return this.assemblyField;
            }
            set
            {
                this.assemblyField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Class
        {
            get
            {
                return this.classField;
            }
            set
            {
                this.classField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string SolutionId
        {
            get
            {
                return this.solutionIdField;
            }
            set
            {
                this.solutionIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Filter
        {
            get
            {
                return this.filterField;
            }
            set
            {
                this.filterField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int Credential
        {
            get
            {
                return this.credentialField;
            }
            set
            {
                this.credentialField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool CredentialSpecified
        {
            get
            {
                return this.credentialFieldSpecified;
            }
            set
            {
                this.credentialFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public int ItemId
        {
            get
            {
                return this.itemIdField;
            }
            set
            {
                this.itemIdField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ItemIdSpecified
        {
            get
            {
                return this.itemIdFieldSpecified;
            }
            set
            {
                this.itemIdFieldSpecified = value;
            }
        }
    }
}
