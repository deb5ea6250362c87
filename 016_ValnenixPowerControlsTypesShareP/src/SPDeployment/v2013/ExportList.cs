/*
 * Builds the 2013 deployment-manifest description of one SharePoint list during an export. The
 * constructor registers the list's root folder and the list itself as export objects. Callers then
 * pass in web parts, field definitions, field indexes, content types, event receivers and user
 * resources. These collect in protected collections that subclasses can read. AddWebPart needs the
 * target page file to be registered in files beforehand. Private text helpers edit raw field XML
 * in place, and AddParameters turns the list's flag bits into typed manifest properties.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Service.Types;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPList;
using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceDefinition;
using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceValues;

#endregion

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    /// <summary>
    /// Abstract base that holds per-list manifest state on top of ExportPackageBuilder; it
    /// implements IExportList.
    /// </summary>
    internal abstract class ExportList : ExportPackageBuilder, IExportList
    {
        #region Fields (12) 

        /// <summary>
        /// Identity of the exported list. AddEventReceiver writes it as every receiver's HostId.
        /// </summary>
        protected Guid listId;
        /// <summary>
        /// Id of the web that contains the list. AddEventReceiver uses it as every receiver's
        /// WebId.
        /// </summary>
        protected Guid parentWebId;
        protected Guid rootFolderId;
        /// <summary>
        /// New Guid generated for each instance in the constructor. AddFieldCollection passes it as
        /// the owner id of the list's field collection.
        /// </summary>
        protected Guid fileId;
        /// <summary>
        /// Form pages found by AddWebPart when a view-or-form web part is not of type 0 or 1.
        /// </summary>
        protected List<SPForm> forms = new List<SPForm>();
        /// <summary>
        /// Views built by AddWebPart from web parts of type 0 or 1.
        /// </summary>
        protected List<SPView> views = new List<SPView>();
        protected List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
        /// <summary>
        /// One entry per (resource name, HTML or plain) pair, filled by AddCustomResource.
        /// </summary>
        protected List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();
        protected SPContentTypeCollection contentTypeCollection = new SPContentTypeCollection();
        /// <summary>
        /// Only indexes with an ID and exactly two column refs get in; see AddFieldIndexes.
        /// </summary>
        protected List<SPFieldIndex> fieldIndexes = new List<SPFieldIndex>();
        protected string dirLocationName = string.Empty;
        protected string parentWebUrl = string.Empty;

        #endregion Fields 

        #region Constructors (1) 

        internal ExportList(TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId,
            Guid parentFolderId, string title, Guid parentWebId, string parentWebUrl, string leafName,
            SharePointListServerTemplate baseTemplate, string siteUrl, string imageUrl, SPBaseType listBaseType,
            long flags, string dirLocationName, DateTime timeCreated, int? authorId, string welcomePageUrl,
            string metaInfo, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.List, siteUrl, cache)
        {
            // Both start and end are logged, and the finally block logs the end even when
            // AddFolder or AddExportObject throws.
            const string methodName = "v2013.ExportList.CTOR";
            Logger.MethodStart(methodName);
            try
            {
                this.listId = listId;
                this.parentWebId = parentWebId;
                this.parentWebUrl = parentWebUrl;

                // Created fresh per instance and not taken from a parameter, so two exports of the
                // same list get different field-collection ids.
                this.fileId = Guid.NewGuid();
                this.rootFolderId = rootFolderId;

                // Registers the root folder before the list object, passing timeCreated as both
                // the created and modified time.
                AddFolder(this.rootFolderId, dirLocationName, leafName, parentFolderId, metaInfo, null, null, timeCreated,
                          timeCreated, welcomePageUrl, null, parentWebId, parentWebUrl, listId);

                // Registers the list under its own id so the package records it as an exported
                // object.
                AddExportObject(DeploymentObjectType.List, this.listId);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion Constructors 

        #region Methods (16) 

        /// <summary>
        /// Attaches one web part to a page file that is already registered. When viewOrFormWebPart
        /// is true it also records the part as a list view (webPartType 0 or 1) or as a list form
        /// (any other value, null included). The parameters fileId and listId hide the fields of
        /// the same name, so here they mean the page's file and the web part's list.
        /// </summary>
        public void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId,
            byte? webPartType, int? authorId, byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId,
            int? flags, byte? baseViewId, string webPartIdProperty, string contentTypeId, string tpView, Guid? listId,
            string listRootFolderUrl, string allUsersProperties, string perUserProperties, Guid? solutionId,
            string assembly, string tpClass, string source, int? version, int level, bool viewOrFormWebPart)
        {
            const string methodName = "v2013.ExportList.AddWebPart";
            Logger.MethodStart(methodName);
            try
            {
                // Looks up the manifest file registered under the page's fileId. The page must be
                // added before any of its web parts.
                var manifestFile = files[fileId];
                // A null listId becomes an empty string here, because calling ToString on an empty
                // Nullable<Guid> returns "".
                var webPart = CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, authorId,
                    webPartFrameState, webPartWebPartOrder, webPartZoneId, flags, baseViewId, webPartIdProperty,
                    contentTypeId, tpView, listId.ToString(), listRootFolderUrl, allUsersProperties, perUserProperties,
                    solutionId, assembly, tpClass, source, version, level);

                if (viewOrFormWebPart)
                {
                    // Type 0 marks the list's default view and type 1 a non-default view. A null
                    // webPartType matches neither and falls to the form branch.
                    if ((webPartType == 0) || (webPartType == 1))
                    {
                        var view = CreateView(webPartTypeId, webPartZoneId, flags, baseViewId, webPartIdProperty,
                            contentTypeId, tpView);
                        // View attributes depend on which of flags and webPartWebPartOrder are
                        // present; GetViewAttibutes sizes the array to match.
                        view.AnyAttr = GetViewAttibutes(fileId, flags, webPartWebPartOrder, webPartFrameState);
                        if (flags != null)
                        {
                            // TabularView and the view type come from the flag bits only when
                            // flags has a value; without flags TabularView keeps its default.
                            var fl = (Enumerations.ViewFlags.Flag)flags;
                            view.TabularView = Enumerations.ViewFlags.IsBitSet(fl,
                                Enumerations.ViewFlags.Flag.TabularView);
                            view.Type = GetViewType(fl);
                        }
                        // Marked as specified in every case, so the serializer always writes
                        // TabularView, even if flags was null and it holds its default.
                        view.TabularViewSpecified = true;
                        view.Name = webPart.Name;
                        view.DisplayName = webPart.DisplayName;
                        // For example, webPartType 0 gives DefaultView true and webPartType 1
                        // gives false.
                        view.DefaultView = (webPartType == 0);
                        view.DefaultViewSpecified = true;
                        // The view URL is the parent web URL joined to the page file's URL, so the
                        // view points at the page that hosts it.
                        view.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, manifestFile.Url);
                        views.Add(view);
                        AddViewForm(webPart.Name, "View");
                    }
                    else
                    {
                        var form = new SPForm();
                        // Maps the web part's type string to a form kind: "4" becomes DisplayForm,
                        // "6" EditForm and "8" NewForm. Any other string leaves form.Type unset.
                        switch (webPart.Type)
                        {
                            case "4":
                                form.Type = "DisplayForm";
                                break;
                            case "6":
                                form.Type = "EditForm";
                                break;
                            case "8":
                                form.Type = "NewForm";
                                break;
                        }
                        form.Name = webPart.Name;
                        form.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, manifestFile.Url);
                        form.FileId = fileId.ToString();
                        // A null flags or webPartTypeId turns into an empty string through
                        // Nullable ToString.
                        form.Flags = flags.ToString();
                        form.WebPartTypeId = webPartTypeId.ToString();
                        form.WebPartTypeIdSpecified = true;
                        forms.Add(form);
                        AddViewForm(webPart.Name, "Forms");
                    }
                }

                // Copies any existing web parts into a list, adds the new one and writes back a
                // new array. Earlier parts keep their order and the new part goes last.
                var manifestWebParts = new List<SPWebPart>();
                if (manifestFile.WebParts != null && manifestFile.WebParts.Length > 0)
                {
                    manifestWebParts.AddRange(manifestFile.WebParts);
                }
                manifestWebParts.Add(webPart);
                manifestFile.WebParts = manifestWebParts.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Passes the list's field XML to the base overload with this list's fileId as owner.
        /// lookupLists goes by ref so lookup targets gathered there stay in the shared field. The
        /// index XML returned through the out parameter is then parsed by AddFieldIndexes.
        /// </summary>
        public void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField)
        {
            const string methodName = "v2013.ExportList.AddFieldCollection";
            Logger.MethodStart(methodName);
            try
            {
                string fieldIndexes;
                AddFieldCollection(allListsTpFields, fileId.ToString(), ref lookupLists, filterPagesContentTypeField, out fieldIndexes);
                AddFieldIndexes(fieldIndexes);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Parses a string of FieldIndex elements with no root, and keeps each index that has an ID
        /// and exactly two column refs with an ID. Indexes that break these rules are logged as
        /// warnings and dropped. Malformed XML makes LoadXml throw an XmlException; the exception
        /// leaves the method after the end is logged.
        /// </summary>
        public void AddFieldIndexes(string fieldIndexes)
        {
            const string methodName = "v2013.ExportList.AddFieldIndexes";
            Logger.MethodStart(methodName);
            try
            {
                // Wraps the fragment in a FieldIndexes root so LoadXml gets a single root element.
                // A null or empty argument gives "<FieldIndexes></FieldIndexes>" and adds nothing.
                var xmlDocumentText = String.Format("<FieldIndexes>{0}</FieldIndexes>", fieldIndexes);

                var namespaceDoc = new XmlDocument();
                namespaceDoc.LoadXml(xmlDocumentText);

                foreach (XmlNode fieldIndex in namespaceDoc.ChildNodes[0].ChildNodes)
                {
                    var newFieldIndex = new SPFieldIndex();
                    if (fieldIndex.Attributes["ID"] != null)
                    {
                        newFieldIndex.ID = fieldIndex.Attributes["ID"].Value;

                        // Child refs without an ID attribute are skipped, so they do not count
                        // toward the two that are required.
                        var newFieldRef = new List<SPFieldIndexColumn>();
                        foreach (XmlNode fieldRef in fieldIndex.ChildNodes)
                        {
                            var newFieldRefIndex = new SPFieldIndexColumn();
                            if (fieldRef.Attributes["ID"] != null)
                            {
                                newFieldRefIndex.ID = fieldRef.Attributes["ID"].Value;
                                newFieldRef.Add(newFieldRefIndex);
                            }
                        }
                        // For example, an index with two ID'd refs is kept. One with one ref, or
                        // with three, is only logged.
                        if (newFieldRef.Count == 2)
                        {
                            newFieldIndex.FieldRef = newFieldRef.ToArray();
                            this.fieldIndexes.Add(newFieldIndex);
                        }
                        else
                        {
                            Logger.Write(
                                string.Format("{0} - Field Index {1} does not have two field refs.\n", methodName,
                                    fieldIndex.OuterXml), TraceLevel.Warning);
                        }
                    }
                    else
                    {
                        Logger.Write(
                            string.Format("{0} - Field Index {1} does not have ID.\n", methodName, fieldIndex.OuterXml),
                            TraceLevel.Warning);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets a lookup field's target list from the first "List" attribute in AnyAttr that parses
        /// as a Guid. Values that fail to parse are skipped and the scan goes on to later
        /// attributes. Returns Guid.Empty when AnyAttr is null or no attribute qualifies.
        /// </summary>
        private Guid GetListId(SPField newField)
        {
            Guid listId = Guid.Empty;
            if (newField.AnyAttr != null)
            {
                foreach (XmlAttribute v in newField.AnyAttr)
                {
                    if (v.Name == "List")
                    {
                        try
                        {
                            listId = new Guid(v.Value);
                        }
                        catch (FormatException)
                        {
                            // A FormatException moves on to the next attribute rather than ending
                            // the search, so a later valid "List" attribute can still be used.
                            continue;
                        }

                        break;
                    }
                }
            }

            return listId;
        }

        /// <summary>
        /// Adds a default namespace to the first tag of an XML string if the string does not
        /// already contain "xmlns=" anywhere. For example, `&lt;Field Name="A"/&gt;` with namespace
        /// N becomes `&lt;Field Name="A" xmlns="N"/&gt;`, inserted before the slash so the tag
        /// stays self-closing.
        /// </summary>
        private string AddNamespace(string xmlBlob, string namespaceName)
        {
            int xmlClosePos = xmlBlob.IndexOf(">");
            // xmlClosePos must be above zero. A string with no '>' or one starting with '>' comes
            // back unchanged.
            if (xmlClosePos > 0 && xmlBlob.IndexOf("xmlns=") < 0)
            {
                if (xmlBlob[xmlClosePos - 1] == '/')
                {
                    xmlBlob = xmlBlob.Insert(xmlClosePos - 1,
                        String.Format(" xmlns=\"{0}\"", namespaceName));
                }
                else
                {
                    xmlBlob = xmlBlob.Insert(xmlClosePos, String.Format(" xmlns=\"{0}\"", namespaceName));
                }
            }
            return xmlBlob;
        }

        /// <summary>
        /// Overload for attribute values. A null attribute returns the blob as it is. Otherwise
        /// comments are removed first, so the string overload does not match attribute or element
        /// text inside them, and then the blob is edited with the attribute's value.
        /// </summary>
        private string CheckAndReplace(string xmlBlob, string fieldName, XmlAttribute fieldValue)
        {
            if (fieldValue == null) return xmlBlob;

            if (xmlBlob.Contains("<!--"))
            {
                // The lazy pattern removes each comment on its own. Since '.' does not match a
                // newline, only comments on one line are removed.
                xmlBlob = Regex.Replace(xmlBlob, "<!--.+?-->", "");
            }

            xmlBlob = CheckAndReplace(xmlBlob, fieldName, fieldValue.Value);

            // An empty element ending in `"></Field>` is collapsed into a self-closing tag, which
            // keeps later edits that look for "/>" working.
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        /// <summary>
        /// Adds a terminating ';' to each $-token that has none, where a token runs from '$' to the
        /// nearest following '"' or '&lt;' (whichever comes first, if a '&lt;' exists). For
        /// example, `Title="$Resources:core,X"` becomes `Title="$Resources:core,X;"`. The loop ends
        /// when no '$' is found past searchPointRemainder or when a token has no usable length. A
        /// final pass turns any ";;" into ";".
        /// </summary>
        private string ResourceStringCorrection(string xmlBlob)
        {
            if (xmlBlob.Contains("$"))
            {
                bool replacementOccurred = true;
                int searchPointRemainder = 0;
                while (replacementOccurred)
                {
                    replacementOccurred = false;
                    string token = string.Empty;
                    // tokenPos must be above zero. IndexOf returns -1 when no '$' is left, so
                    // replacementOccurred stays false and the loop stops.
                    int tokenPos = xmlBlob.IndexOf("$", searchPointRemainder);
                    if (tokenPos > 0)
                    {
                        int tokenLength = xmlBlob.IndexOf("\"", xmlBlob.IndexOf("$", searchPointRemainder)) - xmlBlob.IndexOf("$", searchPointRemainder);
                        // If a '<' comes before the closing quote, the token is cut off at the
                        // '<'. This handles a '$' in element text as well as in attribute values.
                        if (tokenLength > (xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", searchPointRemainder)) - xmlBlob.IndexOf("$", searchPointRemainder)) && xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", searchPointRemainder)) - xmlBlob.IndexOf("$", searchPointRemainder) > 0)
                        {
                            tokenLength = xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", searchPointRemainder)) - xmlBlob.IndexOf("$", searchPointRemainder);
                        }
                        if (tokenLength > 0)
                        {
                            token = xmlBlob.Substring(tokenPos, tokenLength);
                            if (token.IndexOf(";") < 0 && token.Length > 0)
                            {
                                // The ';' goes at the token's end, inside the closing quote or
                                // just before the '<', and only when the token has no ';' yet.
                                xmlBlob = xmlBlob.Insert(tokenPos + tokenLength, ";");
                            }
                            replacementOccurred = true;
                        }
                        else
                        {
                            replacementOccurred = false;
                        }
                        // The search starts again just past the token's end. Because of this, an
                        // inserted ';' does not cause the same token to be matched again.
                        searchPointRemainder = tokenPos + tokenLength + 1;
                    }
                }
            }
            return xmlBlob.Replace(";;", ";");
        }

        /// <summary>
        /// Sets fieldName to fieldValue in one Field XML string, in three ways. It replaces an
        /// existing ` name="..."` attribute. Or it replaces every `&lt;name&gt;...&lt;/name&gt;`
        /// element with the value, after removing xmlns attributes from the value. Or it adds the
        /// value, either as markup or as a new attribute. An empty or null value leaves the blob
        /// unchanged. Before returning, a trailing `"&gt;&lt;/Field&gt;` is collapsed to "/&gt;".
        /// </summary>
        private string CheckAndReplace(string xmlBlob, string fieldName, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue)) return xmlBlob;
            if (xmlBlob.Contains(" " + fieldName + "=\""))
            {
                var regex = new Regex(" " + fieldName + "=\".+?\"");
                // The count of 1 limits the change to the first matching attribute, and the lazy
                // `.+?` stops at the next quote.
                xmlBlob = regex.Replace(xmlBlob, String.Format(" {0}=\"{1}\"", fieldName, fieldValue), 1);
            }
            else if (xmlBlob.Contains("<" + fieldName + ">"))
            {
                if (xmlBlob.Contains("</" + fieldName + ">"))
                {
                    // Regex.Replace with no count replaces every such element in the blob, not
                    // only the first.
                    xmlBlob = Regex.Replace(xmlBlob,
                        "<" + fieldName + ">.+?</" + fieldName + ">",
                        RemoveAttributeFromBlob(fieldValue, "xmlns"));
                }
            }
            else
            {
                // A self-closing empty element of that name returns at once, without the final
                // collapse step below.
                if (xmlBlob.Contains("<" + fieldName + " />"))
                {
                    return xmlBlob;
                }
                if (xmlBlob.EndsWith("/>"))
                {
                    // A value with markup cannot be an attribute. The first "/>" is turned into an
                    // open tag, the value is placed as content, and a closing </Field> is added.
                    // For example, `<Field Name="A"/>` with value `<Default>1</Default>` becomes
                    // `<Field Name="A"><Default>1</Default></Field>`.
                    if (fieldValue.Contains("<") || fieldValue.Contains(">"))
                    {
                        var regex = new Regex("/>");
                        xmlBlob = regex.Replace(xmlBlob, String.Format(">{0}</Field>", fieldValue), 1);
                    }
                    else
                    {
                        var regex = new Regex("/>");
                        // Plain text goes in as a new attribute just before the first "/>".
                        xmlBlob = regex.Replace(xmlBlob, String.Format(" {0}=\"{1}\"/>", fieldName, fieldValue), 1);
                    }
                }
                else
                {
                    // For an element with content, the attribute is inserted at the first `">`,
                    // which is taken to end the opening tag. For example, `<Field
                    // A="x"><B/></Field>` with name C and value y becomes `<Field A="x"
                    // C="y"><B/></Field>`.
                    int closeBracketPos = xmlBlob.IndexOf("\">");
                    xmlBlob = xmlBlob.Substring(0, closeBracketPos) +
                              String.Format("\" {0}=\"{1}\">", fieldName, fieldValue) +
                              xmlBlob.Substring(closeBracketPos + 2, xmlBlob.Length - (closeBracketPos + 2));
                }
            }

            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        /// <summary>
        /// Deletes every ` attribute="..."` occurrence from the string. It runs only when
        /// `attribute=` appears somewhere in it.
        /// </summary>
        private string RemoveAttributeFromBlob(string xmlBlob, string attribute)
        {
            if (xmlBlob.Contains(attribute + "="))
            {
                xmlBlob = Regex.Replace(xmlBlob, String.Format(" {0}=\".+?\"", attribute), string.Empty);
            }

            return xmlBlob;
        }

        /// <summary>
        /// Replaces, and does not add to, the content type collection with elements parsed from the
        /// blob by the base helper; a second call overwrites the first.
        /// </summary>
        public void AddContentTypeCollection(string allListsContentTypes)
        {
            const string methodName = "v2013.ExportList.AddContentTypeCollection";
            Logger.MethodStart(methodName);
            try
            {
                contentTypeCollection.Any = GetXmlElementsFromXmlBlob(allListsContentTypes, DeploymentFileType.Manifest);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Id of the root folder registered by the constructor.
        /// </summary>
        public Guid RootFolderId
        {
            get { return rootFolderId; }
        }

        /// <summary>
        /// Adds one event receiver definition for this list. WebId and HostId are always taken from
        /// the parentWebId and listId fields, not from the webId and hostId parameters. The integer
        /// arguments are cast straight to their enum types, with no range check.
        /// </summary>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType,
            int? itemId, int synchronization, int type, int sequenceNumber, string assembly,
            string className, Guid? solutionId, string data, string filter, int credential, string url)
        {
            var newEventReceiver = new SPEventReceiverDefinition();
            newEventReceiver.Id = id.ToString();
            newEventReceiver.Name = name;
            newEventReceiver.WebId = parentWebId.ToString();
            newEventReceiver.HostId = listId.ToString();
            newEventReceiver.HostType = (SPEventHostType)hostType;
            if (itemId != null)
            {
                newEventReceiver.ItemId = (int)itemId;
                newEventReceiver.ItemIdSpecified = true;
            }
            newEventReceiver.Synchronization = (SPEventReceiverSynchronization)synchronization;
            newEventReceiver.SynchronizationSpecified = true;
            newEventReceiver.Type = (SPEventReceiverType)type;
            newEventReceiver.SequenceNumber = sequenceNumber;

            // A receiver with a URL is written with the URL and without assembly or class.
            // Assembly and class are used only when url is null or empty.
            if (!string.IsNullOrEmpty(url))
            {
                newEventReceiver.Url = url;
            }
            else
            {
                newEventReceiver.Assembly = assembly;
                newEventReceiver.Class = className;
            }

            if (solutionId != null)
            {
                newEventReceiver.SolutionId = solutionId.Value.ToString();
            }
            // Data and Filter are copied only when non-null, so a null keeps the definition's
            // default. An empty string is copied as it is.
            if (data != null)
            {
                newEventReceiver.Data = data;
            }
            if (filter != null)
            {
                newEventReceiver.Filter = filter;
            }
            newEventReceiver.Credential = credential;
            newEventReceiver.CredentialSpecified = true;

            eventReceivers.Add(newEventReceiver);
        }

        /// <summary>
        /// Reads all rows of the reader and groups them first by ResourceName and then by the
        /// BitType flag. Each group becomes one definition: Type 1 when BitType is true (value from
        /// NtextVal), 0 otherwise (value from NvarcharVal). For example, rows (Title, false, 1033),
        /// (Title, false, 1031) and (Title, true, 1033) give a Type 0 definition with two language
        /// values and a Type 1 definition with one. The reader ends up fully read but is not closed
        /// here.
        /// </summary>
        public void AddCustomResource(IDataReader reader)
        {
            var temp = new Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>>();
            while (reader.Read())
            {
                var resourceName = DbConvert.To<string>(reader["ResourceName"]);
                var isHTML = DbConvert.To<bool>(reader["BitType"]);

                // Adding a missing key first means the TryGetValue that follows always succeeds;
                // the same holds for the inner dictionary.
                if (!temp.ContainsKey(resourceName))
                {
                    temp.Add(resourceName, new Dictionary<bool, List<SPUserResourceValues>>());
                }
                Dictionary<bool, List<SPUserResourceValues>> rn;
                if (temp.TryGetValue(resourceName, out rn))
                {
                    if (!rn.ContainsKey(isHTML))
                    {
                        rn.Add(isHTML, new List<SPUserResourceValues>());
                    }

                    List<SPUserResourceValues> rv;
                    if (rn.TryGetValue(isHTML, out rv))
                    {
                        var newUserResourceValue = new SPUserResourceValues();
                        newUserResourceValue.Language = DbConvert.To<int>(reader["LCID"]);
                        // Dirty is stored as an integer, 1 for a true BitDirty and 0 otherwise.
                        newUserResourceValue.Dirty = DbConvert.To<bool>(reader["BitDirty"]) ? 1 : 0;
                        if (isHTML)
                        {
                            // Null text becomes "" so the value is never null.
                            newUserResourceValue.Value = DbConvert.To<string>(reader["NtextVal"]) ?? "";
                        }
                        else
                        {
                            newUserResourceValue.Value = DbConvert.To<string>(reader["NvarcharVal"]) ?? "";
                        }
                        rv.Add(newUserResourceValue);
                    }
                }
            }

            foreach (var resourceName in temp)
            {
                foreach (var rt in resourceName.Value)
                {
                    var userResourceDefinition = new SPUserResourceDefinition();
                    userResourceDefinition.Name = resourceName.Key;
                    userResourceDefinition.Type = rt.Key ? 1 : 0;
                    // The group's values are copied into a new array so that the definition holds
                    // an array and not the list used for grouping.
                    var x = new SPUserResourceValues[rt.Value.Count];
                    rt.Value.CopyTo(x, 0);
                    userResourceDefinition.Data = x;
                    userResourceValues.Add(userResourceDefinition);
                }
            }
        }

        /// <summary>
        /// Returns null for the placeholder "_ListTitle" and returns anything else as it is, null
        /// included.
        /// </summary>
        protected static string FixTitleResource(string titleResource)
        {
            string fixedTitle = titleResource;
            if (titleResource == "_ListTitle")
            {
                fixedTitle = null;
            }

            return fixedTitle;
        }

        /// <summary>
        /// Same mapping for descriptions: "_ListDescription" gives null and other input is returned
        /// unchanged.
        /// </summary>
        protected static string FixDescriptionResource(string descriptionResource)
        {
            string fixedDescription = descriptionResource;
            if (descriptionResource == "_ListDescription")
            {
                fixedDescription = null;
            }

            return fixedDescription;
        }

        /// <summary>
        /// Writes the raw flags value as a Flags attribute, replacing any AnyAttr already on the
        /// list, and derives the manifest's boolean and enum properties from the same bits. Most
        /// properties get their matching Specified flag set to true so the serializer writes them.
        /// </summary>
        protected static void AddParameters(SPList list, long flags)
        {
            var d = new XmlDocument();
            list.AnyAttr = new XmlAttribute[] { d.CreateAttribute("Flags") };
            list.AnyAttr[0].Value = flags.ToString();
            var f = (Enumerations.ListFlags.Flag)flags;
            // Draft visibility comes from two bits. Neither set gives Reader, MINORAUTHOR only
            // gives Author, and MINORAPPROVER only gives Approver. With both set, none of the
            // branches runs and DraftVersionVisibility is not set here.
            if (!Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAUTHOR) &&
                !Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Reader;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAUTHOR) &&
                    (!Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAPPROVER)))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Author;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (!Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAUTHOR) &&
                    Enumerations.ListFlags.IsBitSet(f, Enumerations.ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Approver;
                list.DraftVersionVisibilitySpecified = true;
            }

            list.MultipleDataList = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.MULTIPLEMTGDATALIST);
            list.MultipleDataListSpecified = true;
            list.ShowUser = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.USEFORCEDDISPLAY);
            list.ShowUserSpecified = true;
            // BaseTypeSpecified is set to true without a value for BaseType being assigned here.
            list.BaseTypeSpecified = true;
            // OnQuickLaunch is always false, whatever the flags say.
            list.OnQuickLaunch = false;
            list.OnQuickLaunchSpecified = true;
            list.Ordered = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ORDEREDLIST);
            list.OrderedSpecified = true;
            list.AllowDeletion = Enumerations.ListFlags.AllowDeletion(f);
            list.AllowDeletionSpecified = true;
            list.EnableAttachments = Enumerations.ListFlags.EnableAttachments(f);
            list.EnableAttachmentsSpecified = true;
            list.EnableAssignToEmail = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ENABLEASSIGNTOEMAIL);
            list.EnableAssignToEmailSpecified = true;
            list.EnableVersioning = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.VERSIONINGENABLED);
            list.EnableVersioningSpecified = true;
            list.Hidden = Enumerations.ListFlags.HiddenList(f);
            list.HiddenSpecified = true;
            list.RequestAccessEnabled = Enumerations.ListFlags.RequestAccessEnabled(f);
            list.RequestAccessEnabledSpecified = true;
            list.EnableModeration = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.MODERATEDLIST);
            list.EnableModerationSpecified = true;
            list.AllowMultiResponses = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ALLOWMULTIVOTE);
            list.AllowMultiResponsesSpecified = true;
            list.ExcludeFromTemplate = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.DONTSAVEINTEMPLATE);
            list.ExcludeFromTemplateSpecified = true;
            list.ForceCheckout = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.FORCECHECKOUT);
            list.ForceCheckoutSpecified = true;
            // Minor versions count only when versioning is on. For example, MINORVERSIONENABLED
            // with VERSIONINGENABLED clear gives false.
            list.EnableMinorVersions = list.EnableVersioning && Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.MINORVERSIONENABLED);
            list.EnableMinorVersionsSpecified = true;
            list.EnableContentTypes = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ENABLECONTENTTYPES);
            list.EnableContentTypesSpecified = true;
            list.EnableDeployWithDependentList = Enumerations.ListFlags.EnableDeployWithDependentList(f);
            list.EnableDeployWithDependentListSpecified = true;

            // A set DEFAULTITEMOPEN bit means Browser; a clear bit means PreferClient.
            if (Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.DEFAULTITEMOPEN))
            {
                list.DefaultItemOpen = DefaultItemOpen.Browser;
            }
            else
            {
                list.DefaultItemOpen = DefaultItemOpen.PreferClient;
            }
            list.DefaultItemOpenSpecified = true;
            list.EnableFolderCreation = Enumerations.ListFlags.EnableFolderCreation(f);
            list.EnableFolderCreationSpecified = true;
            list.NoCrawl = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.NOCRAWL);
            list.NoCrawlSpecified = true;
            list.EnableSyndication = Enumerations.ListFlags.EnableSyndication(f);
            list.EnableSyndicationSpecified = true;
            list.IrmEnabled = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.IRMENABLED);
            list.IrmEnabledSpecified = true;
            list.IrmExpire = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.IRMEXPIRE);
            list.IrmExpireSpecified = true;
            list.IrmReject = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.IRMREJECT);
            list.IrmRejectSpecified = true;
            list.NavigateForFormsPages = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.NAVIGATEFORFORMSPAGES);
            list.NavigateForFormsPagesSpecified = true;
            list.EnablePeopleSelector = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ENABLEPEOPLESELECTOR);
            list.EnablePeopleSelectorSpecified = true;
            list.EnableResourceSelector = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ENABLERESOURCESELECTOR);
            list.EnableResourceSelectorSpecified = true;
            list.PreserveEmptyValues = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.PRESERVEEMPTYVALUES);
            list.PreserveEmptyValuesSpecified = true;
            list.StrictTypeCoercion = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.STRICTTYPECOERCION);
            list.StrictTypeCoercionSpecified = true;
            list.EnforceDataValidation = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.ENFORCEDATAVALIDATION);
            list.EnforceDataValidationSpecified = true;
            list.DisableGridEditing = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.DISABLEGRIDEDITING);
            list.DisableGridEditingSpecified = true;
            // A set BROWSERFILEHANDLINGSTRICT bit gives Strict; a clear bit gives Permissive.
            list.BrowserFileHandling = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.BROWSERFILEHANDLINGSTRICT)
                ? SPBrowserFileHandling.Strict
                : SPBrowserFileHandling.Permissive;
            list.BrowserFileHandlingSpecified = true;
            list.NeedUpdateSiteClientTag = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.NEEDUPDATESITECLIENTTAG);
            list.ReadOnlyUI = Enumerations.ListFlags.IsBitSet(f,
                Enumerations.ListFlags.Flag.READONLYUI);
        }

        /// <summary>
        /// Builds the extra attributes of a view. FileId, IsIncluded and FrameState are always at
        /// slots 0–2. WebPartOrder is at slot 3 when present. When flags exist they add the raw
        /// Flags value and ten booleans, starting at startPos. Sizes: both present gives 15 slots
        /// with flags at 4 to 14; flags only gives 14 slots with flags at 3 to 13; order only gives
        /// 4; neither gives 3.
        /// </summary>
        private XmlAttribute[] GetViewAttibutes(Guid fileId, int? flags, int? webPartWebPartOrder,
            byte webPartFrameState)
        {
            var xmlDocument = new XmlDocument();
            XmlAttribute[] xmlAttributes;
            var startPos = 0;
            if (flags.HasValue && webPartWebPartOrder.HasValue)
            {
                // With both values present, slot 3 goes to WebPartOrder, so the flag attributes
                // start at 4 and need 4 + 11 = 15 slots.
                xmlAttributes = new XmlAttribute[15];
                startPos = 4;
            }
            else if (webPartWebPartOrder.HasValue)
            {
                xmlAttributes = new XmlAttribute[4];
            }
            else if (flags.HasValue)
            {
                // Without an order, the flag attributes move down to slot 3, so 3 + 11 = 14 slots.
                xmlAttributes = new XmlAttribute[14];
                startPos = 3;
            }
            else
            {
                xmlAttributes = new XmlAttribute[3];
            }
            xmlAttributes[0] = xmlDocument.CreateAttribute("FileId");
            xmlAttributes[0].Value = fileId.ToString();
            xmlAttributes[1] = xmlDocument.CreateAttribute("IsIncluded");
            xmlAttributes[1].Value = "true";
            xmlAttributes[2] = xmlDocument.CreateAttribute("FrameState");
            xmlAttributes[2].Value = webPartFrameState.ToString();

            if (webPartWebPartOrder != null)
            {
                xmlAttributes[3] = xmlDocument.CreateAttribute("WebPartOrder");
                xmlAttributes[3].Value = webPartWebPartOrder.ToString();
            }

            if (flags != null)
            {                
                var f = (Enumerations.ViewFlags.Flag)flags.Value;

                xmlAttributes[startPos] = xmlDocument.CreateAttribute("Flags");
                // Flags is written as a decimal integer; the ten bit attributes below are written
                // as lowercase "true" or "false".
                xmlAttributes[startPos].Value = ((int)f).ToString();

                xmlAttributes[startPos + 1] = xmlDocument.CreateAttribute("MobileView");
                xmlAttributes[startPos + 1].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.MobileView)
                .ToString()
                .ToLower();

                xmlAttributes[startPos + 2] = xmlDocument.CreateAttribute("MobileDefaultView");
                xmlAttributes[startPos + 2].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.ModileDefaultView)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 3] = xmlDocument.CreateAttribute("DefaultViewForContentType");
                xmlAttributes[startPos + 3].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.DefaultViewForContentType)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 4] = xmlDocument.CreateAttribute("HackLockWeb");
                xmlAttributes[startPos + 4].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.HackLockWeb)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 5] = xmlDocument.CreateAttribute("FailIfEmpty");
                xmlAttributes[startPos + 5].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.FailIfEmpty)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 6] = xmlDocument.CreateAttribute("FreeForm");
                xmlAttributes[startPos + 6].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.FreeForm)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 7] = xmlDocument.CreateAttribute("FileDialog");
                xmlAttributes[startPos + 7].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.FileDialog)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 8] = xmlDocument.CreateAttribute("AggregateView");
                xmlAttributes[startPos + 8].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.AggregateView)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 9] = xmlDocument.CreateAttribute("IncludeRootFolder");
                xmlAttributes[startPos + 9].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.IncludeRootFolder)
                                .ToString()
                                .ToLower();

                xmlAttributes[startPos + 10] = xmlDocument.CreateAttribute("IncludeVersions");
                xmlAttributes[startPos + 10].Value = Enumerations.ViewFlags.IsBitSet(f, Enumerations.ViewFlags.Flag.IncludeVersions)
                                .ToString()
                                .ToLower();
            }

            return xmlAttributes;
        }
        #endregion Methods 
    }
}
