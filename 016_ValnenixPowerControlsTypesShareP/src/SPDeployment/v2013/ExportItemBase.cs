/*
 * Builds the export-manifest form of one list item. The constructor fills a base SPListItem from
 * the row values and registers the first version. AddItemVersion then makes a per-version copy of
 * that item, with a field list parsed from the parent list's field XML and a column-to-value map.
 * AddField, AddAttachment and the content-type methods add to the same shared state afterwards.
 * Version strings are the keys that tie itemVersions to itemVersionFields; an empty or repeated
 * version is logged and ignored. Binary identifiers are written as "0x" followed by the uppercase
 * hex of their bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    /// <summary>
    /// Abstract base for item exporters that adds item, version, field, attachment and content-type
    /// state on top of ExportPackageBuilder. The state is kept in protected fields so subclasses
    /// can reach it.
    /// </summary>
    internal abstract class ExportItemBase : ExportPackageBuilder, IExportItemBase
    {
        /// <summary>
        /// Set from the constructor argument, so it is the caller's list reference and not a copy.
        /// </summary>
        protected List<TargetLinkInfo> targetLinks;
        /// <summary>
        /// Base item built by the constructor; AddItemVersion copies its identity values into each
        /// version entry.
        /// </summary>
        protected SPListItem listItem = new SPListItem();
        /// <summary>
        /// A new GUID for each instance. It becomes listItem.Id and is copied to every version, so
        /// all versions of one item share this Id.
        /// </summary>
        protected Guid itemId = Guid.NewGuid();
        /// <summary>
        /// Version entries keyed by version string; a key is added only by AddItemVersion, together
        /// with the matching key in itemVersionFields.
        /// </summary>
        protected Dictionary<string, SPListItem> itemVersions = new Dictionary<string, SPListItem>();
        /// <summary>
        /// Field lists keyed by the same version strings as itemVersions; AddField appends to these
        /// lists and can create an empty list for a recorded version that has none.
        /// </summary>
        protected Dictionary<string, List<SPField>> itemVersionFields = new Dictionary<string, List<SPField>>();
        protected string parentWebUrl = string.Empty;
        /// <summary>
        /// Filled only by SetContentTypeInfo, when AddContentTypeFromListOfContentTypes finds a
        /// matching definition; otherwise it stays an empty instance.
        /// </summary>
        protected SPContentType contentType = new SPContentType();
        /// <summary>
        /// Keyed by the file name of the file created for each attachment in AddAttachment.
        /// </summary>
        protected Dictionary<string, SPAttachment> attachments = new Dictionary<string, SPAttachment>();

        #region Constructor

        /// <summary>
        /// Fills listItem from the raw values and then registers the given version through
        /// AddItemVersion. All listItem values must be set before that call, because AddItemVersion
        /// copies them. If version is null or empty, no version entry is created and only a log
        /// line is written.
        /// </summary>
        internal ExportItemBase(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder,
            string siteUrl,
            string parentWebUrl,
            Guid parentWebId,
            Guid parentListId,
            Guid parentFolderId,
            string dirName,
            string name,
            string webRelativePath,
            int intId,
            Guid docId,
            byte[] contentTypeId,
            string version,
            XmlNode parentListFieldsXml,
            Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks,
            int? authorId,
            int? modifiedById,
            DateTime timeCreated,
            DateTime timeLastModified,
            DeploymentObjectType objectType,
            ListItemDocType docType,
            ModerationStatusType moderationStatus,
            IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, objectType, siteUrl, cache)
        {
            const string methodName = "v2013.ExportItemBase.CTOR";
            Logger.MethodStart(methodName);
            try
            {
                this.parentWebUrl = parentWebUrl;
                this.listItem.Id = this.itemId.ToString();
                this.listItem.ParentListId = parentListId.ToString();
                this.listItem.ParentFolderId = parentFolderId.ToString();
                this.listItem.ParentWebId = parentWebId.ToString();
                this.listItem.Name = name;
                this.listItem.DirName = dirName;
                this.listItem.IntId = intId;
                this.listItem.IntIdSpecified = true;
                // Joins the web-relative folder path and the item name into the item's file URL.
                this.listItem.FileUrl = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, name);
                this.listItem.DocType = ListItemDocType.File;

                // An empty GUID means there is no document id, so DocId is left unset.
                if (docId != Guid.Empty)
                {
                    this.listItem.DocId = docId.ToString();
                }

                if (contentTypeId != null)
                {
                    // BitConverter.ToString gives dash-separated uppercase hex, for example bytes
                    // 01 01 00 AB become "01-01-00-AB", which ends up as "0x010100AB".
                    string s = BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}", s.Replace("-", ""));
                }

                this.listItem.TimeCreated = timeCreated;
                this.listItem.TimeLastModified = timeLastModified;
                // The Specified flags mark these value-type properties as present so the
                // serializer writes them.
                this.listItem.TimeCreatedSpecified = this.listItem.TimeLastModifiedSpecified = true;

                if (authorId.HasValue)
                {
                    this.listItem.Author = authorId.Value.ToString();
                }

                if (modifiedById.HasValue)
                {
                    this.listItem.ModifiedBy = modifiedById.Value.ToString();
                }

                this.listItem.Version = version;
                this.listItem.DocType = docType;
                // The service-side moderation status is mapped to the manifest enum by the
                // inherited helper.
                this.listItem.ModerationStatus = GetManifestModerationStatusType(moderationStatus);
                this.listItem.ModerationStatusSpecified = true;
                this.targetLinks = targetLinks;

                // Registers the first version. This parses the field XML into this version's field
                // list.
                AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Has the shape of a Comparison delegate, so it can be used to sort version entries. The
        /// ordering comes entirely from CompareVersionStrings. Any exception is logged with both
        /// version strings and then rethrown unchanged.
        /// </summary>
        internal static int CompareItemVersion(SPListItem item1, SPListItem item2)
        {
            const string methodName = "v2013.ExportItemBase.CompareItemVersion";
            Logger.MethodStart(methodName);
            try
            {
                int comp = SharePointStaticFunctions.CompareVersionStrings(item1.Version, item2.Version);

                return comp;
            }
            catch (Exception e)
            {
                Logger.Fail(
                    $"{methodName} - Exception comparing SPListItem versions '{item1.Version}' and '{item2.Version}': {e}");
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Same as CompareItemVersion, applied to the Version strings of two SPFile entries.
        /// </summary>
        internal static int CompareFileVersion(SPFile file1, SPFile file2)
        {
            const string methodName = "v2013.ExportItemBase.CompareFileVersion";
            Logger.MethodStart(methodName);
            try
            {
                int comp = SharePointStaticFunctions.CompareVersionStrings(file1.Version, file2.Version);

                return comp;
            }
            catch (Exception e)
            {
                Logger.Fail(
                    $"{methodName} - Exception comparing SPFile versions '{file1.Version}' and '{file2.Version}': {e}");
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a deep clone of the specified SPField.
        /// </summary>
        private static SPField CloneField(SPField field)
        {
            const string methodName = "v2013.ExportItemBase.CloneField";
            Logger.MethodStart(methodName);
            try
            {
                // The XML elements and attributes are copied with Clone, which copies their
                // children too, so the clone does not share nodes with the source. The remaining
                // properties are assigned directly.
                var fieldClone = new SPField();

                //clone individual properties
                if (field.Any != null)
                {
                    var anyList = new List<XmlElement>();
                    foreach (XmlElement e in field.Any)
                    {
                        anyList.Add(e.Clone() as XmlElement);
                    }

                    fieldClone.Any = anyList.ToArray();
                }

                if (field.AnyAttr != null)
                {
                    var anyAttrList = new List<XmlAttribute>();
                    foreach (XmlAttribute a in field.AnyAttr)
                    {
                        anyAttrList.Add(a.Clone() as XmlAttribute);
                    }

                    fieldClone.AnyAttr = anyAttrList.ToArray();
                }

                fieldClone.CanToggleHidden = field.CanToggleHidden;
                fieldClone.ColName = field.ColName;
                fieldClone.ColName2 = field.ColName2;
                fieldClone.DefaultFormula = field.DefaultFormula;
                fieldClone.DefaultValue = field.DefaultValue;
                fieldClone.Description = field.Description;
                fieldClone.Direction = field.Direction;
                fieldClone.DisplayName = field.DisplayName;
                fieldClone.DisplaySize = field.DisplaySize;
                fieldClone.FieldId = field.FieldId;
                fieldClone.FillInChoice = field.FillInChoice;
                fieldClone.Filterable = field.Filterable;
                fieldClone.FilterableBySchema = field.FilterableBySchema;
                fieldClone.FilterableNoRecurrence = field.FilterableNoRecurrence;
                fieldClone.FilterableNoRecurrenceBySchema = field.FilterableNoRecurrenceBySchema;
                fieldClone.Format = field.Format;
                fieldClone.FromBaseType = field.FromBaseType;
                fieldClone.Hidden = field.Hidden;
                fieldClone.ID = field.ID;
                fieldClone.IMEMode = field.IMEMode;
                fieldClone.Name = field.Name;
                fieldClone.ReadOnly = field.ReadOnly;
                fieldClone.Reorderable = field.Reorderable;
                fieldClone.Required = field.Required;
                fieldClone.RowOrdinal = field.RowOrdinal;
                fieldClone.RowOrdinal2 = field.RowOrdinal2;
                fieldClone.RowOrdinal2Specified = field.RowOrdinal2Specified;
                fieldClone.RowOrdinalSpecified = field.RowOrdinalSpecified;
                fieldClone.SchemaXml = field.SchemaXml;
                fieldClone.Sealed = field.Sealed;
                fieldClone.Sortable = field.Sortable;
                fieldClone.SortableBySchema = field.SortableBySchema;
                fieldClone.Title = field.Title;
                fieldClone.Type = field.Type;
                fieldClone.Value = field.Value;

                return fieldClone;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Turns each child of the list's field XML into an SPField for one version. Nodes are
        /// skipped when the field type is unsupported, the name begins with "Workflow", or the
        /// column name begins with "tp_". A node that throws while being read is logged and
        /// skipped, so one bad definition does not stop the rest. A null field XML gives an empty
        /// list.
        /// </summary>
        List<SPField> ProcessFields(XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap)
        {
            const string methodName = "v2013.ExportItemBase.ProcessFields";
            Logger.MethodStart(methodName);
            try
            {
                var fields = new List<SPField>();

                if (parentListFieldsXml != null)
                {
                    foreach (XmlNode fieldNode in parentListFieldsXml.ChildNodes)
                    {
                        // SharePoint assumes attachments and content types are always present, even if they are not defined in field definitions
                        // so we do not want to write these field definitions to the manifest

                        try
                        {
                            string fieldType = null;
                            // XmlNode.Attributes is null for non-element children such as
                            // comments. Reading it then throws, and the catch below logs and skips
                            // that node.
                            if (fieldNode.Attributes["Type"] != null)
                            {
                                fieldType = fieldNode.Attributes["Type"].Value;
                            }
                            // A node without a Type attribute passes null to
                            // IsUnsupportedFieldType.
                            if (IsUnsupportedFieldType(fieldType))
                            {
                                continue;
                            }

                            string fieldName = null;
                            if (fieldNode.Attributes["Name"] != null)
                            {
                                fieldName = fieldNode.Attributes["Name"].Value;
                            }
                            if ((fieldName != null) && fieldName.StartsWith("Workflow"))
                            {
                                continue;
                            }

                            SPField f = new SPField();

                            f.Name = fieldName;

                            // ID is required: a missing attribute or a value that is not a GUID
                            // throws, and the field is skipped. Parsing normalises the text, so
                            // "{AB...}" is stored as lowercase "ab..." without braces.
                            f.FieldId = new Guid(fieldNode.Attributes["ID"].Value).ToString();

                            if (fieldNode.Attributes["RowOrdinal"] != null)
                            {
                                // A non-numeric RowOrdinal throws and the field is skipped; a
                                // missing one counts as ordinal 0.
                                f.RowOrdinal = int.Parse(fieldNode.Attributes["RowOrdinal"].Value);
                            }
                            else
                            {
                                f.RowOrdinal = 0;
                            }

                            string fieldColName = null;

                            //if value is in fieldNameValueMap, then set field value
                            if (fieldNode.Attributes["ColName"] != null)
                            {
                                fieldColName = fieldNode.Attributes["ColName"].Value;

                                // Only ordinals above zero change the lookup key. Ordinal 0 uses
                                // the plain column name, while ordinal 1 or more uses the name
                                // returned by AppendOrdinalSuffixToColumnName.
                                if (f.RowOrdinal > 0)
                                {
                                    //this is a multi-ordinal (multi-value) field
                                    //append the ordinal suffix to the column name, which is needed by our code to go build the value for this field, from all those ordinal rows
                                    fieldColName =
                                        MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(fieldColName,
                                            f.RowOrdinal);
                                }
                            }

                            // The check runs on the key after any ordinal suffix has been added,
                            // and ignores case, so "TP_..." columns are skipped as well.
                            if (fieldColName != null && fieldColName.StartsWith("tp_", StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            // A key that is missing from the map leaves Value unset. A present key
                            // with an empty value stores null, and any other value is formatted
                            // with the invariant culture.
                            if ((fieldColName != null) && fieldValueMap.ContainsKey(fieldColName))
                            {
                                if (!string.IsNullOrEmpty(fieldValueMap[fieldColName]))
                                {
                                    f.Value = string.Format(CultureInfo.InvariantCulture, "{0}",
                                        fieldValueMap[fieldColName]);
                                }
                                else
                                {
                                    f.Value = null;
                                }
                            }

                            //if value is in colName2, then set col2 field value
                            if (fieldNode.Attributes["ColName2"] != null)
                            {
                                // The second column name is used as given, with no ordinal suffix,
                                // and follows the same empty-to-null rule as the first value.
                                string fieldColName2 = fieldNode.Attributes["ColName2"].Value;

                                if (fieldValueMap.ContainsKey(fieldColName2))
                                {
                                    if (!string.IsNullOrEmpty(fieldValueMap[fieldColName2]))
                                    {
                                        f.Value2 = string.Format(CultureInfo.InvariantCulture, "{0}",
                                            fieldValueMap[fieldColName2]);
                                    }
                                    else
                                    {
                                        f.Value2 = null;
                                    }
                                }
                            }

                            fields.Add(f);
                        }
                        catch (Exception e)
                        {
                            // Only logs here, so processing carries on with the next node.
                            Logger.Write(
                                $"{methodName} - Skipping field definition that could not be processed: {e}");
                        }
                    }
                }
                return fields;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies one content-type XML element into this.contentType, scoped to the item's list,
        /// web and directory. A null element leaves contentType unchanged. Parse failures in
        /// PushDownChanges or NextChildByte are not caught here and reach the caller.
        /// </summary>
        private void SetContentTypeInfo(byte[] contentTypeId, XmlElement contentTypeNode)
        {
            const string methodName = "v2013.ExportItemBase.SetContentTypeInfo";
            Logger.MethodStart(methodName);
            try
            {
                // A null contentTypeId makes BitConverter.ToString throw, even when
                // contentTypeNode is null.
                string s = BitConverter.ToString(contentTypeId);
                string contentTypeIdStr = "0x" + s.Replace("-", String.Empty);

                if (contentTypeNode != null)
                {
                    this.contentType.ID = contentTypeIdStr;
                    this.contentType.ParentWebId = this.listItem.ParentWebId;
                    this.contentType.ListId = this.listItem.ParentListId;
                    this.contentType.Scope = this.listItem.DirName;
                    this.contentType.Name = contentTypeNode.GetAttribute("Name");
                    string group = contentTypeNode.GetAttribute("Group");
                    if (!string.IsNullOrEmpty(group))
                    {
                        this.contentType.Group = group;
                    }
                    this.contentType.Description = contentTypeNode.GetAttribute("Description");

                    string value = contentTypeNode.GetAttribute("PushDownChanges");
                    // GetAttribute returns an empty string for a missing attribute, so length 0
                    // means "not given" and the Specified flag stays false.
                    if (value.Length > 0)
                    {
                        this.contentType.PushDownChanges = bool.Parse(value);
                        this.contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        this.contentType.PushDownChanges = false;
                        this.contentType.PushDownChangesSpecified = false;
                    }

                    this.contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // A missing or empty RequireClientRenderingOnNew defaults to "TRUE".
                    if (this.contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        this.contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    value = contentTypeNode.GetAttribute("NextChildByte");
                    if (value.Length > 0)
                    {
                        // Int16.Parse throws on text outside the short range, for example "40000".
                        Int16 nextChildByteValue = Int16.Parse(value);
                        this.contentType.NextChildByte = nextChildByteValue;
                        this.contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        this.contentType.NextChildByteSpecified = false;
                    }

                    bool readOnlyValue = GetBoolean(contentTypeNode.GetAttribute("ReadOnly"), false);
                    this.contentType.ReadOnly = readOnlyValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    // The Specified flag follows the value, so a false ReadOnly is never written;
                    // Hidden below works the same way.
                    this.contentType.ReadOnlySpecified = readOnlyValue;

                    bool hiddenValue = GetBoolean(contentTypeNode.GetAttribute("Hidden"), false);
                    this.contentType.Hidden = hiddenValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    this.contentType.HiddenSpecified = hiddenValue;

                    // Every child is cast to XmlElement in the loop, so the definition's children
                    // must all be elements. The elements are referenced and stay attached to the
                    // document they were parsed from.
                    XmlNodeList fieldRefNodes = contentTypeNode.ChildNodes;
                    this.contentType.Any = new XmlElement[fieldRefNodes.Count];
                    int counter2 = 0;
                    foreach (XmlElement fieldRefNode in fieldRefNodes)
                    {
                        this.contentType.Any[counter2++] = fieldRefNode;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Records attachment metadata under a new GUID and creates its file through the inherited
        /// CreateFile. The full path is returned, but only the file name is stored in FileValue and
        /// used as the dictionary key. Dictionary.Add throws if that file name is already present.
        /// </summary>
        public string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, DateTime timeCreated, DateTime timeModified)
        {
            const string methodName = "v2013.ExportItemBase.AddAttachment";
            Logger.MethodStart(methodName);
            try
            {
                SPAttachment a = new SPAttachment();

                a.Url = url;
                a.Id = System.Guid.NewGuid().ToString();
                a.ParentWebId = this.listItem.ParentWebId;
                a.Name = name;
                a.Author = authorId.ToString();
                a.ModifiedBy = modifiedId.ToString();
                a.TimeCreated = timeCreated;
                a.TimeLastModified = timeModified;
                a.TimeCreatedSpecified = a.TimeLastModifiedSpecified = true;

                if (!String.IsNullOrEmpty(properties))
                {
                    // The properties text is expanded into name/value entries by ParseMetaInfo
                    // only when it is non-empty.
                    a.Properties = ParseMetaInfo(properties).ToArray();
                }

                string fileValue = CreateFile();

                a.FileValue = Path.GetFileName(fileValue);

                attachments.Add(a.FileValue, a);

                return fileValue;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds one version entry and its field list. The entry copies Id, parent ids, name,
        /// directory, IntId and ContentTypeId from listItem at this moment. A content type id set
        /// later through SetItemContentTypeId is therefore not carried into versions that already
        /// exist.
        /// </summary>
        public void AddItemVersion(string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, ModerationStatusType moderationStatus)
        {
            const string methodName = "v2013.ExportItemBase.AddItemVersion";
            Logger.MethodStart(methodName);
            try
            {
                if (String.IsNullOrEmpty(version))
                {
                    Logger.Write(
                        $"{methodName} - Specified version is null or empty.");
                    return;
                }

                // Both maps are checked so that a version can never end up with an entry in one
                // map only, which would break the pairing of keys.
                if (this.itemVersions.ContainsKey(version))
                {
                    Logger.Write(
                        $"{methodName} - Version {version} has already been added.");
                    return;
                }

                if (this.itemVersionFields.ContainsKey(version))
                {
                    Logger.Write(
                        $"{methodName} - Fields for version {version} have already been added.");
                    return;
                }

                // create a copy of the existing item
                SPListItem newItem = new SPListItem();

                newItem.Id = this.listItem.Id;
                newItem.ParentWebId = this.listItem.ParentWebId;
                newItem.ParentListId = this.listItem.ParentListId;
                newItem.Name = this.listItem.Name;
                newItem.DirName = this.listItem.DirName;
                newItem.IntId = this.listItem.IntId;
                newItem.IntIdSpecified = true;
                newItem.Version = version;
                newItem.ContentTypeId = this.listItem.ContentTypeId;

                if (authorId.HasValue)
                {
                    newItem.Author = authorId.Value.ToString();
                }
                if (modifiedById.HasValue)
                {
                    newItem.ModifiedBy = modifiedById.Value.ToString();
                }

                newItem.TimeCreated = timeCreated;
                newItem.TimeLastModified = timeLastModified;
                newItem.TimeCreatedSpecified = newItem.TimeLastModifiedSpecified = true;
                newItem.ModerationStatus = GetManifestModerationStatusType(moderationStatus);
                newItem.ModerationStatusSpecified = true;

                // The item entry goes in first and its field list right after; ProcessFields does
                // not throw for bad nodes, so the two keys are added together.
                this.itemVersions.Add(version, newItem);
                this.itemVersionFields.Add(version, ProcessFields(parentListFieldsXml, fieldValueMap));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// With a version given, a field is appended only to that version's list, and an unknown
        /// version is just logged. With a null or empty version, a separate SPField object is added
        /// to every recorded version, and a list is created for any version missing one. When no
        /// versions exist, nothing is added.
        /// </summary>
        public void AddField(string versionToAddFieldTo, string name, string fieldId, string value)
        {
            const string methodName = "v2013.ExportItemBase.AddField";
            Logger.MethodStart(methodName);
            try
            {
                if (!string.IsNullOrEmpty(versionToAddFieldTo))
                {
                    if (this.itemVersionFields.ContainsKey(versionToAddFieldTo))
                    {
                        SPField newField = new SPField();
                        newField.Name = name;
                        newField.FieldId = fieldId;
                        newField.Value = value;

                        this.itemVersionFields[versionToAddFieldTo].Add(newField);
                    }
                    else
                    {
                        Logger.Write(
                            $"{methodName} - Specified version does not exist: {versionToAddFieldTo} ");
                    }

                    return;
                }
                foreach (SPListItem item in this.itemVersions.Values)
                {
                    if (!this.itemVersionFields.ContainsKey(item.Version))
                    {
                        // Keeps the lookup below from throwing for a version that has no field
                        // list yet.
                        this.itemVersionFields.Add(item.Version, new List<SPField>());
                    }

                    SPField newField = new SPField();
                    newField.Name = name;
                    newField.FieldId = fieldId;
                    newField.Value = value;

                    this.itemVersionFields[item.Version].Add(newField);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Updates only the base item; version entries created earlier keep their copied
        /// ContentTypeId. A null argument leaves the current value in place.
        /// </summary>
        public void SetItemContentTypeId(byte[] contentTypeId)
        {
            const string methodName = "v2013.ExportItemBase.SetItemContentTypeId";
            Logger.MethodStart(methodName);
            try
            {
                if (contentTypeId != null)
                {
                    string contentTypeIdStr = BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}", contentTypeIdStr.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Looks for the definition whose ID equals this content type's hex id among the given
        /// ContentType elements. If found, it loads that definition into contentType and returns
        /// true. The comparison is exact and case-sensitive against uppercase hex, so an ID written
        /// in lowercase hex does not match. The first matching element wins.
        /// </summary>
        public bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes)
        {
            const string methodName = "v2013.ExportItemBase.AddContentTypeFromAllListsTable";
            Logger.MethodStart(methodName);
            try
            {
                string s = BitConverter.ToString(contentTypeId);
                string contentTypeIdStr = "0x" + s.Replace("-", String.Empty);

                // The text may hold several sibling ContentType elements, and XML allows only one
                // root element, so they are wrapped in one root. A null string becomes an empty
                // root, so nothing matches. Malformed text makes LoadXml throw.
                string xmlContentTypes = "<ContentTypes>" + contentTypes + "</ContentTypes>";

                XmlDocument allListsXml = new XmlDocument();
                // With no resolver, external resources referenced by the text are not fetched
                // during loading.
                allListsXml.XmlResolver = null;
                allListsXml.LoadXml(xmlContentTypes);

                XmlElement contentTypeNode = null;

                // Searches all descendants, so ContentType elements nested at any depth are also
                // compared.
                XmlNodeList contentTypeNodes = allListsXml.GetElementsByTagName("ContentType");
                foreach (XmlElement node in contentTypeNodes)
                {
                    if (node.GetAttribute("ID") == contentTypeIdStr)
                    {
                        contentTypeNode = node;
                        break;
                    }
                }

                if (contentTypeNode != null)
                {
                    SetContentTypeInfo(contentTypeId, contentTypeNode);
                }

                return contentTypeNode != null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Performs the same ID lookup as AddContentTypeFromListOfContentTypes but changes no
        /// state. Null or empty text returns false without being parsed.
        /// </summary>
        public bool IsContentTypeDefinitionInList(byte[] contentTypeId, string contentTypes)
        {
            const string methodName = "v2013.ExportItemBase.IsContentTypeDefinitionInList";
            Logger.MethodStart(methodName);
            try
            {
                bool found = false;

                if (!string.IsNullOrEmpty(contentTypes))
                {
                    string s = BitConverter.ToString(contentTypeId);
                    string contentTypeIdStr = "0x" + s.Replace("-", String.Empty);

                    string xmlContentTypes = "<ContentTypes>" + contentTypes + "</ContentTypes>";

                    XmlDocument allListsXml = new XmlDocument();
                    allListsXml.XmlResolver = null;
                    allListsXml.LoadXml(xmlContentTypes);

                    XmlNodeList contentTypeNodes = allListsXml.GetElementsByTagName("ContentType");
                    foreach (XmlElement node in contentTypeNodes)
                    {
                        if (node.GetAttribute("ID") == contentTypeIdStr)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                return found;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Stores the thread index in the same "0x" plus uppercase hex form, for example bytes 01
        /// C2 become "0x01C2". A null array leaves the current value unchanged.
        /// </summary>
        public void SetThreadIndex(byte[] threadIndex)
        {
            const string methodName = "v2013.ExportItemBase.SetThreadIndex";
            Logger.MethodStart(methodName);
            try
            {
                if (threadIndex != null)
                {
                    string s = BitConverter.ToString(threadIndex);
                    this.listItem.ThreadIndex = string.Format("0x{0}", s.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
    }
}
