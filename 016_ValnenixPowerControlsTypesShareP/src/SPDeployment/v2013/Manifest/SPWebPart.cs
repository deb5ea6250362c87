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
    public partial class SPWebPart
    {

        private object[] itemsField;

        private ItemsChoiceType[] itemsElementNameField;

        private string nameField;

        private string listIdField;

        private string listRootFolderUrlField;

        private string typeField;

        private int userIdField;

        private bool userIdFieldSpecified;

        private string displayNameField;

        private string webPartTypeIdField;

        private string assemblyField;

        private string classField;

        private string solutionIdField;

        private string versionField;

        private string baseViewIDField;

        private string webPartZoneIDField;

        private string isIncludedField;

        private string webPartOrderField;

        private string frameStateField;

        private string sourceField;

        private string allUsersPropertiesField;

        private string perUserPropertiesField;

        private string webPartIdPropertyField;

        private string contentTypeIdField;

        private string levelField;

        private string flagsField;

        private string scopeField;

        private bool hiddenField;

        private bool hiddenFieldSpecified;

        private bool threadedField;

        private bool threadedFieldSpecified;

        private bool readOnlyField;

        private bool readOnlyFieldSpecified;

        private bool recurrenceRowsetField;

        private bool recurrenceRowsetFieldSpecified;

        private bool fPModifiedField;

        private bool fPModifiedFieldSpecified;

        private string moderationTypeField;

        private bool personalField;

        private bool personalFieldSpecified;

        private bool orderedViewField;

        private bool orderedViewFieldSpecified;

        private System.Xml.XmlElement[] anyField;

        /// <remarks/>
        [XmlChoiceIdentifierAttribute("ItemsElementName")]
        [XmlElementAttribute("Aggregations", typeof(object))]
        [XmlElementAttribute("CalendarSettings", typeof(object))]
        [XmlElementAttribute("CalendarViewStyles", typeof(object))]
        [XmlElementAttribute("Formats", typeof(object))]
        [XmlElementAttribute("GroupByFooter", typeof(object))]
        [XmlElementAttribute("GroupByHeader", typeof(object))]
        [XmlElementAttribute("InlineEdit", typeof(object))]
        [XmlElementAttribute("JS", typeof(object))]
        [XmlElementAttribute("JSLink", typeof(object))]
        [XmlElementAttribute("Joins", typeof(object))]
        [XmlElementAttribute("List", typeof(object))]
        [XmlElementAttribute("ListFormBody", typeof(object))]
        [XmlElementAttribute("MetaData", typeof(object))]
        [XmlElementAttribute("Method", typeof(object))]
        [XmlElementAttribute("Mobile", typeof(object))]
        [XmlElementAttribute("MobileItemLimit", typeof(object))]
        [XmlElementAttribute("OpenApplicationExtension", typeof(object))]
        [XmlElementAttribute("PagedClientCallbackRowset", typeof(object))]
        [XmlElementAttribute("PagedRecurrenceRowset", typeof(object))]
        [XmlElementAttribute("PagedRowset", typeof(object))]
        [XmlElementAttribute("ParameterBindings", typeof(object))]
        [XmlElementAttribute("ProjectedFields", typeof(object))]
        [XmlElementAttribute("Query", typeof(object))]
        [XmlElementAttribute("RowLimit", typeof(object))]
        [XmlElementAttribute("RowLimitExceeded", typeof(object))]
        [XmlElementAttribute("Script", typeof(object))]
        [XmlElementAttribute("Toolbar", typeof(object))]
        [XmlElementAttribute("View", typeof(object))]
        [XmlElementAttribute("ViewBidiHeader", typeof(object))]
        [XmlElementAttribute("ViewBody", typeof(object))]
        [XmlElementAttribute("ViewData", typeof(object))]
        [XmlElementAttribute("ViewEmpty", typeof(object))]
        [XmlElementAttribute("ViewFields", typeof(SPFieldLinkCollection))]
        [XmlElementAttribute("ViewFooter", typeof(object))]
        [XmlElementAttribute("ViewHeader", typeof(object))]
        [XmlElementAttribute("ViewStyle", typeof(object))]
        [XmlElementAttribute("WebParts", typeof(object))]
        [XmlElementAttribute("Xsl", typeof(object))]
        [XmlElementAttribute("XslLink", typeof(object))]
        public object[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }

        /// <remarks/>
        [XmlElementAttribute("ItemsElementName")]
        [XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName
        {
            get
            {
                return this.itemsElementNameField;
            }
            set
            {
                this.itemsElementNameField = value;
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
        public string ListRootFolderUrl
        {
            get
            {
                return this.listRootFolderUrlField;
            }
            set
            {
                this.listRootFolderUrlField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Type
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
        public int UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                this.userIdField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool UserIdSpecified
        {
            get
            {
                return this.userIdFieldSpecified;
            }
            set
            {
                this.userIdFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string DisplayName
        {
            get
            {
                return this.displayNameField;
            }
            set
            {
                this.displayNameField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebPartTypeId
        {
            get
            {
                return this.webPartTypeIdField;
            }
            set
            {
                this.webPartTypeIdField = value;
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
        public string BaseViewID
        {
            get
            {
                return this.baseViewIDField;
            }
            set
            {
                this.baseViewIDField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebPartZoneID
        {
            get
            {
                return this.webPartZoneIDField;
            }
            set
            {
                this.webPartZoneIDField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string IsIncluded
        {
            get
            {
                return this.isIncludedField;
            }
            set
            {
                this.isIncludedField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebPartOrder
        {
            get
            {
                return this.webPartOrderField;
            }
            set
            {
                this.webPartOrderField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string FrameState
        {
            get
            {
                return this.frameStateField;
            }
            set
            {
                this.frameStateField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string AllUsersProperties
        {
            get
            {
                return this.allUsersPropertiesField;
            }
            set
            {
                this.allUsersPropertiesField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string PerUserProperties
        {
            get
            {
                return this.perUserPropertiesField;
            }
            set
            {
                this.perUserPropertiesField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string WebPartIdProperty
        {
            get
            {
                return this.webPartIdPropertyField;
            }
            set
            {
                this.webPartIdPropertyField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ContentTypeId
        {
            get
            {
                return this.contentTypeIdField;
            }
            set
            {
                this.contentTypeIdField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Level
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
        [XmlAttributeAttribute()]
        public string Flags
        {
            get
            {
                return this.flagsField;
            }
            set
            {
                this.flagsField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string Scope
        {
            get
            {
                return this.scopeField;
            }
            set
            {
                this.scopeField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Hidden
        {
            get
            {
                return this.hiddenField;
            }
            set
            {
                this.hiddenField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool HiddenSpecified
        {
            get
            {
                return this.hiddenFieldSpecified;
            }
            set
            {
                this.hiddenFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Threaded
        {
            get
            {
                return this.threadedField;
            }
            set
            {
                this.threadedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ThreadedSpecified
        {
            get
            {
                return this.threadedFieldSpecified;
            }
            set
            {
                this.threadedFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool ReadOnly
        {
            get
            {
                return this.readOnlyField;
            }
            set
            {
                this.readOnlyField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool ReadOnlySpecified
        {
            get
            {
                return this.readOnlyFieldSpecified;
            }
            set
            {
                this.readOnlyFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool RecurrenceRowset
        {
            get
            {
                return this.recurrenceRowsetField;
            }
            set
            {
                this.recurrenceRowsetField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool RecurrenceRowsetSpecified
        {
            get
            {
                return this.recurrenceRowsetFieldSpecified;
            }
            set
            {
                this.recurrenceRowsetFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool FPModified
        {
            get
            {
                return this.fPModifiedField;
            }
            set
            {
                this.fPModifiedField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool FPModifiedSpecified
        {
            get
            {
                return this.fPModifiedFieldSpecified;
            }
            set
            {
                this.fPModifiedFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string ModerationType
        {
            get
            {
                return this.moderationTypeField;
            }
            set
            {
                this.moderationTypeField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool Personal
        {
            get
            {
                return this.personalField;
            }
            set
            {
                this.personalField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool PersonalSpecified
        {
            get
            {
                return this.personalFieldSpecified;
            }
            set
            {
                this.personalFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public bool OrderedView
        {
            get
            {
                return this.orderedViewField;
            }
            set
            {
                this.orderedViewField = value;
            }
        }

        /// <remarks/>
        [XmlIgnoreAttribute()]
        public bool OrderedViewSpecified
        {
            get
            {
                return this.orderedViewFieldSpecified;
            }
            set
            {
                this.orderedViewFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any
        {
            get
            {
                return this.anyField;
            }
            set
            {
                this.anyField = value;
            }
        }
    }
}
