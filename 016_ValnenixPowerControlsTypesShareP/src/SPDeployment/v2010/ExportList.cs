/*
 * Builds the manifest data for exporting one SharePoint list in the 2010 package layout. The
 * constructor registers the list's root folder and the list itself with the base builder. Callers
 * then add web parts, fields, field indexes, content types, event receivers and user resources,
 * which collect in protected fields. A web part that stands for a view or a form also yields an
 * SPView or SPForm entry, and it is always appended to its file, so the file must already be in
 * the inherited files collection. Field XML is patched as plain strings, without parsing, and
 * AddParameters turns the list flag bitmask into the typed properties of a manifest SPList.
 */
namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010

{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Xml;

    using Valnenix.Data;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
    using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPList;
    using SPUserResourceDefinition = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceDefinition;
    using SPUserResourceValues = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPUserResourceValues;

    /// <summary>
    /// Its protected collections start empty and are filled one call at a time by the Add methods.
    /// Subclasses can read them through the protected fields.
    /// </summary>
    internal abstract class ExportList : ExportPackageBuilder, IExportList
    {
        #region Fields

        /// <summary>
        /// Passed to AddExportObject and used as the HostId of every event receiver added through
        /// AddEventReceiver.
        /// </summary>
        protected Guid listId;

        /// <summary>
        /// Holds one SPForm for each web part that AddWebPart treats as a form, meaning any web
        /// part type other than 0 or 1.
        /// </summary>
        protected List<SPForm> forms = new List<SPForm>();

        /// <summary>
        /// Written as the WebId of every event receiver that AddEventReceiver builds.
        /// </summary>
        protected Guid parentWebId;
        /// <summary>
        /// Registered as a folder by the constructor and exposed read-only through RootFolderId.
        /// </summary>
        protected Guid rootFolderId;

        /// <summary>
        /// Holds one SPView for each web part that AddWebPart treats as a view, meaning web part
        /// type 0 or 1.
        /// </summary>
        protected List<SPView> views = new List<SPView>();
        /// <summary>
        /// Filled by AddEventReceiver, one definition per call, in call order.
        /// </summary>
        protected List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
        /// <summary>
        /// Filled by AddCustomResource with one definition for each pair of resource name and
        /// BitType value.
        /// </summary>
        protected List<SPUserResourceDefinition> userResourceValues = new List<SPUserResourceDefinition>();

        /// <summary>
        /// Its Any content is replaced, not extended, by each call to AddContentTypeCollection.
        /// </summary>
        protected SPContentTypeCollection contentTypeCollection = new SPContentTypeCollection();
        /// <summary>
        /// Holds only index entries that have an ID and exactly two field references that carry an
        /// ID; AddFieldIndexes drops all others.
        /// </summary>
        protected List<SPFieldIndex> fieldIndexes = new List<SPFieldIndex>();
        /// <summary>
        /// A new random Guid for each instance, not read from the source data. It is handed to the
        /// base AddFieldCollection overload and is a different value from the fileId parameter of
        /// AddWebPart.
        /// </summary>
        protected Guid fileId;

        protected string dirLocationName = string.Empty;

        /// <summary>
        /// Used as the prefix when building the URL of each view and form from its file's relative
        /// URL.
        /// </summary>
        protected string parentWebUrl = string.Empty;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Several parameters are only accepted here. The constructor stores the ids, registers the
        /// root folder with timeCreated as both its created and modified time, and then registers
        /// the list as an export object.
        /// </summary>
        internal ExportList(Service.Types.TargetInformation targetInformation, string temporaryFolder, Guid listId, Guid rootFolderId, Guid parentFolderId, string title, Guid parentWebId, string parentWebUrl, string leafName, SharePointListServerTemplate baseTemplate, string siteUrl, string imageUrl, SPBaseType listBaseType, long flags, string dirLocationName, DateTime timeCreated, int? authorId, string welcomePageUrl, string metaInfo, IManifestObjectCache cache)
            : base(targetInformation, temporaryFolder, DeploymentObjectType.List, siteUrl, cache)
        {
            string methodName = "v2010.ExportList.CTOR";
            Logger.MethodStart(methodName);
            // MethodStart and MethodEnd are logged as a pair under the same name, and the finally
            // block writes the end entry even when a step throws. The other logged methods here
            // follow the same pattern.
            try
            {
                this.listId = listId;
                this.parentWebId = parentWebId;
                this.parentWebUrl = parentWebUrl;
                // A new Guid is drawn on every construction, so two exports of the same list give
                // this field different values.
                this.fileId = Guid.NewGuid();

                this.rootFolderId = rootFolderId;
                // The root folder is tied to its parent folder, the parent web and this list
                // through the arguments passed here.
                AddFolder(this.rootFolderId, dirLocationName, leafName, parentFolderId, metaInfo, null, null, timeCreated, timeCreated, welcomePageUrl, null, parentWebId, parentWebUrl, listId);
                AddExportObject(DeploymentObjectType.List, this.listId);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add web part
        /// </summary>
        public void AddWebPart(
            Guid fileId, 
            string webPartDisplayName, 
            Guid webPartId, 
            Guid? webPartTypeId, 
            byte? webPartType, 
            int? authorId, 
            byte webPartFrameState, 
            int? webPartWebPartOrder, 
            string webPartZoneId, 
            int? flags, 
            byte? baseViewId, 
            string webPartIdProperty, 
            string contentTypeId, 
            string tpView, 
            Guid? listId, 
            string listRootFolderUrl, 
            string allUsersProperties, 
            string perUserProperties, 
            Guid? solutionId, 
            string assembly, 
            string tpClass, 
            string source, 
            int? version, 
            int level, 
            bool viewOrFormWebPart)
        {
            // Builds the web part once. When viewOrFormWebPart is true it also derives a view or a
            // form from the web part's values. Either way the web part ends up appended to the
            // file's WebParts array.
            string methodName = "v2010.ExportList.AddWebPart";
            Logger.MethodStart(methodName);
            try
            {
                // The files collection must already hold an entry for fileId. That file supplies
                // the URL used for the view or form, and it receives the new web part.
                SPFile file = this.files[fileId];

                // Calling ToString on a null Guid? gives an empty string, so a web part with no
                // list is built with an empty list id.
                SPWebPart wp = ExportPackageBuilder.CreateWebPart(
                    webPartDisplayName, 
                    webPartId, 
                    webPartTypeId, 
                    webPartType, 
                    authorId, 
                    webPartFrameState, 
                    webPartWebPartOrder, 
                    webPartZoneId, 
                    flags, 
                    baseViewId, 
                    webPartIdProperty, 
                    contentTypeId, 
                    tpView, 
                    listId.ToString(), 
                    listRootFolderUrl, 
                    allUsersProperties, 
                    perUserProperties, 
                    solutionId, 
                    assembly, 
                    tpClass, 
                    source, 
                    version, 
                    level);

                if (viewOrFormWebPart)
                {
                    // Type 0 or 1 makes a view, and 0 also makes it the default view. Any other
                    // value, including a null type, falls through to the form branch.
                    if (webPartType == 0 || webPartType == 1)
                    {
                        // it's a view
                        SPView view = ExportPackageBuilder.CreateView(webPartTypeId, webPartZoneId, flags, baseViewId, webPartIdProperty, contentTypeId, tpView);

                        // Attaches the file id, frame state, and the web part order and
                        // flag-derived attributes when they are present (see GetViewAttibutes).
                        view.AnyAttr = this.GetViewAttibutes(fileId, flags, webPartWebPartOrder, webPartFrameState);
                        // With no flags, TabularView keeps its default value, and Type is not set
                        // here.
                        if (flags != null)
                        {
                            ViewFlags.Flag viewFlags = (ViewFlags.Flag)flags.Value;
                            view.TabularView = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.TabularView);
                            view.Type = GetViewType(viewFlags);
                        }

                        // TabularViewSpecified is set even when flags is null, so the TabularView
                        // value is always written out.
                        view.TabularViewSpecified = true;
                        view.Name = wp.Name;
                        view.DisplayName = wp.DisplayName;
                        view.DefaultView = webPartType == 0;
                        view.DefaultViewSpecified = true;
                        // Gives the view an absolute path: the parent web URL joined with the
                        // file's relative URL.
                        view.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, file.Url);
                        this.views.Add(view);

                        // Records the web part name under the "View" category. Forms are recorded
                        // the same way under "Forms".
                        this.AddViewForm(wp.Name, "View");
                    }
                    else
                    {
                        // it's a form
                        SPForm form = new SPForm();
                        // Only type codes "4", "6" and "8" map to a form kind. Any other code
                        // leaves form.Type unset, but the form is still added.
                        switch (wp.Type)
                        {
                            case "4":
                                {
                                    form.Type = "DisplayForm";
                                    break;
                                }

                            case "6":
                                {
                                    form.Type = "EditForm";
                                    break;
                                }

                            case "8":
                                {
                                    form.Type = "NewForm";
                                    break;
                                }
                        }

                        form.Name = wp.Name;
                        form.Url = SharePointStaticFunctions.CombineSharePointPaths(this.parentWebUrl, file.Url);
                        form.FileId = fileId.ToString();
                        // Nullable ToString gives an empty string when the value is null, so a
                        // missing flags or type id is written as an empty string, not omitted.
                        form.Flags = flags.ToString();
                        form.WebPartTypeId = webPartTypeId.ToString();
                        form.WebPartTypeIdSpecified = true;
                        this.forms.Add(form);
                        this.AddViewForm(wp.Name, "Forms");
                    }
                }

                // WebParts is an array, so it is copied into a list, extended and turned back into
                // an array. For example, a file holding two web parts ends with three, the new one
                // last and the earlier ones in their original order.
                List<SPWebPart> listOfWebParts = new List<SPWebPart>();
                if (file.WebParts != null && file.WebParts.Length > 0)
                {
                    listOfWebParts.AddRange(file.WebParts);
                }

                listOfWebParts.Add(wp);
                file.WebParts = listOfWebParts.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField)
        {
            // Adds the fields through the inherited overload, then parses the field-index XML that
            // the overload hands back.
            string methodName = "v2010.ExportList.AddFieldCollection";

            Logger.MethodStart(methodName);
            try
            {
                string fieldIndexes = null;
                // lookupLists is the inherited field, passed by reference so the overload can
                // update it. The field-index fragments come back through the out parameter.
                this.AddFieldCollection(allListsTpFields, this.fileId.ToString(), ref lookupLists, filterPagesContentTypeField, out fieldIndexes);
                this.AddFieldIndexes(fieldIndexes);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public void AddFieldIndexes(string fieldIndexes)
        {
            string methodName = "v2010.ExportList.AddFieldIndexes";

            Logger.MethodStart(methodName);
            try
            {
                // Wraps the fragment in one root element so that several sibling index elements,
                // or none, load as a single document. A null fragment formats as empty, which
                // gives a root with no children and adds nothing. A malformed fragment makes
                // LoadXml throw XmlException.
                string fieldIndexesBlob = string.Format("<FieldIndexes>{0}</FieldIndexes>", fieldIndexes);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(fieldIndexesBlob);

                // process indexes
                foreach (XmlNode indexesNode in doc.ChildNodes[0].ChildNodes)
                {
                    // A new index object for each child of the wrapper. It is kept only if it
                    // passes both checks below.
                    SPFieldIndex fieldIndex = new SPFieldIndex();

                    // id
                    if (indexesNode.Attributes["ID"] != null)
                    {
                        fieldIndex.ID = indexesNode.Attributes["ID"].Value;

                        // field refs
                        List<SPFieldIndexColumn> fieldRefs = new List<SPFieldIndexColumn>();

                        // Child references without an ID attribute are skipped silently and do not
                        // count toward the two that are required.
                        foreach (XmlNode fieldRef in indexesNode.ChildNodes)
                        {
                            SPFieldIndexColumn fieldIndexCol = new SPFieldIndexColumn();

                            // id
                            if (fieldRef.Attributes["ID"] != null)
                            {
                                fieldIndexCol.ID = fieldRef.Attributes["ID"].Value;
                                fieldRefs.Add(fieldIndexCol);
                            }
                        }

                        // Exactly two ID-bearing references are required. An index with one or
                        // with three such references is logged as a warning and dropped.
                        if (fieldRefs.Count == 2)
                        {
                            fieldIndex.FieldRef = fieldRefs.ToArray();
                            this.fieldIndexes.Add(fieldIndex);
                        }
                        else
                        {
                            Logger.Write(string.Format("{0} - Field Index {1} does not have two field refs.\n", methodName, indexesNode.OuterXml), TraceLevel.Warning);
                        }
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Field Index {1} does not have ID.\n", methodName, indexesNode.OuterXml), TraceLevel.Warning);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        private Guid GetListId(SPField newField)
        {
            // Returns Guid.Empty when the field has no extra attributes or no "List" attribute
            // whose value parses as a Guid.
            Guid lookupListId = Guid.Empty;
            if (newField.AnyAttr != null)
            {
                foreach (XmlAttribute attr in newField.AnyAttr)
                {
                    if (attr.Name == "List")
                    {
                        try
                        {
                            // The Guid constructor throws FormatException on an unparsable string.
                            // The catch moves on to the next attribute, so a later "List"
                            // attribute with a valid value can still be used.
                            lookupListId = new Guid(attr.Value);
                        }
                        catch (FormatException)
                        {
                            continue;
                        }

                        // Stops at the first "List" attribute that parses, so later ones are
                        // ignored.
                        break;
                    }
                }
            }

            return lookupListId;
        }

        private string AddNamespace(string xmlBlob, string namespaceName)
        {
            // Inserts an xmlns attribute into the first tag, but only when "xmlns=" appears
            // nowhere in the blob and a '>' exists past position 0.
            int positionOfAngleBrace = xmlBlob.IndexOf(">");

            if (positionOfAngleBrace > 0 && xmlBlob.IndexOf("xmlns=") < 0)
            {
                // A self-closing first tag takes the attribute before its '/'. For example,
                // namespace ns turns "<Field/>" into "<Field xmlns=\"ns\"/>": '>' is at 7, '/' is
                // at 6, and the insertion happens at 6.
                if (xmlBlob[positionOfAngleBrace - 1] == '/')
                {
                    xmlBlob = xmlBlob.Insert(positionOfAngleBrace - 1, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
                else
                {
                    xmlBlob = xmlBlob.Insert(positionOfAngleBrace, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
            }

            return xmlBlob;
        }

        private string CheckAndReplace(string xmlBlob, string fieldName, XmlAttribute fieldValue)
        {
            // A null attribute leaves the blob unchanged. A non-null one has its Value applied
            // through the string overload.
            if (fieldValue == null)
            {
                return xmlBlob;
            }

            // Strips comments first so that names inside comment text cannot be matched. Because
            // '.' does not match a newline here, a comment that spans lines is left in place.
            if (xmlBlob.Contains("<!--"))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "<!--.+?-->", "");
            }

            xmlBlob = this.CheckAndReplace(xmlBlob, fieldName, fieldValue.Value);

            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        private string ResourceStringCorrection(string xmlBlob)
        {
            // Appends ';' to each '$' token that lacks one. A token ends at the next '"' after the
            // '$', or at the next '<' if that comes first. For example, "$Resources:core,Title"
            // followed by a quote becomes "$Resources:core,Title;".
            if (xmlBlob.Contains("$"))
            {
                bool loopCondition = true;
                int startIndex = 0;
                int resourceStringIndex = 0;
                int endIndex = 0;

                while (loopCondition)
                { 
                    loopCondition = false;
                    string resourceString = string.Empty;
                    resourceStringIndex = xmlBlob.IndexOf("$", startIndex);

                    // A '$' at position 0, or no further '$', ends the scan.
                    if (resourceStringIndex > 0)
                    {
                        // This is the distance from the '$' to the next quote. When no quote
                        // follows, the distance is negative and the scan stops at the check below.
                        endIndex = xmlBlob.IndexOf("\"", xmlBlob.IndexOf("$", startIndex)) - xmlBlob.IndexOf("$", startIndex);

                        if (endIndex > (xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", startIndex)) - xmlBlob.IndexOf("$", startIndex))
                            &&
                            (xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", startIndex)) - xmlBlob.IndexOf("$", startIndex)) > 0)
                        {
                            endIndex = xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", startIndex)) - xmlBlob.IndexOf("$", startIndex);
                        }

                        if (endIndex > 0)
                        {
                            // A token that already contains ';' anywhere is left alone.
                            resourceString = xmlBlob.Substring(resourceStringIndex, endIndex);

                            if (resourceString.IndexOf(";") < 0 && resourceString.Length > 0)
                            {
                                xmlBlob = xmlBlob.Insert(resourceStringIndex + endIndex, ";");
                            }
                            
                            loopCondition = true;
                        }
                        else
                        {
                            loopCondition = false;
                        }

                        // Resumes the scan just after the token's end. When a ';' was inserted,
                        // that position is the character after the inserted ';'.
                        startIndex = resourceStringIndex + endIndex + 1;
                    }
                }   
            }

            // Collapses any doubled semicolons anywhere in the blob, including any that the
            // insertions produced.
            return xmlBlob.Replace(";;", ";");
        }

        private string CheckAndReplace(string xmlBlob, string fieldName, string fieldValue)
        {
            // A null or empty value leaves the blob unchanged. The branches below are tried in
            // order: an existing attribute, an existing element, an empty self-closing element, a
            // self-closing blob, and otherwise a new attribute.
            if (string.IsNullOrEmpty(fieldValue))
            {
                return xmlBlob;
            }

            if (xmlBlob.Contains(" " + fieldName + "=\""))
            {
                // if there's already an attribute with this name then replace it (replace the first occurrence)
                // the reason for this is that we know that the xml under consideration is not guaranteed to be well-formed (e.g. can have duplicate values in open tags)
                // so in a case like this "<field Name="ContentType" Name="ContentType2">" we want to replace Name="ContentType" with Name="ContentType2"
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(" " + fieldName + "=\".+?\"");
                // Only the first match is replaced. For example, setting Name to "B" turns "<Field
                // Name=\"A\" Type=\"Text\"/>" into "<Field Name=\"B\" Type=\"Text\"/>". The value
                // is inserted without XML escaping.
                xmlBlob = re.Replace(xmlBlob, string.Format(" {0}=\"{1}\"", fieldName, fieldValue), 1);
            }
            else if (xmlBlob.Contains("<" + fieldName + ">"))
            {
                // if there's already an tag with this name then replace it
                if (xmlBlob.Contains("</" + fieldName + ">"))
                {
                    // The whole element, tags included, is swapped for the value with its xmlns
                    // attributes removed, so the value must hold the complete element. An element
                    // that runs across lines does not match, and without a closing tag nothing
                    // changes.
                    xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "<" + fieldName + ">.+?</" + fieldName + ">", this.RemoveAttributeFromBlob(fieldValue, "xmlns"));
                }

                // currently no case for this - I don't think it will ever happen with the data we're given
            }
            else if (xmlBlob.Contains("<" + fieldName + " />"))
            {
                // Returns before the final collapse step, so the blob comes back exactly as given.
                return xmlBlob;
            }
            else if (xmlBlob.EndsWith("/>"))
            {
                // or else, if the end of the xml tag contains /> then this is the end of the tag
                // so we should put something like the following before the /> :
                // <tag> ... </tag> if the value is an xml tag, or Name="value" if it's a plain text value

                // in the case where the value is an xml tag, we will get random errors (when visiting relevant form/view)
                // such as "Value does not fall within the expected range"/field type errors/etc.
                // because adding xml tags as attibutes in the manner below does not give valid xml (since you can't have < or > inside open/close tags etc. in xml)
                // e.g. <tag Name="<tag2/>"/> is not valid xml but <tag Name="&lt;tag2/&gt;"/> is valid xml

                // That's why a value holding xml is placed as element content instead of as an attribute
                if (fieldValue.Contains("<") || fieldValue.Contains(">"))
                {
                    // Replaces the first "/>" in the blob, which is the outer tag only when no
                    // earlier element is self-closing. For example, "<Field Name=\"A\"/>" with
                    // "<Default>x</Default>" becomes "<Field
                    // Name=\"A\"><Default>x</Default></Field>".
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("/>");
                    xmlBlob = re.Replace(xmlBlob, string.Format(">{0}</Field>", fieldValue), 1);
                }
                else
                {
                    // if we don't need to worry about the above case, we can replace normally:
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("/>");
                    // For example, Type set to "Text" turns "<Field Name=\"A\"/>" into "<Field
                    // Name=\"A\" Type=\"Text\"/>".
                    xmlBlob = re.Replace(xmlBlob, string.Format(" {0}=\"{1}\"/>", fieldName, fieldValue), 1);
                }
            }
            else
            {
                // we should insert as an attribute before the first >
                int positionOfAngleBrace = xmlBlob.IndexOf("\">");
                // Inserts the attribute after the first quote that is directly followed by '>'.
                // This needs such a pair: without one the position is -1 and Substring throws
                // ArgumentOutOfRangeException.
                xmlBlob = xmlBlob.Substring(0, positionOfAngleBrace) + string.Format("\" {0}=\"{1}\">", fieldName, fieldValue) + xmlBlob.Substring(positionOfAngleBrace + 2, xmlBlob.Length - (positionOfAngleBrace + 2));
            }

            // Turns an empty element whose last attribute is quoted into a self-closing tag, for
            // example "<Field Name=\"A\"></Field>" into "<Field Name=\"A\"/>".
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, "\"></Field>$", "\"/>");
            }

            return xmlBlob;
        }

        private string RemoveAttributeFromBlob(string xmlBlob, string attribute)
        {
            // The check looks for the name followed by '=', but the removal needs a leading space
            // and a quoted value. Every match is removed, so "<Default xmlns=\"ns\">x</Default>"
            // becomes "<Default>x</Default>".
            if (xmlBlob.Contains(attribute + "="))
            {
                // if there's an attribute with this name then remove it
                xmlBlob = System.Text.RegularExpressions.Regex.Replace(xmlBlob, string.Format(" {0}=\".+?\"", attribute), string.Empty);
            }

            return xmlBlob;
        }

        public void AddContentTypeCollection(string allListsContentTypes)
        {
            // Each call replaces the collection's elements, so only the last blob passed in is
            // kept.
            string methodName = "v2010.ExportList.AddContentTypeCollection";

            Logger.MethodStart(methodName);
            try
            {
                // if there is an error in the next line about XmlNode conversion, then it's because the XmlSerializer library has not been loaded with the latest SharePoint.schema project
                this.contentTypeCollection.Any = ExportPackageBuilder.GetXmlElementsFromXmlBlob(allListsContentTypes, DeploymentFileType.Manifest);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public Guid RootFolderId { get { return this.rootFolderId; } }

        public void AddEventReceiver(Guid id, string name, Guid webId, Guid hostId, int hostType, int? itemId, int synchronization, int type, int sequenceNumber, string assembly, string className, Guid? solutionId, string data, string filter, int credential, string url)
        {
            SPEventReceiverDefinition definition = new SPEventReceiverDefinition();
            definition.Id = id.ToString();
            definition.Name = name;
            // The receiver is tied to this list's parent web and to the list itself through the
            // instance fields.
            definition.WebId = this.parentWebId.ToString();
            definition.HostId = this.listId.ToString();
            // The integer codes are cast straight to the enums. C# does not check the cast, so an
            // undefined code is carried through unchanged.
            definition.HostType = (SPEventHostType)hostType;
            if (itemId != null)
            {
                definition.ItemId = itemId.Value;
                // Setting the Specified flag only when an item id is given lets the serializer
                // leave ItemId out otherwise. Missing solution id, data and filter stay null in
                // the same way.
                definition.ItemIdSpecified = true;
            }

            definition.Synchronization = (SPEventReceiverSynchronization)synchronization;
            definition.SynchronizationSpecified = true;
            definition.Type = (SPEventReceiverType)type;
            definition.SequenceNumber = sequenceNumber;
            definition.Assembly = assembly;
            definition.Class = className;
            if (solutionId != null)
            {
                definition.SolutionId = solutionId.Value.ToString();
            }

            if (data != null)
            {
                definition.Data = data;
            }

            if (filter != null)
            {
                definition.Filter = filter;
            }

            definition.Credential = credential;
            definition.CredentialSpecified = true;
            this.eventReceivers.Add(definition);
        }

        public void AddCustomResource(IDataReader reader)
        {
            // Groups the rows by resource name, then by BitType, before any definitions are built.
            // The reader is read to its end and is not closed here.
            Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>> extractedData = new Dictionary<string, Dictionary<bool, List<SPUserResourceValues>>>();

            while (reader.Read())
            {
                string resourceName = DbConvert.To<string>(reader["ResourceName"]);
                bool bitType = DbConvert.To<bool>(reader["BitType"]);

                // Creating the key first means the TryGetValue that follows always succeeds.
                if (!extractedData.ContainsKey(resourceName))
                {
                    extractedData.Add(resourceName, new Dictionary<bool, List<SPUserResourceValues>>());
                }

                Dictionary<bool, List<SPUserResourceValues>> values;
                if (extractedData.TryGetValue(resourceName, out values))
                {
                    if (!values.ContainsKey(bitType))
                    {
                        values.Add(bitType, new List<SPUserResourceValues>());
                    }

                    List<SPUserResourceValues> list;
                    if (values.TryGetValue(bitType, out list))
                    {
                        SPUserResourceValues newValues = new SPUserResourceValues();
                        newValues.Language = DbConvert.To<int>(reader["LCID"]);
                        // A dirty flag of true is stored as 1 and false as 0.
                        newValues.Dirty = DbConvert.To<bool>(reader["BitDirty"]) ? 1 : 0;
                        if (bitType)
                        {
                            // BitType chooses the source column: ntext when true, nvarchar when
                            // false. A null converted value becomes an empty string.
                            newValues.Value = DbConvert.To<string>(reader["NtextVal"]) ?? "";
                        }
                        else
                        {
                            newValues.Value = DbConvert.To<string>(reader["NvarcharVal"]) ?? "";
                        }

                        list.Add(newValues);
                    }
                }
            }

            foreach (KeyValuePair<string, Dictionary<bool, List<SPUserResourceValues>>> resourceKey in extractedData)
            {
                foreach(KeyValuePair<bool, List<SPUserResourceValues>> typeKey in resourceKey.Value)
                {
                    // any of these resources which are bit fields represent a boolean value where bitType == !bitDirty

                    SPUserResourceDefinition definition = new SPUserResourceDefinition();
                    definition.Name = resourceKey.Key;
                    definition.Type = typeKey.Key ? 1 : 0;

                    // The list is copied into an array because Data holds an array.
                    SPUserResourceValues[] values = new SPUserResourceValues[typeKey.Value.Count];
                    typeKey.Value.CopyTo(values, 0);

                    definition.Data = values;

                    this.userResourceValues.Add(definition);
                }
            }
        }

        protected static string FixTitleResource(string titleResource)
        {
            // The match is exact and case-sensitive. Every other value, including null, is
            // returned as is.
            string resourceToAdd = titleResource;
            if (titleResource == "_ListTitle")
            {
                /// This is a special pointer which can only be resolved from the list object it's part of. If there are no other resource pointers for
                /// this list title, and we try to add this as is, we will get an error during package load complaining about 
                /// missing/duplicate SPUserResource keys, so we must change its value to null
                resourceToAdd = null;
            }

            return resourceToAdd;
        }

        protected static string FixDescriptionResource(string descriptionResource)
        {
            // The same rule as FixTitleResource, applied to the description marker.
            string resourceToAdd = descriptionResource;
            if (descriptionResource == "_ListDescription")
            {
                /// This is a special pointer which can only be resolved from the list object it's part of. If there are no other resource pointers for
                /// this list description, and we try to add this as is, we will get an error during package load complaining about 
                /// missing/duplicate SPUserResource keys, so we must change its value to null
                resourceToAdd = null;
            }

            return resourceToAdd;
        }

        /// <summary>
        /// Add parameters
        /// </summary>
        protected static void AddParameters(SPList list, long flags)
        {
            // The document only creates the attribute, which is never attached to it. Any existing
            // AnyAttr on the list is replaced by the single Flags attribute holding the raw
            // bitmask in decimal.
            XmlDocument doc = new XmlDocument();
            
            list.AnyAttr = new XmlAttribute[]
            {
                doc.CreateAttribute("Flags")
            };

            list.AnyAttr[0].Value = flags.ToString();

            ListFlags.Flag f = (ListFlags.Flag)flags;

            // Neither bit gives Reader, only MINORAUTHOR gives Author, and only MINORAPPROVER
            // gives Approver. With both bits set no branch runs, so DraftVersionVisibility and its
            // Specified flag are not set.
            if (!ListFlags.IsBitSet(f, ListFlags.Flag.MINORAUTHOR) && !ListFlags.IsBitSet(f, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Reader;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (ListFlags.IsBitSet(f, ListFlags.Flag.MINORAUTHOR) && !ListFlags.IsBitSet(f, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Author;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (!ListFlags.IsBitSet(f, ListFlags.Flag.MINORAUTHOR) && ListFlags.IsBitSet(f, ListFlags.Flag.MINORAPPROVER))
            {
                list.DraftVersionVisibility = DraftVisibilityType.Approver;
                list.DraftVersionVisibilitySpecified = true;
            }
            
            // Each property here is paired with its Specified flag set to true, so the serializer
            // writes false and default values instead of leaving them out.
            list.MultipleDataList = ListFlags.IsBitSet(f, ListFlags.Flag.MULTIPLEMTGDATALIST);
            list.MultipleDataListSpecified = true;

            list.ShowUser = ListFlags.IsBitSet(f, ListFlags.Flag.USEFORCEDDISPLAY);
            list.ShowUserSpecified = true;

            // not going to provide a derived value at this stage - however if ommited from the manifest the schema will allow this (so set spec = true)
            list.BaseTypeSpecified = true;

            // must be false for all lists as per OW/XCOPY implementation
            list.OnQuickLaunch = false;
            list.OnQuickLaunchSpecified = true;

            list.Ordered = ListFlags.IsBitSet(f, ListFlags.Flag.ORDEREDLIST);
            list.OrderedSpecified = true;
            
            list.AllowDeletion = ListFlags.AllowDeletion(f);
            list.AllowDeletionSpecified = true;

            list.EnableAttachments = ListFlags.EnableAttachments(f);
            list.EnableAttachmentsSpecified = true;

            list.EnableAssignToEmail = ListFlags.IsBitSet(f, ListFlags.Flag.ENABLEASSIGNTOEMAIL);
            list.EnableAssignToEmailSpecified = true;

            list.EnableVersioning = ListFlags.IsBitSet(f, ListFlags.Flag.VERSIONINGENABLED);
            list.EnableVersioningSpecified = true;

            list.Hidden = ListFlags.HiddenList(f);
            list.HiddenSpecified = true;

            list.RequestAccessEnabled = ListFlags.RequestAccessEnabled(f);
            list.RequestAccessEnabledSpecified = true;

            list.EnableModeration = ListFlags.IsBitSet(f, ListFlags.Flag.MODERATEDLIST);
            list.EnableModerationSpecified = true;

            list.AllowMultiResponses = ListFlags.IsBitSet(f, ListFlags.Flag.ALLOWMULTIVOTE);
            list.AllowMultiResponsesSpecified = true;

            list.ExcludeFromTemplate = ListFlags.IsBitSet(f, ListFlags.Flag.DONTSAVEINTEMPLATE);
            list.ExcludeFromTemplateSpecified = true;

            list.ForceCheckout = ListFlags.IsBitSet(f, ListFlags.Flag.FORCECHECKOUT);
            list.ForceCheckoutSpecified = true;

            // Minor versions need both bits. For example, MINORVERSIONENABLED set with
            // VERSIONINGENABLED clear gives false.
            list.EnableMinorVersions = list.EnableVersioning && ListFlags.IsBitSet(f, ListFlags.Flag.MINORVERSIONENABLED);
            list.EnableMinorVersionsSpecified = true;

            list.EnableContentTypes = ListFlags.IsBitSet(f, ListFlags.Flag.ENABLECONTENTTYPES);
            list.EnableContentTypesSpecified = true;

            list.EnableDeployWithDependentList = ListFlags.EnableDeployWithDependentList(f);
            list.EnableDeployWithDependentListSpecified = true;

            // A set DEFAULTITEMOPEN bit means opening in the browser; a clear bit means
            // PreferClient.
            if (ListFlags.IsBitSet(f, ListFlags.Flag.DEFAULTITEMOPEN))
            {
                list.DefaultItemOpen = DefaultItemOpen.Browser;
            }
            else
            {
                list.DefaultItemOpen = DefaultItemOpen.PreferClient; 
            }
            list.DefaultItemOpenSpecified = true;

            list.EnableFolderCreation = ListFlags.EnableFolderCreation(f);
            list.EnableFolderCreationSpecified = true;

            list.NoCrawl = ListFlags.IsBitSet(f, ListFlags.Flag.NOCRAWL);
            list.NoCrawlSpecified = true;

            list.EnableSyndication = ListFlags.EnableSyndication(f);
            list.EnableSyndicationSpecified = true;

            list.IrmEnabled = ListFlags.IsBitSet(f, ListFlags.Flag.IRMENABLED);
            list.IrmEnabledSpecified = true;

            list.IrmExpire = ListFlags.IsBitSet(f, ListFlags.Flag.IRMEXPIRE);
            list.IrmExpireSpecified = true;

            list.IrmReject = ListFlags.IsBitSet(f, ListFlags.Flag.IRMREJECT);
            list.IrmRejectSpecified = true;

            list.NavigateForFormsPages = ListFlags.IsBitSet(f, ListFlags.Flag.NAVIGATEFORFORMSPAGES);
            list.NavigateForFormsPagesSpecified = true;

            list.EnablePeopleSelector = ListFlags.IsBitSet(f, ListFlags.Flag.ENABLEPEOPLESELECTOR);
            list.EnablePeopleSelectorSpecified = true;

            list.EnableResourceSelector = ListFlags.IsBitSet(f, ListFlags.Flag.ENABLERESOURCESELECTOR);
            list.EnableResourceSelectorSpecified = true;

            list.DefaultItemOpenUseListSetting = ListFlags.IsBitSet(f, ListFlags.Flag.DEFAULTITEMOPENUSELISTSETTING);
            list.DefaultItemOpenUseListSettingSpecified = true;
            
            list.PreserveEmptyValues = ListFlags.IsBitSet(f, ListFlags.Flag.PRESERVEEMPTYVALUES);
            list.PreserveEmptyValuesSpecified = true;
            
            list.StrictTypeCoercion = ListFlags.IsBitSet(f, ListFlags.Flag.STRICTTYPECOERCION);
            list.StrictTypeCoercionSpecified = true;
            
            list.EnforceDataValidation = ListFlags.IsBitSet(f, ListFlags.Flag.ENFORCEDATAVALIDATION);
            list.EnforceDataValidationSpecified = true;
            
            list.DisableGridEditing = ListFlags.IsBitSet(f, ListFlags.Flag.DISABLEGRIDEDITING);
            list.DisableGridEditingSpecified = true;
            
            // Strict only when the BROWSERFILEHANDLINGSTRICT bit is set; otherwise Permissive.
            list.BrowserFileHandling = ListFlags.IsBitSet(f, ListFlags.Flag.BROWSERFILEHANDLINGSTRICT) ? SPBrowserFileHandling.Strict : SPBrowserFileHandling.Permissive;
            list.BrowserFileHandlingSpecified = true;
        }

        private XmlAttribute[] GetViewAttibutes(Guid fileId, int? flags, int? webPartWebPartOrder, byte webPartFrameState)
        {
            XmlDocument doc = new XmlDocument();
            XmlAttribute[] viewAttributes;
            // The array size is 3 fixed attributes, plus 1 for the web part order, plus 11 derived
            // from the flags. That gives 15 with both, 4 with only the order, 14 with only the
            // flags, and 3 with neither.
            int flagIndex = 0;

            if (flags != null && webPartWebPartOrder != null)
            {
                // both flags and webpart order should be exported
                viewAttributes = new XmlAttribute[15];
                // The flag block starts right after the order attribute, at index 4. Without an
                // order it starts at index 3.
                flagIndex = 4;
            }
            else if (webPartWebPartOrder != null)
            {
                // just webpart order should be exported
                viewAttributes = new XmlAttribute[4];
            }
            else if (flags != null)
            {
                // just flags should be exported
                viewAttributes = new XmlAttribute[14];
                flagIndex = 3;
            }
            else
            {
                // not webpartorder or flags should be exported
                viewAttributes = new XmlAttribute[3];
            }

            // FileId, IsIncluded and FrameState always take slots 0 to 2, and IsIncluded is always
            // "true".
            viewAttributes[0] = doc.CreateAttribute("FileId");
            viewAttributes[0].Value = fileId.ToString();
            viewAttributes[1] = doc.CreateAttribute("IsIncluded");
            viewAttributes[1].Value = "true";
            viewAttributes[2] = doc.CreateAttribute("FrameState");
            viewAttributes[2].Value = webPartFrameState.ToString();
            if (webPartWebPartOrder != null)
            {
                viewAttributes[3] = doc.CreateAttribute("WebPartOrder");
                viewAttributes[3].Value = webPartWebPartOrder.ToString();
            }

            if (flags != null)
            {
                ViewFlags.Flag viewFlags = (ViewFlags.Flag)flags.Value;

                viewAttributes[flagIndex] = doc.CreateAttribute("Flags");
                // The raw flag value is written as a decimal integer. The ten attributes after it
                // each hold one bit, lower-cased to "true" or "false".
                viewAttributes[flagIndex].Value = ((int)viewFlags).ToString();
                viewAttributes[flagIndex + 1] = doc.CreateAttribute("MobileView");
                viewAttributes[flagIndex + 1].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.MobileView).ToString().ToLower();
                viewAttributes[flagIndex + 2] = doc.CreateAttribute("MobileDefaultView");
                viewAttributes[flagIndex + 2].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModileDefaultView).ToString().ToLower();
                viewAttributes[flagIndex + 3] = doc.CreateAttribute("DefaultViewForContentType");
                viewAttributes[flagIndex + 3].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.DefaultViewForContentType).ToString().ToLower();
                viewAttributes[flagIndex + 4] = doc.CreateAttribute("HackLockWeb");
                viewAttributes[flagIndex + 4].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HackLockWeb).ToString().ToLower();
                viewAttributes[flagIndex + 5] = doc.CreateAttribute("FailIfEmpty");
                viewAttributes[flagIndex + 5].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FailIfEmpty).ToString().ToLower();
                viewAttributes[flagIndex + 6] = doc.CreateAttribute("FreeForm");
                viewAttributes[flagIndex + 6].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FreeForm).ToString().ToLower();
                viewAttributes[flagIndex + 7] = doc.CreateAttribute("FileDialog");
                viewAttributes[flagIndex + 7].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FileDialog).ToString().ToLower();
                viewAttributes[flagIndex + 8] = doc.CreateAttribute("AggregateView");
                viewAttributes[flagIndex + 8].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.AggregateView).ToString().ToLower();
                viewAttributes[flagIndex + 9] = doc.CreateAttribute("IncludeRootFolder");
                viewAttributes[flagIndex + 9].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeRootFolder).ToString().ToLower();
                viewAttributes[flagIndex + 10] = doc.CreateAttribute("IncludeVersions");
                viewAttributes[flagIndex + 10].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeVersions).ToString().ToLower();
            }

            return viewAttributes;
        }

        #endregion
    }
}
