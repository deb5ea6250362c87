/*
 * Builds the export manifest records for one list item: a main SPListItem for its current state,
 * one SPListItem snapshot and field list for each version, attachment records, and an optional
 * content type definition. The constructor fills the main item and then registers the first
 * version through AddItemVersion. Later calls can add more versions, extra fields, attachments, a
 * content type ID, a content type definition or a thread index. Per-version data sits in two
 * dictionaries keyed by the same version string. Binary identifiers are stored as uppercase hex
 * strings with a "0x" prefix. Every method brackets its work with Logger.MethodStart and a
 * Logger.MethodEnd in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Valnenix.Diagnostics;
using System.Globalization;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010;


namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
    #region Supporting Classes
    /// <summary>
    /// Abstract per-item builder. Its protected fields are the state that the methods below fill
    /// in, and that subclasses can read when writing the manifest.
    /// </summary>
    internal abstract class ExportItemBase : ExportPackageBuilder, IExportItemBase
    {
        /// <summary>
        /// Holds the caller's list by reference, exactly as passed to the constructor.
        /// </summary>
        protected List<TargetLinkInfo> targetLinks;
        protected SPListItem listItem = new SPListItem();
        /// <summary>
        /// Generated once per instance. It becomes the main item's Id and is copied into every
        /// version snapshot, so all versions of this item share one Id.
        /// </summary>
        protected Guid itemId = Guid.NewGuid();
        /// <summary>
        /// Maps a version string to its SPListItem snapshot. AddItemVersion adds to this dictionary
        /// and to itemVersionFields together, under the same key.
        /// </summary>
        protected Dictionary<string, SPListItem> itemVersions = new Dictionary<string, SPListItem>();
        /// <summary>
        /// Maps a version string to that version's field values. The keys match itemVersions so
        /// each snapshot can be paired with its fields.
        /// </summary>
        protected Dictionary<string, List<Manifest.SPField>> itemVersionFields = new Dictionary<string, List<Manifest.SPField>>();
        protected string parentWebUrl = string.Empty;
        protected Manifest.SPContentType contentType = new Manifest.SPContentType();
        /// <summary>
        /// Keyed by the file name of the temporary file that AddAttachment creates for each
        /// attachment.
        /// </summary>
        protected Dictionary<string, SPAttachment> attachments = new Dictionary<string, SPAttachment>();

        /// <summary>
        /// Fills the main listItem from the arguments and then records the given version.
        /// AddItemVersion copies identity values from listItem, so that call must stay after the
        /// assignments to listItem.
        /// </summary>
        internal ExportItemBase(Service.Types.TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl, Guid parentWebId, Guid parentListId, Guid parentFolderId, string dirName, string name, string webRelativePath, int intId, Guid docId, byte[] contentTypeId, string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, List<TargetLinkInfo> targetLinks, int? authorId, int? modifiedById, DateTime timeCreated, DateTime timeLastModified, DeploymentObjectType objectType, ListItemDocType docType, ModerationStatusType moderationStatus, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, objectType, siteUrl, cache)
        {
            string methodName = "v2010.ExportItemBase.CTOR";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                this.parentWebUrl = parentWebUrl;
                listItem.Id = itemId.ToString();
                listItem.ParentListId = parentListId.ToString();
                listItem.ParentFolderId = parentFolderId.ToString();
                listItem.ParentWebId = parentWebId.ToString();
                listItem.Name = name;
                listItem.DirName = dirName;
                listItem.IntId = intId;
                listItem.IntIdSpecified = true;
                // The file URL is the web-relative folder path combined with the item name.
                listItem.FileUrl = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, name);
                // The docType argument overwrites this value further down, so only that later
                // assignment reaches the manifest.
                listItem.DocType = ListItemDocType.File;
                // Guid.Empty means there is no document ID, and DocId is then left unset.
                if (docId != Guid.Empty)
                {
                    listItem.DocId = docId.ToString();
                }
                if (contentTypeId != null)
                {
                    // BitConverter.ToString writes bytes as dash-separated uppercase pairs. For
                    // bytes {0x01, 0x0A} it gives "01-0A", which becomes "0x010A" once the dashes
                    // are removed and the prefix is added.
                    string hex = BitConverter.ToString(contentTypeId);
                    listItem.ContentTypeId = string.Format("0x{0}", hex.Replace("-", ""));
                }
                listItem.TimeCreated = timeCreated;
                listItem.TimeLastModified = timeLastModified;
                // Setting the *Specified flags to true is what makes these value-type properties
                // appear in the serialized XML.
                listItem.TimeCreatedSpecified = listItem.TimeLastModifiedSpecified = true;
                if (authorId.HasValue)
                {
                    listItem.Author = authorId.Value.ToString();
                }
                if (modifiedById.HasValue)
                {
                    listItem.ModifiedBy = modifiedById.Value.ToString();
                }
                listItem.Version = version;
                listItem.DocType = docType;
                listItem.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                listItem.ModerationStatusSpecified = true;
                this.targetLinks = targetLinks;
                // Registers the constructor's version as the first entry. If version is null or
                // empty, AddItemVersion logs a message and records no version.
                AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Has the Comparison&lt;T&gt; shape, so it can be used to sort version snapshots. It
        /// delegates to CompareVersionStrings; any exception is logged with both version strings
        /// and then rethrown.
        /// </summary>
        internal static int CompareItemVersion(SPListItem item1, SPListItem item2)
        {
            string methodName = "v2010.ExportItemBase.CompareItemVersion";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(item1.Version, item2.Version);
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPListItem versions '{1}' and '{2}': {3}", methodName, item1.Version, item2.Version, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// The same ordering as CompareItemVersion, applied to v2013 file records. Failures are
        /// logged with both versions and rethrown.
        /// </summary>
        internal static int CompareFileVersion(v2013.Manifest.SPFile file1, v2013.Manifest.SPFile file2)
        {
            string methodName = "v2010.ExportItemBase.CompareFileVersion";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(file1.Version, file2.Version);
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPFile versions '{1}' and '{2}': {3}", methodName, file1.Version, file2.Version, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies a field into a new instance. The extra XML elements and attributes are cloned
        /// node by node, and every listed property is copied by assignment.
        /// </summary>
        private static Manifest.SPField CloneField(Manifest.SPField field)
        {
            string methodName = "v2010.ExportItemBase.CloneField";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                Manifest.SPField clone = new Manifest.SPField();
                if (field.Any != null)
                {
                    List<XmlElement> elements = new List<XmlElement>();
                    foreach (XmlElement element in field.Any)
                    {
                        // XmlElement.Clone makes a deep copy, so changing the clone's children
                        // does not touch the source field.
                        elements.Add(element.Clone() as XmlElement);
                    }
                    clone.Any = elements.ToArray();
                }
                if (field.AnyAttr != null)
                {
                    List<XmlAttribute> attributes = new List<XmlAttribute>();
                    foreach (XmlAttribute attribute in field.AnyAttr)
                    {
                        attributes.Add(attribute.Clone() as XmlAttribute);
                    }
                    clone.AnyAttr = attributes.ToArray();
                }
                clone.CanToggleHidden = field.CanToggleHidden;
                clone.ColName = field.ColName;
                clone.ColName2 = field.ColName2;
                clone.DefaultFormula = field.DefaultFormula;
                clone.DefaultValue = field.DefaultValue;
                clone.Description = field.Description;
                clone.Direction = field.Direction;
                clone.DisplayName = field.DisplayName;
                clone.DisplaySize = field.DisplaySize;
                clone.FieldId = field.FieldId;
                clone.FillInChoice = field.FillInChoice;
                clone.Filterable = field.Filterable;
                clone.FilterableBySchema = field.FilterableBySchema;
                clone.FilterableNoRecurrence = field.FilterableNoRecurrence;
                clone.FilterableNoRecurrenceBySchema = field.FilterableNoRecurrenceBySchema;
                clone.Format = field.Format;
                clone.FromBaseType = field.FromBaseType;
                clone.Hidden = field.Hidden;
                clone.ID = field.ID;
                clone.IMEMode = field.IMEMode;
                clone.Name = field.Name;
                clone.ReadOnly = field.ReadOnly;
                clone.Reorderable = field.Reorderable;
                clone.Required = field.Required;
                clone.RowOrdinal = field.RowOrdinal;
                clone.RowOrdinal2 = field.RowOrdinal2;
                clone.RowOrdinal2Specified = field.RowOrdinal2Specified;
                clone.RowOrdinalSpecified = field.RowOrdinalSpecified;
                clone.SchemaXml = field.SchemaXml;
                clone.Sealed = field.Sealed;
                clone.Sortable = field.Sortable;
                clone.SortableBySchema = field.SortableBySchema;
                clone.Title = field.Title;
                clone.Type = field.Type;
                clone.Value = field.Value;
                return clone;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Turns the list's field schema into manifest fields for one version. It walks each child
        /// node, skips the kinds of field excluded below, and fills Value and Value2 by looking up
        /// the column names in fieldValueMap. Any field that throws is logged and left out, while
        /// the rest are still returned. A null schema node returns an empty list.
        /// </summary>
        private List<Manifest.SPField> ProcessFields(XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap)
        {
            string methodName = "v2010.ExportItemBase.ProcessFields";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                List<Manifest.SPField> fields = new List<Manifest.SPField>();
                if (parentListFieldsXml != null)
                {
                    // A child that is not an element, such as a comment, has null Attributes. The
                    // lookup then throws, and the catch below skips that node.
                    foreach (XmlNode fieldNode in parentListFieldsXml.ChildNodes)
                    {
                        try
                        {
                            string fieldType = null;
                            if (fieldNode.Attributes["Type"] != null)
                            {
                                fieldType = fieldNode.Attributes["Type"].Value;
                            }
                            // fieldType is null here when the node has no Type attribute.
                            if (IsUnsupportedFieldType(fieldType))
                            {
                                continue;
                            }
                            string fieldName = null;
                            if (fieldNode.Attributes["Name"] != null)
                            {
                                fieldName = fieldNode.Attributes["Name"].Value;
                            }
                            // This is a case-sensitive prefix test. Fields whose Name starts with
                            // "Workflow" are left out.
                            if (fieldName != null && fieldName.StartsWith("Workflow"))
                            {
                                continue;
                            }
                            Manifest.SPField field = new Manifest.SPField();
                            field.Name = fieldName;
                            // The ID attribute is required. If it is missing or is not a GUID, the
                            // throw skips this field. Parsing and reformatting turns the GUID into
                            // the standard hyphenated lowercase form.
                            field.FieldId = new Guid(fieldNode.Attributes["ID"].Value).ToString();
                            if (fieldNode.Attributes["RowOrdinal"] != null)
                            {
                                // int.Parse follows the current culture. A value that is not
                                // numeric throws, and the field is skipped.
                                field.RowOrdinal = int.Parse(fieldNode.Attributes["RowOrdinal"].Value);
                            }
                            else
                            {
                                field.RowOrdinal = 0;
                            }
                            string colName = null;
                            if (fieldNode.Attributes["ColName"] != null)
                            {
                                colName = fieldNode.Attributes["ColName"].Value;
                                // A field stored in an extra row (ordinal above 0) gets a suffix
                                // added to its column name. The suffixed name is then the key used
                                // to look up that row's value in fieldValueMap.
                                if (field.RowOrdinal > 0)
                                {
                                    colName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(colName, field.RowOrdinal);
                                }
                            }
                            // Columns starting with "tp_", in any letter case, are skipped. The
                            // test runs on the name after any ordinal suffix has been added.
                            if (colName != null && colName.StartsWith("tp_", StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }
                            // If the column is not in the map, Value is not assigned. An empty
                            // string in the map is stored as null.
                            if (colName != null && fieldValueMap.ContainsKey(colName))
                            {
                                if (!string.IsNullOrEmpty(fieldValueMap[colName]))
                                {
                                    // Formatting a string with "{0}" and the invariant culture
                                    // returns the same text.
                                    field.Value = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName]);
                                }
                                else
                                {
                                    field.Value = null;
                                }
                            }
                            // ColName2 is looked up exactly as written. Unlike ColName, it gets no
                            // ordinal suffix and no "tp_" check.
                            if (fieldNode.Attributes["ColName2"] != null)
                            {
                                string colName2 = fieldNode.Attributes["ColName2"].Value;
                                if (fieldValueMap.ContainsKey(colName2))
                                {
                                    if (!string.IsNullOrEmpty(fieldValueMap[colName2]))
                                    {
                                        field.Value2 = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName2]);
                                    }
                                    else
                                    {
                                        field.Value2 = null;
                                    }
                                }
                            }
                            // A field is added only when every step above succeeded without
                            // throwing.
                            fields.Add(field);
                        }
                        catch (Exception ex)
                        {
                            // Fields that cannot be read are skipped.
                            Logger.Write(string.Format("{0} - Skipping field that could not be read: {1}", methodName, ex));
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
        /// Fills the shared contentType from a ContentType element. If the element is null,
        /// contentType is left as it was. A null contentTypeId throws in BitConverter.ToString
        /// before that check is reached.
        /// </summary>
        private void SetContentTypeInfo(byte[] contentTypeId, XmlElement contentTypeNode)
        {
            string methodName = "v2010.ExportItemBase.SetContentTypeInfo";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                string hex = BitConverter.ToString(contentTypeId);
                string contentTypeIdString = "0x" + hex.Replace("-", string.Empty);
                if (contentTypeNode != null)
                {
                    contentType.ID = contentTypeIdString;
                    contentType.ParentWebId = listItem.ParentWebId;
                    contentType.ListId = listItem.ParentListId;
                    // The content type's Scope is taken from the item's folder (DirName).
                    contentType.Scope = listItem.DirName;
                    contentType.Name = contentTypeNode.GetAttribute("Name");
                    string group = contentTypeNode.GetAttribute("Group");
                    if (!string.IsNullOrEmpty(group))
                    {
                        contentType.Group = group;
                    }
                    contentType.Description = contentTypeNode.GetAttribute("Description");
                    string attributeValue = contentTypeNode.GetAttribute("PushDownChanges");
                    // GetAttribute returns an empty string for a missing attribute. bool.Parse
                    // accepts "true" or "false" in any letter case and throws on any other text.
                    if (attributeValue.Length > 0)
                    {
                        contentType.PushDownChanges = bool.Parse(attributeValue);
                        contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        contentType.PushDownChanges = false;
                        contentType.PushDownChangesSpecified = false;
                    }
                    contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // A missing RequireClientRenderingOnNew attribute defaults to "TRUE".
                    if (contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        contentType.RequireClientRenderingOnNew = "TRUE";
                    }
                    attributeValue = contentTypeNode.GetAttribute("NextChildByte");
                    if (attributeValue.Length > 0)
                    {
                        // short.Parse throws if the text is not numeric or falls outside the Int16
                        // range.
                        short nextChildByte = short.Parse(attributeValue);
                        contentType.NextChildByte = nextChildByte;
                        contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        contentType.NextChildByteSpecified = false;
                    }
                    // ReadOnlySpecified is set only when the value is true, so a false ReadOnly is
                    // left out of the output. Hidden below works the same way.
                    bool readOnly = ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("ReadOnly"), false);
                    contentType.ReadOnly = readOnly ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    contentType.ReadOnlySpecified = readOnly;
                    bool hidden = ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("Hidden"), false);
                    contentType.Hidden = hidden ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    contentType.HiddenSpecified = hidden;
                    XmlNodeList childNodes = contentTypeNode.ChildNodes;
                    // The array is sized by the count of all child nodes. The foreach cast to
                    // XmlElement throws if any child is not an element. The children are stored by
                    // reference into the source document and are not cloned.
                    contentType.Any = new XmlElement[childNodes.Count];
                    int index = 0;
                    foreach (XmlElement child in childNodes)
                    {
                        contentType.Any[index++] = child;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Records an attachment and creates a temporary file for it through CreateFile. The method
        /// returns that file's path so the caller can write the attachment content there. The file
        /// name is the dictionary key, so adding a name that is already present throws.
        /// </summary>
        public string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, DateTime timeCreated, DateTime timeModified)
        {
            string methodName = "v2010.ExportItemBase.AddAttachment";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                SPAttachment attachment = new SPAttachment();
                attachment.Url = url;
                // Each attachment gets a newly generated Id on every call.
                attachment.Id = Guid.NewGuid().ToString();
                attachment.ParentWebId = listItem.ParentWebId;
                attachment.Name = name;
                attachment.Author = authorId.ToString();
                attachment.ModifiedBy = modifiedId.ToString();
                attachment.TimeCreated = timeCreated;
                attachment.TimeLastModified = timeModified;
                attachment.TimeCreatedSpecified = attachment.TimeLastModifiedSpecified = true;
                if (!string.IsNullOrEmpty(properties))
                {
                    // Properties are parsed only when the string is non-empty. Otherwise the
                    // attachment has no Properties array.
                    attachment.Properties = ParseMetaInfo(properties).ToArray();
                }
                string filePath = CreateFile();
                attachment.FileValue = Path.GetFileName(filePath);
                attachments.Add(attachment.FileValue, attachment);
                return filePath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a version snapshot together with its field list. A null or empty version, or a
        /// version already present, is logged and ignored. The snapshot copies Id, web, list, name,
        /// folder, IntId and ContentTypeId from listItem as they are at the time of the call.
        /// </summary>
        public void AddItemVersion(string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, ModerationStatusType moderationStatus)
        {
            string methodName = "v2010.ExportItemBase.AddItemVersion";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                if (string.IsNullOrEmpty(version))
                {
                    Logger.Write(string.Format("{0} - Specified version is null or empty.", methodName));
                    return;
                }
                if (itemVersions.ContainsKey(version))
                {
                    Logger.Write(string.Format("{0} - Version {1} has already been added.", methodName, version));
                    return;
                }
                // Both dictionaries are checked so that they only ever gain a version key
                // together.
                if (itemVersionFields.ContainsKey(version))
                {
                    Logger.Write(string.Format("{0} - Fields for version {1} have already been added.", methodName, version));
                    return;
                }
                SPListItem versionItem = new SPListItem();
                versionItem.Id = listItem.Id;
                versionItem.ParentWebId = listItem.ParentWebId;
                versionItem.ParentListId = listItem.ParentListId;
                versionItem.Name = listItem.Name;
                versionItem.DirName = listItem.DirName;
                versionItem.IntId = listItem.IntId;
                versionItem.IntIdSpecified = true;
                versionItem.Version = version;
                // The content type ID is copied now. A later SetItemContentTypeId call does not
                // change snapshots that were already taken.
                versionItem.ContentTypeId = listItem.ContentTypeId;
                if (authorId.HasValue)
                {
                    versionItem.Author = authorId.Value.ToString();
                }
                if (modifiedById.HasValue)
                {
                    versionItem.ModifiedBy = modifiedById.Value.ToString();
                }
                versionItem.TimeCreated = timeCreated;
                versionItem.TimeLastModified = timeLastModified;
                versionItem.TimeCreatedSpecified = versionItem.TimeLastModifiedSpecified = true;
                versionItem.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                versionItem.ModerationStatusSpecified = true;
                itemVersions.Add(version, versionItem);
                // The fields are built from the schema and value map passed for this version. For
                // example, the same column can have different values in version "1.0" and version
                // "2.0".
                itemVersionFields.Add(version, ProcessFields(parentListFieldsXml, fieldValueMap));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// With a named version, adds one field to that version only, and logs a message if the
        /// version is unknown. With a null or empty version, adds a separate SPField instance to
        /// every version already recorded. If no versions exist, nothing is added.
        /// </summary>
        public void AddField(string versionToAddFieldTo, string name, string fieldId, string value)
        {
            string methodName = "v2010.ExportItemBase.AddField";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                if (!string.IsNullOrEmpty(versionToAddFieldTo))
                {
                    if (itemVersionFields.ContainsKey(versionToAddFieldTo))
                    {
                        Manifest.SPField field = new Manifest.SPField();
                        field.Name = name;
                        field.FieldId = fieldId;
                        field.Value = value;
                        itemVersionFields[versionToAddFieldTo].Add(field);
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Specified version does not exist: {1} ", methodName, versionToAddFieldTo));
                    }
                    return;
                }
                foreach (SPListItem versionItem in itemVersions.Values)
                {
                    // Creates a missing field list before appending, so the indexer on the next
                    // lines cannot throw.
                    if (!itemVersionFields.ContainsKey(versionItem.Version))
                    {
                        itemVersionFields.Add(versionItem.Version, new List<Manifest.SPField>());
                    }
                    Manifest.SPField field = new Manifest.SPField();
                    field.Name = name;
                    field.FieldId = fieldId;
                    field.Value = value;
                    itemVersionFields[versionItem.Version].Add(field);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Replaces the main item's content type ID with the hex form of the given bytes. A null
        /// array leaves the ID unchanged. Version snapshots keep the ID they copied when they were
        /// added.
        /// </summary>
        public void SetItemContentTypeId(byte[] contentTypeId)
        {
            string methodName = "v2010.ExportItemBase.SetItemContentTypeId";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                if (contentTypeId != null)
                {
                    string hex = BitConverter.ToString(contentTypeId);
                    listItem.ContentTypeId = string.Format("0x{0}", hex.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Searches an XML fragment of ContentType elements for the item's content type ID. When it
        /// finds a match, it fills contentType through SetContentTypeInfo and returns true. A null
        /// contentTypeId throws in BitConverter.ToString.
        /// </summary>
        public bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes)
        {
            string methodName = "v2010.ExportItemBase.AddContentTypeFromAllListsTable";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                string hex = BitConverter.ToString(contentTypeId);
                string contentTypeIdString = "0x" + hex.Replace("-", string.Empty);
                // The fragment may hold several sibling elements, and LoadXml needs a single root,
                // so the fragment is wrapped in one. A null contentTypes gives an empty root, and
                // the method then returns false.
                string xml = "<ContentTypes>" + contentTypes + "</ContentTypes>";
                XmlDocument document = new XmlDocument();
                // With no resolver, loading the document does not fetch external DTDs or entities.
                document.XmlResolver = null;
                document.LoadXml(xml);
                XmlElement contentTypeNode = null;
                foreach (XmlElement element in document.GetElementsByTagName("ContentType"))
                {
                    // This is an exact, case-sensitive comparison against an uppercase hex string.
                    // For example, an ID attribute written as "0x010a" would not match "0x010A".
                    // Only the first matching element is used.
                    if (element.GetAttribute("ID") == contentTypeIdString)
                    {
                        contentTypeNode = element;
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
        /// Runs the same ID search as AddContentTypeFromListOfContentTypes but changes no state. A
        /// null or empty contentTypes returns false before contentTypeId is read, so in that case a
        /// null ID does not throw.
        /// </summary>
        public bool IsContentTypeDefinitionInList(byte[] contentTypeId, string contentTypes)
        {
            string methodName = "v2010.ExportItemBase.IsContentTypeDefinitionInList";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                bool found = false;
                if (!string.IsNullOrEmpty(contentTypes))
                {
                    string hex = BitConverter.ToString(contentTypeId);
                    string contentTypeIdString = "0x" + hex.Replace("-", string.Empty);
                    string xml = "<ContentTypes>" + contentTypes + "</ContentTypes>";
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml(xml);
                    foreach (XmlElement element in document.GetElementsByTagName("ContentType"))
                    {
                        if (element.GetAttribute("ID") == contentTypeIdString)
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
        /// Stores the thread index as a "0x" hex string on the main item only. A null array leaves
        /// ThreadIndex unchanged.
        /// </summary>
        public void SetThreadIndex(byte[] threadIndex)
        {
            string methodName = "v2010.ExportItemBase.SetThreadIndex";
            Logger.MethodStart(methodName, new object[0]);
            try
            {
                if (threadIndex != null)
                {
                    string hex = BitConverter.ToString(threadIndex);
                    listItem.ThreadIndex = string.Format("0x{0}", hex.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
    }
    #endregion
}
