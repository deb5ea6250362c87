namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
    using System;
    using System.Xml;
    using System.Xml.XPath;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;
    using Valnenix.Diagnostics;
    using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;


    ///<summary>
    ///This class represents various types of SharePoint items. A package can be created from the ExportItemBase object.
    ///This class has certain methods for adding files and attachments to items and the ability to specify the field information
    ///for an item. There are methods from adding SharePoint items like versions and attachments and methods for updating
    ///those items.
    ///</summary>
    internal abstract class ExportItemBase : ExportPackageBuilder, IExportItemBase
    {
        protected List<TargetLinkInfo> targetLinks;
        protected SPListItem listItem = new SPListItem();
        protected Guid itemId = Guid.NewGuid();
        protected Dictionary<string, SPListItem> itemVersions = new Dictionary<string, SPListItem>();
        protected Dictionary<string, List<SPField>> itemVersionFields = new Dictionary<string, List<SPField>>();
        protected string parentWebUrl = string.Empty;
        protected SPContentType contentType = new SPContentType();
        protected Dictionary<string, SPAttachment> attachments = new Dictionary<string, SPAttachment>();
        

        ///<summary>
        ///Initializes the export item and adds its first version
        ///</summary>
        ///<param name="parentWebUrl">The web site URL for the item</param>
        ///<param name="parentWebId">The web site ID for the item</param>
        ///<param name="parentListId">The list ID for the item</param>
        ///<param name="parentFolderId">The folder ID for the item</param>
        ///<param name="dirName">The directory name for the item</param>
        ///<param name="name">The name of the item</param>
        ///<param name="webRelativePath">The web relative path for the item</param>
        ///<param name="intId">The integer ID of the item</param>
        ///<param name="docId">The document ID for the item</param>
        ///<param name="version">The version for the item</param>
        ///<param name="parentListFieldsXml">The fields of the parent list as XML</param>
        ///<param name="fieldValueMap">The map of field value</param>
        ///<param name="targetLinks">A list of all the target links that exist for the item</param>
        ///<param name="authorId">The ID of the author of the item</param>
        ///<param name="modifiedById">The ID of the last person who modified the list</param>
        ///<param name="timeCreated">The time the item was created</param>
        ///<param name="timeLastModified">The time the item was last modified</param>
        ///<param name="objectType">The type of item to create</param>
        ///<param name="docType">The document type of the item</param>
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
            System.Xml.XmlNode parentListFieldsXml,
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
        	string methodName = "v2007.ExportItemBase.CTOR";
        	Logger.MethodStart(methodName);
        	
            try {		
                this.parentWebUrl = parentWebUrl;

                // Set up the item
                this.listItem.Id = this.itemId.ToString();
                this.listItem.ParentListId = parentListId.ToString();
                this.listItem.ParentFolderId = parentFolderId.ToString();
                this.listItem.ParentWebId = parentWebId.ToString();
                this.listItem.Name = name;
                this.listItem.DirName = dirName;
                this.listItem.IntId = intId;
                this.listItem.IntIdSpecified = true;
                this.listItem.FileUrl = SharePointStaticFunctions.CombineSharePointPaths(webRelativePath, name);
                this.listItem.DocType = ListItemDocType.File;

                if (docId != Guid.Empty)
                {
                    this.listItem.DocId = docId.ToString();
                }

                // Set up the content type
                if (contentTypeId != null)
                {
                    string temp = BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}",
                        temp.Replace("-", ""));
                }

                this.listItem.TimeCreated = timeCreated;
                this.listItem.TimeLastModified = timeLastModified;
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
                this.listItem.ModerationStatus = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007.ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                this.listItem.ModerationStatusSpecified = true;
                
                this.targetLinks = targetLinks;

                this.AddItemVersion(
                    version,
                    parentListFieldsXml,
                    fieldValueMap,
                    timeCreated,
                    timeLastModified,
                    authorId,
                    modifiedById,
                    moderationStatus);
            } finally {
        		Logger.MethodEnd(methodName);
            }
        }

        #region Static Functions
        ///<summary>
        ///Compares the version of two list items and returns an intenger describing which version is newer
        ///</summary>
        ///<param name="item1">The first item to compare versions for</param>
        ///<param name="item2">The second item to compare versions for</param>
        ///<returns>0 if item1.version == item2.version, 1 if item1.version > item2.version, 
        ///-1 if item1.version < item2.version</returns>
        internal static int CompareItemVersion(SPListItem item1, SPListItem item2)
        {
            string methodName = "v2007.ExportItemBase.CompareItemVersion";
            Logger.MethodStart(methodName);

            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(item1.Version, item2.Version);
            }
            catch(Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPListItem versions '{1}' and '{2}': {3}", 
                    methodName, item1.Version, item2.Version, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        ///<summary>
        ///Compares the version of two files returns an intenger describing which version is newer
        ///</summary>
        ///<param name="file1">The first file to compare versions for</param>
        ///<param name="file2">The second file to compare versions for</param>
        ///<returns>0 if file1.version == file2.version, 1 if file1.version > file2.version, -1
        ///if file1.version < file2.version</returns>
        internal static int CompareFileVersion(SPFile file1, SPFile file2)
        {
            string methodName = "v2007.ExportItemBase.CompareFileVersion"; 
            Logger.MethodStart(methodName);

            try
            {
                return SharePointStaticFunctions.CompareVersionStrings(file1.Version, file2.Version);
            }
            catch(Exception ex)
            {
                Logger.Fail(string.Format("{0} - Exception comparing SPFile versions '{1}' and '{2}': {3}", 
                    methodName, file1.Version, file2.Version, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        ///<summary>
        ///Creates a copy of the field that is independent of the original
        ///</summary>
        ///<param name="field">The field to copy</param>
        ///<returns>Returns a deep copy of the field specified</returns>
        private static SPField CloneField(SPField field)
        {
            string methodName = "v2007.ExportItemBase.CloneField";
            Logger.MethodStart(methodName);

            try
            {
                SPField retField = new SPField();

                if (field.Any != null)
                {
                    List<XmlElement> anyData = new List<XmlElement>();

                    foreach (XmlElement element in field.Any)
                    {
                        anyData.Add(element.Clone() as XmlElement);
                    }

                    retField.Any = anyData.ToArray();
                }

                if (field.AnyAttr != null)
                {
                    List<XmlAttribute> anyAttrData = new List<XmlAttribute>();

                    foreach (XmlAttribute attr in field.AnyAttr)
                    {
                        anyAttrData.Add(attr.Clone() as XmlAttribute);
                    }

                    retField.AnyAttr = anyAttrData.ToArray();
                }

                retField.CanToggleHidden = field.CanToggleHidden;
                retField.ColName = field.ColName;
                retField.ColName2 = field.ColName2;
                retField.DefaultFormula = field.DefaultFormula;
                retField.DefaultValue = field.DefaultValue;
                retField.Description = field.Description;
                retField.Direction = field.Direction;
                retField.DisplayName = field.DisplayName;
                retField.DisplaySize = field.DisplaySize;
                retField.FieldId = field.FieldId;
                retField.FillInChoice = field.FillInChoice;
                retField.Filterable = field.Filterable;
                retField.FilterableBySchema = field.FilterableBySchema;
                retField.FilterableNoRecurrence = field.FilterableNoRecurrence;
                retField.FilterableNoRecurrenceBySchema = field.FilterableNoRecurrenceBySchema;
                retField.Format = field.Format;
                retField.FromBaseType = field.FromBaseType;
                retField.Hidden = field.Hidden;
                retField.ID = field.ID;
                retField.IMEMode = field.IMEMode;
                retField.Name = field.Name;
                retField.ReadOnly = field.ReadOnly;
                retField.Reorderable = field.Reorderable;
                retField.Required = field.Required;
                retField.RowOrdinal = field.RowOrdinal;
                retField.RowOrdinal2 = field.RowOrdinal2;
                retField.RowOrdinal2Specified = field.RowOrdinal2Specified;
                retField.RowOrdinalSpecified = field.RowOrdinalSpecified;
                retField.SchemaXml = field.SchemaXml;
                retField.Sealed = field.Sealed;
                retField.Sortable = field.Sortable;
                retField.SortableBySchema = field.SortableBySchema;
                retField.Title = field.Title;
                retField.Type = field.Type;
                retField.Value = field.Value;

                return retField;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion


        ///<summary>
        ///Converts the information from the lists table into usable SPField information and
        ///ties it to the data in the fieldValueMap to create a list of SPFields to return
        ///</summary>
        ///<param name="parentListFieldsXml">The list information as XML</param>
        ///<param name="fieldValueMap">The field values that this item should have</param>
        ///<returns>Returns a list of fields</returns>
        private List<SPField> ProcessFields(XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap)
        {
            string methodName = "v2007.ExportItemBase.ProcessFields";
            Logger.MethodStart(methodName);

            try {
                List<SPField> fields = new List<SPField>();

                if (parentListFieldsXml != null)
                {
                    foreach (XmlNode field in parentListFieldsXml.ChildNodes)
                    {
                        try
                        {
                            string fieldType = null;

                            if (field.Attributes["Type"] != null)
                            {
                                fieldType = field.Attributes["Type"].Value;
                            }

                            if (IsUnsupportedFieldType(fieldType))
                                continue; // skip this unsupported field

                            string name = null;

                            if (field.Attributes["Name"] != null)
                            {
                                name = field.Attributes["Name"].Value;
                            }

                            if (name != null)
                            {
                                if (name.StartsWith("Workflow"))
                                    continue;
                            }

                            SPField spField = new SPField();

                            spField.Name = name;
                            spField.FieldId = new Guid(field.Attributes["ID"].Value).ToString();

                            if (field.Attributes["RowOrdinal"] != null)
                            {
                                spField.RowOrdinal = int.Parse(field.Attributes["RowOrdinal"].Value);
                            }
                            else
                            {
                                spField.RowOrdinal = 0;
                            }

                            string colName = null;

                            if (field.Attributes["ColName"] != null)
                            {
                                colName = field.Attributes["ColName"].Value;
                                if (spField.RowOrdinal > 0)
                                {
                                    colName = MultiOrdinalRowsDataMerger.AppendOrdinalSuffixToColumnName(colName, spField.RowOrdinal);
                                }
                            }

                            if (colName != null)
                            {
                                if (colName.StartsWith("tp_", StringComparison.InvariantCultureIgnoreCase))
                                    continue; // skip this field
                            }

                            if (colName != null && fieldValueMap.ContainsKey(colName))
                            {
                                if (!string.IsNullOrEmpty(fieldValueMap[colName]))
                                {
                                    spField.Value = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName]);
                                }
                                else
                                {
                                    // Null is consistent with the SharePoint API for 
                                    // setting a field value to Null.
                                    spField.Value = null;
                                }
                            }

                            if (field.Attributes["ColName2"] != null)
                            {
                                string colName2 = field.Attributes["ColName2"].Value;

                                if (fieldValueMap.ContainsKey(colName2))
                                {
                                    if (!string.IsNullOrEmpty(fieldValueMap[colName2]))
                                    {
                                        spField.Value2 = string.Format(CultureInfo.InvariantCulture, "{0}", fieldValueMap[colName2]);
                                    }
                                    else
                                    {
                                        // Null is consistent with the SharePoint API for 
                                        // setting a field value to Null.
                                        spField.Value2 = null;
                                    }
                                }
                            }

                            fields.Add(spField);
                        }
                        catch (System.Exception ex)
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


        ///<summary>
        ///Sets the content type information of the item from the content type XML
        ///</summary>
        ///<param name="contentTypeId">The id of this content type</param>
        ///<param name="contentTypeNode">The content types as XML</param>
        private void SetContentTypeInfo(byte[] contentTypeId, XmlElement contentTypeNode)
        {
            string methodName = "v2007.ExportItemBase.SetContentTypeInfo";
            Logger.MethodStart(methodName);

            try {
                string temp = BitConverter.ToString(contentTypeId);
                string contentTypeIdString = "0x" + temp.Replace("-", string.Empty);

                if (contentTypeNode != null)
                {
                    this.contentType.ID = contentTypeIdString;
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

                    string pushDownChanges = contentTypeNode.GetAttribute("PushDownChanges");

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

                    if (this.contentType.RequireClientRenderingOnNew.Length <= 0)
                    {
                        this.contentType.RequireClientRenderingOnNew = "TRUE";
                    }

                    XmlNodeList contentTypeElementNodes = contentTypeNode.ChildNodes;
                    this.contentType.Any = new XmlElement[contentTypeElementNodes.Count];

                    int i = 0;

                    foreach (XmlElement element in contentTypeElementNodes)
                    {
                        this.contentType.Any[i++] = element;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}
		#region IExportItemBase Members
		///<summary>
        ///Adds version information for a SPListItem to this SPListItem object
        ///</summary>
        ///<param name="version">The version information for the version being added</param>
        ///<param name="parentListFieldsXml">The fields of the parent list as XML</param>
        ///<param name="fieldValueMap">The map of field value</param>
        ///<param name="timeCreated">The time the item was created</param>
        ///<param name="timeLastModified">The time the item was last modified</param>
        ///<param name="authorId">The ID of the author of the item</param>
        ///<param name="modifiedById">The ID of the last person who modified the list</param>
        public void AddItemVersion(string version, XmlNode parentListFieldsXml, Dictionary<string, string> fieldValueMap,
            DateTime timeCreated, DateTime timeLastModified, int? authorId, int? modifiedById, ModerationStatusType moderationStatus)
        {
            string methodName = "v2007.ExportItemBase.AddItemVersion";
            Logger.MethodStart(methodName);

            try {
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

                item.ModerationStatus = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007.ExportPackageBuilder.GetManifestModerationStatusType(moderationStatus);
                item.ModerationStatusSpecified = true;

                this.itemVersions.Add(version, item);
                this.itemVersionFields.Add(version, ProcessFields(parentListFieldsXml, fieldValueMap));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}


        ///<summary>
        ///Adds a field to the specified version or to each version
        ///</summary>
        ///<param name="versionToAddFieldTo">The version to add the field to, if empty new field is added to all versions</param>
        ///<param name="name">The name of the field</param>
        ///<param name="fieldId">The unique id of the field</param>
        ///<param name="value">The value of the field</param>
        public void AddField(string versionToAddFieldTo, string name, string fieldId, string value)
        {
            string methodName = "v2007.ExportItemBase.AddField";
            Logger.MethodStart(methodName);

            try {
                if (!string.IsNullOrEmpty(versionToAddFieldTo))
                {
                    if (this.itemVersionFields.ContainsKey(versionToAddFieldTo))
                    {
                        SPField field = new SPField();
                        field.Name = name;
                        field.FieldId = fieldId;
                        field.Value = value;

                        this.itemVersionFields[versionToAddFieldTo].Add(field);
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Specified version does not exist: {1} ", methodName, versionToAddFieldTo));
                    }
                }
                else
                {
                    foreach (SPListItem item in this.itemVersions.Values)
                    {
                        if (!this.itemVersionFields.ContainsKey(item.Version))
                        {
                            this.itemVersionFields.Add(item.Version, new List<SPField>());
                        }

                        SPField field = new SPField();
                        field.Name = name;
                        field.FieldId = fieldId;
                        field.Value = value;

                        this.itemVersionFields[item.Version].Add(field);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}


        /// <summary>
        /// Sets the content type ID of the item
        /// </summary>
        /// <param name="contentTypeId">The content type ID to set for the item</param>
        public void SetItemContentTypeId(byte[] contentTypeId)
        {
            string methodName = "v2007.ExportItemBase.SetItemContentTypeId";
            Logger.MethodStart(methodName);

            try {
                if (contentTypeId != null)
                {
                    string temp = BitConverter.ToString(contentTypeId);
                    this.listItem.ContentTypeId = string.Format("0x{0}",
                        temp.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}



        ///<summary>
        ///Reads a content type off of an all lists row and adds it to the export item object being populated
        ///</summary>
        ///<param name="contentTypeId">The content type ID to set for the item</param>
        ///<param name="contentTypes">The content type definitions of the list</param>
        ///<returns>True if the content type definition treated as XML contains the contentTypeId value</returns>
        public bool AddContentTypeFromListOfContentTypes(byte[] contentTypeId, string contentTypes)
        {
            string methodName = "v2007.ExportItemBase.AddContentTypeFromAllListsTable";
            Logger.MethodStart(methodName);

            try {
                string temp = BitConverter.ToString(contentTypeId);
                string contentTypeHex = "0x" + temp.Replace("-", string.Empty);

                string contentTypeXml = "<ContentTypes>" + contentTypes + "</ContentTypes>";

                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(contentTypeXml);

                // Determine if this content type is available for items
                XmlElement contentTypeElement = null;

                foreach (XmlElement contentType in document.GetElementsByTagName("ContentType"))
                {
                    if (contentType.GetAttribute("ID") == contentTypeHex)
                    {
                        contentTypeElement = contentType;
                        break;
                    }
                }

                if (contentTypeElement != null)
                {
                    SetContentTypeInfo(contentTypeId, contentTypeElement);
                }

                return (contentTypeElement != null);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}


        /// <summary>
        /// Determines if the content type is supported based on the content
        /// type definition XML from the row
        /// </summary>
        /// <param name="contentTypeId">The content type ID to look for</param>
        /// <param name="contentTypes">The content type definitions of the list</param>
        /// <returns>True if the definitions contain the content type ID</returns>
        public bool IsContentTypeDefinitionInList(byte[] contentTypeId, string contentTypes)
        {
            string methodName = "v2007.ExportItemBase.IsContentTypeDefinitionInList";
            Logger.MethodStart(methodName);

            try {
                bool retValue = false;

                if (!string.IsNullOrEmpty(contentTypes))
                {
                    string temp = BitConverter.ToString(contentTypeId);
                    string contentTypeHex = "0x" + temp.Replace("-", string.Empty);

                    string contentTypeXml = "<ContentTypes>" + contentTypes + "</ContentTypes>";

                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    document.LoadXml(contentTypeXml);

                    // Determine if this content type is available for items
                    foreach (XmlElement contentType in document.GetElementsByTagName("ContentType"))
                    {
                        if (contentType.GetAttribute("ID") == contentTypeHex)
                        {
                            retValue = true;
                            break;
                        }
                    }
                }

                return retValue;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}


        ///<summary>
        ///Adds attachment information to the export object.
        ///</summary>
        ///<param name="name">The name of the attachment</param>
        ///<param name="url">The URL of the attachment</param>
        ///<param name="authorId">The id of the author of the attachment</param>
        ///<param name="modifiedId">The account ID of the last person who modified the attachment</param>
        ///<param name="timeCreated">The time the attachment was created</param>
        ///<param name="timeModified">The time the attachment was last modified</param>
        ///<returns>The path to the attachment stream that was created</returns>
        public string AddAttachment(string name, string url, int authorId, int modifiedId, string properties, DateTime timeCreated, DateTime timeModified)
        {
            string methodName = "v2007.ExportItemBase.AddAttachment";
            Logger.MethodStart(methodName);

            try {
                SPAttachment attachment = new SPAttachment();
                attachment.Url = url;
                attachment.Id = Guid.NewGuid().ToString();
                attachment.ParentWebId = this.listItem.ParentWebId;
                attachment.Name = name;
                attachment.Author = authorId.ToString();
                attachment.ModifiedBy = modifiedId.ToString();
                attachment.TimeCreated = timeCreated;
                attachment.TimeLastModified = timeModified;
                attachment.TimeCreatedSpecified = attachment.TimeLastModifiedSpecified = true;

                if (!string.IsNullOrEmpty(properties))
                {
                    attachment.Properties = ParseMetaInfo(properties).ToArray();
                }

                string attachmentStreamPath = CreateFile();
                attachment.FileValue = Path.GetFileName(attachmentStreamPath);

                this.attachments.Add(attachment.FileValue, attachment);

                return attachmentStreamPath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}


        ///<summary>
        ///Sets the thread index of the item
        ///</summary>
        ///<param name="threadIndex">The thread index as a byte array</param>
        public void SetThreadIndex(byte[] threadIndex)
        {
            string methodName = "v2007.ExportItemBase.SetThreadIndex";
            Logger.MethodStart(methodName);

            try {
                if (threadIndex != null)
                {
                    string temp = BitConverter.ToString(threadIndex);
                    this.listItem.ThreadIndex = string.Format("0x{0}",
                        temp.Replace("-", ""));
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
		}
		#endregion
	}
}
