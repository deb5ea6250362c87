/*
 * Defines data classes that XmlSerializer maps to and from XML in the
 * urn:deployment-manifest-schema namespace. The classes cover content types, views and their field
 * links, field templates and fields, plus a small element that pairs a message with text. Every
 * property only reads or writes one private field, and the XML shape comes entirely from the
 * serialization attributes on each member. The classes nest through their properties: a view
 * collection holds views, a view's ViewFields item holds a field link collection, and a field
 * template holds one field. Value-type attributes are paired with an ignored Specified flag that
 * decides whether they are written, and the AnyAttr and Any arrays keep unmatched XML so it
 * survives a read and write round trip.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest {
    /// <summary>
    /// Holds one content type as an element whose settings are all attributes. Only Any takes child
    /// elements, so every child element of a content type, whatever its name, lands in Any on read
    /// and is written back from it. Serializable lets runtime serialization store the object's
    /// fields. DebuggerStepThrough makes the debugger step over the accessors. DesignerCategory
    /// code makes design tools open the class as code.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPContentType {
        
        /// <summary>
        /// Filled by the serializer with each child element that no named member claims. This class
        /// declares no named element members, so that is every child element. A null array writes
        /// no child elements.
        /// </summary>
        private System.Xml.XmlElement[] anyField;
        
        /// <summary>
        /// Read and written as the ID attribute. XML names are case-sensitive, so this does not
        /// match the Id attribute that DeploymentFieldTemplate uses.
        /// </summary>
        private string idField;
        
        /// <summary>
        /// Name and the ParentWebId, ListId, Description and Group strings below are plain
        /// attributes that need no Specified flag. A null value leaves the attribute out, an empty
        /// string writes it with an empty value, and an absent attribute leaves the field null
        /// after reading.
        /// </summary>
        private string nameField;
        
        /// <summary>
        /// Kept as free text, unlike SPView.Scope, which is an SPViewScope. Any scope string is
        /// accepted on read and written back unchanged.
        /// </summary>
        private string scopeField;
        
        /// <summary>
        /// A short, so the attribute text must parse as an integer from -32768 to 32767. Text that
        /// is not numeric or falls outside that range makes deserialization fail. The value reaches
        /// the output only when NextChildByteSpecified is true.
        /// </summary>
        private short nextChildByteField;
        
        /// <summary>
        /// The serializer checks this flag before writing NextChildByte and sets it to true when
        /// the attribute is present on read. Example: with NextChildByte 5 and this flag false,
        /// nothing is written; with the flag true, NextChildByte="5" appears. The flag defaults to
        /// false, so a caller who sets only NextChildByte loses the value on output.
        /// </summary>
        private bool nextChildByteFieldSpecified;
        
        private string parentWebIdField;
        
        private string listIdField;
        
        private string descriptionField;
        
        /// <summary>
        /// Typed TRUEFALSE, so the attribute text is converted through that type rather than kept
        /// as written. SPView.Hidden is a bool and SPField.Hidden is a string, so a value copied
        /// between these classes has to be converted.
        /// </summary>
        private TRUEFALSE hiddenField;
        
        /// <summary>
        /// Pairs with Hidden the same way NextChildByteSpecified pairs with NextChildByte.
        /// ReadOnlySpecified does the same for ReadOnly, and PushDownChangesSpecified does the same
        /// for PushDownChanges.
        /// </summary>
        private bool hiddenFieldSpecified;
        
        private TRUEFALSE readOnlyField;
        
        private bool readOnlyFieldSpecified;
        
        private string groupField;
        
        /// <summary>
        /// A plain bool. On read the serializer accepts the schema boolean forms true, false, 1 and
        /// 0; on write it emits true or false. A source attribute written as 1 therefore comes back
        /// as true.
        /// </summary>
        private bool pushDownChangesField;
        
        private bool pushDownChangesFieldSpecified;
        
        /// <summary>
        /// Held as a string, so any text passes through unparsed and no Specified flag is needed;
        /// null alone decides that the attribute is left out.
        /// </summary>
        private string requireClientRenderingOnNewField;
        
        /// <summary>
        /// Collects every attribute on the element that none of the named properties claim, and
        /// writes them back on output. Unknown attributes are therefore kept rather than dropped
        /// when a manifest is read and saved again.
        /// </summary>
        private System.Xml.XmlAttribute[] anyAttrField;
        
        [global::System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public short NextChildByte {
            get {
                return this.nextChildByteField;
            }
            set {
                this.nextChildByteField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore keeps the flag itself out of the XML. The serializer links it to NextChildByte
        /// by the name pattern of the member name plus Specified, so renaming either member breaks
        /// the pairing.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NextChildByteSpecified {
            get {
                return this.nextChildByteFieldSpecified;
            }
            set {
                this.nextChildByteFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentWebId {
            get {
                return this.parentWebIdField;
            }
            set {
                this.parentWebIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ListId {
            get {
                return this.listIdField;
            }
            set {
                this.listIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public TRUEFALSE Hidden {
            get {
                return this.hiddenField;
            }
            set {
                this.hiddenField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenSpecified {
            get {
                return this.hiddenFieldSpecified;
            }
            set {
                this.hiddenFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public TRUEFALSE ReadOnly {
            get {
                return this.readOnlyField;
            }
            set {
                this.readOnlyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadOnlySpecified {
            get {
                return this.readOnlyFieldSpecified;
            }
            set {
                this.readOnlyFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PushDownChanges {
            get {
                return this.pushDownChangesField;
            }
            set {
                this.pushDownChangesField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PushDownChangesSpecified {
            get {
                return this.pushDownChangesFieldSpecified;
            }
            set {
                this.pushDownChangesFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequireClientRenderingOnNew {
            get {
                return this.requireClientRenderingOnNewField;
            }
            set {
                this.requireClientRenderingOnNewField = value;
            }
        }
        
        /// <summary>
        /// Attributes stored here are written next to the named ones. If one of them has the same
        /// name as a named property, the element can end up with a duplicate attribute.
        /// </summary>
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
    /// <summary>
    /// Maps an element whose text content is Value and whose optional Message attribute sits on the
    /// same element. For example, an element with Message="Too long" and text abc reads back as
    /// Message "Too long" and Value "abc".
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class ValidationDefinition {
        
        /// <summary>
        /// Read and written as the Message attribute; null leaves it out.
        /// </summary>
        private string messageField;
        
        private string valueField;
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
            }
        }
        
        /// <summary>
        /// XmlText binds the element's character content rather than an attribute or child element.
        /// A null Value writes the element with no text, and on read any surrounding whitespace in
        /// the text is kept as part of the value.
        /// </summary>
        [global::System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    /// <summary>
    /// The TypeName in XmlType makes the schema type name SPViewCollection, so the XML matches that
    /// name even though the class is SPViewCollection1. The only content is a run of View elements.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(TypeName="SPViewCollection", Namespace="urn:deployment-manifest-schema")]
    public class SPViewCollection1 {
        
        /// <summary>
        /// Views in document order. The array index is the only ordering, so reordering the array
        /// reorders the output.
        /// </summary>
        private SPView[] viewField;
        
        /// <summary>
        /// XmlElement on an array writes each view as its own View element directly inside the
        /// collection, with no wrapper element. For example, two views produce two sibling View
        /// elements, and a null array writes none.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("View")]
        public SPView[] View {
            get {
                return this.viewField;
            }
            set {
                this.viewField = value;
            }
        }
    }
    /// <summary>
    /// Holds one view. Its settings are attributes, and its child elements arrive in Items as one
    /// mixed list whose element names are tracked in ItemsElementName. Any child element whose name
    /// is not listed on Items falls into Any.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPView {
        
        /// <summary>
        /// Holds the view's recognised child elements in the order they were read, each as an
        /// object. The element name for each entry is recorded at the same index of
        /// itemsElementNameField, so the two arrays must stay the same length and in step.
        /// </summary>
        private object[] itemsField;
        
        /// <summary>
        /// Parallel to itemsField: entry i names the element that item i was read from or is to be
        /// written as. Adding, removing or reordering an item without the same change here makes
        /// the name and the content disagree. If this array is missing or shorter than Items, the
        /// serializer cannot name an item and writing fails.
        /// </summary>
        private ItemsChoiceType1[] itemsElementNameField;
        
        private string nameField;
        
        /// <summary>
        /// Written only when DefaultViewSpecified is true. The same Specified pairing governs
        /// Hidden, Threaded, FPModified, ReadOnly, Scope, RecurrenceRowset, Personal, OrderedView
        /// and TabularView below, so setting one of these values alone does not put it in the
        /// output.
        /// </summary>
        private bool defaultViewField;
        
        private bool defaultViewFieldSpecified;
        
        /// <summary>
        /// Type and the other string attributes of a view, such as ModerationType, DisplayName, Url
        /// and the web part ones, follow the string rule: null omits the attribute, and an absent
        /// attribute reads as null.
        /// </summary>
        private string typeField;
        
        /// <summary>
        /// A bool here, whereas SPContentType.Hidden is a TRUEFALSE. On read, Hidden accepts true,
        /// false, 1 or 0 and writes back true or false.
        /// </summary>
        private bool hiddenField;
        
        private bool hiddenFieldSpecified;
        
        private bool threadedField;
        
        private bool threadedFieldSpecified;
        
        private bool fPModifiedField;
        
        private bool fPModifiedFieldSpecified;
        
        private bool readOnlyField;
        
        private bool readOnlyFieldSpecified;
        
        /// <summary>
        /// An SPViewScope value, written as that type's XML name. On read, text that does not map
        /// to that type makes deserialization fail. The Scope strings on SPContentType and
        /// DeploymentFieldTemplate instead accept any text.
        /// </summary>
        private SPViewScope scopeField;
        
        private bool scopeFieldSpecified;
        
        private bool recurrenceRowsetField;
        
        private bool recurrenceRowsetFieldSpecified;
        
        private string moderationTypeField;
        
        private bool personalField;
        
        private bool personalFieldSpecified;
        
        private bool orderedViewField;
        
        private bool orderedViewFieldSpecified;
        
        private string displayNameField;
        
        /// <summary>
        /// The attribute name is ContentTypeID, taken from the property rather than the field.
        /// XmlAttribute with no explicit name uses the property name, so renaming the property
        /// changes the XML.
        /// </summary>
        private string contentTypeIdField;
        
        private string urlField;
        
        private string baseViewIDField;
        
        private string webPartTypeIdField;
        
        private string webPartZoneIDField;
        
        private string webPartIdPropertyField;
        
        private bool tabularViewField;
        
        private bool tabularViewFieldSpecified;
        
        /// <summary>
        /// Keeps attributes of the View element that no named property claims, so extra view
        /// settings survive a round trip.
        /// </summary>
        private System.Xml.XmlAttribute[] anyAttrField;
        
        /// <summary>
        /// Receives child elements whose names are not among those listed on Items, so unrecognised
        /// view content is kept as XmlElement objects instead of being lost.
        /// </summary>
        private System.Xml.XmlElement[] anyField;
        
        /// <summary>
        /// Each XmlElement line maps one child element name into Items. All names except ViewFields
        /// map to object, so their content is kept as raw XML nodes, while ViewFields is read into
        /// an SPFieldLinkCollection. A child named View is also held as raw nodes, not as a nested
        /// SPView. Many names share the type object, so the type alone cannot choose the element
        /// name on write; XmlChoiceIdentifier therefore takes the name from ItemsElementName at the
        /// same index.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("Aggregations", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("CalendarSettings", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("CalendarViewStyles", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Formats", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("GroupByFooter", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("GroupByHeader", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("InlineEdit", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("List", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ListFormBody", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("MetaData", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Method", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Mobile", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("MobileItemLimit", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("OpenApplicationExtension", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("PagedClientCallbackRowset", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("PagedRecurrenceRowset", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("PagedRowset", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ParameterBindings", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Query", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("RowLimit", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("RowLimitExceeded", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Script", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Toolbar", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("View", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewBidiHeader", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewBody", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewData", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewEmpty", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewFields", typeof(SPFieldLinkCollection))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewFooter", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewHeader", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("ViewStyle", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("WebParts", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("Xsl", typeof(object))]
        [global::System.Xml.Serialization.XmlElementAttribute("XslLink", typeof(object))]
        [global::System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        /// <summary>
        /// XmlIgnore takes precedence over the XmlElement beside it, so these names are never
        /// written as elements of their own; they only steer how each Items entry is named. For
        /// example, Items holding a field link collection and a query node, with names for
        /// ViewFields and Query at the same indexes, writes a ViewFields element followed by a
        /// Query element.
        /// </summary>
        [global::System.Xml.Serialization.XmlElementAttribute("ItemsElementName")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType1[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool DefaultView {
            get {
                return this.defaultViewField;
            }
            set {
                this.defaultViewField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultViewSpecified {
            get {
                return this.defaultViewFieldSpecified;
            }
            set {
                this.defaultViewFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Hidden {
            get {
                return this.hiddenField;
            }
            set {
                this.hiddenField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenSpecified {
            get {
                return this.hiddenFieldSpecified;
            }
            set {
                this.hiddenFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Threaded {
            get {
                return this.threadedField;
            }
            set {
                this.threadedField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ThreadedSpecified {
            get {
                return this.threadedFieldSpecified;
            }
            set {
                this.threadedFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool FPModified {
            get {
                return this.fPModifiedField;
            }
            set {
                this.fPModifiedField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FPModifiedSpecified {
            get {
                return this.fPModifiedFieldSpecified;
            }
            set {
                this.fPModifiedFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReadOnly {
            get {
                return this.readOnlyField;
            }
            set {
                this.readOnlyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadOnlySpecified {
            get {
                return this.readOnlyFieldSpecified;
            }
            set {
                this.readOnlyFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public SPViewScope Scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScopeSpecified {
            get {
                return this.scopeFieldSpecified;
            }
            set {
                this.scopeFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool RecurrenceRowset {
            get {
                return this.recurrenceRowsetField;
            }
            set {
                this.recurrenceRowsetField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RecurrenceRowsetSpecified {
            get {
                return this.recurrenceRowsetFieldSpecified;
            }
            set {
                this.recurrenceRowsetFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ModerationType {
            get {
                return this.moderationTypeField;
            }
            set {
                this.moderationTypeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Personal {
            get {
                return this.personalField;
            }
            set {
                this.personalField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PersonalSpecified {
            get {
                return this.personalFieldSpecified;
            }
            set {
                this.personalFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool OrderedView {
            get {
                return this.orderedViewField;
            }
            set {
                this.orderedViewField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrderedViewSpecified {
            get {
                return this.orderedViewFieldSpecified;
            }
            set {
                this.orderedViewFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ContentTypeID {
            get {
                return this.contentTypeIdField;
            }
            set {
                this.contentTypeIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string BaseViewID {
            get {
                return this.baseViewIDField;
            }
            set {
                this.baseViewIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebPartTypeId {
            get {
                return this.webPartTypeIdField;
            }
            set {
                this.webPartTypeIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebPartZoneID {
            get {
                return this.webPartZoneIDField;
            }
            set {
                this.webPartZoneIDField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string WebPartIdProperty {
            get {
                return this.webPartIdPropertyField;
            }
            set {
                this.webPartIdPropertyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool TabularView {
            get {
                return this.tabularViewField;
            }
            set {
                this.tabularViewField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TabularViewSpecified {
            get {
                return this.tabularViewFieldSpecified;
            }
            set {
                this.tabularViewFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
    }
    /// <summary>
    /// Serves as the typed content of a view's ViewFields element: a run of FieldRef children, each
    /// read into an SPFieldLink.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPFieldLinkCollection {
        
        /// <summary>
        /// Each entry becomes one FieldRef element directly inside the collection, with no wrapper
        /// element. The array order is the element order, so links a and b are written as the
        /// FieldRef for a followed by the FieldRef for b.
        /// </summary>
        private SPFieldLink[] fieldRefField;
        
        [global::System.Xml.Serialization.XmlElementAttribute("FieldRef")]
        public SPFieldLink[] FieldRef {
            get {
                return this.fieldRefField;
            }
            set {
                this.fieldRefField = value;
            }
        }
    }
    /// <summary>
    /// Describes one FieldRef entry entirely through attributes and has no child element members.
    /// Attributes outside the named set go to AnyAttr.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPFieldLink {
        
        /// <summary>
        /// Name and ID are separate attributes stored independently; nothing here keeps them
        /// consistent with each other or with the SPField they refer to.
        /// </summary>
        private string nameField;
        
        private string idField;
        
        private string customizationField;
        
        private string defaultField;
        
        private string colNameField;
        
        private string colName2Field;
        
        /// <summary>
        /// An int attribute written only when RowOrdinalSpecified is true, which lets 0 be written
        /// on purpose. RowOrdinal 0 with the flag false writes nothing; with the flag true it
        /// writes RowOrdinal="0". Non-numeric text or text outside the int range fails on read.
        /// RowOrdinal2 follows the same rule with RowOrdinal2Specified.
        /// </summary>
        private int rowOrdinalField;
        
        private bool rowOrdinalFieldSpecified;
        
        private int rowOrdinal2Field;
        
        private bool rowOrdinal2FieldSpecified;
        
        /// <summary>
        /// TRUEFALSE, as on SPContentType. HiddenSpecified controls whether Hidden is written, and
        /// RequiredSpecified does the same for Required.
        /// </summary>
        private TRUEFALSE hiddenField;
        
        private bool hiddenFieldSpecified;
        
        private TRUEFALSE requiredField;
        
        private bool requiredFieldSpecified;
        
        /// <summary>
        /// Explicit, ShowInNewForm and ShowInEditForm are plain strings. Their text is stored and
        /// written back exactly as read, with no boolean parsing, so any comparison has to be done
        /// on the text.
        /// </summary>
        private string explicitField;
        
        private string showInNewFormField;
        
        private string showInEditFormField;
        
        private string displayNameField;
        
        private string nodeField;
        
        /// <summary>
        /// Holds attributes that the named properties do not match. The class has no Any element
        /// member, so child elements inside a FieldRef are not kept by this object.
        /// </summary>
        private System.Xml.XmlAttribute[] anyAttrField;
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Customization {
            get {
                return this.customizationField;
            }
            set {
                this.customizationField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Default {
            get {
                return this.defaultField;
            }
            set {
                this.defaultField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColName {
            get {
                return this.colNameField;
            }
            set {
                this.colNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColName2 {
            get {
                return this.colName2Field;
            }
            set {
                this.colName2Field = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int RowOrdinal {
            get {
                return this.rowOrdinalField;
            }
            set {
                this.rowOrdinalField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowOrdinalSpecified {
            get {
                return this.rowOrdinalFieldSpecified;
            }
            set {
                this.rowOrdinalFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int RowOrdinal2 {
            get {
                return this.rowOrdinal2Field;
            }
            set {
                this.rowOrdinal2Field = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowOrdinal2Specified {
            get {
                return this.rowOrdinal2FieldSpecified;
            }
            set {
                this.rowOrdinal2FieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public TRUEFALSE Hidden {
            get {
                return this.hiddenField;
            }
            set {
                this.hiddenField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HiddenSpecified {
            get {
                return this.hiddenFieldSpecified;
            }
            set {
                this.hiddenFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public TRUEFALSE Required {
            get {
                return this.requiredField;
            }
            set {
                this.requiredField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RequiredSpecified {
            get {
                return this.requiredFieldSpecified;
            }
            set {
                this.requiredFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Explicit {
            get {
                return this.explicitField;
            }
            set {
                this.explicitField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ShowInNewForm {
            get {
                return this.showInNewFormField;
            }
            set {
                this.showInNewFormField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ShowInEditForm {
            get {
                return this.showInEditFormField;
            }
            set {
                this.showInEditFormField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Node {
            get {
                return this.nodeField;
            }
            set {
                this.nodeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
    /// <summary>
    /// Pairs attributes that describe a field template with one nested Field element that carries
    /// the full field definition as an SPField.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class DeploymentFieldTemplate {
        
        /// <summary>
        /// The property has no XmlElement attribute, so the serializer uses the property name and
        /// reads or writes a child element named Field. A null value writes no Field element.
        /// </summary>
        private SPField fieldField;
        
        /// <summary>
        /// Written as Id, which differs in case from the ID attribute on SPContentType, SPFieldLink
        /// and SPField. XML names are case-sensitive, so the two are not interchangeable when
        /// moving values between these classes.
        /// </summary>
        private string idField;
        
        private string parentWebIdField;
        
        /// <summary>
        /// Free text like SPContentType.Scope, not parsed as SPViewScope.
        /// </summary>
        private string scopeField;
        
        private string nameField;
        
        private string groupField;
        
        private string descriptionField;
        
        /// <summary>
        /// Written only when PushChangesToListSpecified is true. On read it accepts true, false, 1
        /// or 0, as the other bool attributes do.
        /// </summary>
        private bool pushChangesToListField;
        
        private bool pushChangesToListFieldSpecified;
        
        public SPField Field {
            get {
                return this.fieldField;
            }
            set {
                this.fieldField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentWebId {
            get {
                return this.parentWebIdField;
            }
            set {
                this.parentWebIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Scope {
            get {
                return this.scopeField;
            }
            set {
                this.scopeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Group {
            get {
                return this.groupField;
            }
            set {
                this.groupField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PushChangesToList {
            get {
                return this.pushChangesToListField;
            }
            set {
                this.pushChangesToListField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PushChangesToListSpecified {
            get {
                return this.pushChangesToListFieldSpecified;
            }
            set {
                this.pushChangesToListFieldSpecified = value;
            }
        }
    }
    /// <summary>
    /// Holds one field definition. Nearly all settings are string attributes kept as raw text, the
    /// two ordinals are ints with Specified flags, and unmatched attributes and child elements are
    /// kept in AnyAttr and Any.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-manifest-schema")]
    public class SPField {
        
        /// <summary>
        /// Collects every child element, since no other member of this class maps an element.
        /// Nested markup inside a field is therefore held as XmlElement objects and written back
        /// from them.
        /// </summary>
        private System.Xml.XmlElement[] anyField;
        
        /// <summary>
        /// ID and FieldId are distinct attributes stored independently, and nothing in this class
        /// keeps them equal.
        /// </summary>
        private string idField;
        
        private string fieldIdField;
        
        private string nameField;
        
        /// <summary>
        /// Value and Value2 are attributes, not element text, unlike ValidationDefinition.Value,
        /// which maps to the element's text content.
        /// </summary>
        private string valueField;
        
        private string value2Field;
        
        private string displayNameField;
        
        /// <summary>
        /// Same int and Specified rule as SPFieldLink.RowOrdinal. If RowOrdinalSpecified is left
        /// false, the ordinal is left out of the output without any error, and the same holds for
        /// RowOrdinal2.
        /// </summary>
        private int rowOrdinalField;
        
        private bool rowOrdinalFieldSpecified;
        
        private int rowOrdinal2Field;
        
        private bool rowOrdinal2FieldSpecified;
        
        /// <summary>
        /// Type is free text, so a misspelt type name is accepted on read and written back as it
        /// is.
        /// </summary>
        private string typeField;
        
        private string colNameField;
        
        private string colName2Field;
        
        private string titleField;
        
        private string descriptionField;
        
        private string defaultValueField;
        
        private string defaultFormulaField;
        
        private string fromBaseTypeField;
        
        /// <summary>
        /// Sealed through FillInChoice, including Required, ReadOnly and Hidden, are strings rather
        /// than bool or TRUEFALSE. Their text passes through without parsing and any value is
        /// accepted, so code that tests them must compare the text itself.
        /// </summary>
        private string sealedField;
        
        private string canToggleHiddenField;
        
        private string displaySizeField;
        
        private string requiredField;
        
        private string readOnlyField;
        
        private string hiddenField;
        
        private string directionField;
        
        private string iMEModeField;
        
        private string sortableBySchemaField;
        
        private string sortableField;
        
        private string filterableBySchemaField;
        
        private string filterableField;
        
        private string filterableNoRecurrenceBySchemaField;
        
        private string filterableNoRecurrenceField;
        
        private string reorderableField;
        
        private string formatField;
        
        private string fillInChoiceField;
        
        /// <summary>
        /// Carried as an attribute value, so any XML text stored here is escaped inside the
        /// attribute on write. For example, a less-than sign is written as &amp;lt; and turned back
        /// into a plain character on read.
        /// </summary>
        private string schemaXmlField;
        
        /// <summary>
        /// Keeps attributes that none of the named properties match, so extra field settings are
        /// written back on output.
        /// </summary>
        private System.Xml.XmlAttribute[] anyAttrField;
        
        [global::System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FieldId {
            get {
                return this.fieldIdField;
            }
            set {
                this.fieldIdField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value2 {
            get {
                return this.value2Field;
            }
            set {
                this.value2Field = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int RowOrdinal {
            get {
                return this.rowOrdinalField;
            }
            set {
                this.rowOrdinalField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowOrdinalSpecified {
            get {
                return this.rowOrdinalFieldSpecified;
            }
            set {
                this.rowOrdinalFieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public int RowOrdinal2 {
            get {
                return this.rowOrdinal2Field;
            }
            set {
                this.rowOrdinal2Field = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowOrdinal2Specified {
            get {
                return this.rowOrdinal2FieldSpecified;
            }
            set {
                this.rowOrdinal2FieldSpecified = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColName {
            get {
                return this.colNameField;
            }
            set {
                this.colNameField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ColName2 {
            get {
                return this.colName2Field;
            }
            set {
                this.colName2Field = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultFormula {
            get {
                return this.defaultFormulaField;
            }
            set {
                this.defaultFormulaField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FromBaseType {
            get {
                return this.fromBaseTypeField;
            }
            set {
                this.fromBaseTypeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sealed {
            get {
                return this.sealedField;
            }
            set {
                this.sealedField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string CanToggleHidden {
            get {
                return this.canToggleHiddenField;
            }
            set {
                this.canToggleHiddenField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplaySize {
            get {
                return this.displaySizeField;
            }
            set {
                this.displaySizeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Required {
            get {
                return this.requiredField;
            }
            set {
                this.requiredField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReadOnly {
            get {
                return this.readOnlyField;
            }
            set {
                this.readOnlyField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Hidden {
            get {
                return this.hiddenField;
            }
            set {
                this.hiddenField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Direction {
            get {
                return this.directionField;
            }
            set {
                this.directionField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string IMEMode {
            get {
                return this.iMEModeField;
            }
            set {
                this.iMEModeField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string SortableBySchema {
            get {
                return this.sortableBySchemaField;
            }
            set {
                this.sortableBySchemaField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sortable {
            get {
                return this.sortableField;
            }
            set {
                this.sortableField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FilterableBySchema {
            get {
                return this.filterableBySchemaField;
            }
            set {
                this.filterableBySchemaField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Filterable {
            get {
                return this.filterableField;
            }
            set {
                this.filterableField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FilterableNoRecurrenceBySchema {
            get {
                return this.filterableNoRecurrenceBySchemaField;
            }
            set {
                this.filterableNoRecurrenceBySchemaField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FilterableNoRecurrence {
            get {
                return this.filterableNoRecurrenceField;
            }
            set {
                this.filterableNoRecurrenceField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Reorderable {
            get {
                return this.reorderableField;
            }
            set {
                this.reorderableField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string Format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string FillInChoice {
            get {
                return this.fillInChoiceField;
            }
            set {
                this.fillInChoiceField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAttributeAttribute()]
        public string SchemaXml {
            get {
                return this.schemaXmlField;
            }
            set {
                this.schemaXmlField = value;
            }
        }
        
        [global::System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
            }
        }
    }
}
