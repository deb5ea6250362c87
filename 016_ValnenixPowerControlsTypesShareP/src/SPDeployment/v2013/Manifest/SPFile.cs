using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.CodeDom.Compiler;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "urn:deployment-manifest-schema")]
    public partial class SPFile
    {

        private DictionaryEntry[] propertiesField;

        private SPFile[] versionsField;

        private SPWebPart[] webPartsField;

        private SPPersonalization[] personalizationsField;

        private SPLink[] linksField;

        private SPEventReceiverDefinition[] eventReceiversField;

        private string nameField;

        private string idField;

        private string urlField;

        private int listItemIntIdField;

        private bool listItemIntIdFieldSpecified;

        private bool inDocumentLibraryField;

        private bool inDocumentLibraryFieldSpecified;

        private string parentWebIdField;

        private string parentWebUrlField;

        private string parentIdField;

        private string listIdField;

        private string fileValueField;

        private string checkinCommentField;

        private string versionField;

        private string authorField;

        private string modifiedByField;

        private System.DateTime timeCreatedField;

        private bool timeCreatedFieldSpecified;

        private System.DateTime timeLastModifiedField;

        private bool timeLastModifiedFieldSpecified;

        private string failureMessageField;

        private bool isGhostedField;

        private bool isGhostedFieldSpecified;

        private string setupPathField;

        private string setupPathUserField;

        private sbyte setupPathVersionField;

        private System.Xml.XmlAttribute[] anyAttrField;

        public SPFile()
        {
            this.versionField = "1.0";
            this.setupPathVersionField = ((sbyte)(15));
        }

        /// <remarks/>
        [XmlArrayItemAttribute("Property", IsNullable = false)]
        public DictionaryEntry[] Properties
        {
            get
            {
                return this.propertiesField;
            }
            set
            {
                this.propertiesField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("File", IsNullable = false)]
        public SPFile[] Versions
        {
            get
            {
                return this.versionsField;
            }
            set
            {
                this.versionsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("WebPart", IsNullable = false)]
        public SPWebPart[] WebParts
        {
            get
            {
                return this.webPartsField;
            }
            set
            {
                this.webPartsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("Personalization", IsNullable = false)]
        public SPPersonalization[] Personalizations
        {
            get
            {
                return this.personalizationsField;
            }
            set
            {
                this.personalizationsField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("Link", IsNullable = false)]
        public SPLink[] Links
        {
            get
            {
                return this.linksField;
            }
            set
            {
                this.linksField = value;
            }
        }

        /// <remarks/>
        [XmlArrayItemAttribute("EventReceiver", IsNullable = false)]
        public SPEventReceiverDefinition[] EventReceivers
        {
            get
            {
                return this.eventReceiversField;
            }
            set
            {
                this.eventReceiversField = value;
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
        public int ListItemIntId
        {
            get
            {
                return this.listItemIntIdField;
            }
            set
            {
                this.listItemIntIdField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ListItemIntIdSpecified
        {
            get
            {
                return this.listItemIntIdFieldSpecified;
            }
            set
            {
                this.listItemIntIdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool InDocumentLibrary
        {
            get
            {
                return this.inDocumentLibraryField;
            }
            set
            {
                this.inDocumentLibraryField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool InDocumentLibrarySpecified
        {
            get
            {
                return this.inDocumentLibraryFieldSpecified;
            }
            set
            {
                this.inDocumentLibraryFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ParentWebId
        {
            get
            {
                return this.parentWebIdField;
            }
            set
            {
                this.parentWebIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ParentWebUrl
        {
            get
            {
                return this.parentWebUrlField;
            }
            set
            {
                this.parentWebUrlField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ParentId
        {
            get
            {
                return this.parentIdField;
            }
            set
            {
                this.parentIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ListId
        {
            get
            {
                return this.listIdField;
            }
            set
            {
                this.listIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string FileValue
        {
            get
            {
                return this.fileValueField;
            }
            set
            {
                this.fileValueField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string CheckinComment
        {
            get
            {
                return this.checkinCommentField;
            }
            set
            {
                this.checkinCommentField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute("1.0")]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Author
        {
            get
            {
                return this.authorField;
            }
            set
            {
                this.authorField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ModifiedBy
        {
            get
            {
                return this.modifiedByField;
            }
            set
            {
                this.modifiedByField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public System.DateTime TimeCreated
        {
            get
            {
                return this.timeCreatedField;
            }
            set
            {
                this.timeCreatedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool TimeCreatedSpecified
        {
            get
            {
                return this.timeCreatedFieldSpecified;
            }
            set
            {
                this.timeCreatedFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public System.DateTime TimeLastModified
        {
            get
            {
                return this.timeLastModifiedField;
            }
            set
            {
                this.timeLastModifiedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool TimeLastModifiedSpecified
        {
            get
            {
                return this.timeLastModifiedFieldSpecified;
            }
            set
            {
                this.timeLastModifiedFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string FailureMessage
        {
            get
            {
                return this.failureMessageField;
            }
            set
            {
                this.failureMessageField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool IsGhosted
        {
            get
            {
                return this.isGhostedField;
            }
            set
            {
                this.isGhostedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool IsGhostedSpecified
        {
            get
            {
                return this.isGhostedFieldSpecified;
            }
            set
            {
                this.isGhostedFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string SetupPath
        {
            get
            {
                return this.setupPathField;
            }
            set
            {
                this.setupPathField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string SetupPathUser
        {
            get
            {
                return this.setupPathUserField;
            }
            set
            {
                this.setupPathUserField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        [DefaultValueAttribute(typeof(sbyte), "15")]
        public sbyte SetupPathVersion
        {
            get
            {
                return this.setupPathVersionField;
            }
            set
            {
                this.setupPathVersionField = value;
            }
        }

        /// <remarks/>
        [XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr
        {
            get
            {
                return this.anyAttrField;
            }
            set
            {
                this.anyAttrField = value;
            }
        }
    }
}
