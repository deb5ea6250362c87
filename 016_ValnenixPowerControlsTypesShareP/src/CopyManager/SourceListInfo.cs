/*
 * Gathers facts about a source list before a copy. The constructor reads them once from the copy
 * data provider: its content type ids, its field XML, its content types text, feature id, base
 * type and flags. ProcessFields then rebuilds the field schema for the target. Each source field
 * entry that has a column mapping is kept; a field reference among them is replaced by the full
 * definition that the target provider returns for the list's feature or base type, with the source
 * column names and ID kept. The result is built on the first request and cached on the instance,
 * so later requests return the same node.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Xml;

using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    public class SourceListInfo
    {
        /// <summary>
        /// The content type table is disposed in the finally block even when
        /// GetSourceListContentTypes throws, and only the returned dictionary is kept.
        /// </summary>
        public SourceListInfo(Guid id, ISharePointCopyDataProvider copyDataProvider, ISharePointWSDataProvider targetDataProvider, Guid siteId, Guid webId, 
                              string dirName, SharePointListServerTemplate listTemplate, SharePointSiteWebTemplate webTemplate)
        {
            this.listTemplate = listTemplate;
            this.webTemplate = webTemplate;
            this.dirName = dirName;
            this.id = id;
            this.siteId = siteId;
            this.webId = webId;
            DataTable contentTypeTable = null;
            try
            {
                this.contentTypeIds = ContentTypesManager.GetSourceListContentTypes(this.siteId, this.webId,
                                                                                    this.id, copyDataProvider, out contentTypeTable);
            }
            finally
            {
                if (contentTypeTable != null)
                    contentTypeTable.Dispose();
            }
            // Only the first row is read. With no rows, the fields, content types and feature id
            // stay null, the base type stays Unknown and the flags keep their default.
            using (DataTable dt = copyDataProvider.GetAllListsForList(siteId, webId, id))
            {
                if (dt.Rows.Count > 0)
                {
                    this.fields = DbConvert.To<string>(dt.Rows[0]["tp_Fields"]);
                    // Drops anything before the first '<' and wraps the rest in one SPFieldLink
                    // root so the fragment loads as a single XML document. Text with no '<'
                    // becomes an empty element, so "abc" gives "<SPFieldLink></SPFieldLink>". A
                    // null or empty column is stored as it is, unwrapped.
                    if (!string.IsNullOrEmpty(this.fields))
                    {
                        this.fields = this.fields.IndexOf('<') < 0 ? string.Empty : this.fields.Substring(this.fields.IndexOf('<'));
                        this.fields = string.Format("<SPFieldLink>{0}</SPFieldLink>", this.fields);
                    }
                    this.contentTypes = DbConvert.To<string>(dt.Rows[0]["tp_ContentTypes"]);
                    // A null column gives a null feature id. ProcessFields then uses the feature
                    // fields only as its last source.
                    this.featureId = DbConvert.ToNullable<Guid>(dt.Rows[0]["tp_FeatureId"]);
                    // The column is parsed through its string form. Any value that does not parse
                    // falls back to Unknown.
                    if (!Enum.TryParse(dt.Rows[0]["tp_BaseType"].ToString(), out this.baseType))
                        this.baseType = SharePointListBaseType.Unknown;
                    // When the column is null the flags keep their default; otherwise the number
                    // is cast to the flag enum as it is.
                    long? flags = DbConvert.ToNullable<long>(dt.Rows[0]["tp_Flags"]);
                    if (flags != null)
                        this.flags = (ListFlags.Flag)flags.Value;
                }
            }
        }

        /// <summary>
        /// The schema is computed only on the first call; later calls return the cached node
        /// whatever manager is passed. Source-language lookups are used only when the manager
        /// reports this list's web as copied, and the target list's feature id is passed as the
        /// fallback. If processing throws, nothing is cached and the next call tries again.
        /// </summary>
        internal XmlNode ProcessFields(MasterCopyManager masterCopyManager)
        {
            if (this.processedFields == null)
            {
                CopiedSiteInformation siteInfo = null;
                if (masterCopyManager.IsSiteCopied(webId))
                    siteInfo = masterCopyManager.GetCopiedSite(webId);
                Guid? targetFeatureId = masterCopyManager.TargetListInfo.FeatureId;
                this.ProcessFields(masterCopyManager.TargetDataProvider, siteInfo, targetFeatureId);
            }
            return this.processedFields;
        }

        /// <summary>
        /// Builds a new Fields element from the stored field XML and the target provider's
        /// definitions and stores it in processedFields. It returns nothing, so callers read the
        /// result from that cache. Any exception is logged with its message and rethrown.
        /// </summary>
        private void ProcessFields(ISharePointWSDataProvider targetDataProvider, CopiedSiteInformation siteInfo, Guid? targetFeatureId)
        {
            const string METHOD_NAME = "SourceListInfo.ProcessFields";
            Logger.MethodStart(METHOD_NAME);
            try
            {
                string fieldsNew = null;
                string baseFieldsNew = null;
                // A compatibility level of 0 selects the provider calls without a version
                // argument; any other value is passed to the versioned calls. In both cases, a
                // copied site selects the calls that take the site's source language.
                int compatLevel = targetDataProvider.TargetInformation().CompatibilityLevel;

                if (compatLevel == 0)
                {
                    if (siteInfo != null)
                    {
                        fieldsNew = targetDataProvider.GetListFeatureFieldsByLanguage((int)this.webTemplate, this.featureId,
                            (int)this.listTemplate, siteInfo.SourceLanguage);

                        // Null means nothing was found for the source list's feature id, so the
                        // query is retried with the target list's feature id. Base type fields are
                        // fetched separately in every branch.
                        if (fieldsNew == null)
                        {
                            fieldsNew = targetDataProvider.GetListFeatureFieldsByLanguage((int)this.webTemplate, targetFeatureId,
                                (int)this.listTemplate, siteInfo.SourceLanguage);
                        }
                        baseFieldsNew = targetDataProvider.GetListBaseTypeFieldsByLanguage((int)this.baseType, siteInfo.SourceLanguage);
                    }
                    else
                    {
                        fieldsNew = targetDataProvider.GetListFeatureFieldsForTarget((int)this.webTemplate, this.featureId,
                            (int)this.listTemplate);
                        if (fieldsNew == null)
                        {
                            fieldsNew = targetDataProvider.GetListFeatureFieldsForTarget((int)this.webTemplate, targetFeatureId,
                                                                                         (int)this.listTemplate);
                        }
                        baseFieldsNew = targetDataProvider.GetListBaseTypeFieldsForTarget((int)this.baseType);
                    }
                }
                else
                {
                    if (siteInfo != null)
                    {
                        fieldsNew = targetDataProvider.GetListFeatureFieldsByLanguageAndVersion((int)this.webTemplate, this.featureId,
                            (int)this.listTemplate, siteInfo.SourceLanguage, compatLevel);

                        if (fieldsNew == null)
                        {
                            fieldsNew = targetDataProvider.GetListFeatureFieldsByLanguageAndVersion((int)this.webTemplate, targetFeatureId,
                                (int)this.listTemplate, siteInfo.SourceLanguage, compatLevel);
                        }
                        baseFieldsNew = targetDataProvider.GetListBaseTypeFieldsByLanguageAndVersion((int)this.baseType, siteInfo.SourceLanguage, compatLevel);
                    }
                    else
                    {
                        fieldsNew = targetDataProvider.GetListFeatureFieldsByVersion((int)this.webTemplate, this.featureId, 
                            (int)this.listTemplate, compatLevel);
                        if (fieldsNew == null)
                        {
                            fieldsNew = targetDataProvider.GetListFeatureFieldsByVersion((int)this.webTemplate, targetFeatureId,
                                                                                         (int)this.listTemplate, compatLevel);
                        }
                        baseFieldsNew = targetDataProvider.GetListBaseTypeFieldsByVersion((int)this.baseType, compatLevel);
                    }
                }

                XmlDocument oldFieldsDoc = new XmlDocument();
                XmlDocument newFieldsDoc = new XmlDocument();
                XmlDocument newBaseFieldsDoc = new XmlDocument();
                XmlDocument forcedFieldsDoc = new XmlDocument();

                // The field XML must load here. The wrapped form from the constructor gives it a
                // single root.
                oldFieldsDoc.LoadXml(fields);
                XmlNode fieldsNode = null;
                XmlNode baseFieldsNode = null;
                XmlNode forcedFieldsNode = null;
                // Feature fields go to fieldsNode, the first source searched, only when the source
                // list has a feature id. Otherwise they go to baseFieldsNode, which is searched
                // last. When there are no feature fields, both stay null.
                if (fieldsNew != null)
                {
                    if (featureId != null)
                    {
                        newFieldsDoc.LoadXml(fieldsNew);
                        fieldsNode = newFieldsDoc.DocumentElement;
                    }
                    else
                    {
                        newBaseFieldsDoc.LoadXml(fieldsNew);
                        baseFieldsNode = newBaseFieldsDoc.DocumentElement;
                    }
                }

                // Base type fields always load into forcedFieldsNode, the second source searched.
                forcedFieldsDoc.LoadXml(baseFieldsNew);
                forcedFieldsNode = forcedFieldsDoc.DocumentElement;

                XmlDocument newFieldsDocument = new XmlDocument();
                // The Fields element is created by this document so that imported nodes can be
                // appended to it. It is kept on its own as the result, not appended under the
                // declaration.
                XmlNode initNode = newFieldsDocument.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                newFieldsDocument.AppendChild(initNode);

                XmlElement newFieldsNode = newFieldsDocument.CreateElement("", "Fields", "");

                // Walks the direct children of the SPFieldLink root. Only nodes with a ColName or
                // ColName2 attribute go on to the switch below, so fields without a column mapping
                // are left out of the result.
                foreach (XmlNode fieldNode in oldFieldsDoc.DocumentElement)
                {
                    XmlAttribute colNameAttribute = fieldNode.Attributes["ColName"];
                    XmlAttribute colName2Attribute = fieldNode.Attributes["ColName2"];
                    XmlAttribute idAttribute = fieldNode.Attributes["ID"];
                    if ((colNameAttribute != null) || (colName2Attribute != null))
                    {
                        switch (fieldNode.Name)
                        {
                            // A full Field definition is copied as it is, with all its attributes
                            // and children.
                            case "Field":
                                XmlNode importedField = newFieldsDocument.ImportNode(fieldNode, true);
                                newFieldsNode.AppendChild(importedField);
                                break;
                            // A FieldRef is resolved by its Name against three sources in turn:
                            // fieldsNode, then forcedFieldsNode, then baseFieldsNode. The first
                            // element with the same Name wins and later sources are not searched.
                            // The Name comparison is exact and case-sensitive.
                            case "FieldRef":
                                bool foundMatch = false;
                                if (fieldsNode != null)
                                {
                                    foreach (XmlNode fieldDefinition in fieldsNode.ChildNodes)
                                    {
                                        // Non-element children such as comments are skipped, and
                                        // each element compared needs a Name attribute.
                                        if ((fieldDefinition.NodeType == XmlNodeType.Element) && (fieldDefinition.Attributes["Name"].Value == fieldNode.Attributes["Name"].Value))
                                        {
                                            // The definition is deep-copied into the new document,
                                            // so the provider's document is not changed.
                                            XmlNode fieldNode2 = newFieldsDocument.ImportNode(fieldDefinition, true);

                                            // The source column mappings are appended to the copy.
                                            // XmlAttributeCollection.Append replaces an attribute
                                            // of the same name, so the source ColName and ColName2
                                            // override the definition's.
                                            if (colNameAttribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName");
                                                fieldNodeColNameAttribute.Value = colNameAttribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            if (colName2Attribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName2");
                                                fieldNodeColNameAttribute.Value = colName2Attribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            // The source ID overrides the definition's ID, or is
                                            // added when the definition has none, so the field
                                            // keeps the identity it has in the source list.
                                            if (idAttribute != null)
                                            {
                                                if (fieldNode2.Attributes["ID"] == null)
                                                {
                                                    XmlAttribute fieldIdAttribute = newFieldsDocument.CreateAttribute("ID");
                                                    fieldIdAttribute.Value = idAttribute.Value;
                                                    fieldNode2.Attributes.Append(fieldIdAttribute);
                                                }
                                                else
                                                    fieldNode2.Attributes["ID"].Value = idAttribute.Value;
                                            }
                                            newFieldsNode.AppendChild(fieldNode2);
                                            foundMatch = true;
                                            break;
                                        }
                                    }
                                }

                                // Repeats the same copy steps against the base type fields. This
                                // runs only when fieldsNode gave no match.
                                if (!foundMatch && (forcedFieldsNode != null))
                                {
                                    foreach (XmlNode fieldDefinition in forcedFieldsNode.ChildNodes)
                                    {
                                        if ((fieldDefinition.NodeType == XmlNodeType.Element) && (fieldDefinition.Attributes["Name"].Value == fieldNode.Attributes["Name"].Value))
                                        {
                                            XmlNode fieldNode2 = newFieldsDocument.ImportNode(fieldDefinition, true);
                                            if (colNameAttribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName");
                                                fieldNodeColNameAttribute.Value = colNameAttribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            if (colName2Attribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName2");
                                                fieldNodeColNameAttribute.Value = colName2Attribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            if (idAttribute != null)
                                            {
                                                if (fieldNode2.Attributes["ID"] == null)
                                                {
                                                    XmlAttribute fieldIdAttribute = newFieldsDocument.CreateAttribute("ID");
                                                    fieldIdAttribute.Value = idAttribute.Value;
                                                    fieldNode2.Attributes.Append(fieldIdAttribute);
                                                }
                                                else
                                                    fieldNode2.Attributes["ID"].Value = idAttribute.Value;
                                            }
                                            newFieldsNode.AppendChild(fieldNode2);
                                            foundMatch = true;
                                            break;
                                        }
                                    }
                                }

                                // Last resort: the feature fields loaded when the source list has
                                // no feature id.
                                if (!foundMatch && (baseFieldsNode != null))
                                {
                                    foreach (XmlNode systemFieldDefinition in baseFieldsNode.ChildNodes)
                                    {
                                        if ((systemFieldDefinition.NodeType == XmlNodeType.Element) && (systemFieldDefinition.Attributes["Name"].Value == fieldNode.Attributes["Name"].Value))
                                        {
                                            XmlNode fieldNode2 = newFieldsDocument.ImportNode(systemFieldDefinition, true);
                                            if (colNameAttribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName");
                                                fieldNodeColNameAttribute.Value = colNameAttribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            if (colName2Attribute != null)
                                            {
                                                XmlAttribute fieldNodeColNameAttribute = newFieldsDocument.CreateAttribute("ColName2");
                                                fieldNodeColNameAttribute.Value = colName2Attribute.Value;
                                                fieldNode2.Attributes.Append(fieldNodeColNameAttribute);
                                            }
                                            if (idAttribute != null)
                                            {
                                                if (fieldNode2.Attributes["ID"] == null)
                                                {
                                                    XmlAttribute fieldIdAttribute = newFieldsDocument.CreateAttribute("ID");
                                                    fieldIdAttribute.Value = idAttribute.Value;
                                                    fieldNode2.Attributes.Append(fieldIdAttribute);
                                                }
                                                else
                                                    fieldNode2.Attributes["ID"].Value = idAttribute.Value;
                                            }
                                            newFieldsNode.AppendChild(fieldNode2);
                                            foundMatch = true;
                                            break;
                                        }
                                    }
                                }

                                // An unresolved reference is logged as a warning and left out, and
                                // processing moves on to the next field.
                                if (!foundMatch)
                                    Logger.Write(string.Format("{0} - unable to find field {1}.", METHOD_NAME, fieldNode.Attributes["Name"].Value), TraceLevel.Warning);
                                break;
                            // Nodes with any other name are left out, even when they have a column
                            // mapping.
                            default: 
                                break;
                        }
                    }
                }

                // Assigned only after the whole loop has run, so an exception leaves the cache
                // empty.
                this.processedFields = newFieldsNode;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Caught error: {1}", METHOD_NAME, e.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(METHOD_NAME);
            }
        }

        /// <summary>
        /// Returns the same dictionary the constructor got from
        /// ContentTypesManager.GetSourceListContentTypes.
        /// </summary>
        public Dictionary<string, ContentTypeIdInfo> ContentTypeIds
        {
            get
            {
                return this.contentTypeIds;
            }
        }

        public SharePointListServerTemplate ServerTemplate
        {
            get
            {
                return this.listTemplate;
            }
        }

        public string DirName
        {
            get
            {
                return this.dirName;
            }
        }

        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        /// <summary>
        /// Gets the list flags for a given list record.
        /// </summary>
        public ListFlags.Flag Flags
        {
            get
            {
                return this.flags;
            }
        }

        /// <summary>
        /// Gets the tp_Fields column information for a given list.
        /// </summary>
        public string TpFields
        {
            // Returns the trimmed, SPFieldLink-wrapped form built in the constructor, not the raw
            // column text.
            get
            {
                return this.fields;
            }
        }

        public string ContentTypes
        {
            get
            {
                return this.contentTypes;
            }
        }

        public Guid? FeatureId
        {
            get
            {
                return this.featureId;
            }
        }

        public SharePointListBaseType BaseType
        {
            get
            {
                return this.baseType;
            }
        }

        /// <summary>
        /// Stays Unknown until the constructor parses tp_BaseType, and is also the value used when
        /// parsing fails.
        /// </summary>
        private SharePointListBaseType baseType = SharePointListBaseType.Unknown;
        /// <summary>
        /// Set from the constructor argument and cast to int for the provider lookups.
        /// </summary>
        private SharePointSiteWebTemplate webTemplate = SharePointSiteWebTemplate.Unknown;
        private string dirName;
        private Guid id;
        private Dictionary<string, ContentTypeIdInfo> contentTypeIds;
        /// <summary>
        /// Keeps the enum default when the list row is missing or tp_Flags is null.
        /// </summary>
        private ListFlags.Flag flags;
        private SharePointListServerTemplate listTemplate;
        private string fields;
        private string contentTypes;
        private Guid? featureId;
        /// <summary>
        /// Cache for ProcessFields; null until the first successful run.
        /// </summary>
        private XmlNode processedFields;
        private Guid siteId;
        /// <summary>
        /// Together with siteId, identifies the list's web for the constructor's queries;
        /// ProcessFields also uses it to ask whether the web was copied.
        /// </summary>
        private Guid webId;
    }
}
