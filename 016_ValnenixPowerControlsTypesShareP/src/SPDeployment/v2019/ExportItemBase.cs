/*
 * Builds the manifest record for one exported SharePoint list item or document: the item itself,
 * one snapshot per version with its field values, its content type definition, its attachments and
 * its thread index. The constructor fills the shared listItem from the caller's identifiers and
 * then registers the first version, so each version snapshot copies identity values from listItem
 * as they stand when that version is added. Field values arrive as a column-name-to-value map and
 * are matched against the list's field schema XML, which drops unsupported, workflow and internal
 * columns. Content type data comes from a fragment of ContentType elements searched by hex ID.
 * Callers add further versions, extra fields, attachments and the thread index after construction.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
    using Valnenix.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    using Service.Types;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;

    /// <summary>
    /// Holds per-item state shared by the methods below; itemVersions and itemVersionFields are
    /// both keyed by the version string, and AddItemVersion fills them together.
    /// </summary>
    internal abstract class ExportItemBase : ExportPackageBuilder, IExportItemBase
    {
        /// <summary>
        /// Kept as the reference passed to the constructor; nothing in this class reads or changes
        /// the list.
        /// </summary>
        protected List<TargetLinkInfo> targetLinks;
        /// <summary>
        /// The item-level record. Its identity values are copied into each version snapshot when
        /// that version is added, so later changes to it do not reach snapshots already stored.
        /// </summary>
        protected SPListItem listItem = new SPListItem();
        /// <summary>
        /// A fresh GUID per instance becomes the manifest Id of the item and of every version
        /// snapshot, independent of docId or the integer item ID.
        /// </summary>
        protected Guid itemId = Guid.NewGuid();
        /// <summary>
        /// Version snapshots keyed by version string, for example "1.0" and "2.0"; a second
        /// AddItemVersion call with the same string is ignored.
        /// </summary>
        protected Dictionary<string, SPListItem> itemVersions = new Dictionary<string, SPListItem>();
        /// <summary>
        /// Field lists per version, keyed like itemVersions; AddField can append to these lists
        /// after a version exists.
        /// </summary>
        protected Dictionary<string, List<SPField>> itemVersionFields = new Dictionary<string, List<SPField>>();
        protected String parentWebUrl = String.Empty;
        /// <summary>
        /// Keeps its default values until SetContentTypeInfo runs, which happens only when
        /// AddContentTypeFromListOfContentTypes finds a matching definition.
        /// </summary>
        protected SPContentType contentType = new SPContentType();
        /// <summary>
        /// Keyed by the attachment's stored file name, so each created file can be added once; a
        /// repeated key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        protected Dictionary<string, SPAttachment> attachments = new Dictionary<string, SPAttachment>();

        internal ExportItemBase(TargetInformation targetInformation, string temporaryFolder, string siteUrl, string parentWebUrl, Guid parentWebId, Guid parentListId, Guid parentFolderId,
            string dirName, string name, string webRelativePath, int intId, Guid docId, byte[] contentTypeId, string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
            List<TargetLinkInfo> targetLinks, int? authorId, int? modifiedById, DateTime timeCreated, DateTime timeLastModified, DeploymentObjectType objectType,
            ListItemDocType docType, ModerationStatusType moderationStatus, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, objectType, siteUrl, cache)
        {
            const string methodName = "v2019.ExportItemBase.CTOR";
            Logger.MethodStart(methodName);

            try
            {
                this.parentWebUrl = parentWebUrl;

                // The generated itemId, not the source item's ID, becomes the manifest Id; the
                // source's integer ID goes to IntId and its document GUID to DocId.
                this.listItem.Id = itemId.ToString();
                this.listItem.ParentListId = parentListId.ToString();
                this.listItem.ParentFolderId = parentFolderId.ToString();
                this.listItem.ParentWebId = parentWebId.ToString();
                this.listItem.Name = name;
                this.listItem.DirName = dirName;
                this.listItem.IntId = intId;
                // IntIdSpecified and the other Specified flags follow the XmlSerializer convention
                // of emitting a value-type member only when its flag is true.
                this.listItem.IntIdSpecified = true;
                // FileUrl is the web-relative folder path joined with the item name through the
                // shared path helper.
                this.listItem.FileUrl = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, name);
                this.listItem.DocType = ListItemDocType.File;
                // When docId is Guid.Empty, DocId stays unset.
                if (docId != Guid.Empty)
                {
                    this.listItem.DocId = docId.ToString();
                }

                if (contentTypeId != null)
                {
                    // BitConverter.ToString writes each byte as two uppercase hex digits joined by
                    // hyphens; removing the hyphens and prefixing 0x turns bytes 01 01 00 7A into
                    // 0x0101007A. A null array leaves ContentTypeId unset.
                    string contentTypeSequence = BitConverter.ToString(contentTypeId);
                    listItem.ContentTypeId = string.Format("0x{0}", contentTypeSequence.Replace("-", ""));
                }

                listItem.TimeCreated = timeCreated;
                listItem.TimeLastModified = timeLastModified;
                listItem.TimeCreatedSpecified = this.listItem.TimeLastModifiedSpecified = true;

                // Nullable user IDs are written only when present, as decimal strings.
                if (authorId.HasValue)
                {
                    listItem.Author = authorId.Value.ToString();
                }
                if (modifiedById.HasValue)
                {
                    listItem.ModifiedBy = modifiedById.Value.ToString();
                }

                this.listItem.Version = version;
                this.listItem.DocType = docType;
                // The moderation status enum is translated to the manifest's type by the base
                // builder helper and flagged as specified, so it is serialized.
                this.listItem.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                this.listItem.ModerationStatusSpecified = true;

                this.targetLinks = targetLinks;

                // Runs last so the first version snapshot copies the Id, names, IntId and
                // ContentTypeId just set on listItem; a null or empty version means no snapshot
                // and no field list are created.
                this.AddItemVersion(version, parentListFieldsXml, fieldValueMap, timeCreated, timeLastModified, authorId, modifiedById, moderationStatus);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Has the Comparison&lt;SPListItem&gt; signature, so it can be passed to List.Sort to
        /// order snapshots by version. The result comes from the shared version-string comparer,
        /// and any exception is logged with both version strings and rethrown unchanged.
        /// </summary>
        internal static int CompareItemVersion(SPListItem item1, SPListItem item2)
        {
            const string methodName = "v2019.ExportItemBase.CompareItemVersion";
            Logger.MethodStart(methodName);

            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(item1.Version, item2.Version);
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPListItem versions '{1}' and '{2}': {3}", methodName, item1.Version, item2.Version, ex));
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Works like CompareItemVersion but on SPFile records, comparing their Version strings and
        /// logging and rethrowing on failure.
        /// </summary>
        internal static int CompareFileVersion(SPFile file1, SPFile file2)
        {
            const string methodName = "v2019.ExportItemBase.CompareFileVersion";
            Logger.MethodStart(methodName);

            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(file1.Version, file2.Version);
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPFile versions '{1}' and '{2}': {3}", methodName, file1.Version, file2.Version, ex));
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Produces a new SPField. Elements and attributes in Any and AnyAttr are duplicated with
        /// XmlNode.Clone, which copies the whole subtree, so the copy does not share those nodes
        /// with the source; the other listed properties are copied by assignment. A null Any or
        /// AnyAttr stays null on the copy.
        /// </summary>
        private static SPField CloneField(SPField field)
        {
            const string methodName = "v2019.ExportItemBase.CloneField";
            Logger.MethodStart(methodName);

            try
            {
                SPField f = new SPField();

                if (field.Any != null)
                {
                    List<XmlElement> elements = new List<XmlElement>();

                    foreach (XmlElement element in field.Any)
                    {
                        // Clone returns an XmlNode, and the as cast turns it back into XmlElement
                        // for the typed array.
                        elements.Add(element.Clone() as XmlElement);
                    }

                    f.Any = elements.ToArray();
                }

                if (field.AnyAttr != null)
                {
                    List<XmlAttribute> attributes = new List<XmlAttribute>();

                    foreach (XmlAttribute attribute in field.AnyAttr)
                    {
                        attributes.Add(attribute.Clone() as XmlAttribute);
                    }

                    f.AnyAttr = attributes.ToArray();
                }

                f.CanToggleHidden = field.CanToggleHidden;
                f.ColName = field.ColName;
                f.ColName2 = field.ColName2;
                f.DefaultFormula = field.DefaultFormula;
                f.DefaultValue = field.DefaultValue;
                f.Description = field.Description;
                f.Direction = field.Direction;
                f.DisplayName = field.DisplayName;
                f.DisplaySize = field.DisplaySize;
                f.FieldId = field.FieldId;
                f.FillInChoice = field.FillInChoice;
                f.Filterable = field.Filterable;
                f.FilterableBySchema = field.FilterableBySchema;
                f.FilterableNoRecurrence = field.FilterableNoRecurrence;
                f.FilterableNoRecurrenceBySchema = field.FilterableNoRecurrenceBySchema;
                f.Format = field.Format;
                f.FromBaseType = field.FromBaseType;
                f.Hidden = field.Hidden;
                f.ID = field.ID;
                f.IMEMode = field.IMEMode;
                f.Name = field.Name;
                f.ReadOnly = field.ReadOnly;
                f.Reorderable = field.Reorderable;
                f.Required = field.Required;
                f.RowOrdinal = field.RowOrdinal;
                f.RowOrdinal2 = field.RowOrdinal2;
                f.RowOrdinal2Specified = field.RowOrdinal2Specified;
                f.RowOrdinalSpecified = field.RowOrdinalSpecified;
                f.SchemaXml = field.SchemaXml;
                f.Sealed = field.Sealed;
                f.Sortable = field.Sortable;
                f.SortableBySchema = field.SortableBySchema;
                f.Title = field.Title;
                f.Type = field.Type;
                f.Value = field.Value;

                return f;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Turns the list's field schema into value-bearing SPField records for one version. Each
        /// child of parentListFieldsXml is one field definition, and its ColName is the key into
        /// fieldValueMap. A null schema yields an empty list. An exception while reading one field,
        /// such as a missing or malformed ID, a non-numeric RowOrdinal or a child node without
        /// attributes, is logged, and only that field is skipped.
        /// </summary>
        private List<SPField> ProcessFields(XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap)
        {
            const string methodName = "v2019.ExportItemBase.ProcessFields";
            Logger.MethodStart(methodName);

            try
            {

                List<SPField> fields = new List<SPField>();

                if (parentListFieldsXml != null)
                {
                    // CodePlex issue #63811: There is no need to store columns of unsupported field types in manifest files.
                    this.AddUnsupportedFieldTypesToBaseSet(new List<string> { "Geolocation" });

                    // Geolocation is registered with the base set on each call before the loop, so
                    // IsUnsupportedFieldType can reject those definitions.
                    foreach (XmlNode fld in parentListFieldsXml.ChildNodes)
                    {
                        try
                        {
                            string type = null;
                            // Attributes["Type"] returns null when the attribute is absent, so a
                            // definition without Type reaches IsUnsupportedFieldType with null.
                            if (fld.Attributes["Type"] != null)
                            {
                                type = fld.Attributes["Type"].Value;
                            }

                            if (IsUnsupportedFieldType(type))
                            {
                                continue;
                            }

                            string name = null;
                            if (fld.Attributes["Name"] != null)
                            {
                                name = fld.Attributes["Name"].Value;
                            }

                            // Definitions whose internal name begins with "Workflow" are dropped;
                            // the check is case-sensitive.
                            if (name != null && name.StartsWith("Workflow"))
                            {
                                continue;
                            }

                            SPField f = new SPField();
                            f.Name = name;
                            // Passing the ID through Guid normalizes it to lowercase hyphenated
                            // form, so a braced or uppercase ID is written the same way. A missing
                            // or non-GUID ID throws, and the catch below skips the field.
                            f.FieldId = new Guid(fld.Attributes["ID"].Value).ToString();

                            // RowOrdinal defaults to 0 when absent; int.Parse uses the current
                            // culture and throws on non-numeric text.
                            if (fld.Attributes["RowOrdinal"] != null)
                            {
                                f.RowOrdinal = int.Parse(fld.Attributes["RowOrdinal"].Value);
                            }
                            else
                            {
                                f.RowOrdinal = 0;
                            }

                            string colName = null;
                            if (fld.Attributes["ColName"] != null)
                            {
                                colName = fld.Attributes["ColName"].Value;
                                // When RowOrdinal is above 0, the column name gets the ordinal
                                // suffix from MultiOrdinalRowsDataMerger, so the matching key in
                                // fieldValueMap must carry the same suffix; ordinal 0 uses the
                                // plain ColName.
                                if (f.RowOrdinal > 0)
                                {
                                    colName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(colName, f.RowOrdinal);
                                }
                            }

                            // Clean only meta columns in the source item version
                            if (colName != null && colName.StartsWith("tp_", StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }

                            // A field with no ColName, or whose column is not in the map, is still
                            // added with Value null. An empty string in the map also becomes null,
                            // so empty and missing values look the same in the manifest.
                            if (colName != null && fieldValueMap.ContainsKey(colName))
                            {
                                if (!string.IsNullOrEmpty(fieldValueMap[colName]))
                                {
                                    // Formatting a string through "{0}" with the invariant culture
                                    // returns the same text.
                                    f.Value = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName]);
                                }
                                else
                                {
                                    f.Value = null;
                                }
                            }

                            // Added to support Hyperlink ColName2
                            if (fld.Attributes["ColName2"] != null)
                            {
                                // ColName2 is looked up as written, without the ordinal suffix
                                // applied to ColName, and fills Value2 under the same
                                // empty-to-null rule.
                                string colName2 = fld.Attributes["ColName2"].Value;
                                if (fieldValueMap.ContainsKey(colName2))
                                {
                                    if (!string.IsNullOrEmpty(fieldValueMap[colName2]))
                                    {
                                        f.Value2 = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName2]);
                                    }
                                    else
                                    {
                                        f.Value2 = null;
                                    }
                                }
                            }

                            // Only definitions that passed every filter above reach the result
                            // list.
                            fields.Add(f);
                        }
                        catch (Exception ex)
                        {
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
        /// Fills the contentType member from one ContentType element. A null node leaves
        /// contentType untouched, but a null contentTypeId makes BitConverter.ToString throw before
        /// the node is checked.
        /// </summary>
        private void SetContentTypeInfo(byte[] contentTypeId, XmlElement contentTypeNode)
        {
            const string methodName = "v2019.ExportItemBase.SetContentTypeInfo";
            Logger.MethodStart(methodName);

            try
            {
                string contentTypeSequence = BitConverter.ToString(contentTypeId);
                string contentTypeString = "0x" + contentTypeSequence.Replace("-", string.Empty);

                if (contentTypeNode != null)
                {
                    // CodePlex issue #63811: Use ContentTypeId (via contentTypeSequence) from parent list item rather than what is returned by GetContentTypes method.
                    this.contentType.ID = contentTypeString;
                    // The web and list IDs and the scope come from listItem rather than from the
                    // XML, tying the content type to this item's list and folder path.
                    this.contentType.ParentWebId = this.listItem.ParentWebId;
                    this.contentType.ListId = this.listItem.ParentListId;
                    this.contentType.Scope = this.listItem.DirName;

                    // GetAttribute returns an empty string for a missing attribute, so Name and
                    // Description become empty strings, not null.
                    this.contentType.Name = contentTypeNode.GetAttribute("Name");
                    string group = contentTypeNode.GetAttribute("Group");
                    // Group is overwritten only when the attribute has a value; otherwise
                    // contentType keeps its earlier Group.
                    if (!string.IsNullOrEmpty(group))
                    {
                        this.contentType.Group = group;
                    }
                    this.contentType.Description = contentTypeNode.GetAttribute("Description");

                    string pushDownChanges = contentTypeNode.GetAttribute("PushDownChanges");
                    // bool.Parse accepts only true or false in any letter case and throws on other
                    // text such as 1. An absent attribute leaves PushDownChanges false and
                    // unspecified.
                    if (pushDownChanges.Length > 0)
                    {
                        this.contentType.PushDownChanges = bool.Parse(pushDownChanges);
                        this.contentType.PushDownChangesSpecified = true;
                    }
                    else
                    {
                        this.contentType.PushDownChanges = false;
                        this.contentType.PushDownChangesSpecified = false;
                    }

                    this.contentType.RequireClientRenderingOnNew = contentTypeNode.GetAttribute("RequireClientRenderingOnNew");
                    // A missing RequireClientRenderingOnNew attribute is written as "TRUE".
                    if (this.contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        this.contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    string nextChildByte = contentTypeNode.GetAttribute("NextChildByte");
                    if (nextChildByte.Length > 0)
                    {
                        // short.Parse throws for non-numeric text or values outside -32768 to
                        // 32767.
                        short nextChildByteValue = short.Parse(nextChildByte);
                        this.contentType.NextChildByte = nextChildByteValue;
                        this.contentType.NextChildByteSpecified = true;
                    }
                    else
                    {
                        this.contentType.NextChildByteSpecified = false;
                    }

                    // ReadOnly and Hidden are marked specified only when true, so a false value is
                    // left out of the serialized content type.
                    bool hasReadOnlyValue = ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("ReadOnly"), false);
                    this.contentType.ReadOnly = hasReadOnlyValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    this.contentType.ReadOnlySpecified = hasReadOnlyValue;

                    bool hasHiddenValue = ExportPackageBuilderBase.GetBoolean(contentTypeNode.GetAttribute("Hidden"), false);
                    this.contentType.Hidden = hasHiddenValue ? TRUEFALSE.TRUE : TRUEFALSE.FALSE;
                    this.contentType.HiddenSpecified = hasHiddenValue;

                    // Child nodes are stored by reference, not cloned, so the content type holds
                    // nodes that still belong to the caller's XmlDocument. The array length equals
                    // ChildNodes.Count, and the loop casts every child to XmlElement.
                    XmlNodeList contentTypes = contentTypeNode.ChildNodes;
                    this.contentType.Any = new XmlElement[contentTypes.Count];
                    int i = 0;
                    foreach (XmlElement childNode in contentTypes)
                    {
                        this.contentType.Any[i++] = childNode;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Add attachment to file being created.
        /// </summary>
        /// <param name="name">Agreed attachment name.</param>
        /// <param name="url">Source URL for attachment file.</param>
        public string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, DateTime timeCreated, DateTime timeModified)
        {
            const string methodName = "v2013.ExportItemBase.AddAttachment";
            Logger.MethodStart(methodName);

            try
            {
                SPAttachment attachment = new SPAttachment();
                attachment.Url = url;
                // Each attachment gets a new GUID as its Id, and its parent web comes from
                // listItem.
                attachment.Id = Guid.NewGuid().ToString();
                attachment.ParentWebId = this.listItem.ParentWebId;
                attachment.Name = name;
                attachment.Author = authorId.ToString();
                attachment.ModifiedBy = modifiedId.ToString();
                attachment.TimeCreated = timeCreated;
                attachment.TimeLastModified = timeModified;
                attachment.TimeCreatedSpecified = attachment.TimeLastModifiedSpecified = true;

                // Properties are parsed by ParseMetaInfo only when the string is non-empty;
                // otherwise Properties stays unset.
                if (!string.IsNullOrEmpty(properties))
                {
                    attachment.Properties = ParseMetaInfo(properties).ToArray();
                }

                // CreateFile supplies the path. Only its file name is stored in FileValue and used
                // as the dictionary key, while the full path is returned to the caller.
                string attachmentPath = this.CreateFile();
                attachment.FileValue = Path.GetFileName(attachmentPath);
                this.attachments.Add(attachment.FileValue, attachment);

                return attachmentPath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Add item properties to file being created.
        /// </summary>
        /// <param name="version">Agreed version.</param>
        /// <param name="parentListFieldsXml">Fields of parent list.</param>
        /// <param name="fieldValueMap">Name-value pairs of item fields.</param>
        /// <param name="timeCreated">Time created.</param>
        /// <param name="timeLastModified">Time modified.</param>
        /// <param name="authorId">Author's ID.</param>
        /// <param name="modifiedById">ModifiedBy's ID.</param>
        public void AddItemVersion(string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap, DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, ModerationStatusType moderationStatus)
        {
            const string methodName = "v2019.ExportItemBase.AddItemVersion";
            Logger.MethodStart(methodName);

            try
            {
                // Three guards turn the call into a logged no-op: an empty version, a version
                // already in itemVersions, or one already in itemVersionFields. None of them
                // throws.
                if (string.IsNullOrEmpty(version))
                {
                    Logger.Write(string.Format("{0} - Specified version is null or empty.", methodName));
                    return;
                }

                if (this.itemVersions.ContainsKey(version))
                {
                    Logger.Write(string.Format("{0} - Version {1} has already been added.", methodName, version));
                    return;
                }

                if (this.itemVersionFields.ContainsKey(version))
                {
                    Logger.Write(string.Format("{0} - Fields for version {1} have already been added.", methodName, version));
                    return;
                }

                // The snapshot copies Id, web, list, name, folder, IntId and ContentTypeId from
                // listItem as they are at this moment; a later SetItemContentTypeId changes only
                // listItem, not snapshots already stored.
                SPListItem item = new SPListItem();
                item.Id = this.listItem.Id;
                item.ParentWebId = this.listItem.ParentWebId;
                item.ParentListId = this.listItem.ParentListId;
                item.Name = this.listItem.Name;
                item.DirName = this.listItem.DirName;
                item.IntId = this.listItem.IntId;
                item.IntIdSpecified = true;
                item.Version = version;
                item.ContentTypeId = this.listItem.ContentTypeId;
                if (authorId.HasValue)
                {
                    item.Author = authorId.Value.ToString();
                }
                if (modifiedById.HasValue)
                {
                    item.ModifiedBy = modifiedById.Value.ToString();
                }
                item.TimeCreated = timeCreated;
                item.TimeLastModified = timeLastModified;
                item.TimeCreatedSpecified = item.TimeLastModifiedSpecified = true;

                item.ModerationStatus = ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                item.ModerationStatusSpecified = true;

                // The snapshot is stored first, then the field list is built from the schema and
                // this version's value map under the same key.
                this.itemVersions.Add(version, item);
                this.itemVersionFields.Add(version, ProcessFields(parentListFieldsXml, fieldValueMap));
            }
            finally
            {

                Logger.MethodEnd(methodName);
            }

        }

        /// <summary>
        /// Add field to file being created.
        /// </summary>
        /// <param name="name">Name of field.</param>
        /// <param name="fieldId">Field ID.</param>
        /// <param name="value">Value of field.</param>
        public void AddField(string versionToAddFieldTo, string name, string fieldId, string value)
        {
            const string methodName = "v2013.ExportItemBase.AddField";
            Logger.MethodStart(methodName);

            try
            {
                // With a version given, the field goes only to that version's list, and an unknown
                // version is logged and ignored. With a null or empty version, each stored
                // snapshot gets its own SPField instance, and a missing list is created first;
                // with no snapshots nothing is added.
                if (!string.IsNullOrEmpty(versionToAddFieldTo))
                {
                    if (this.itemVersionFields.ContainsKey(versionToAddFieldTo))
                    {
                        SPField f = new SPField();
                        f.Name = name;
                        f.FieldId = fieldId;
                        f.Value = value;

                        this.itemVersionFields[versionToAddFieldTo].Add(f);
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Specified version does not exist: {1} ", methodName, versionToAddFieldTo));
                    }
                }
                else
                {
                    foreach (SPListItem itemVersion in this.itemVersions.Values)
                    {
                        if (!this.itemVersionFields.ContainsKey(itemVersion.Version))
                        {
                            this.itemVersionFields.Add(itemVersion.Version, new List<SPField>());
                        }

                        SPField f = new SPField();
                        f.Name = name;
                        f.FieldId = fieldId;
                        f.Value = value;

                        this.itemVersionFields[itemVersion.Version].Add(f);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Set content type ID of item being created.
        /// </summary>
        /// <param name="contentTypeId">Content type ID.</param>
        public void SetItemContentTypeId(byte[] contentTypeId)
        {
            const string methodName = "v2013.ExportItemBase.SetItemContentTypeId";
            Logger.MethodStart(methodName);

            try
            {
                // Uses the same hex conversion as the constructor, so bytes 01 01 give 0x0101;
                // null keeps the current value. Only listItem is changed.
                if (contentTypeId != null)
                {
                    string contentTypeSequence = BitConverter.ToString(contentTypeId);
                    listItem.ContentTypeId = string.Format("0x{0}", contentTypeSequence.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Searches a fragment of ContentType elements for the one whose ID equals the hex form of
        /// contentTypeId. When one is found, it is loaded into contentType through
        /// SetContentTypeInfo. Returns whether a match was found.
        /// </summary>
        public bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes)
        {
            const string methodName = "v2013.ExportItemBase.AddContentTypeFromAllListsTable";
            Logger.MethodStart(methodName);

            try
            {
                string contentTypeSequence = BitConverter.ToString(contentTypeId);
                string contentTypeString = "0x" + contentTypeSequence.Replace("-", string.Empty);
                // Wrapping the fragment in a ContentTypes root lets several sibling ContentType
                // elements parse as one document. A null string concatenates as empty and gives a
                // root with no matches; malformed text makes LoadXml throw XmlException.
                string xmlText = "<ContentTypes>" + contentTypes + "</ContentTypes>";
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities
                // that the fragment references.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlText);

                //ReadOnly attribute not needed for contents in lists' ContentTypes property, so we are ignoring it by using GetElementByTagName
                XmlElement fontSizeElement = null;
                XmlNodeList contentTypeList = xmlDoc.GetElementsByTagName("ContentType");
                foreach (XmlElement elem in contentTypeList)
                {
                    // The match is an exact ordinal comparison against uppercase hex from
                    // BitConverter, so 0x010A matches but 0x010a does not. The first match wins,
                    // and GetElementsByTagName finds ContentType elements at any depth.
                    if (elem.GetAttribute("ID") == contentTypeString)
                    {
                        fontSizeElement = elem;
                        break;
                    }
                }

                if (fontSizeElement != null)
                {
                    this.SetContentTypeInfo(contentTypeId, fontSizeElement);
                }

                return fontSizeElement != null;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Runs the same search as AddContentTypeFromListOfContentTypes without touching
        /// contentType. A null or empty contentTypes returns false before contentTypeId is
        /// converted.
        /// </summary>
        public bool IsContentTypeDefinitionInList(byte[] contentTypeId, string contentTypes)
        {
            const string methodName = "v2019.ExportItemBase.IsContentTypeDefinitionInList";
            Logger.MethodStart(methodName);

            try
            {
                bool isContentTypeDefinitionInList = false;
                if (!string.IsNullOrEmpty(contentTypes))
                {
                    string contentTypeSequence = BitConverter.ToString(contentTypeId);
                    string contentTypeString = "0x" + contentTypeSequence.Replace("-", string.Empty);

                    string xmlText = "<ContentTypes>" + contentTypes + "</ContentTypes>";
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(xmlText);

                    //ReadOnly attribute not needed for contents in lists' ContentTypes property, so we are ignoring it by using GetElementByTagName
                    XmlNodeList contentTypeList = xmlDoc.GetElementsByTagName("ContentType");
                    foreach (XmlElement elem in contentTypeList)
                    {
                        if (elem.GetAttribute("ID") == contentTypeString)
                        {
                            isContentTypeDefinitionInList = true;
                            break;
                        }
                    }
                }
                return isContentTypeDefinitionInList;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Set thread index of file being created.
        /// </summary>
        /// <param name="threadIndex">threadIndex of file being created.</param>
        public void SetThreadIndex(byte[] threadIndex)
        {
            const string methodName = "v2019.ExportItemBase.SetThreadIndex";
            Logger.MethodStart(methodName);

            try
            {
                // The thread index is stored as 0x-prefixed uppercase hex, so bytes 01 D2 give
                // 0x01D2; null leaves ThreadIndex unchanged.
                if (threadIndex != null)
                {
                    String s = BitConverter.ToString(threadIndex);
                    listItem.ThreadIndex = string.Format("0x{0}", s.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
    }
}
