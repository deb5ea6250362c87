/*
 * Builds up the manifest content for one list in a deployment export package, as an abstract base
 * that inherits the package-building helpers. The constructor must run first: it registers the
 * list's root folder and adds the list id to the export objects. Callers then feed in rows from
 * the content database. Web parts become views or forms and are attached to their file.
 * Field-index XML, content types, event receivers and localized resources collect in the protected
 * lists that derived classes read. A static helper turns the list's flag bits into SPList
 * properties, and private string helpers patch raw field XML text in place.
 */
using System;
using System.Xml;
using System.Data;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Valnenix.Data;
using Valnenix.Diagnostics;

using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPList;
using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceDefinition;
using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest.SPUserResourceValues;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>
    /// Used to store the configuration of a list to export
    /// </summary>
    internal abstract class ExportList : ExportPackageBuilder, IExportList
    {
        #region Member Variables...
        /// <summary>
        /// Id of the exported list; also used as the HostId of every event receiver added through
        /// AddEventReceiver.
        /// </summary>
        protected Guid listId;
        /// <summary>
        /// Id of the web that owns the list; also used as the WebId of every event receiver.
        /// </summary>
        protected Guid parentWebId;
        protected Guid rootFolderId;
        /// <summary>
        /// A new Guid made in the constructor rather than a database id; AddFieldCollection passes
        /// it as the file id for the list's field collection.
        /// </summary>
        protected Guid fileId;

        /// <summary>
        /// Forms and views are filled by AddWebPart. A web part lands in exactly one of the two,
        /// and only when it was flagged as a view/form part.
        /// </summary>
        protected List<SPForm> forms = new List<SPForm>();
        protected List<SPView> views = new List<SPView>();

        /// <summary>
        /// Receivers are appended one per AddEventReceiver call, with no duplicate check.
        /// </summary>
        protected List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();

        /// <summary>
        /// One entry per (resource name, text type) pair found by each AddCustomResource call;
        /// repeated calls append and do not merge.
        /// </summary>
        protected List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();
        /// <summary>
        /// Its Any content is replaced, not extended, on each AddContentTypeCollection call.
        /// </summary>
        protected SPContentTypeCollection contentTypeCollection = new SPContentTypeCollection();

        /// <summary>
        /// Only indexes with an ID and exactly two field references reach this list;
        /// AddFieldIndexes logs and skips the rest.
        /// </summary>
        protected List<SPFieldIndex> fieldIndexes = new List<SPFieldIndex>();

        protected string dirLocationName = string.Empty;
        /// <summary>
        /// Used as the prefix when view and form URLs are built from a file's URL.
        /// </summary>
        protected string parentWebUrl = string.Empty;

        #endregion

        #region Construction...
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="targetInformation">Information about the Target (SQL Server and SharePoint content database)</param>
        /// <param name="temporaryFolder">The folder that this list's downloaded and unpacked files will be stored in</param>
        /// <param name="listId"></param>
        /// <param name="rootFolderId"></param>
        /// <param name="title">The title of this export object</param>
        /// <param name="parentWebId">The ID of the parent web</param>
        /// <param name="parentWebUrl">The URL of the parent web relative to the sie collection</param>
        /// <param name="leafName">Holds the right most component of the URL, which is this element's deployment URI</param>
        /// <param name="baseTemplate"></param>
        /// <param name="imageUrl"></param>
        /// <param name="listBaseType"></param>
        /// <param name="flags"></param>
        /// <param name="dirLocationName"></param>
        /// <param name="timeCreated"></param>
        /// <param name="authorId"></param>
        /// <param name="metaInfo"></param>
        /// <param name="welcomePageUrl"></param>
        internal ExportList(Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId, Guid parentFolderId, string title,
            Guid parentWebId, string parentWebUrl, string leafName, SharePointListServerTemplate baseTemplate, string siteUrl, string imageUrl, SPBaseType listBaseType,
            long flags, string dirLocationName, DateTime timeCreated, int? authorId, string welcomePageUrl, string metaInfo, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.List, siteUrl, cache)
        {
            // The logging pair is wrapped in try/finally so MethodEnd is written even when the
            // body throws.
            const string methodName = "v2013.ExportList.CTOR";
            Logger.MethodStart(methodName);

            try
            {
                // The ids are stored before AddFolder runs because the root folder record and the
                // export-object entry below are both keyed on them.
                this.listId = listId;
                this.parentWebId = parentWebId;
                this.parentWebUrl = parentWebUrl;
                // The root folder is then created with timeCreated as both its created and
                // modified time, and linked to parentFolderId, the parent web and this list.
                this.fileId = Guid.NewGuid();
                this.rootFolderId = rootFolderId;

                // Create the root Folder information..
                AddFolder(this.rootFolderId, dirLocationName, leafName, parentFolderId, metaInfo, null, null, timeCreated, timeCreated, welcomePageUrl, null, parentWebId, parentWebUrl, listId);

                // Add the list id to the manifest object list..
                base.AddExportObject(DeploymentObjectType.List, this.listId);
            }
            finally
            {
                // Runs on both normal exit and exceptions, keeping MethodStart/MethodEnd calls
                // paired in the log.
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Public methods..
        /// <summary>
        /// Adds a WebPart to the export definition.
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="webPartDisplayName"></param>
        /// <param name="webPartId"></param>
        /// <param name="webPartTypeId"></param>
        /// <param name="webPartType"></param>
        /// <param name="authorId"></param>
        /// <param name="webPartFrameState"></param>
        /// <param name="webPartWebPartOrder"></param>
        /// <param name="webPartZoneId"></param>
        /// <param name="flags"></param>
        /// <param name="baseViewId"></param>
        /// <param name="webPartIdProperty"></param>
        /// <param name="contentTypeId"></param>
        /// <param name="tpView"></param>
        /// <param name="listId"></param>
        /// <param name="listRootFolderUrl"></param>
        /// <param name="allUsersProperties"></param>
        /// <param name="perUserProperties"></param>
        /// <param name="solutionId"></param>
        /// <param name="assembly"></param>
        /// <param name="tpClass"></param>
        /// <param name="source"></param>
        /// <param name="version"></param>
        /// <param name="level"></param>
        /// <param name="viewOrFormWebPart">Set to true if the web part is part of a view/form, else false. This is used so that view/form web parts don't also get treated as web part files</param>
        public void AddWebPart(Guid fileId, string webPartDisplayName, Guid webPartId, Guid? webPartTypeId, byte? webPartType, int? authorId,
                    byte webPartFrameState, int? webPartWebPartOrder, string webPartZoneId, int? flags, byte? baseViewId, string webPartIdProperty,
                    string contentTypeId, string tpView, Guid? listId, string listRootFolderUrl, string allUsersProperties, string perUserProperties,
                    Guid? solutionId, string assembly, string tpClass, string source, int? version, int level, bool viewOrFormWebPart)
        {
            // Looks up the file by fileId in the inherited files collection, so that file must
            // already be registered. Builds the web part and, for view/form parts, also records a
            // view or a form. In every case the part is appended to the file's WebParts array.
            const string methodName = "v2013.ExportList.AddWebPart";
            Logger.MethodStart(methodName);

            try
            {
                // Find the FormInformation bject that matches this webpart..
                SPFile fileMatch = files[fileId];

                // Create the web part..
                SPWebPart newPart = CreateWebPart(webPartDisplayName, webPartId, webPartTypeId, webPartType, authorId, webPartFrameState,
                                webPartWebPartOrder, webPartZoneId, flags, baseViewId, webPartIdProperty,
                                contentTypeId, tpView, listId.ToString(), listRootFolderUrl, allUsersProperties,
                                perUserProperties, solutionId, assembly, tpClass, source, version, level);

                // Parts that are not view/form parts skip this block and are only attached to the
                // file further down.
                if (viewOrFormWebPart)
                {
                    // webPartType is nullable; a null value matches neither 0 nor 1, so such a
                    // part falls through to the form branch.
                    if (webPartType == 0 || webPartType == 1)
                    {
                        // Display view..

                        // Create the view information needed by the view collection..
                        SPView newView = CreateView(webPartTypeId, webPartZoneId, flags, baseViewId, webPartIdProperty, contentTypeId, tpView);
                        // The view's extra attributes come from GetViewAttibutes; the same flags
                        // are decoded again below into typed properties.
                        newView.AnyAttr = GetViewAttibutes(fileId, flags, webPartWebPartOrder, webPartFrameState);
                        // The cast to ViewFlags.Flag is only safe on a non-null value. Without
                        // flags, TabularView and Type keep their defaults, yet
                        // TabularViewSpecified is still set below, so TabularView is written as
                        // false.
                        if (flags != null)
                        {
                            ViewFlags.Flag enumflags = (ViewFlags.Flag)flags;
                            newView.TabularView = (ViewFlags.IsBitSet(enumflags, ViewFlags.Flag.TabularView) != false);
                            newView.Type = GetViewType(enumflags);
                        }
                        newView.TabularViewSpecified = true;
                        newView.Name = newPart.Name;
                        newView.DisplayName = newPart.DisplayName;
                        // Type 0 marks the list's default view; type 1 is a view but not the
                        // default.
                        newView.DefaultView = webPartType == 0 ? true : false;
                        newView.DefaultViewSpecified = true;
                        // The view URL is the parent web URL combined with the file's own URL,
                        // e.g. "sites/a" and "Lists/Tasks/AllItems.aspx".
                        newView.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, fileMatch.Url);

                        // Store the view..
                        views.Add(newView);
                        AddViewForm(newPart.Name, "View");
                    }
                    else
                    {
                        // Create a form information object..
                        SPForm newForm = new SPForm();

                        // This is not a display view, we need to make a form out of it.
                        switch (newPart.Type)
                        {
                            // The part's Type string selects the form kind: "4" display, "6" edit,
                            // "8" new. Any other value leaves newForm.Type unset, but the form is
                            // still added.
                            case "4":
                                newForm.Type = "DisplayForm";
                                break;

                            case "6":
                                newForm.Type = "EditForm";
                                break;


                            case "8":
                                newForm.Type = "NewForm";
                                break;
                        }

                        // The form shares the web part's name and the same URL building as views,
                        // so the two lists can be matched to their files by name.
                        newForm.Name = newPart.Name;
                        newForm.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, fileMatch.Url);
                        newForm.FileId = fileId.ToString();
                        // Flags and WebPartTypeId are nullable; when null, ToString yields an
                        // empty string rather than throwing.
                        newForm.Flags = flags.ToString();

                        newForm.WebPartTypeId = webPartTypeId.ToString();
                        newForm.WebPartTypeIdSpecified = true;

                        forms.Add(newForm);
                        AddViewForm(newPart.Name, "Forms");
                    }
                }

                // Add the webpart to the file record..
                List<SPWebPart> newParts = new List<SPWebPart>();
                // Arrays are fixed size, so the existing parts are copied into a list, the new
                // part appended, and a fresh array stored back. Prior parts keep their order and
                // the new part goes last.
                if (fileMatch.WebParts != null && fileMatch.WebParts.Length > 0)
                {
                    newParts.AddRange(fileMatch.WebParts);
                }
                newParts.Add(newPart);

                // The file object found above is updated directly, so the change is seen wherever
                // that SPFile is held.
                fileMatch.WebParts = newParts.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a list of custom fields to the file with the appropriate fileid and list
        /// </summary>
        /// <param name="allListsTpFields"></param>
        public void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField)
        {
            const string methodName = "v2013.ExportList.AddFieldCollection";
            Logger.MethodStart(methodName);

            try
            {
                // This local shadows the fieldIndexes member; it only carries the index XML text
                // from the base call to AddFieldIndexes.
                string fieldIndexes = null;

                // Uses this list's generated fileId and updates the inherited lookupLists by
                // reference. The index XML the base method produces is then parsed into
                // SPFieldIndex records.
                base.AddFieldCollection(allListsTpFields, fileId.ToString(), ref lookupLists, filterPagesContentTypeField, out fieldIndexes);

                AddFieldIndexes(fieldIndexes);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds a list of indexed fields to the current List
        /// </summary>
        /// <param name="fieldIndexes"></param>
        public void AddFieldIndexes(string fieldIndexes)
        {
            const string methodName = "v2013.ExportList.AddFieldIndexes";
            Logger.MethodStart(methodName);

            try
            {
                // The input may hold several sibling FieldIndex elements, which is not a valid
                // document alone. Wrapping them in one root lets LoadXml parse them; a null input
                // gives an empty root and no indexes.
                string xmlField = string.Format("<FieldIndexes>{0}</FieldIndexes>", fieldIndexes);

                XmlDocument doc = new XmlDocument();
                // A null resolver stops LoadXml from fetching external DTDs or entities named in
                // the input.
                doc.XmlResolver = null;
                doc.LoadXml(xmlField);

                // The first child is the wrapper element added above, so its children are the
                // individual index elements.
                XmlNode root = doc.ChildNodes[0];

                foreach (XmlNode node in root.ChildNodes)
                {
                    SPFieldIndex newIndex = new SPFieldIndex();

                    // An index with no ID attribute is logged as a warning and skipped without
                    // adding anything.
                    if (node.Attributes["ID"] != null)
                    {
                        newIndex.ID = node.Attributes["ID"].Value;

                        List<SPFieldIndexColumn> fieldColumns = new List<SPFieldIndexColumn>();

                        foreach (XmlNode refNode in node.ChildNodes)
                        {
                            SPFieldIndexColumn column = new SPFieldIndexColumn();

                            if (refNode.Attributes["ID"] != null)
                            {
                                column.ID = refNode.Attributes["ID"].Value;

                                fieldColumns.Add(column);
                            }
                        }

                        // Only two-column indexes are kept. For example, an index with child refs
                        // "a" and "b" is stored, while one with a single ref, or three, is logged
                        // and dropped. Refs lacking an ID do not count toward the two.
                        if (fieldColumns.Count == 2)
                        {
                            newIndex.FieldRef = fieldColumns.ToArray();

                            this.fieldIndexes.Add(newIndex);
                        }
                        else
                        {
                            Logger.Write(string.Format("{0} - Field Index {1} does not have two field refs.\n", methodName, node.OuterXml), TraceLevel.Warning);
                        }
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Field Index {1} does not have ID.\n", methodName, node.OuterXml), TraceLevel.Warning);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the list ID from the field if the field references a list (is a lookup).
        /// </summary>
        /// <param name="newField"></param>
        /// <returns></returns>
        private Guid GetListId(SPField newField)
        {
            // Returns Guid.Empty when the field has no extra attributes or no "List" attribute
            // holding a parsable Guid.
            Guid itemFilterListId = Guid.Empty;

            if (newField.AnyAttr != null)
            {
                // Attributes are checked in order; the first "List" value that parses as a Guid
                // wins.
                foreach (XmlAttribute attr in newField.AnyAttr)
                {
                    if (attr.Name == "List")
                    {
                        try
                        {
                            // A "List" value that is not a Guid throws FormatException; this is
                            // caught and the scan moves to the next attribute instead of failing.
                            itemFilterListId = new Guid(attr.Value);
                            break;
                        }
                        catch (FormatException)
                        {
                            continue;
                        }
                    }
                }
            }

            return itemFilterListId;
        }

        /// <summary>
        /// Adds the namespace to the XML if it cannot be found..
        /// </summary>
        /// <param name="xmlBlob"></param>
        /// <param name="namespaceName"></param>
        /// <returns></returns>
        private string AddNamespace(string xmlBlob, string namespaceName)
        {
            // Works on raw text and finds the first '>', which closes the first tag in the string.
            int firstChar = xmlBlob.IndexOf(">");

            // Nothing changes if no '>' exists, if it is at position 0, or if "xmlns=" occurs
            // anywhere in the blob.
            if (((firstChar > 0) && (xmlBlob.IndexOf("xmlns=") < 0)))
            {
                // For a self-closing first tag the declaration goes before "/>". For example,
                // "<Field Name=\"A\"/>" becomes "<Field Name=\"A\" xmlns=\"ns\"/>"; otherwise it
                // goes just before the '>'.
                if (xmlBlob[firstChar - 1] == '/')
                {
                    xmlBlob = xmlBlob.Insert(firstChar - 1, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
                else
                {
                    xmlBlob = xmlBlob.Insert(firstChar, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
            }

            return xmlBlob;
        }

        /// <summary>
        /// Replaces the SharePoint Admin 2007 field definition requests with the appropriate
        /// 2010 equivalent
        /// </summary>
        /// <param name="xmlBlob"></param>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        private string CheckAndReplace(string xmlBlob, string fieldName, XmlAttribute fieldValue)
        {
            // A missing attribute leaves the blob untouched, so comments are not stripped either
            // in that case.
            if (fieldValue == null) { return xmlBlob; }

            if (xmlBlob.Contains("<!--"))
            {
                // Non-greedy match removes each comment separately. Because '.' does not match a
                // newline without RegexOptions.Singleline, only comments on a single line are
                // removed.
                xmlBlob = Regex.Replace(xmlBlob, "<!--.+?-->", "");
            }

            // Delegates to the string overload, which replaces, edits or adds the named value.
            xmlBlob = CheckAndReplace(xmlBlob, fieldName, fieldValue.Value);

            // Collapses an empty element that ends the blob into self-closing form: "<Field
            // Name=\"A\"></Field>" becomes "<Field Name=\"A\"/>".
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        /// <summary>
        /// Replaces issues with resources not ending in ';'
        /// </summary>
        /// <param name="xmlBlob"></param>
        /// <returns></returns>
        private string ResourceStringCorrection(string xmlBlob)
        {
            // Ensures each "$..." token inside an attribute value or element text ends with ';'.
            // The scan jumps from one '$' to the next and inserts ';' where the token lacks one.
            if (xmlBlob.Contains("$"))
            {
                bool done = true;
                int currentPos = 0;
                int nextDollarPos = 0;
                int endPos = 0;

                while (done)
                {
                    done = false;

                    string fixString = string.Empty;

                    // A '$' at position 0 is treated like no '$' at all: the > 0 test below fails
                    // and the loop ends because done is false.
                    nextDollarPos = xmlBlob.IndexOf("$", currentPos);

                    if (nextDollarPos > 0)
                    {
                        // endPos is the length from the '$' to the next double quote; if no quote
                        // follows, it is negative.
                        endPos = xmlBlob.IndexOf("\"", (xmlBlob.IndexOf("$", currentPos)))
                            - (xmlBlob.IndexOf("$", currentPos));

                        // check to see if we hit a < end tag before a quote..
                        if ((endPos > (xmlBlob.IndexOf("<", (xmlBlob.IndexOf("$", currentPos))) - (xmlBlob.IndexOf("$", currentPos))))
                            && ((xmlBlob.IndexOf("<", (xmlBlob.IndexOf("$", currentPos))) - (xmlBlob.IndexOf("$", currentPos))) > 0))
                        {
                            // If a '<' comes before the quote, the token ends there instead. For
                            // example, "$Resources:core,X</Title>" ends at the '<' rather than at
                            // a later quote.
                            endPos = ((xmlBlob.IndexOf("<", (xmlBlob.IndexOf("$", currentPos)))) - (xmlBlob.IndexOf("$", currentPos)));

                        }

                        // A zero or negative length, such as a '$' right before a quote or with no
                        // quote after it, ends the whole scan. Later '$' tokens are then left as
                        // they are.
                        if (endPos > 0)
                        {
                            fixString = xmlBlob.Substring(nextDollarPos, endPos);

                            // Inserts ';' at the token end only when the token has none. For
                            // example, Title="$Resources:core,List" becomes
                            // Title="$Resources:core,List;".
                            if ((fixString.IndexOf(";") < 0) && (fixString.Length > 0))
                            {
                                xmlBlob = xmlBlob.Insert(nextDollarPos + endPos, ";");
                            }
                            // Keeps looping to look for the next '$'; the loop stops on the first
                            // pass that finds none.
                            done = true;
                        }
                        else
                        {
                            done = false;
                        }
                        // Resumes one past the token end. After an insertion this is the new ';',
                        // which the next IndexOf skips past.
                        currentPos = nextDollarPos + endPos + 1;
                    }
                }
            }

            // Collapses every doubled ";;" in the blob, including any that existed before this
            // call.
            return xmlBlob.Replace(";;", ";");
        }

        /// <summary>
        /// Replaces a name-value pair in the field definition XML..
        /// </summary>
        /// <param name="xmlBlob">Contents of the field definition</param>
        /// <param name="FieldName">name to check for in the xml blob</param>
        /// <param name="FieldValue">fix to be applied for improperly strucuted XML fields</param>
        /// <returns></returns>
        private string CheckAndReplace(string xmlBlob, string fieldName, string fieldValue)
        {
            // A null or empty value returns the blob unchanged. Otherwise one of three edits is
            // chosen: replace an existing attribute, replace an element's text, or add the value.
            if (string.IsNullOrEmpty(fieldValue)) { return xmlBlob; }

            //**********************************************************************
            // Replace the value of an existing attribute...
            //**********************************************************************
            if (xmlBlob.Contains(" " + fieldName + "=\""))
            {
                // The pattern needs a leading space and at least one character between the quotes.
                // Only the first match is replaced, so " Type=\"Text\"" becomes " Type=\"Note\"".
                // An empty value such as Type="" is not matched by this pattern.
                Regex attrRegEx = new Regex((" " + fieldName + "=\".+?\""));
                //*****************************************
                // replace attribute..
                xmlBlob = attrRegEx.Replace(xmlBlob, string.Format(" {0}=\"{1}\"", fieldName, fieldValue), 1);

            }
            //**********************************************************************
            // Edit text to existing element value..
            //**********************************************************************
            else if (xmlBlob.Contains("<" + fieldName + ">"))
            {
                // Edit existing element with value being placed between tags..
                if (xmlBlob.Contains("</" + fieldName + ">"))
                {
                    // Replaces every "<name>...</name>" span with the new value after removing its
                    // xmlns attributes. An element without a closing tag, or one whose content
                    // spans lines, is left as is.
                    xmlBlob = Regex.Replace(xmlBlob, "<" + fieldName + ">.+?</" + fieldName + ">", RemoveAttributeFromBlob(fieldValue, "xmlns"));
                }
            }
            //**********************************************************************
            // Add attribute...
            //**********************************************************************
            else
            {
                // we already have this element set to empty..
                if (xmlBlob.Contains("<" + fieldName + " />"))
                {
                    // An element already written as "<name />" is treated as present, and the blob
                    // is returned without the self-closing fix-up below.
                    return xmlBlob;
                }

                // A self-closing blob gets the value spliced in at its first "/>".
                if (xmlBlob.EndsWith("/>"))
                {
                    // Don't just shove this on the end.... We may blow out existing data...
                    if ((fieldValue.Contains("<") || fieldValue.Contains(">")))
                    {
                        // A value containing markup would break an attribute, so the first "/>" is
                        // turned into ">value</Field>", making the value the element's content.
                        Regex attrRegEx = new Regex("/>");
                        // place the value between the tags..
                        xmlBlob = attrRegEx.Replace(xmlBlob, string.Format(">{0}</Field>", fieldValue), 1);
                    }
                    else
                    {
                        // we're trying the append the value, quote it, and replace the attribute..
                        Regex attrRegEx = new Regex("/>");
                        // A plain value becomes a new attribute at the first "/>". For example,
                        // "<Field Name=\"A\"/>" with Required/TRUE gives "<Field Name=\"A\"
                        // Required=\"TRUE\"/>".
                        xmlBlob = attrRegEx.Replace(xmlBlob, string.Format(" {0}=\"{1}\"/>", fieldName, fieldValue), 1);
                    }
                }
                else
                {
                    // The new attribute goes after the first quote-then-'>' sequence. If the blob
                    // has no "\">", loc is -1 and Substring throws ArgumentOutOfRangeException.
                    int loc = xmlBlob.IndexOf("\">");

                    // There is no attribute yet, add it to the end of the opening tag....
                    xmlBlob = xmlBlob.Substring(0, loc) + string.Format("\" {0}=\"{1}\">", fieldName, fieldValue) + xmlBlob.Substring((loc + 2), (xmlBlob.Length - (loc + 2)));

                }
            }
            //**********************************************************************

            if (xmlBlob.EndsWith("\"></Field>"))
            {
                // An element left empty by the edits above is rewritten in self-closing form, the
                // same as in the attribute overload.
                xmlBlob = Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        /// <summary>
        /// Removes the attribute from the blob
        /// </summary>
        /// <param name="xmlBlob"></param>
        /// <param name="attribute"></param>
        /// <returns></returns>
        private string RemoveAttributeFromBlob(string xmlBlob, string attribute)
        {
            // The cheap Contains check avoids running the regex when the name does not occur at
            // all.
            if ((xmlBlob).Contains(attribute + "="))
            {
                // Removes every occurrence of the attribute, including its leading space. For
                // example, " xmlns=\"x\"" is dropped from the element text before it is inserted.
                xmlBlob = Regex.Replace(xmlBlob, string.Format(" {0}=\".+?\"", attribute), string.Empty);
            }

            return xmlBlob;
        }

        /// <summary>
        /// Sets the content type collection associated with the list.
        /// </summary>
        /// <param name="allListsContentTypes"></param>
        public void AddContentTypeCollection(string allListsContentTypes)
        {
            const string methodName = "v2013.ExportList.AddContentTypeCollection";
            Logger.MethodStart(methodName);

            try
            {
                // Each call replaces the whole content-type set with the elements parsed from the
                // new blob, so earlier calls leave no trace.
                contentTypeCollection.Any = ExportPackageBuilder.GetXmlElementsFromXmlBlob(allListsContentTypes, DeploymentFileType.Manifest);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the GUID of this list's root folder
        /// </summary>
        public Guid RootFolderId
        {
            // Exposes the root folder id fixed by the constructor so callers can link child items
            // to it.
            get { return this.rootFolderId; }
        }

        /// <summary>
        /// Adds an event receiver to the list
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="webId"></param>
        /// <param name="hostId"></param>
        /// <param name="hostType"></param>
        /// <param name="itemId"></param>
        /// <param name="synchronization"></param>
        /// <param name="type"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="assembly"></param>
        /// <param name="className"></param>
        /// <param name="solutionId"></param>
        /// <param name="data"></param>
        /// <param name="filter"></param>
        /// <param name="credential"></param>
        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int? itemId, int synchronization, int type, int sequenceNumber,
            string assembly, string className, Guid? solutionId, string data, string filter, int credential, string url)
        {
            // Create the EventReceiverDefinition and set its props...
            SPEventReceiverDefinition receiver = new SPEventReceiverDefinition();
            // The webId and hostId parameters are not used. The receiver is always attached to
            // this list through the stored listId and parentWebId.
            receiver.Id = id.ToString();
            receiver.Name = name;
            receiver.WebId = this.parentWebId.ToString();
            receiver.HostId = this.listId.ToString();
            receiver.HostType = (SPEventHostType)hostType;

            // ItemId is written only when given; the Specified flag follows the common
            // XmlSerializer pattern, where a false Specified value omits the member.
            if (itemId != null)
            {
                receiver.ItemId = (int)itemId;
                receiver.ItemIdSpecified = true;
            }

            receiver.Synchronization = (SPEventReceiverSynchronization)synchronization;
            receiver.SynchronizationSpecified = true;
            receiver.Type = (SPEventReceiverType)type;
            receiver.SequenceNumber = sequenceNumber;

            // A receiver is either URL-based or assembly-based. When a URL is present, Assembly
            // and Class stay unset even if passed in.
            if (!string.IsNullOrEmpty(url))
            {
                receiver.Url = url;
            }
            else
            {
                receiver.Assembly = assembly;
                receiver.Class = className;
            }

            if (solutionId != null)
            {
                receiver.SolutionId = solutionId.ToString();
            }

            if (data != null)
            {
                receiver.Data = data;
            }

            if (filter != null)
            {
                receiver.Filter = filter;
            }

            // Credential and Synchronization are always marked as specified, so they are written
            // even when zero.
            receiver.Credential = credential;
            receiver.CredentialSpecified = true;

            // Add the receiver to the collection...
            eventReceivers.Add(receiver);
        }

        /// <summary>
        /// Adds a custom list resource to the export definition
        /// </summary>
        /// <param name="reader"></param>
        public void AddCustomResource(IDataReader reader)
        {
            // Rows are grouped first by resource name and then by BitType, which picks the text or
            // the short-string column. Each group later becomes one SPUserResourceDefinition.
            Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>> userResource = new Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>>();

            // Reads the reader through to the end. Each row adds one language value to its
            // name/type group; the reader is not closed here.
            while (reader.Read())
            {
                string resourceName = DbConvert.To<string>(reader["ResourceName"]);

                // These are the values which need to be included..
                bool bitType = DbConvert.To<bool>(reader["BitType"]);

                // Set the object up..
                if (!userResource.ContainsKey(resourceName))
                {
                    // The nested list is created on first sight of a name or type, so the
                    // TryGetValue calls below always find an entry.
                    userResource.Add(resourceName, new Dictionary<bool, List<SPUserResourceValues>>());
                }

                Dictionary<bool, List<SPUserResourceValues>> itemValues;
                if (userResource.TryGetValue(resourceName, out itemValues))
                {
                    if (!itemValues.ContainsKey(bitType))
                    {
                        itemValues.Add(bitType, new List<SPUserResourceValues>());
                    }

                    List<SPUserResourceValues> resourceData;
                    if (itemValues.TryGetValue(bitType, out resourceData))
                    {
                        SPUserResourceValues data = new SPUserResourceValues();

                        data.Language = DbConvert.To<int>(reader["LCID"]);
                        // The flag is stored as 1 or 0 rather than a bool.
                        data.Dirty = DbConvert.To<bool>(reader["BitDirty"]) == true ? 1 : 0;

                        // BitType true reads the NtextVal column and false reads NvarcharVal. A
                        // null column value becomes an empty string.
                        if (bitType == true)
                        {
                            data.Value = DbConvert.To<string>(reader["NtextVal"]) ?? string.Empty;
                        }
                        else
                        {
                            data.Value = DbConvert.To<string>(reader["NvarcharVal"]) ?? string.Empty;
                        }

                        resourceData.Add(data);
                    }
                }
            }

            // Now that we're done with data collection, lets copy it to the member variable..
            foreach (KeyValuePair<string, Dictionary<bool, List<SPUserResourceValues>>> kvp in userResource)
            {
                // For example, rows (Title,false,1033), (Title,false,1036) and (Title,true,1033)
                // yield two definitions named Title: type 0 with two values and type 1 with one.
                foreach (KeyValuePair<bool, List<SPUserResourceValues>> resources in kvp.Value)
                {
                    SPUserResourceDefinition custom = new SPUserResourceDefinition();
                    custom.Name = kvp.Key;

                    // 0=string, 1=text
                    custom.Type = resources.Key == true ? 1 : 0;

                    // The group's values are copied into a new array in row order, so the
                    // definition does not share the grouping list.
                    SPUserResourceValues[] arr = new SPUserResourceValues[resources.Value.Count];
                    resources.Value.CopyTo(arr, 0);

                    custom.Data = arr;

                    // Store this resource..
                    userResourceValues.Add(custom);
                }
            }
        }

        /// <summary>
        /// Workaround for the Out of box sharepoint issue. Nulls out the default
        /// list title resource string.
        /// </summary>
        /// <param name="titleResource">The resource to be filtered</param>
        /// <returns>Null if the resource is the default list title resource</returns>
        protected static string FixTitleResource(string titleResource)
        {
            string newTitleResource = titleResource;

            // The comparison is exact and case-sensitive; any other value, including null, is
            // returned as is.
            if (titleResource == "_ListTitle")
            {
                newTitleResource = null;
            }

            return newTitleResource;
        }

        /// <summary>
        /// Nulls out the default list description resource string.
        /// </summary>
        /// <param name="descriptionResource">The resource to be filtered</param>
        /// <returns>Null if the resource is the default list description resource</returns>
        protected static string FixDescriptionResource(string descriptionResource)
        {
            string newDescriptionResource = descriptionResource;

            // Follows the same rule as FixTitleResource, but for the "_ListDescription" value.
            if (descriptionResource == "_ListDescription")
            {
                newDescriptionResource = null;
            }

            return newDescriptionResource;
        }

        #endregion

        #region Private/Protected methods..
        /// <summary>
        /// Keeps the raw flag values as extra attributes on the list, then decodes the flags bit by
        /// bit into typed SPList properties. Each decoded property except two also has its
        /// Specified flag set so that it is written out.
        /// </summary>
        protected static void AddParameters(SPList list, long flags, long? flags2)
        {
            XmlDocument doc = new XmlDocument();
            XmlAttribute[] attrs;

            // Flags goes in slot 0 and the optional Flags2 in slot 1, so the array is sized to one
            // or two entries.
            if (flags2 != null)
            {
                attrs = new XmlAttribute[2];
                attrs[1] = doc.CreateAttribute("Flags2");
                attrs[1].Value = flags2.Value.ToString();
            }
            else
            {
                attrs = new XmlAttribute[1];
            }

            attrs[0] = doc.CreateAttribute("Flags");
            attrs[0].Value = flags.ToString();

            list.AnyAttr = attrs;

            // Going through ulong keeps the bit pattern of a negative long, so high bits are still
            // tested correctly.
            ListFlags.Flag listFlags = (ListFlags.Flag)(ulong)flags;

            // The two minor-version bits choose draft visibility: neither gives Reader, author
            // only gives Author, approver only gives Approver. With both bits set, none of the
            // branches runs and the property is left untouched.
            if (!ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR) && !ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Reader;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if ((ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR)) && !(ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER)))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Author;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (!(ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAUTHOR)) && (ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORAPPROVER)))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Approver;
                list.DraftVersionVisibilitySpecified = true;
            }

            list.MultipleDataList = ListFlags.IsBitSet(listFlags, ListFlags.Flag.MULTIPLEMTGDATALIST);
            list.MultipleDataListSpecified = true;

            list.ShowUser = ListFlags.IsBitSet(listFlags, ListFlags.Flag.USEFORCEDDISPLAY);
            list.ShowUserSpecified = true;

            list.BaseTypeSpecified = true;

            // The quick-launch setting is not taken from the flags; it is always exported as
            // false.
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

            // Minor versions count only when versioning itself is on, so the minor bit alone
            // yields false.
            list.EnableMinorVersions = list.EnableVersioning && ListFlags.IsBitSet(listFlags, ListFlags.Flag.MINORVERSIONENABLED);
            list.EnableMinorVersionsSpecified = true;

            list.EnableContentTypes = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLECONTENTTYPES);
            list.EnableContentTypesSpecified = true;

            list.EnableDeployWithDependentList = ListFlags.EnableDeployWithDependentList(listFlags);
            list.EnableDeployWithDependentListSpecified = true;

            // The bit set means open in the browser; it clear means prefer the client application.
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

            list.BrowserFileHandling = ListFlags.IsBitSet(listFlags, ListFlags.Flag.BROWSERFILEHANDLINGSTRICT) ? SPBrowserFileHandling.Strict : SPBrowserFileHandling.Permissive;
            list.BrowserFileHandlingSpecified = true;

            // These two are assigned without setting a Specified flag here, unlike the properties
            // around them.
            list.NeedUpdateSiteClientTag = ListFlags.IsBitSet(listFlags, ListFlags.Flag.NEEDUPDATESITECLIENTTAG);
            list.ReadOnlyUI = ListFlags.IsBitSet(listFlags, ListFlags.Flag.READONLYUI);

            list.IncludedInMyFilesScope = ListFlags.IsBitSet(listFlags, ListFlags.Flag.INCLUDEDINMYFILESSCOPE);
            list.IncludedInMyFilesScopeSpecified = true;

            list.EnabledManagedIndexes = ListFlags.IsBitSet(listFlags, ListFlags.Flag.ENABLEMANAGEDINDEXES);
            list.EnabledManagedIndexesSpecified = true;

            // The second flag word is decoded only when supplied; otherwise its three properties
            // keep their defaults and are not marked as specified.
            if (flags2 != null)
            {
                ListFlags.Flag2 listFlags2 = (ListFlags.Flag2)(ulong)flags2;

                list.ParserDisabled = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.PARSERDISABLED);
                list.ParserDisabledSpecified = true;

                list.CrawlNonDefaultViews = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.CRAWLNONDEFAULTVIEWS);
                list.CrawlNonDefaultViewsSpecified = true;

                list.FileSavePostProcessingEnabled = ListFlags.IsBitSet(listFlags2, ListFlags.Flag2.FILESAVEPOSTPROCESSINGENABLED);
                list.FileSavePostProcessingEnabledSpecified = true;
            }
        }

        /// <summary>
        /// Builds a fixed layout: FileId, IsIncluded and FrameState in slots 0-2, then WebPartOrder
        /// in slot 3 when present. When flags are present, eleven flag attributes follow at
        /// startPos.
        /// </summary>
        private XmlAttribute[] GetViewAttibutes(Guid fileId, int? flags, int? webPartWebPartOrder, byte webPartFrameState)
        {
            XmlDocument doc = new XmlDocument();
            XmlAttribute[] attrs;
            int startPos = 0;

            // Sizes follow from that layout: 3 + 1 + 11 = 15 with both values, 3 + 11 = 14 with
            // flags only, 4 with order only, and 3 with neither.
            if (flags != null && webPartWebPartOrder != null)
            {
                attrs = new XmlAttribute[15];
                startPos = 4;
            }
            else if (webPartWebPartOrder != null)
            {
                attrs = new XmlAttribute[4];
            }
            else if (flags != null)
            {
                attrs = new XmlAttribute[14];
                startPos = 3;
            }
            else
            {
                attrs = new XmlAttribute[3];
            }

            // IsIncluded is always "true" and FrameState is the raw byte value, so every view
            // carries these three attributes.
            attrs[0] = doc.CreateAttribute("FileId");
            attrs[0].Value = fileId.ToString();

            attrs[1] = doc.CreateAttribute("IsIncluded");
            attrs[1].Value = "true";

            attrs[2] = doc.CreateAttribute("FrameState");
            attrs[2].Value = webPartFrameState.ToString();

            if (webPartWebPartOrder != null)
            {
                attrs[3] = doc.CreateAttribute("WebPartOrder");
                attrs[3].Value = webPartWebPartOrder.ToString();
            }

            if (flags != null)
            {
                // The int goes through ulong so a negative value keeps its bits in the enum.
                // Casting back to int in the next step restores the original number, e.g. -1 is
                // written as "-1".
                ViewFlags.Flag viewFlags = (ViewFlags.Flag)(ulong)flags;

                attrs[startPos] = doc.CreateAttribute("Flags");
                attrs[startPos].Value = ((int)(ulong)viewFlags).ToString();

                attrs[startPos + 1] = doc.CreateAttribute("MobileView");
                // Each flag is written as a lowercase XML boolean, "true" or "false".
                attrs[startPos + 1].Value =ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.MobileView).ToString().ToLower();

                attrs[startPos + 2] = doc.CreateAttribute("MobileDefaultView");
                attrs[startPos + 2].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.ModileDefaultView).ToString().ToLower();

                attrs[startPos + 3] = doc.CreateAttribute("DefaultViewForContentType");
                attrs[startPos + 3].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.DefaultViewForContentType).ToString().ToLower();

                attrs[startPos + 4] = doc.CreateAttribute("HackLockWeb");
                attrs[startPos + 4].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.HackLockWeb).ToString().ToLower();

                attrs[startPos + 5] = doc.CreateAttribute("FailIfEmpty");
                attrs[startPos + 5].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.FailIfEmpty).ToString().ToLower();

                attrs[startPos + 6] = doc.CreateAttribute("FreeForm");
                attrs[startPos + 6].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.FreeForm).ToString().ToLower();

                attrs[startPos + 7] = doc.CreateAttribute("FileDialog");
                attrs[startPos + 7].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.FileDialog).ToString().ToLower();

                attrs[startPos + 8] = doc.CreateAttribute("AggregateView");
                attrs[startPos + 8].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.AggregateView).ToString().ToLower();

                attrs[startPos + 9] = doc.CreateAttribute("IncludeRootFolder");
                attrs[startPos + 9].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.IncludeRootFolder).ToString().ToLower();

                attrs[startPos + 10] = doc.CreateAttribute("IncludeVersions");
                attrs[startPos + 10].Value = ViewFlags.IsBitSet( viewFlags, ViewFlags.Flag.IncludeVersions).ToString().ToLower();
            }

            return attrs;
        }
        #endregion
    }

}
