/*
 * Builds the manifest model for one exported list item or document. The constructor fills a single
 * SPListItem from raw column data and registers its first version; further versions, extra fields,
 * attachments, a content type definition and a thread index can be added later through the public
 * methods. Each version is kept twice, as a version SPListItem in itemVersions and as its field
 * list in itemVersionFields, both keyed by the same version string, and AddItemVersion fills both
 * together. Field lists come from ProcessFields, which reads a list's field schema XML and a map
 * from column name to value and drops fields that are not exported. Binary identifiers are written
 * as "0x"-prefixed upper-case hex strings.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016 {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Globalization;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
    
    
    /// <summary>
    /// Holds the per-item state shared by the methods below; the abstract base leaves the writing
    /// of the collected item, versions and attachments to code outside this class.
    /// </summary>
    internal abstract class ExportItemBase : ExportPackageBuilder, IExportItemBase, IExportPackageBuilder {
        
        /// <summary>
        /// Stored as the same list reference the constructor receives; no entries are added or
        /// removed here.
        /// </summary>
        protected System.Collections.Generic.List<TargetLinkInfo> targetLinks;
        
        /// <summary>
        /// The item as it appears in the manifest; its identity fields (Id, parent IDs, Name,
        /// DirName, IntId, ContentTypeId) are copied into each version item when that version is
        /// created.
        /// </summary>
        protected SPListItem listItem = new SPListItem();
        
        /// <summary>
        /// A newly generated GUID used as the manifest Id of the item and of all its version items,
        /// so it differs from the source docId passed to the constructor.
        /// </summary>
        protected System.Guid itemId = System.Guid.NewGuid();
        
        /// <summary>
        /// Version string to version item. A version string appears here only if AddItemVersion
        /// accepted it, and then it also has an entry in itemVersionFields.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, SPListItem> itemVersions = new System.Collections.Generic.Dictionary<string, SPListItem>();
        
        /// <summary>
        /// Version string to the fields exported for that version; AddField appends to these lists,
        /// either for one version or for every version at once.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<v2010.Manifest.SPField>> itemVersionFields = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<v2010.Manifest.SPField>>();
        
        protected string parentWebUrl = string.Empty;
        
        /// <summary>
        /// Filled only by SetContentTypeInfo when a matching content type definition is found;
        /// until then it keeps the defaults of a new SPContentType.
        /// </summary>
        protected v2010.Manifest.SPContentType contentType = new v2010.Manifest.SPContentType();
        
        /// <summary>
        /// Keyed by the file name of the temporary file created for each attachment, so each key is
        /// the name stored in that attachment's FileValue.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, SPAttachment> attachments = new System.Collections.Generic.Dictionary<string, SPAttachment>();
        
        internal ExportItemBase(Service.Types.TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl, System.Guid parentWebId, System.Guid parentListId, System.Guid parentFolderId, string dirName, string name, string webRelativePath, int intId, System.Guid docId, byte[] contentTypeId, string version, System.Xml.XmlNode parentListFieldsXml, System.Collections.Generic.Dictionary<string, string> fieldValueMap, System.Collections.Generic.List<TargetLinkInfo> targetLinks, System.Nullable<int> authorId, System.Nullable<int> modifiedById, System.DateTime timeCreated, System.DateTime timeLastModified, DeploymentObjectType objectType, ListItemDocType docType, ModerationStatusType moderationStatus, IManifestObjectCache cache) : 
                base(targetInformation, temporaryFolder, objectType, siteUrl, cache) {
            string methodName;
            methodName = "v2013.ExportItemBase.CTOR";
            Logger.MethodStart(methodName);
            try {
                // Only the URL of the parent web is kept as a field; the web, list and folder
                // GUIDs are stored on the item as strings.
                this.parentWebUrl = parentWebUrl;
                this.listItem.Id = this.itemId.ToString();
                this.listItem.ParentListId = parentListId.ToString();
                this.listItem.ParentFolderId = parentFolderId.ToString();
                this.listItem.ParentWebId = parentWebId.ToString();
                this.listItem.Name = name;
                this.listItem.DirName = dirName;
                this.listItem.IntId = intId;
                this.listItem.IntIdSpecified = true;
                // The file URL is the web-relative path joined with the item name, for example a
                // path "Lists/Tasks" and name "1_.000" are combined by CombineSharePointPaths.
                this.listItem.FileUrl = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, name);
                this.listItem.DocType = ListItemDocType.File;
                // An empty GUID means no document ID, and DocId is then left unset rather than
                // written as all zeros.
                if ((docId != System.Guid.Empty)) {
                    this.listItem.DocId = docId.ToString();
                }
                if ((contentTypeId != null)) {
                    string hexContentTypeId;
                    // BitConverter.ToString gives dash-separated upper-case pairs, e.g. bytes 01
                    // 01 00 gives "01-01-00", which becomes "0x010100" once the dashes are
                    // removed.
                    hexContentTypeId = System.BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}", hexContentTypeId.Replace("-", ""));
                }
                this.listItem.TimeCreated = timeCreated;
                this.listItem.TimeLastModified = timeLastModified;
                // The Specified flags must be true for the two timestamps to be written; the
                // chained assignment sets both at once.
                this.listItem.TimeCreatedSpecified = this.listItem.TimeLastModifiedSpecified = true;
                // Author and ModifiedBy stay unset when no user ID is known; otherwise the integer
                // ID is written as its decimal string.
                if ((authorId.HasValue == true)) {
                    this.listItem.Author = authorId.Value.ToString();
                }
                if ((modifiedById.HasValue == true)) {
                    this.listItem.ModifiedBy = modifiedById.Value.ToString();
                }
                this.listItem.Version = version;
                // DocType was set to File above, and this assignment leaves the docType argument
                // as the value the item keeps.
                this.listItem.DocType = docType;
                // The moderation status is mapped to its manifest form and always marked as
                // specified, so every item carries one.
                this.listItem.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                this.listItem.ModerationStatusSpecified = true;
                this.targetLinks = targetLinks;
                // Registers the constructor's version as the first entry of itemVersions and
                // itemVersionFields; if version is null or empty, AddItemVersion logs and returns,
                // and the item then has no version entries.
                this.AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Orders two items by their version strings, returning a negative, zero or positive value,
        /// so it can be passed as a Comparison to List.Sort. Any exception from the comparison is
        /// logged with both version strings and then rethrown unchanged.
        /// </summary>
        internal static int CompareItemVersion(SPListItem item1, SPListItem item2) {
            string methodName;
            methodName = "v2013.ExportItemBase.CompareItemVersion";
            Logger.MethodStart(methodName);
            try {
                return SharePointStaticFunctions.CompareVersionStrings(item1.Version, item2.Version);
            }
            catch (Exception e) {
                Logger.Fail(string.Format("{0} - Exception comparing SPListItem versions \'{1}\' and \'{2}\': {3}", methodName, item1.Version, item2.Version, e), false);
                throw;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Same ordering as CompareItemVersion, applied to the Version strings of two manifest
        /// files, with the same log-and-rethrow handling of failures.
        /// </summary>
        internal static int CompareFileVersion(v2013.Manifest.SPFile file1, v2013.Manifest.SPFile file2) {
            string methodName;
            methodName = "v2013.ExportItemBase.CompareFileVersion";
            Logger.MethodStart(methodName);
            try {
                return SharePointStaticFunctions.CompareVersionStrings(file1.Version, file2.Version);
            }
            catch (Exception e) {
                Logger.Fail(string.Format("{0} - Exception comparing SPFile versions \'{1}\' and \'{2}\': {3}", methodName, file1.Version, file2.Version, e), false);
                throw;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Produces a new SPField from an existing one. The extra XML elements and attributes are
        /// cloned node by node, so the copy does not share them with the source field; all other
        /// listed properties are copied by assignment.
        /// </summary>
        private static v2010.Manifest.SPField CloneField(v2010.Manifest.SPField field) {
            string methodName;
            methodName = "v2013.ExportItemBase.CloneField";
            Logger.MethodStart(methodName);
            try {
                v2010.Manifest.SPField outputField = new v2010.Manifest.SPField();
                // A null Any array is kept null in the copy rather than turned into an empty
                // array; the same holds for AnyAttr below.
                if ((field.Any != null)) {
                    System.Collections.Generic.List<System.Xml.XmlElement> elements = new System.Collections.Generic.List<System.Xml.XmlElement>();
                    foreach (XmlElement node in field.Any) {
                        elements.Add((node.Clone() as XmlElement));
                    }
                    outputField.Any = elements.ToArray();
                }
                if ((field.AnyAttr != null)) {
                    System.Collections.Generic.List<System.Xml.XmlAttribute> attributes = new System.Collections.Generic.List<System.Xml.XmlAttribute>();
                    foreach (XmlAttribute attr in field.AnyAttr) {
                        attributes.Add((attr.Clone() as XmlAttribute));
                    }
                    outputField.AnyAttr = attributes.ToArray();
                }
                outputField.CanToggleHidden = field.CanToggleHidden;
                outputField.ColName = field.ColName;
                outputField.ColName2 = field.ColName2;
                outputField.DefaultFormula = field.DefaultFormula;
                outputField.DefaultValue = field.DefaultValue;
                outputField.Description = field.Description;
                outputField.Direction = field.Direction;
                outputField.DisplayName = field.DisplayName;
                outputField.DisplaySize = field.DisplaySize;
                outputField.FieldId = field.FieldId;
                outputField.FillInChoice = field.FillInChoice;
                outputField.Filterable = field.Filterable;
                outputField.FilterableBySchema = field.FilterableBySchema;
                outputField.FilterableNoRecurrence = field.FilterableNoRecurrence;
                outputField.FilterableNoRecurrenceBySchema = field.FilterableNoRecurrenceBySchema;
                outputField.Format = field.Format;
                outputField.FromBaseType = field.FromBaseType;
                outputField.Hidden = field.Hidden;
                outputField.ID = field.ID;
                outputField.IMEMode = field.IMEMode;
                outputField.Name = field.Name;
                outputField.ReadOnly = field.ReadOnly;
                outputField.Reorderable = field.Reorderable;
                outputField.Required = field.Required;
                outputField.RowOrdinal = field.RowOrdinal;
                outputField.RowOrdinal2 = field.RowOrdinal2;
                outputField.RowOrdinal2Specified = field.RowOrdinal2Specified;
                outputField.RowOrdinalSpecified = field.RowOrdinalSpecified;
                outputField.SchemaXml = field.SchemaXml;
                outputField.Sealed = field.Sealed;
                outputField.Sortable = field.Sortable;
                outputField.SortableBySchema = field.SortableBySchema;
                outputField.Title = field.Title;
                outputField.Type = field.Type;
                outputField.Value = field.Value;
                return outputField;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Turns the child nodes of a field schema XML node into manifest fields, taking each value
        /// from fieldValueMap by column name. Fields are skipped when their Type is unsupported,
        /// their Name starts with "Workflow", or their column name starts with "tp_". A null schema
        /// node gives an empty list.
        /// </summary>
        private List<v2010.Manifest.SPField> ProcessFields(System.Xml.XmlNode parentListFieldsXml, System.Collections.Generic.Dictionary<string, string> fieldValueMap) {
            string methodName;
            methodName = "v2013.ExportItemBase.ProcessFields";
            Logger.MethodStart(methodName);
            try {
                System.Collections.Generic.List<v2010.Manifest.SPField> fields = new System.Collections.Generic.List<v2010.Manifest.SPField>();
                if ((parentListFieldsXml != null)) {
                    // Adds "Geolocation" to the unsupported type set before the loop, so fields of
                    // that type are skipped by the IsUnsupportedFieldType check below.
                    AddUnsupportedFieldTypesToBaseSet(new System.Collections.Generic.List<string>() {
                                "Geolocation"});
                    foreach (XmlNode node in parentListFieldsXml.ChildNodes) {
                        // Each node is handled inside its own try, so one bad field, such as a
                        // missing or malformed ID or RowOrdinal, or a node with no attributes, is
                        // logged and skipped while the rest are still processed.
                        try {
                            // A missing Type attribute leaves fieldType null, and the result then
                            // depends on how IsUnsupportedFieldType treats null.
                            string fieldType = null;
                            if ((node.Attributes["Type"] != null)) {
                                fieldType = node.Attributes["Type"].Value;
                            }
                            if ((IsUnsupportedFieldType(fieldType) == true)) {
                                continue;
                            }
                            string fieldName = null;
                            if ((node.Attributes["Name"] != null)) {
                                fieldName = node.Attributes["Name"].Value;
                            }
                            // The Workflow prefix test is case-sensitive, unlike the column prefix
                            // test below.
                            if (((fieldName != null) 
                                        && fieldName.StartsWith("Workflow"))) {
                                continue;
                            }
                            v2010.Manifest.SPField fld = new v2010.Manifest.SPField();
                            fld.Name = fieldName;
                            // The ID attribute is required: when it is absent the indexer returns
                            // null and the dereference throws, and a value that is not a GUID
                            // makes the Guid constructor throw; either way the catch below skips
                            // the field. Parsing then reformatting gives the ID the standard
                            // lower-case form with hyphens.
                            fld.FieldId = new Guid(node.Attributes["ID"].Value).ToString();
                            if ((node.Attributes["RowOrdinal"] != null)) {
                                // RowOrdinal defaults to 0 when absent; a non-numeric value throws
                                // and the field is skipped.
                                fld.RowOrdinal = Int32.Parse(node.Attributes["RowOrdinal"].Value);
                            }
                            else {
                                fld.RowOrdinal = 0;
                            }
                            string colName = null;
                            if ((node.Attributes["ColName"] != null)) {
                                colName = node.Attributes["ColName"].Value;
                                // Only ordinals above 0 change the column name, so a field on the
                                // first row keeps the plain ColName as its key into fieldValueMap
                                // while later rows use the suffixed name.
                                if ((fld.RowOrdinal > 0)) {
                                    colName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(colName, fld.RowOrdinal);
                                }
                            }
                            // Columns whose name starts with "tp_", in any letter case, are
                            // skipped; a field with no ColName passes this test and is exported
                            // with no Value.
                            if (((colName != null) 
                                        && colName.StartsWith("tp_", System.StringComparison.InvariantCultureIgnoreCase))) {
                                continue;
                            }
                            // A column that is missing from fieldValueMap leaves Value unset,
                            // while a column that is present with a null or empty string sets
                            // Value to null explicitly.
                            if (((colName != null) 
                                        && fieldValueMap.ContainsKey(colName))) {
                                if ((string.IsNullOrEmpty(fieldValueMap[colName]) == false)) {
                                    // Formatting a string with "{0}" yields the same text; the
                                    // invariant culture only matters if the map ever holds other
                                    // kinds of values.
                                    fld.Value = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName]);
                                }
                                else {
                                    fld.Value = null;
                                }
                            }
                            // ColName2 is looked up in the map as given, without the ordinal
                            // suffix applied to ColName, and fills Value2 under the same
                            // empty-to-null rule.
                            if ((node.Attributes["ColName2"] != null)) {
                                string colName2 = node.Attributes["ColName2"].Value;
                                if (fieldValueMap.ContainsKey(colName2)) {
                                    if ((string.IsNullOrEmpty(fieldValueMap[colName2]) == false)) {
                                        fld.Value2 = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName2]);
                                    }
                                    else {
                                        fld.Value2 = null;
                                    }
                                }
                            }
                            fields.Add(fld);
                        }
                        catch (Exception e) {
                            Logger.Write(string.Format("{0} - Exception processing field, field skipped: {1}", methodName, e));
                        }
                    }
                }
                return fields;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Copies a content type definition element into the contentType field, taking the web,
        /// list and scope from the item. A null element leaves contentType unchanged.
        /// XmlElement.GetAttribute returns an empty string for a missing attribute, which is why
        /// the checks below test Length or IsNullOrEmpty rather than null.
        /// </summary>
        private void SetContentTypeInfo(byte[] contentTypeId, System.Xml.XmlElement contentTypeNode) {
            string methodName;
            methodName = "v2013.ExportItemBase.SetContentTypeInfo";
            Logger.MethodStart(methodName);
            try {
                string hexContentTypeId = System.BitConverter.ToString(contentTypeId);
                string contentTypeID = ("0x" + hexContentTypeId.Replace("-", string.Empty));
                if ((contentTypeNode != null)) {
                    this.contentType.ID = contentTypeID;
                    this.contentType.ParentWebId = this.listItem.ParentWebId;
                    this.contentType.ListId = this.listItem.ParentListId;
                    this.contentType.Scope = this.listItem.DirName;
                    this.contentType.Name = contentTypeNode.GetAttribute("Name");
                    string stringValue = contentTypeNode.GetAttribute("Group");
                    // Group is only assigned when the attribute has text, so an absent Group
                    // leaves the previous value in place.
                    if ((string.IsNullOrEmpty(stringValue) == false)) {
                        this.contentType.Group = stringValue;
                    }
                    this.contentType.Description = contentTypeNode.GetAttribute("Description");
                    stringValue = contentTypeNode.GetAttribute("PushDownChanges");
                    // Boolean.Parse accepts "true" or "false" in any case, e.g. "TRUE" gives true;
                    // any other text throws, and the exception leaves this method.
                    if ((stringValue.Length > 0)) {
                        this.contentType.PushDownChanges = Boolean.Parse(stringValue);
                        this.contentType.PushDownChangesSpecified = true;
                    }
                    else {
                        this.contentType.PushDownChanges = false;
                        this.contentType.PushDownChangesSpecified = false;
                    }
                    this.contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // A missing RequireClientRenderingOnNew is written as "TRUE".
                    if ((this.contentType.RequireClientRenderingOnNew.Length <= 0)) {
                        this.contentType.RequireClientRenderingOnNew = "TRUE";
                    }
                    stringValue = contentTypeNode.GetAttribute("NextChildByte");
                    if ((stringValue.Length > 0)) {
                        // Int16.Parse throws for text that is not a number in the short range,
                        // e.g. "40000", and that exception is not caught here.
                        short intValue = Int16.Parse(stringValue);
                        this.contentType.NextChildByte = intValue;
                        this.contentType.NextChildByteSpecified = true;
                    }
                    else {
                        this.contentType.NextChildByteSpecified = false;
                    }
                    // Missing or unreadable text falls back to false through GetBoolean.
                    // ReadOnlySpecified follows the value, so only a true ReadOnly is marked as
                    // specified; Hidden below follows the same rule.
                    bool boolValue = Valnenix.PowerControls.Types.SharePoint.SPDeployment.ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("ReadOnly"), false);
                    this.contentType.ReadOnly = (boolValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                    this.contentType.ReadOnlySpecified = boolValue;
                    boolValue = Valnenix.PowerControls.Types.SharePoint.SPDeployment.ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("Hidden"), false);
                    this.contentType.Hidden = (boolValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE);
                    this.contentType.HiddenSpecified = boolValue;
                    System.Xml.XmlNodeList nodeList = contentTypeNode.ChildNodes;
                    // The child elements are referenced directly, not cloned as in CloneField, so
                    // contentType.Any shares nodes with the document that contentTypeNode belongs
                    // to.
                    this.contentType.Any = new XmlElement[nodeList.Count];
                    int count = 0;
                    foreach (XmlElement node in nodeList) {
                        this.contentType.Any[count++] = node;
                    }
                }
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Records an attachment on the item and returns the full path from CreateFile; the
        /// manifest entry keeps only the file name of that path as FileValue, which is also its key
        /// in attachments.
        /// </summary>
        public string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, System.DateTime timeCreated, System.DateTime timeModified) {
            string methodName;
            methodName = "v2013.ExportItemBase.AddAttachment";
            Logger.MethodStart(methodName);
            try {
                SPAttachment file = new SPAttachment();
                file.Url = url;
                // Each attachment gets a newly generated GUID as its manifest Id, independent of
                // the item's Id.
                file.Id = System.Guid.NewGuid().ToString();
                file.ParentWebId = this.listItem.ParentWebId;
                file.Name = name;
                file.Author = authorId.ToString();
                file.ModifiedBy = modifiedId.ToString();
                file.TimeCreated = timeCreated;
                file.TimeLastModified = timeModified;
                file.TimeCreatedSpecified = file.TimeLastModifiedSpecified = true;
                // A null or empty properties string leaves Properties unset instead of producing
                // an empty array.
                if ((string.IsNullOrEmpty(properties) == false)) {
                    file.Properties = ParseMetaInfo(properties).ToArray();
                }
                string filePath = CreateFile();
                file.FileValue = System.IO.Path.GetFileName(filePath);
                // Dictionary.Add throws if the file name is already a key, so CreateFile is
                // expected to return a new name on each call.
                this.attachments.Add(file.FileValue, file);
                return filePath;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Registers one version of the item: a version SPListItem built from the item's identity
        /// plus the given times, users and moderation status, and that version's field list built
        /// by ProcessFields. Null, empty or already known version strings are logged and ignored,
        /// leaving both dictionaries unchanged.
        /// </summary>
        public void AddItemVersion(string version, System.Xml.XmlNode parentListFieldsXml, System.Collections.Generic.Dictionary<string, string> fieldValueMap, System.DateTime timeCreated, System.DateTime timeLastModified, System.Nullable<int> authorId, System.Nullable<int> modifiedById, ModerationStatusType moderationStatus) {
            string methodName;
            methodName = "v2013.ExportItemBase.AddItemVersion";
            Logger.MethodStart(methodName);
            try {
                if (string.IsNullOrEmpty(version)) {
                    Logger.Write(string.Format("{0} - Specified version is null or empty.", methodName));
                    return;
                }
                if (this.itemVersions.ContainsKey(version)) {
                    Logger.Write(string.Format("{0} - Version {1} has already been added.", methodName, version));
                    return;
                }
                // Because both dictionaries are filled together below, a version present in
                // itemVersionFields but not in itemVersions can only come from code outside this
                // method.
                if (this.itemVersionFields.ContainsKey(version)) {
                    Logger.Write(string.Format("{0} - Fields for version {1} have already been added.", methodName, version));
                    return;
                }
                SPListItem versionItem = new SPListItem();
                // The version shares the item's generated Id, so all versions of one item carry
                // the same manifest Id and are told apart by Version.
                versionItem.Id = this.listItem.Id;
                versionItem.ParentWebId = this.listItem.ParentWebId;
                versionItem.ParentListId = this.listItem.ParentListId;
                versionItem.Name = this.listItem.Name;
                versionItem.DirName = this.listItem.DirName;
                versionItem.IntId = this.listItem.IntId;
                versionItem.IntIdSpecified = true;
                versionItem.Version = version;
                // ContentTypeId is copied as it is at this moment; a later SetItemContentTypeId
                // changes only listItem and not versions already added.
                versionItem.ContentTypeId = this.listItem.ContentTypeId;
                if ((authorId.HasValue == true)) {
                    versionItem.Author = authorId.Value.ToString();
                }
                if ((modifiedById.HasValue == true)) {
                    versionItem.ModifiedBy = modifiedById.Value.ToString();
                }
                versionItem.TimeCreated = timeCreated;
                versionItem.TimeLastModified = timeLastModified;
                versionItem.TimeCreatedSpecified = versionItem.TimeLastModifiedSpecified = true;
                versionItem.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                versionItem.ModerationStatusSpecified = true;
                this.itemVersions.Add(version, versionItem);
                // The field list is built after the version item has been added, so if
                // ProcessFields throws, itemVersions holds the version without a matching field
                // list.
                this.itemVersionFields.Add(version, this.ProcessFields(parentListFieldsXml, fieldValueMap));
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Appends one field to the field list of a single version, or to every registered version
        /// when versionToAddFieldTo is null or empty. A version that was never registered is logged
        /// and ignored.
        /// </summary>
        public void AddField(string versionToAddFieldTo, string name, string fieldId, string value) {
            string methodName;
            methodName = "v2013.ExportItemBase.AddField";
            Logger.MethodStart(methodName);
            try {
                if (string.IsNullOrEmpty(versionToAddFieldTo)) {
                    // Each version gets its own new SPField object, so changing one version's
                    // field later does not affect the others. With no registered versions the loop
                    // adds nothing.
                    foreach (SPListItem versionItem in this.itemVersions.Values) {
                        // Creates a missing field list for a version before appending, so the
                        // indexer below cannot fail for any version present in itemVersions.
                        if ((this.itemVersionFields.ContainsKey(versionItem.Version) == false)) {
                            this.itemVersionFields.Add(versionItem.Version, new System.Collections.Generic.List<v2010.Manifest.SPField>());
                        }
                        v2010.Manifest.SPField fld = new v2010.Manifest.SPField();
                        fld.Name = name;
                        fld.FieldId = fieldId;
                        fld.Value = value;
                        this.itemVersionFields[versionItem.Version].Add(fld);
                    }
                }
                else {
                    if (this.itemVersionFields.ContainsKey(versionToAddFieldTo)) {
                        v2010.Manifest.SPField fld = new v2010.Manifest.SPField();
                        fld.Name = name;
                        fld.FieldId = fieldId;
                        fld.Value = value;
                        this.itemVersionFields[versionToAddFieldTo].Add(fld);
                    }
                    else {
                        Logger.Write(string.Format("{0} - Specified version does not exist: {1} ", methodName, versionToAddFieldTo));
                    }
                }
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Sets the item's content type ID in the same "0x" plus upper-case hex form as the
        /// constructor; a null array leaves the current value unchanged.
        /// </summary>
        public void SetItemContentTypeId(byte[] contentTypeId) {
            string methodName;
            methodName = "v2013.ExportItemBase.SetItemContentTypeId";
            Logger.MethodStart(methodName);
            try {
                if ((contentTypeId != null)) {
                    string hexContentTypeId;
                    hexContentTypeId = System.BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}", hexContentTypeId.Replace("-", ""));
                }
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Searches a fragment of ContentType elements for one whose ID attribute equals the given
        /// content type ID and, when found, copies it into contentType through SetContentTypeInfo.
        /// Returns whether a match was found.
        /// </summary>
        public bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes) {
            string methodName;
            methodName = "v2013.ExportItemBase.AddContentTypeFromAllListsTable";
            Logger.MethodStart(methodName);
            try {
                string hexContentTypeId = System.BitConverter.ToString(contentTypeId);
                string contentTypeID = ("0x" + hexContentTypeId.Replace("-", string.Empty));
                // The fragment may contain several sibling ContentType elements, so it is wrapped
                // in one root element before loading; a null fragment becomes an empty root and
                // yields false.
                string contentTypesString = ("<ContentTypes>" + (contentTypes + "</ContentTypes>"));
                System.Xml.XmlDocument contentTypesDoc = new System.Xml.XmlDocument();
                // With no resolver, external resources referenced by the loaded text are not
                // fetched. Malformed XML makes LoadXml throw, and that exception leaves this
                // method.
                contentTypesDoc.XmlResolver = null;
                contentTypesDoc.LoadXml(contentTypesString);
                System.Xml.XmlElement node = null;
                foreach (XmlElement contentTypeNode in contentTypesDoc.GetElementsByTagName("ContentType")) {
                    // The comparison is exact and case-sensitive against the upper-case hex built
                    // above, so an ID written as "0x0101ab" does not match "0x0101AB". The first
                    // matching element wins.
                    if ((contentTypeNode.GetAttribute("ID") == contentTypeID)) {
                        node = contentTypeNode;
                        break;
                    }
                }
                if ((node != null)) {
                    this.SetContentTypeInfo(contentTypeId, node);
                }
                return (node != null);
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Answers the same ID lookup as AddContentTypeFromListOfContentTypes but changes no state.
        /// A null or empty fragment returns false before the content type ID is read, so a null ID
        /// array only throws when there is text to search.
        /// </summary>
        public bool IsContentTypeDefinitionInList(byte[] contentTypeId, string contentTypes) {
            string methodName;
            methodName = "v2013.ExportItemBase.IsContentTypeDefinitionInList";
            Logger.MethodStart(methodName);
            try {
                bool foundContentType = false;
                if ((string.IsNullOrEmpty(contentTypes) == false)) {
                    string hexContentTypeId = System.BitConverter.ToString(contentTypeId);
                    string contentTypeID = ("0x" + hexContentTypeId.Replace("-", string.Empty));
                    string contentTypesString = ("<ContentTypes>" + (contentTypes + "</ContentTypes>"));
                    System.Xml.XmlDocument contentTypesDoc = new System.Xml.XmlDocument();
                    contentTypesDoc.XmlResolver = null;
                    contentTypesDoc.LoadXml(contentTypesString);
                    foreach (XmlElement contentTypeNode in contentTypesDoc.GetElementsByTagName("ContentType")) {
                        if ((contentTypeNode.GetAttribute("ID") == contentTypeID)) {
                            foundContentType = true;
                            break;
                        }
                    }
                }
                return foundContentType;
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Stores a binary thread index on the item as "0x" plus upper-case hex, e.g. bytes 01 C0
        /// becomes "0x01C0"; a null array leaves the current value unchanged.
        /// </summary>
        public void SetThreadIndex(byte[] threadIndex) {
            string methodName;
            methodName = "v2013.ExportItemBase.SetThreadIndex";
            Logger.MethodStart(methodName);
            try {
                if ((threadIndex != null)) {
                    string hexThreadIndex;
                    hexThreadIndex = System.BitConverter.ToString(threadIndex);
                    this.listItem.ThreadIndex = string.Format("0x{0}", hexThreadIndex.Replace("-", ""));
                }
            }
            finally {
                Logger.MethodEnd(methodName);
            }
        }
    }
}
