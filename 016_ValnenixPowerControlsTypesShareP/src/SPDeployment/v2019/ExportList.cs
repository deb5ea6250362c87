/*
 * Builds the list-specific part of a SharePoint deployment export package. The constructor stores
 * the list's identifiers, registers the list's root folder through AddFolder and registers the
 * list itself through AddExportObject. Later calls add web parts, views and forms, event
 * receivers, user resources, content types and field indexes to the protected collections that
 * derived classes read. A file must already be registered in files under its id before AddWebPart
 * is called for it. The private string helpers rewrite single-element Field XML blobs.
 * AddParameters maps list flag bits onto manifest list properties.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using Valnenix.Data;
using Valnenix.Diagnostics;

using DeploymentType = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019.Manifest;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2019
{
    /// <summary>
    /// Abstract base for the list exporters. Each instance describes one list, and its collections
    /// accumulate entries over many Add* calls.
    /// </summary>
    internal abstract class ExportList : ExportPackageBuilder, IExportList
    {
        /// <summary>
        /// The list's id. It becomes the HostId of every event receiver and the id under which the
        /// list is registered as an export object.
        /// </summary>
        protected Guid listId;
        /// <summary>
        /// Web id that AddEventReceiver writes as WebId on every receiver.
        /// </summary>
        protected Guid parentWebId;
        /// <summary>
        /// Id of the folder created for the list in the constructor, exposed through RootFolderId.
        /// </summary>
        protected Guid rootFolderId;
        /// <summary>
        /// A fresh random Guid per instance, used as the file id passed to the base
        /// AddFieldCollection. It is not the fileId parameter of AddWebPart, which hides this field
        /// inside that method.
        /// </summary>
        protected Guid fileId;

        /// <summary>
        /// Form entries built by AddWebPart for view-or-form web parts whose type is not the view
        /// or form web part type.
        /// </summary>
        protected List<SPForm> forms = new List<SPForm>();
        /// <summary>
        /// View entries built by AddWebPart. Each one is also registered through AddViewForm under
        /// "View".
        /// </summary>
        protected List<v2010.Manifest.SPView> views = new List<v2010.Manifest.SPView>();
        /// <summary>
        /// Receivers added by AddEventReceiver, one entry per call and in call order.
        /// </summary>
        protected List<v2013.Manifest.SPEventReceiverDefinition> eventReceivers = new List<v2013.Manifest.SPEventReceiverDefinition>();
        /// <summary>
        /// One definition per resource name and value kind found by AddCustomResource.
        /// </summary>
        protected List<v2013.Manifest.SPUserResourceDefinition> userResourceValues = new List<v2013.Manifest.SPUserResourceDefinition>();
        /// <summary>
        /// The Any content of this collection is replaced, not appended, on each
        /// AddContentTypeCollection call.
        /// </summary>
        protected SPContentTypeCollection contentTypeCollection = new SPContentTypeCollection();
        /// <summary>
        /// Field indexes that passed the checks in AddFieldIndexes (an ID and exactly two
        /// referenced columns).
        /// </summary>
        protected List<SPFieldIndex> fieldIndexes = new List<SPFieldIndex>();

        protected string dirLocationName = String.Empty;
        /// <summary>
        /// Prefix combined with each file's Url to form the Url of views and forms.
        /// </summary>
        protected string parentWebUrl = String.Empty;

        /// <summary>
        /// Passes DeploymentObjectType.List to the base builder. The same timeCreated value is used
        /// for both folder time arguments.
        /// </summary>
        internal ExportList(
            Service.Types.TargetInformation targetInformation,
            string temporaryFolder,
            Guid listId,
            Guid rootFolderId,
            Guid parentFolderId,
            string title,
            Guid parentWebId,
            string parentWebUrl,
            string leafName,
            SharePointListServerTemplate baseTemplate, 
            string siteUrl,
            string imageUrl, 
            SPBaseType listBaseType,
            long flags, 
            string dirLocationName, 
            DateTime timeCreated, 
            int? authorId, 
            string welcomePageUrl, 
            string metaInfo,
            IManifestObjectCache cache)
            : base(  
                    targetInformation,
                    temporaryFolder,
                    DeploymentObjectType.List,
                    siteUrl,
                    cache)
        {
            // Every public method logs through the same pattern: MethodStart on entry, and
            // MethodEnd in finally so the end is logged even when an exception escapes.
            const string methodSignature = "v2019.ExportList.CTOR";
            Logger.MethodStart(methodSignature);
            try
            {
                this.listId = listId;
                this.parentWebId = parentWebId;
                this.parentWebUrl = parentWebUrl;

                // Generated here rather than passed in, so two exporters built for the same list
                // still get different file ids.
                this.fileId = Guid.NewGuid();
                // Assigned before AddFolder because the folder is created with this id.
                this.rootFolderId = rootFolderId;
                // Create list folder 
                AddFolder(
                    this.rootFolderId,
                    dirLocationName,
                    leafName,
                    parentFolderId,
                    metaInfo, 
                    null,
                    null,
                    timeCreated,
                    timeCreated,
                    welcomePageUrl,
                    null,
                    parentWebId,
                    parentWebUrl,
                    listId);

                // Registers the list by its own id, so the package records it as an exported list
                // object as well as a folder.
                AddExportObject(
                    DeploymentObjectType.List,
                    this.listId);
            }
            finally
            {
                Logger.MethodEnd(methodSignature);
            }
        }

        /// <summary>
        /// Adds one web part to an already registered file. When viewOrFormWebPart is true it also
        /// records a view or a form for the list, based on webPartType. The file's web part array
        /// is rebuilt so the new part comes after any existing ones.
        /// </summary>
        public void AddWebPart(Guid fileId
                                , string webPartDisplayName
                                , Guid webPartId
                                , Guid? webPartTypeId
                                , byte? webPartType
                                , int? authorId
                                , byte webPartFrameState
                                , int? webPartWebPartOrder
                                , string webPartZoneId
                                , int? flags
                                , byte? baseViewId
                                , string webPartIdProperty
                                , string contentTypeId
                                , string tpView
                                , Guid? listId
                                , string listRootFolderUrl
                                , string allUsersProperties
                                , string perUserProperties
                                , Guid? solutionId
                                , string assembly
                                , string tpClass
                                , string source
                                , int? version
                                , int level
                                , bool viewOrFormWebPart)
        {
            const string methodSignature = "v2019.ExportList.AddWebPart";
            Logger.MethodStart(methodSignature);
            try
            {
                // The file must already be present in files under this id. Its Url is used below
                // to build the view or form Url.
                var file = files[fileId];

                // A null listId is passed on as an empty string, because ToString on an empty
                // Nullable returns "".
                var webPart = CreateWebPart(
                                            webPartDisplayName
                                            , webPartId
                                            , webPartTypeId
                                            , webPartType
                                            , authorId
                                            , webPartFrameState
                                            , webPartWebPartOrder
                                            , webPartZoneId
                                            , flags
                                            , baseViewId
                                            , webPartIdProperty
                                            , contentTypeId
                                            , tpView
                                            , listId.ToString()
                                            , listRootFolderUrl
                                            , allUsersProperties
                                            , perUserProperties
                                            , solutionId
                                            , assembly
                                            , tpClass
                                            , source
                                            , version,
                                            level);

                // When this is false, only the web part is attached to the file and no view or
                // form entry is produced.
                if (viewOrFormWebPart)
                {
                    // A null webPartType matches neither constant, so a view-or-form part with no
                    // type takes the form branch.
                    if (webPartType == (byte)WebPartTypes.ViewWebPart || webPartType == (byte)WebPartTypes.FormWebPart)
                    {
                        var view = CreateView(
                                                webPartTypeId
                                                , webPartZoneId
                                                , flags
                                                , baseViewId
                                                , webPartIdProperty
                                                , contentTypeId
                                                , tpView
                                                );
                        // The attribute set depends on which of flags and webPartWebPartOrder are
                        // present; see GetViewAttibutes.
                        view.AnyAttr = GetViewAttibutes(fileId, flags, webPartWebPartOrder, webPartFrameState);

                        if (flags != null)
                        {
                            // flags is widened to long before being cast to the flag enum.
                            // TabularView and Type are only set when flags is present.
                            var viewFlags = (ViewFlags.Flag)(long)flags;
                            view.TabularView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.TabularView);
                            view.Type = ExportPackageBuilderBase.GetViewType(viewFlags);
                        }

                        // Marked as specified even when flags was null, so the default TabularView
                        // value is written in that case.
                        view.TabularViewSpecified = true;
                        view.Name = webPart.Name;
                        view.DisplayName = webPart.DisplayName;
                        // Only a ViewWebPart-typed part gives a default view. A FormWebPart-typed
                        // part that reaches this branch gives a view with DefaultView false.
                        view.DefaultView = (webPartType == (byte)WebPartTypes.ViewWebPart);
                        view.DefaultViewSpecified = true;
                        // Example: parentWebUrl "/sites/a" and file Url
                        // "Lists/Tasks/AllItems.aspx" are combined into one server-relative path
                        // for the view.
                        view.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, file.Url);

                        this.views.Add(view);
                        // Registers the web part name in the "View" category. The form branch uses
                        // "Forms".
                        AddViewForm(webPart.Name, "View");
                    }
                    else
                    {
                        var form = new SPForm();

                        // The created web part's Type string chooses the form kind: "4" gives
                        // DisplayForm, "6" gives EditForm and "8" gives NewForm. Any other value
                        // leaves form.Type unassigned.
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
                        form.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, file.Url);
                        form.FileId = fileId.ToString();
                        // Nullable values are written with ToString, so a missing flags or
                        // webPartTypeId becomes an empty string, not a missing value.
                        form.Flags = flags.ToString();
                        form.WebPartTypeId = webPartTypeId.ToString();
                        form.WebPartTypeIdSpecified = true;
                        this.forms.Add(form);
                        AddViewForm(webPart.Name, "Forms");
                    }
                }
                // Arrays cannot grow, so existing parts are copied into a list, the new part is
                // appended, and the array is replaced. A file with no parts ends up with a
                // one-element array.
                var webParts = new List<v2013.Manifest.SPWebPart>();
                if (file.WebParts != null && file.WebParts.Length > 0)
                {
                    webParts.AddRange(file.WebParts);
                }
                webParts.Add(webPart);
                file.WebParts = webParts.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodSignature);
            }
        }

        /// <summary>
        /// Delegates to the base AddFieldCollection with this exporter's own fileId and its
        /// lookupLists, passed by ref. The index description that comes back is then parsed into
        /// fieldIndexes.
        /// </summary>
        public void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField)
        {
            const string methodSignature = "v2019.ExportList.AddFieldCollection";
            Logger.MethodStart(methodSignature);
            try
            {
                string fieldIndexesDes;
                // lookupLists is passed by ref, so the base call can replace or extend it. The out
                // string holds the field index fragments for this list.
                AddFieldCollection(allListsTpFields, fileId.ToString(), ref this.lookupLists, filterPagesContentTypeField, out fieldIndexesDes);
                AddFieldIndexes(fieldIndexesDes);
            }
            finally
            {
                Logger.MethodEnd(methodSignature);
            }
        }

        /// <summary>
        /// Parses a fragment of index elements into SPFieldIndex entries. Malformed XML makes
        /// LoadXml throw, and nothing from that call is added.
        /// </summary>
        public void AddFieldIndexes(string fieldIndexes)
        {
            const string methodSignature = "v2019.ExportList.AddFieldIndexes";
            Logger.MethodStart(methodSignature);
            try
            {
                // Wrapping the fragment in one root element lets several sibling index elements
                // load as one document. A null or empty fragment gives an empty root and adds
                // nothing.
                var content = string.Format("<FieldIndexes>{0}</FieldIndexes>", fieldIndexes);
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.LoadXml(content);
                // Only direct children of the wrapper are read. Each of them is one index
                // candidate.
                foreach (System.Xml.XmlNode element in xmlDoc.ChildNodes[0].ChildNodes)
                {
                    var index = new SPFieldIndex();
                    // An index without an ID attribute is logged as a warning and skipped.
                    if (element.Attributes["ID"] != null)
                    {
                        index.ID = element.Attributes["ID"].Value;
                        var columnList = new List<SPFieldIndexColumn>();
                        foreach (System.Xml.XmlNode childNode in element.ChildNodes)
                        {
                            var column = new SPFieldIndexColumn();
                            // Child nodes without an ID attribute are dropped and do not count
                            // toward the column total.
                            if (childNode.Attributes["ID"] != null)
                            {
                                column.ID = childNode.Attributes["ID"].Value;
                                columnList.Add(column);
                            }
                        }
                        // Exactly two column references are required. Example: an index with three
                        // referenced IDs is logged and dropped, and so is one with a single ID.
                        if (columnList.Count == 2)
                        {
                            index.FieldRef = columnList.ToArray();
                            this.fieldIndexes.Add(index);
                        }
                        else
                        {
                            Logger.Write(string.Format("{0} - Field Index {1} does not have two field refs.\n", methodSignature, element.OuterXml), TraceLevel.Warning);
                        }
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Field Index {1} does not have ID.\n", methodSignature, element.OuterXml), TraceLevel.Warning);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodSignature);
            }
        }

        /// <summary>
        /// Returns the Guid in the first "List" attribute that parses. Unparseable "List" values
        /// are passed over, and Guid.Empty comes back when there is none. Example: List="abc"
        /// followed by List="{valid guid}" returns the second one.
        /// </summary>
        private Guid GetListId(v2010.Manifest.SPField newField)
        {
            Guid attsListId = Guid.Empty;
            if (newField.AnyAttr != null)
            {
                foreach (var item in newField.AnyAttr)
                {
                    if (item.Name == "List")
                    {
                        try
                        {
                            attsListId = new Guid(item.Value);
                        }
                        catch (FormatException)
                        {
                            // A FormatException moves on to the next attribute instead of ending
                            // the search. The break below runs only after a successful parse.
                            continue;
                        }
                        break;
                    }
                }
            }
            return attsListId;
        }

        /// <summary>
        /// Inserts an xmlns attribute into the first tag of the blob. Nothing changes if any
        /// "xmlns=" already appears anywhere in it, or if the first '&gt;' is missing or at index
        /// 0.
        /// </summary>
        private string AddNamespace(string xmlBlob, string namespaceName)
        {
            // Only the first '>' counts, so the namespace always goes on the outermost opening
            // tag.
            var insertPointAlt = xmlBlob.IndexOf(">");
            if (insertPointAlt > 0 && xmlBlob.IndexOf("xmlns=") < 0)
            {
                // Example: "<Field Name=\"A\"/>" becomes "<Field Name=\"A\" xmlns=\"ns\"/>". The
                // insert goes before the '/', so the tag stays self-closing.
                if (xmlBlob[insertPointAlt - 1] == '/')
                { // replace />
                    xmlBlob = xmlBlob.Insert(insertPointAlt - 1, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
                else
                { // just close >
                    xmlBlob = xmlBlob.Insert(insertPointAlt, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
            }
            return xmlBlob;
        }

        /// <summary>
        /// Sets fieldName from an attribute's value on a blob with its comments removed. A null
        /// attribute returns the blob unchanged, comments included.
        /// </summary>
        private string CheckAndReplace(string xmlBlob, string fieldName, System.Xml.XmlAttribute fieldValue)
        {
            if (fieldValue == null)
                return xmlBlob;
            if (xmlBlob.Contains("<!--"))
            {
                // Non-greedy matching removes each comment separately. Because '.' does not match
                // a newline, a comment that spans lines is left in place.
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, @"<!--.+?-->", "");
            }

            xmlBlob = CheckAndReplace(xmlBlob, fieldName, fieldValue.Value);

            // Collapses an empty trailing "\"></Field>" back to a self-closing "\"/>", for example
            // after the string overload has inserted an attribute.
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }
            return xmlBlob;
        }

        /// <summary>
        /// Makes each "$..." resource token inside the blob end with ';'. It scans left to right
        /// and inserts the missing terminator, then collapses any doubled ";;" across the whole
        /// blob, including blobs with no '$'.
        /// </summary>
        private string ResourceStringCorrection(string xmlBlob)
        {
            if (xmlBlob.Contains("$"))
            {
                var pastRunFoo = true;
                var insertPoint = 0;
                var hit = 0;
                var length = 0;
                // The loop continues only while a '$' is found at an index above 0 and a positive
                // token length can be measured. A '$' at index 0, or one with no later quote or
                // '<', ends the scan.
                while (pastRunFoo)
                {
                    pastRunFoo = false;
                    var source = String.Empty;
                    hit = xmlBlob.IndexOf("$", insertPoint);
                    if (hit > 0)
                    {
                        // The token runs from '$' to the next double quote, or to the next '<'
                        // when that is closer and after the '$'. This keeps a token in element
                        // text from reaching past its closing tag.
                        length = xmlBlob.IndexOf("\"", xmlBlob.IndexOf("$", insertPoint)) - xmlBlob.IndexOf("$", insertPoint);
                        //Look for attribute terminator "
                        if (length > xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", insertPoint)) - xmlBlob.IndexOf("$", insertPoint)
                            && xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", insertPoint)) - xmlBlob.IndexOf("$", insertPoint) > 0)
                        {
                            // and < So we don't go beyond the end of the template specs.
                            length = xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", insertPoint)) - xmlBlob.IndexOf("$", insertPoint);
                        }
                        if (length > 0)
                        {
                            source = xmlBlob.Substring(hit, length);
                            // Example: "$Resources:core,Title" followed by a quote has no ';', so
                            // one is inserted right after the token. A token that already holds
                            // ';' is left alone.
                            if (source.IndexOf(";") < 0 && source.Length > 0)
                            {
                                xmlBlob = xmlBlob.Insert(hit + length, ";");
                            }
                            pastRunFoo = true;
                        }
                        else
                        {
                            pastRunFoo = false;
                        }
                        // The next search starts one past the token end. The inserted ';' sits at
                        // that end, so it is skipped rather than scanned again.
                        insertPoint = hit + length + 1;
                    }
                }
            }
            // Applied on every path. A token that already ended in ';' cannot end up with a
            // doubled terminator, and any other ";;" in the blob is reduced as well.
            return xmlBlob.Replace(";;", ";");
        }

        /// <summary>
        /// Sets fieldName to fieldValue in a Field blob, choosing how by what the blob already
        /// holds: an attribute, a child element, an empty child element, a self-closing tag, or an
        /// open tag. A null or empty value leaves the blob unchanged.
        /// </summary>
        private string CheckAndReplace(string xmlBlob, string fieldName, string fieldValue)
        {
            if (String.IsNullOrEmpty(fieldValue))
                return xmlBlob;

            // The leading space keeps a match on fieldName from hitting an attribute whose name
            // only ends with it.
            if (xmlBlob.Contains(" " + fieldName + "=\""))
            {
                var regex = new System.Text.RegularExpressions.Regex(" " + fieldName + "=\".+?\"");
                // Only the first occurrence is replaced. Example: " Required=\"FALSE\"" with value
                // "TRUE" becomes " Required=\"TRUE\"".
                xmlBlob = regex.Replace(xmlBlob, String.Format(" {0}=\"{1}\"", fieldName, fieldValue), 1);
            } 
            else if (xmlBlob.Contains("<" + fieldName + ">"))
            {
                // Each <name>...</name> run on one line is replaced by fieldValue, with its xmlns
                // attributes stripped. An opening tag without a closing tag leaves the blob as it
                // is.
                if (xmlBlob.Contains("</" + fieldName + ">"))
                {
                    xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "<" + fieldName + ">.+?</" + fieldName + ">",
                        RemoveAttributeFromBlob(fieldValue, "xmlns"));
                }
            }
            else if (xmlBlob.Contains("<" + fieldName + " />"))
            {
                // Silently refuse this.
                return xmlBlob;
            } 
            else if (xmlBlob.EndsWith("/>"))
            {
                // A value containing markup cannot be an attribute, so the first "/>" is turned
                // into an open tag and the value is placed inside it as child content.
                if (fieldValue.Contains("<")
                    || fieldValue.Contains(">"))
                {
                    System.Text.RegularExpressions.Regex regex;
                    // - we don't support attribute values containing more attributes 
                    // except the legal elements
                    regex = new System.Text.RegularExpressions.Regex("/>");
                    // - simply save them as nested elements
                    xmlBlob = regex.Replace(xmlBlob, String.Format(">{0}</Field>", fieldValue), 1);
                }
                else
                {
                    System.Text.RegularExpressions.Regex regex;
                    regex = new System.Text.RegularExpressions.Regex("/>");
                    // A plain value becomes a new attribute just before the first "/>". Example:
                    // with "Hidden" and "TRUE", "<Field Name=\"A\"/>" becomes "<Field Name=\"A\"
                    // Hidden=\"TRUE\"/>".
                    xmlBlob = regex.Replace(xmlBlob, String.Format(" {0}=\"{1}\"/>", fieldName, fieldValue), 1);
                }
            }
            else
            {
                // This is to cater for when blob only contains "Sealed" meaning that it's the only attribute.
                var insertPointAlt = xmlBlob.IndexOf("\">");
                // The new attribute is placed before the first "\">", which closes the opening tag
                // when its last attribute is quoted. Example: "<Field Sealed=\"TRUE\">" gains "
                // Hidden=\"x\"" after Sealed.
                xmlBlob = xmlBlob.Substring(0, insertPointAlt) + String.Format("\" {0}=\"{1}\">", fieldName, fieldValue)
                    + xmlBlob.Substring(insertPointAlt + 2, xmlBlob.Length - (insertPointAlt + 2));
            }
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }
            return xmlBlob;
        }

        /// <summary>
        /// Removes every attribute=\"...\" preceded by a space. The Contains check only avoids
        /// running the regex when the name is absent.
        /// </summary>
        private string RemoveAttributeFromBlob(string xmlBlob, string attribute)
        {
            if (xmlBlob.Contains(attribute + "="))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, string.Format(" {0}=\".+?\"", attribute), string.Empty);
            }
            return xmlBlob;
        }

        /// <summary>
        /// Converts the content type XML blob into manifest elements. Each call overwrites the
        /// previous set.
        /// </summary>
        public void AddContentTypeCollection(string allListsContentTypes)
        {
            const string methodSignature = "v2019.ExportList.AddContentTypeCollection";
            Logger.MethodStart(methodSignature);
            try
            {
                this.contentTypeCollection.Any = ExportPackageBuilderBase.GetXmlElementsFromXmlBlob(allListsContentTypes, DeploymentFileType.Manifest);
            }
            finally
            {
                Logger.MethodEnd(methodSignature);
            }
        }

        public Guid RootFolderId
        {
            get
            {
                return rootFolderId;
            }
        }

        /// <summary>
        /// Builds a receiver bound to this list. WebId and HostId come from parentWebId and listId.
        /// The numeric host, synchronization and receiver type values are cast directly to their
        /// enums.
        /// </summary>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int? itemId, int synchronization,
                                    int type, int sequenceNumber, string assembly, string className, Guid? solutionId, string data, string filter, int credential,
                                    string url)
        {
            var eventReceiver = new v2013.Manifest.SPEventReceiverDefinition();
            eventReceiver.Id = id.ToString();
            eventReceiver.Name = name;
            eventReceiver.WebId = this.parentWebId.ToString();
            eventReceiver.HostId = this.listId.ToString();

            eventReceiver.HostType = (SPEventHostType)hostType;
            // ItemId is written only when a value is given, and its Specified flag follows it.
            if (itemId.HasValue)
            {
                eventReceiver.ItemId = itemId.Value;
                eventReceiver.ItemIdSpecified = true;
            }

            eventReceiver.Synchronization = (SPEventReceiverSynchronization)synchronization;
            eventReceiver.SynchronizationSpecified = true;

            eventReceiver.Type = (SPEventReceiverType)type;
            eventReceiver.SequenceNumber = sequenceNumber;
            // A non-empty url produces a remote receiver that has a Url but no Assembly or Class.
            // Otherwise the assembly and class name are recorded.
            if (!string.IsNullOrEmpty(url))
            {
                eventReceiver.Url = url;
            }
            else
            {
                eventReceiver.Assembly = assembly;
                eventReceiver.Class = className;
            }

            // SolutionId, Data and Filter are left unset when null. An empty string is still
            // recorded for Data and Filter.
            if (solutionId != null)
                eventReceiver.SolutionId = solutionId.Value.ToString();

            if (data != null)
                eventReceiver.Data = data;

            if (filter != null)
                eventReceiver.Filter = filter;

            eventReceiver.Credential = credential;
            eventReceiver.CredentialSpecified = true;

            this.eventReceivers.Add(eventReceiver);
        }

        /// <summary>
        /// Reads every row of reader and groups the values first by ResourceName and then by
        /// BitType. Each group becomes one user resource definition. Example: rows
        /// (Title,false,1033), (Title,false,1036) and (Desc,true,1033) give a STRING "Title" with
        /// two values and a BINARY "Desc" with one.
        /// </summary>
        public void AddCustomResource(IDataReader reader)
        {
            var totalValues = new Dictionary<string, Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>>>();

            while (reader.Read())
            {
                string name = DbConvert.To<string>(reader["ResourceName"]);
                bool isBigVal = DbConvert.To<bool>(reader["BitType"]);

                if (!totalValues.ContainsKey(name))
                    totalValues.Add(name, new Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>>());

                Dictionary<bool, List<v2013.Manifest.SPUserResourceValues>> tempDic;

                // Always succeeds, because the entry was added just above if it was missing. The
                // same holds for the inner lookup.
                if (totalValues.TryGetValue(name, out tempDic))
                {
                    if (!tempDic.ContainsKey(isBigVal))
                        tempDic.Add(isBigVal, new List<v2013.Manifest.SPUserResourceValues>());
                    List<v2013.Manifest.SPUserResourceValues> tempList;
                    if (tempDic.TryGetValue(isBigVal, out tempList))
                    {
                        var newVal = new v2013.Manifest.SPUserResourceValues();
                        newVal.Language = DbConvert.To<int>(reader["LCID"]);
                        // The boolean dirty bit is stored as 1 or 0.
                        newVal.Dirty = DbConvert.To<bool>(reader["BitDirty"]) ? 1 : 0;
                        // BitType picks the column: the NtextVal column when true, NvarcharVal
                        // otherwise. A null value in either is stored as an empty string.
                        if (isBigVal)
                        {
                            newVal.Value = DbConvert.To<string>(reader["NtextVal"]) ?? "";
                        }
                        else
                        {
                            newVal.Value = DbConvert.To<string>(reader["NvarcharVal"]) ?? "";
                        }
                        tempList.Add(newVal);
                    }
                }
            }

            foreach (var data in totalValues)
            {
                foreach (var thisValue in data.Value)
                {
                    var spUserResourceDef = new v2013.Manifest.SPUserResourceDefinition();
                    spUserResourceDef.Name = data.Key;
                    // A true BitType group becomes BINARY, any other becomes STRING, so one name
                    // can produce two definitions.
                    spUserResourceDef.Type = (thisValue.Key ? (int)UserResourceType.BINARY : (int)UserResourceType.STRING);
                    v2013.Manifest.SPUserResourceValues[] tempArray = new v2013.Manifest.SPUserResourceValues[thisValue.Value.Count];
                    thisValue.Value.CopyTo(tempArray, 0);
                    spUserResourceDef.Data = tempArray;
                    userResourceValues.Add(spUserResourceDef);
                }
            }
        }

        /// <summary>
        /// The placeholder "_ListTitle" becomes null. Every other value, null included, is returned
        /// unchanged.
        /// </summary>
        protected static string FixTitleResource(string titleResource)
        {
            var resultVal = titleResource;
            if (titleResource == "_ListTitle")
            {
                resultVal = null;
            }
            return resultVal;
        }

        /// <summary>
        /// Same rule as FixTitleResource, for the "_ListDescription" placeholder.
        /// </summary>
        protected static string FixDescriptionResource(string descriptionResource)
        {
            var resultVal = descriptionResource;
            if (descriptionResource == "_ListDescription")
            {
                resultVal = null;
            }
            return resultVal;
        }


        /// <summary>
        /// Writes the raw flags (and Flags2 when given) as extra list attributes, then sets each
        /// manifest list property from its bit and marks it specified.
        /// </summary>
        protected static void AddParameters(DeploymentType.SPList list, long flags, long? flags2)
        {

            var xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlAttribute[] attribArray;

            // Flags always takes slot 0. Flags2 takes slot 1 only when present, so the array has
            // one or two entries.
            if (flags2 != null)
            {
                attribArray = new System.Xml.XmlAttribute[2];
                attribArray[1] = xmlDoc.CreateAttribute("Flags2");
                attribArray[1].Value = flags2.Value.ToString();
            }
            else
            {
                attribArray = new System.Xml.XmlAttribute[1];
            }

            attribArray[0] = xmlDoc.CreateAttribute("Flags");
            attribArray[0].Value = flags.ToString();

            list.AnyAttr = attribArray;

            var listFlags = (ListFlags.Flag)flags;
            // Neither minor bit gives Reader, the author bit alone gives Author, and the approver
            // bit alone gives Approver. With both bits set no branch runs and
            // DraftVersionVisibility keeps its existing value.
            if (!ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR) &&
                !ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Reader;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR) &&
                    !ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Author;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (!ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR) &&
                    ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Approver;
                list.DraftVersionVisibilitySpecified = true;
            }

            list.MultipleDataList = ListFlags.IsBitSet(listFlags, ListFlags.Flag.MULTIPLEMTGDATALIST);
            list.MultipleDataListSpecified = true;

            list.ShowUser = ListFlags.IsBitSet(listFlags, ListFlags.Flag.USEFORCEDDISPLAY);
            list.ShowUserSpecified = true;


            // BaseType itself is not assigned here. Whatever value the list already holds is what
            // gets marked as specified.
            list.BaseTypeSpecified = true;

            // Always false, whatever the flags say.
            list.OnQuickLaunch = false;
            list.OnQuickLaunchSpecified = true;

            list.Ordered = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ORDEREDLIST);
            list.OrderedSpecified = true;

            list.AllowDeletion = ListFlags.AllowDeletion(listFlags);
            list.AllowDeletionSpecified = true;

            list.EnableAttachments = ListFlags.EnableAttachments(listFlags);
            list.EnableAttachmentsSpecified = true;

            list.EnableAssignToEmail = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLEASSIGNTOEMAIL);
            list.EnableAssignToEmailSpecified = true;

            list.EnableVersioning = ListFlags.IsBitSet(listFlags, ListFlags.Flag.VERSIONINGENABLED);
            list.EnableVersioningSpecified = true;

            list.Hidden = ListFlags.HiddenList(listFlags);
            list.HiddenSpecified = true;

            list.RequestAccessEnabled = ListFlags.RequestAccessEnabled(listFlags);
            list.RequestAccessEnabledSpecified = true;

            list.EnableModeration = ListFlags.IsBitSet(listFlags, ListFlags.Flag.MODERATEDLIST);
            list.EnableModerationSpecified = true;

            list.AllowMultiResponses = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ALLOWMULTIVOTE);
            list.AllowMultiResponsesSpecified = true;

            list.ExcludeFromTemplate = ListFlags.IsBitSet(listFlags, ListFlags.Flag.DONTSAVEINTEMPLATE);
            list.ExcludeFromTemplateSpecified = true;

            list.ForceCheckout = ListFlags.IsBitSet(listFlags, ListFlags.Flag.FORCECHECKOUT);
            list.ForceCheckoutSpecified = true;

            // Minor versions need versioning as well. Example: MINORVERSIONENABLED set without
            // VERSIONINGENABLED gives false.
            list.EnableMinorVersions = list.EnableVersioning && ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORVERSIONENABLED);
            list.EnableMinorVersionsSpecified = true;

            list.EnableContentTypes = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLECONTENTTYPES);
            list.EnableContentTypesSpecified = true;

            list.EnableDeployWithDependentList = ListFlags.EnableDeployWithDependentList(listFlags);
            list.EnableDeployWithDependentListSpecified = true;

            // The DEFAULTITEMOPEN bit set means Browser, and clear means PreferClient.
            if (ListFlags.IsBitSet(listFlags, ListFlags.Flag.DEFAULTITEMOPEN))
            {
                list.DefaultItemOpen = DefaultItemOpen.Browser;
            }
            else
            {
                list.DefaultItemOpen = DefaultItemOpen.PreferClient;
            }
            list.DefaultItemOpenSpecified = true;

            list.EnableFolderCreation = ListFlags.EnableFolderCreation(listFlags);
            list.EnableFolderCreationSpecified = true;

            list.NoCrawl = ListFlags.IsBitSet(listFlags, ListFlags.Flag.NOCRAWL);
            list.NoCrawlSpecified = true;

            list.EnableSyndication = ListFlags.EnableSyndication(listFlags);
            list.EnableSyndicationSpecified = true;

            list.IrmEnabled = ListFlags.IsBitSet(listFlags, ListFlags.Flag.IRMENABLED);
            list.IrmEnabledSpecified = true;

            list.IrmExpire = ListFlags.IsBitSet(listFlags, ListFlags.Flag.IRMEXPIRE);
            list.IrmExpireSpecified = true;

            list.IrmReject = ListFlags.IsBitSet(listFlags, ListFlags.Flag.IRMREJECT);
            list.IrmRejectSpecified = true;

            list.NavigateForFormsPages = ListFlags.IsBitSet(listFlags, ListFlags.Flag.NAVIGATEFORFORMSPAGES);
            list.NavigateForFormsPagesSpecified = true;

            list.EnablePeopleSelector = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLEPEOPLESELECTOR);
            list.EnablePeopleSelectorSpecified = true;

            list.EnableResourceSelector = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLERESOURCESELECTOR);
            list.EnableResourceSelectorSpecified = true;

            list.PreserveEmptyValues = ListFlags.IsBitSet(listFlags, ListFlags.Flag.PRESERVEEMPTYVALUES);
            list.PreserveEmptyValuesSpecified = true;

            list.StrictTypeCoercion = ListFlags.IsBitSet(listFlags, ListFlags.Flag.STRICTTYPECOERCION);
            list.StrictTypeCoercionSpecified = true;

            list.EnforceDataValidation = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENFORCEDATAVALIDATION);
            list.EnforceDataValidationSpecified = true;

            list.DisableGridEditing = ListFlags.IsBitSet(listFlags, ListFlags.Flag.DISABLEGRIDEDITING);
            list.DisableGridEditingSpecified = true;

            list.BrowserFileHandling = (ListFlags.IsBitSet(listFlags, ListFlags.Flag.BROWSERFILEHANDLINGSTRICT) ? SPBrowserFileHandling.Strict : SPBrowserFileHandling.Permissive);
            list.BrowserFileHandlingSpecified = true;

            // These two values are assigned without setting any matching Specified flag.
            list.NeedUpdateSiteClientTag = ListFlags.IsBitSet(listFlags, ListFlags.Flag.NEEDUPDATESITECLIENTTAG);

            list.ReadOnlyUI = ListFlags.IsBitSet(listFlags, ListFlags.Flag.READONLYUI);

            list.IncludedInMyFilesScope = ListFlags.IsBitSet(listFlags, ListFlags.Flag.INCLUDEDINMYFILESSCOPE);
            list.IncludedInMyFilesScopeSpecified = true;

            list.EnabledManagedIndexes = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLEMANAGEDINDEXES);
            list.EnabledManagedIndexesSpecified = true;

            // The Flags2 properties are set only when flags2 is given. The cast through ulong
            // keeps the bit pattern of a negative long.
            if (flags2 != null)
            {
                var listFlags2 = (ListFlags.Flag2)(ulong)flags2;

                list.ParserDisabled = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.PARSERDISABLED);
                list.ParserDisabledSpecified = true;

                list.CrawlNonDefaultViews = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.CRAWLNONDEFAULTVIEWS);
                list.CrawlNonDefaultViewsSpecified = true;

                list.FileSavePostProcessingEnabled = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.FILESAVEPOSTPROCESSINGENABLED);
                list.FileSavePostProcessingEnabledSpecified = true;
            }
        }

        /// <summary>
        /// Builds the extra attributes for a view. FileId, IsIncluded and FrameState take slots 0
        /// to 2, WebPartOrder takes slot 3 when given, and the eleven flag-derived attributes
        /// follow from pointer. The array sizes are 3 or 4 without flags, and 14 (3+11) or 15
        /// (4+11) with flags.
        /// </summary>
        private System.Xml.XmlAttribute[] GetViewAttibutes(Guid fileId, int? flags, int? webPartWebPartOrder, byte webPartFrameState)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlAttribute[] attribArray;
            int pointer = 0;
            if (flags != null && webPartWebPartOrder != null)
            {
                attribArray = new System.Xml.XmlAttribute[15];
                // Both present: the flag attributes start after WebPartOrder, so Flags lands at
                // index 4 and IncludeVersions at index 14.
                pointer = 4;
            }
            else if (webPartWebPartOrder != null)
            {
                attribArray = new System.Xml.XmlAttribute[4];
            }
            else if (flags != null)
            {
                attribArray = new System.Xml.XmlAttribute[14];
                // Flags without an order: slot 3 is free, so the flag block starts there and ends
                // at index 13.
                pointer = 3;
            }
            else
            {
                attribArray = new System.Xml.XmlAttribute[3];
            }
            attribArray[0] = xmlDoc.CreateAttribute("FileId");
            attribArray[0].Value = fileId.ToString();

            attribArray[1] = xmlDoc.CreateAttribute("IsIncluded");
            attribArray[1].Value = "true";

            attribArray[2] = xmlDoc.CreateAttribute("FrameState");
            attribArray[2].Value = webPartFrameState.ToString();


            if (webPartWebPartOrder != null)
            {
                attribArray[3] = xmlDoc.CreateAttribute("WebPartOrder");
                attribArray[3].Value = webPartWebPartOrder.ToString();
            }

            if (flags != null)
            {
                ViewFlags.Flag viewFlags = (ViewFlags.Flag)(long)flags.Value;
                attribArray[pointer] = xmlDoc.CreateAttribute("Flags");
                // The flag value is written as its int form, while each attribute below holds one
                // bit as lowercase "true" or "false".
                attribArray[pointer].Value = ((int)viewFlags).ToString();

                attribArray[pointer + 1] = xmlDoc.CreateAttribute("MobileView");
                attribArray[pointer + 1].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.MobileView).ToString().ToLower();

                attribArray[pointer + 2] = xmlDoc.CreateAttribute("MobileDefaultView");
                attribArray[pointer + 2].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModileDefaultView).ToString().ToLower();

                attribArray[pointer + 3] = xmlDoc.CreateAttribute("DefaultViewForContentType");
                attribArray[pointer + 3].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.DefaultViewForContentType).ToString().ToLower();

                attribArray[pointer + 4] = xmlDoc.CreateAttribute("HackLockWeb");
                attribArray[pointer + 4].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HackLockWeb).ToString().ToLower();

                attribArray[pointer + 5] = xmlDoc.CreateAttribute("FailIfEmpty");
                attribArray[pointer + 5].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FailIfEmpty).ToString().ToLower();

                attribArray[pointer + 6] = xmlDoc.CreateAttribute("FreeForm");
                attribArray[pointer + 6].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FreeForm).ToString().ToLower();

                attribArray[pointer + 7] = xmlDoc.CreateAttribute("FileDialog");
                attribArray[pointer + 7].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FileDialog).ToString().ToLower();

                attribArray[pointer + 8] = xmlDoc.CreateAttribute("AggregateView");
                attribArray[pointer + 8].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.AggregateView).ToString().ToLower();

                attribArray[pointer + 9] = xmlDoc.CreateAttribute("IncludeRootFolder");
                attribArray[pointer + 9].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeRootFolder).ToString().ToLower();

                attribArray[pointer + 10] = xmlDoc.CreateAttribute("IncludeVersions");
                attribArray[pointer + 10].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeVersions).ToString().ToLower();
            }

            return attribArray;
        }

    }
}
