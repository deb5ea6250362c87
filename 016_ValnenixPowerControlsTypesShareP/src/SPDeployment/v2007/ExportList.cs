using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Properties;
using Manifest = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPList = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPList;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2007
{
    internal abstract class ExportList : ExportPackageBuilder, IExportList
    {
        #region [ Variables ]

        protected Guid listId;
        protected Guid parentWebId;
        protected Guid rootFolderId;
        protected Guid fileId;
        protected List<SPForm> forms = new List<SPForm>();
        protected List<SPView> views = new List<SPView>();
        protected List<SPEventReceiverDefinition> eventReceivers = new List<SPEventReceiverDefinition>();
        protected SPContentTypeCollection contentTypeCollection = new SPContentTypeCollection();
        protected string dirLocationName = string.Empty;
        protected string parentWebUrl = string.Empty;

        #endregion

        #region [ Constructors ]

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportList"/> class.
        /// </summary>
        /// <param name="temporaryFolder">The temporary folder.</param>
        /// <param name="listId">The list id.</param>
        /// <param name="rootFolderId">The root folder id.</param>
        /// <param name="parentFolderId">The parent folder id.</param>
        /// <param name="parentWebId">The parent web id.</param>
        /// <param name="leafName">Name of the leaf.</param>
        /// <param name="baseTemplate">The base template.</param>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listBaseType">Type of the list base.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="timeCreated">The time created.</param>
        /// <param name="authorId">The author id.</param>
        /// <param name="welcomePageUrl">The welcome page URL.</param>
        /// <param name="metaInfo">The meta info.</param>
        /// <param name="cache">The cache.</param>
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
            : base(targetInformation, temporaryFolder, DeploymentObjectType.List, siteUrl, cache)
        {
            // Log method being called
            const string methodName = "v2007.ExportList.CTOR";
            Logger.MethodStart(methodName);

            try
            {
                // Store the list's id
                this.listId = listId;

                // Store the parent web's id
                this.parentWebId = parentWebId;

                // Store the parent web's Url
                this.parentWebUrl = parentWebUrl;

                //Store the file object id
                fileId = Guid.NewGuid();

                // Store the root folder id
                this.rootFolderId = rootFolderId;

                // Add folder to manifest
                AddFolder(this.rootFolderId,
                    dirLocationName,
                    leafName,
                    parentFolderId,
                    metaInfo,
                    null, // timeLastModified
                    null, // Version
                    timeCreated,
                    timeCreated,
                    welcomePageUrl,
                    null,
                    parentWebId,
                    parentWebUrl,
                    this.listId);

                // Add exported list to manifest
                AddExportObject(DeploymentObjectType.List, this.listId);

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region [ Methods ]

        #region [ Webpart ]

        /// <summary>
        /// Adds the specified web part to the exported package.
        /// </summary>
        /// <param name="fileId">The file id of the file that owns the web part.</param>
        /// <param name="version">The version.</param>
        /// <param name="viewOrFormWebPart">if set to <c>true</c> the web part is a view or a form.</param>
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
        
            // Log method being called
            const string methodName = "v2007.ExportList.AddWebPart";
            Logger.MethodStart(methodName);

            try
            {
                // pass the file object
                SPFile file = files[fileId];

                var webPart = CreateWebPart(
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
                        contentTypeId,
                        tpView,
                        listId.ToString(),
                        listRootFolderUrl,
                        allUsersProperties,
                        perUserProperties,
                        source,
                        version,
                        level);

                if (viewOrFormWebPart)
                {
                    if (webPartType == 0 || webPartType == 1)
                    {
                        var view = CreateView(webPartTypeId, webPartZoneId, flags, baseViewId, contentTypeId, tpView);
                        view.AnyAttr = GetViewAttibutes(fileId, flags, webPartWebPartOrder, webPartFrameState);
                        view.Name = webPart.Name;
                        view.DisplayName = webPart.DisplayName;
                        view.DefaultView = webPartType == 0;
                        view.DefaultViewSpecified = true;

                        if (flags != null)
                        {
                            ViewFlags.Flag viewFlags = (ViewFlags.Flag)flags;
                            view.Type = GetViewType(viewFlags);
                        }

                        view.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, file.Url);
                        views.Add(view);

                        // Add a View folder to the directory
                        AddViewForm(webPart.Name, "View");
                    }
                    else
                    {
                        // Handle Forms
                        var formView = new SPForm();

                        switch(webPart.Type)
                        {
                            case "4":    formView.Type = "DisplayForm";
                                    break;
                            case "6":    formView.Type = "EditForm";
                                    break;
                            case "8":    formView.Type = "NewForm";
                                    break;
                        }

                        formView.Name = webPart.Name;
                        formView.Url = SharePointStaticFunctions.CombineSharePointPaths(parentWebUrl, file.Url);
                        formView.FileId = fileId.ToString();
                        formView.Flags = flags.ToString();

                        forms.Add(formView);

                        // Add a Forms folder to the directory
                        AddViewForm(webPart.Name, "Forms");
                    }                
                }

                // Add the web part to the file
                var webParts = new List<SPWebPart>();

                // check for webparts first, we could already have webparts
                // for files under lists (workflow for example)
                if (file.WebParts != null && file.WebParts.Length > 0)
                {
                    webParts.AddRange(file.WebParts);
                }
            
                webParts.Add(webPart);

                file.WebParts = webParts.ToArray();

            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region [ Field Collection ]

        /// <summary>
        /// Adds the field collection.
        /// </summary>
        /// <param name="allListsTpFields">All tp fields.</param>
        /// <param name="filterPagesContentTypeField">Filter out page content type fields?</param>
        public void AddFieldCollection(string allListsTpFields, bool filterPagesContentTypeField)
        {
            // Log method being called
            const string methodName = "v2007.ExportList.AddFieldCollection";
            Logger.MethodStart(methodName);

            try
            {
                string fileName = null;
                AddFieldCollection(allListsTpFields, fileId.ToString(), ref lookupLists, filterPagesContentTypeField,
                                   out fileName);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the list id from a list definition
        /// </summary>
        /// <param name="newField">New field.</param>
        /// <returns></returns>
        private Guid GetListId(SPField newField)
        {
            Guid webId = Guid.Empty;
            
            if (newField.AnyAttr != null)
            {
                foreach (XmlAttribute attr in newField.AnyAttr)
                {
                    if (attr.Name == "List")
                    {
                        try
                        {
                            webId = new Guid(attr.Value);
                        }
                        catch (FormatException)
                        {
                            continue;
                        }
                        break;
                    }
                }
            }

            return webId;
        }

        /// <summary>
        /// Adds a namespace value to the field.
        /// </summary>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <param name="namespaceName">Name of the namespace value to add.</param>
        private string AddNamespace(string xmlBlob, string namespaceName)
        {
            int i = xmlBlob.IndexOf(">");
            if (i > 0 && xmlBlob.IndexOf("xmlns=") < 0)
            {
                if (xmlBlob[i - 1] == '/')
                {
                    xmlBlob = xmlBlob.Insert(i - 1, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
                else
                {
                    xmlBlob = xmlBlob.Insert(i, string.Format(" xmlns=\"{0}\"", namespaceName));
                }
            }

            return xmlBlob;
        }

        /// <summary>
        /// Checks if a value already exists, if it does then replaces the value with the new value.
        /// </summary>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldValue">The field value.</param>
        /// <returns></returns>
        private string CheckAndReplace(string xmlBlob, string fieldName, XmlAttribute fieldValue)
        {
            if (fieldValue == null)
            {
                return xmlBlob;
            }

            // Replace remarked section first to prevent issues with this part of the routine.
            if (xmlBlob.Contains("<!--"))
            {
                xmlBlob = Regex.Replace(xmlBlob, @"\<!--.+?-->", "");
            }

            // Used the converted string overload to do the work.
            xmlBlob = CheckAndReplace(xmlBlob, fieldName, fieldValue.Value);

            // This happens
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = Regex.Replace(xmlBlob, @"""\>\<\/Field\>$", "\"/>");
            }

            return xmlBlob;
        }

        private string ResourceStringCorrection(string xmlBlob)
        {
            if (xmlBlob.Contains("$"))
            {
                bool process = true;
                int start = 0;
                int dollar = 0;
                int delim = 0;

                while (process)
                {
                    // Exit the continuous loop
                    process = false;
                    string resString = String.Empty;
                    
                    // Start with the dollar sign
                    dollar = xmlBlob.IndexOf("$", start);

                    if (dollar > 0)
                    {
                        // Look for the double qoute
                        delim = xmlBlob.IndexOf("\"", xmlBlob.IndexOf("$", start)) - xmlBlob.IndexOf("$", start);

                        // Look for the open carrot next
                        if ((delim > (xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", start)) - xmlBlob.IndexOf("$", start))) && ((xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", start)) - xmlBlob.IndexOf("$", start)) > 0))
                        {
                            delim = xmlBlob.IndexOf("<", xmlBlob.IndexOf("$", start)) - xmlBlob.IndexOf("$", start);
                        }

                        if (delim > 0)
                        {
                            resString = xmlBlob.Substring(dollar, delim);
                            if (resString.IndexOf(";") < 0 && resString.Length > 0)
                            {
                                xmlBlob = xmlBlob.Insert(dollar + delim, ";");
                            }

                            // Rerun just incase there are multiple intances and we need to do future processing
                            process = true;
                        }
                        else
                        {
                            process = false;
                        }

                        start = dollar + delim + 1;
                    }
                }
            }

            // Make sure we don't have any extra ';'
            return xmlBlob.Replace(";;", ";");
        }

        /// <summary>
        /// Checks and replace.
        /// </summary>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldValue">The field value.</param>
        /// <returns></returns>
        private string CheckAndReplace(string xmlBlob, string fieldName, string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
            {
                return xmlBlob;
            }

            if (xmlBlob.Contains(" " + fieldName + "=\""))
            {
                var lookupPrefixRegex = new Regex(" " + fieldName + "=\".+?\"");
                xmlBlob = lookupPrefixRegex.Replace(xmlBlob, string.Format(" {0}=\"{1}\"", fieldName, fieldValue), 1);
            }
            else if (xmlBlob.Contains("<" + fieldName + ">"))
            {
                if (xmlBlob.Contains("</" + fieldName + ">"))
                {
                    xmlBlob = Regex.Replace(xmlBlob, "<" + fieldName + ">.+?</" + fieldName + ">",
                                            RemoveAttributeFromBlob(fieldValue, "xmlns"));
                }
            }
            else
            {
                // Don't use empty labels (possibly a new SP 4.0 bug).
                if (xmlBlob.Contains("<" + fieldName + " />"))
                {
                    return xmlBlob;
                }

                if (xmlBlob.EndsWith("/>"))
                {
                    if (fieldValue.Contains("<") || fieldValue.Contains(">"))
                    {
                        var regex = new Regex("/>");

                        xmlBlob = regex.Replace(xmlBlob, string.Format(">{0}</Field>", fieldValue), 1);
                    }
                    else
                    {
                        var lookupPrefixRegex = new Regex("/>");
                        xmlBlob = lookupPrefixRegex.Replace(xmlBlob, string.Format(" {0}=\"{1}\"/>", fieldName, fieldValue), 1);
                    }
                }
                else
                {
                    var tagEnd = xmlBlob.IndexOf("\">");
                    xmlBlob = xmlBlob.Substring(0, tagEnd) +
                                string.Format("\" {0}=\"{1}\">", fieldName, fieldValue) +
                                xmlBlob.Substring(tagEnd + 2, xmlBlob.Length - (tagEnd + 2));
                }
            }

            // This happens
            if (xmlBlob.EndsWith("\"></Field>"))
            {
                xmlBlob = Regex.Replace(xmlBlob, @"""\>\<\/Field\>$", "\"/>");
            }

            return xmlBlob;
        }

        /// <summary>
        /// Removes the given attribute from the XML blob string.
        /// </summary>
        /// <param name="xmlBlob">The XML blob.</param>
        /// <param name="attribute">The attribute.</param>
        /// <returns></returns>
        private string RemoveAttributeFromBlob(string xmlBlob, string attribute)
        {
            if (xmlBlob.Contains(attribute + "="))
            {
                xmlBlob = Regex.Replace(xmlBlob, string.Format(" {0}=\".+?\"", attribute), string.Empty);
            }

            return xmlBlob;
        }

        #endregion

        #region [ Content Type ]

        /// <summary>
        /// Adds the content type collection.
        /// </summary>
        /// <param name="allListsContentTypes">All content types.</param>
        public void AddContentTypeCollection(string allListsContentTypes)
        {
            // Log method being called
            const string methodName = "v2007.ExportList.AddContentTypeCollection";
            Logger.MethodStart(methodName);

            try
            {
                contentTypeCollection.Any = GetXmlElementsFromXmlBlob(allListsContentTypes,
                                                                      DeploymentFileType.Manifest);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region [ Property RootFolderId ]

        /// <summary>
        /// Gets the root folder id.
        /// </summary>
        /// <value>The root folder id.</value>
        public Guid RootFolderId
        {
            get { return rootFolderId; }
        }

        #endregion

        #region [ Event Receivers ]

        /// <summary>
        /// Adds the event receivers.
        /// </summary>
        public void AddEventReceiver(
            Guid id,
            string name,
            Guid webId,
            Guid hostId,
            int hostType,
            int? itemId,
            int synchronization,
            int type,
            int sequenceNumber,
            string assembly,
            string className,
            Guid? solutionId,
            string data,
            string filter,
            int credential,
            string url)
        {
            // Create the event receiver element
            var eventReceiver = new SPEventReceiverDefinition();

            // Add the id
            eventReceiver.Id = id.ToString();

            // Add the name
            eventReceiver.Name = name;

            // Add the web id
            eventReceiver.WebId = this.parentWebId.ToString();

            // Add the list id
            eventReceiver.HostId = this.listId.ToString();

            // Add the host type
            eventReceiver.HostType = (SPEventHostType)hostType;

            // Add in the list item id attribute
            if (itemId != null)
            {
                eventReceiver.ItemId = itemId.Value;
                eventReceiver.ItemIdSpecified = true;
            }

            // Add the type
            eventReceiver.Type = (SPEventReceiverType)type;

            // Add the sequence number
            eventReceiver.SequenceNumber = sequenceNumber;

            // Add the assembly
            eventReceiver.Assembly = assembly;

            // Add the class
            eventReceiver.Class = className;

            // Add data, if any
            if (data != null)
            {
                eventReceiver.Data = data;
            }

            // Add filter, if any
            if (filter != null)
            {
                eventReceiver.Filter = filter;
            }

            // Add credential
            eventReceiver.Credential = credential;
            eventReceiver.CredentialSpecified = true;

            // Add to list of event receivers
            eventReceivers.Add(eventReceiver);
        }

        #endregion

        #region [ Private Functions ]

        /// <summary>
        /// Adds the parameters.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="flags">The flags.</param>
        protected static void AddParameters(SPList list, long flags)
        {
            // For now these values are stored as params on the SPList

            var doc = new XmlDocument();
            list.AnyAttr = new [] 
            {
                doc.CreateAttribute("Flags")
            };
            list.AnyAttr[0].Value = flags.ToString();

            var listFlag = (ListFlags.Flag)flags;

            // Draft Version Visibility - default is no Minor Versions
            if (!ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAUTHOR) && !ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAPPROVER))
            {
                // Minor Versions off
                list.DraftVersionVisibility = DraftVisibilityType.Reader;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAUTHOR) && !ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAPPROVER))
            {
                // Split draft version visibility
                list.DraftVersionVisibility = DraftVisibilityType.Author;
                list.DraftVersionVisibilitySpecified = true;
            }
            else if (!ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAUTHOR) && ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORAPPROVER))
            {
                // Split draft version visibility
                list.DraftVersionVisibility = DraftVisibilityType.Approver;
                list.DraftVersionVisibilitySpecified = true;
            }
            // Multiple data list
            list.MultipleDataList = ListFlags.IsBitSet(listFlag, ListFlags.Flag.MULTIPLEMTGDATALIST);
            list.MultipleDataListSpecified = true;

            // Display to user
            list.ShowUser = ListFlags.IsBitSet(listFlag, ListFlags.Flag.USEFORCEDDISPLAY);
            list.ShowUserSpecified = true;

            // Ordered
            list.Ordered = ListFlags.IsBitSet(listFlag, ListFlags.Flag.ORDEREDLIST);
            list.OrderedSpecified = true;

            // Allow deletion
            list.AllowDeletion = ListFlags.AllowDeletion(listFlag);
            list.AllowDeletionSpecified = true;

            // Enable Attachments
            list.EnableAttachments = ListFlags.EnableAttachments(listFlag);
            list.EnableAttachmentsSpecified = true;

            // Enable assign by email
            list.EnableAssignToEmail = ListFlags.IsBitSet(listFlag, ListFlags.Flag.ENABLEASSIGNTOEMAIL);
            list.EnableAssignToEmailSpecified = true;

            // Enable versioning
            list.EnableVersioning = ListFlags.IsBitSet(listFlag, ListFlags.Flag.VERSIONINGENABLED);
            list.EnableVersioningSpecified = true;

            // Hidden list
            list.Hidden = ListFlags.HiddenList(listFlag);
            list.HiddenSpecified = true;

            // Request list access
            list.RequestAccessEnabled = ListFlags.RequestAccessEnabled(listFlag);
            list.RequestAccessEnabledSpecified = true;

            // Moderated list
            list.EnableModeration = ListFlags.IsBitSet(listFlag, ListFlags.Flag.MODERATEDLIST);
            list.EnableModerationSpecified = true;

            // Allow multi-vote
            list.AllowMultiResponses = ListFlags.IsBitSet(listFlag, ListFlags.Flag.ALLOWMULTIVOTE);
            list.AllowMultiResponsesSpecified = true;

            // Exclude from template
            list.ExcludeFromTemplate = ListFlags.IsBitSet(listFlag, ListFlags.Flag.DONTSAVEINTEMPLATE);
            list.ExcludeFromTemplateSpecified = true;

            // Force check out
            list.ForceCheckout = ListFlags.IsBitSet(listFlag, ListFlags.Flag.FORCECHECKOUT);
            list.ForceCheckoutSpecified = true;

            // Enable minor versions
            list.EnableMinorVersions = list.EnableVersioning && ListFlags.IsBitSet(listFlag, ListFlags.Flag.MINORVERSIONENABLED);
            list.EnableMinorVersionsSpecified = true;

            // Enable content types
            list.EnableContentTypes = ListFlags.IsBitSet(listFlag, ListFlags.Flag.ENABLECONTENTTYPES);
            list.EnableContentTypesSpecified = true;

            // Enable deploy with dependent list
            list.EnableDeployWithDependentList = ListFlags.EnableDeployWithDependentList(listFlag);
            list.EnableDeployWithDependentListSpecified = true;

            // Open items in browser or client application - default is client
            if (ListFlags.IsBitSet(listFlag, ListFlags.Flag.DEFAULTITEMOPEN))
            {
                list.DefaultItemOpen = DefaultItemOpen.Browser;
            }
            else
            {
                list.DefaultItemOpen = DefaultItemOpen.PreferClient;
            }

            list.DefaultItemOpenSpecified = true;

            // Enable folder creation
            list.EnableFolderCreation = ListFlags.EnableFolderCreation(listFlag);
            list.EnableFolderCreationSpecified = true;

            // Disable Crawl
            list.NoCrawl = ListFlags.IsBitSet(listFlag, ListFlags.Flag.NOCRAWL);
            list.NoCrawlSpecified = true;

            // Enable Syndication
            list.EnableSyndication = ListFlags.EnableSyndication(listFlag);
            list.EnableSyndicationSpecified = true;

            // Enable Information Right Management
            list.IrmEnabled = ListFlags.IsBitSet(listFlag, ListFlags.Flag.IRMENABLED);
            list.IrmEnabledSpecified = true;

            list.IrmExpire = ListFlags.IsBitSet(listFlag, ListFlags.Flag.IRMEXPIRE);
            list.IrmExpireSpecified = true;

            list.IrmReject = ListFlags.IsBitSet(listFlag, ListFlags.Flag.IRMREJECT);
            list.IrmRejectSpecified = true;
        }

        /// <summary>
        /// Gets the view attibutes.
        /// </summary>
        /// <param name="fileId">The file id.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="webPartWebPartOrder">The web part web part order.</param>
        /// <param name="webPartFrameState">State of the web part frame.</param>
        /// <returns></returns>
        private XmlAttribute[] GetViewAttibutes(Guid fileId, int? flags, int? webPartWebPartOrder, byte webPartFrameState)
        {
            var doc = new XmlDocument();

            XmlAttribute[] attribs;
            int count = 0;

            // Create the attributes
            if (flags != null && webPartWebPartOrder != null)
            {
                attribs = new XmlAttribute[15];
                count = 4;
            }
            else if (webPartWebPartOrder != null)
            {
                attribs = new XmlAttribute[4];
            }
            else if (flags != null)
            {
                attribs = new XmlAttribute[14];
                count = 3;
            }
            else
            {
                attribs = new XmlAttribute[3];
            }

            // File Id
            attribs[0] = doc.CreateAttribute("FileId");
            attribs[0].Value = fileId.ToString();

            // Is Included
            attribs[1] = doc.CreateAttribute("IsIncluded");
            attribs[1].Value = "true";

            // Frame State
            attribs[2] = doc.CreateAttribute("FrameState");
            attribs[2].Value = webPartFrameState.ToString();

            if (webPartWebPartOrder != null)
            {
                // Web Part Order
                attribs[3] = doc.CreateAttribute("WebPartOrder");
                attribs[3].Value = webPartWebPartOrder.ToString();
            }

            // Flags
            if (flags != null)
            {
                var viewFlags = (ViewFlags.Flag)flags;

                attribs[count] = doc.CreateAttribute("Flags");
                attribs[count].Value = ((int)viewFlags).ToString();

                // Mobile View
                attribs[count + 1] = doc.CreateAttribute("MobileView");
                attribs[count + 1].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.MobileView).ToString().ToLower();

                // Mobile Default View
                attribs[count + 2] = doc.CreateAttribute("MobileDefaultView");
                attribs[count + 2].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ModileDefaultView).ToString().ToLower();

                // Default View For Content Type
                attribs[count + 3] = doc.CreateAttribute("DefaultViewForContentType");
                attribs[count + 3].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.DefaultViewForContentType).ToString().ToLower();

                // Hack Lock Web
                attribs[count + 4] = doc.CreateAttribute("HackLockWeb");
                attribs[count + 4].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.HackLockWeb).ToString().ToLower();

                // Fail If Empty
                attribs[count + 5] = doc.CreateAttribute("FailIfEmpty");
                attribs[count + 5].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FailIfEmpty).ToString().ToLower();

                // Free Form
                attribs[count + 6] = doc.CreateAttribute("FreeForm");
                attribs[count + 6].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FreeForm).ToString().ToLower();

                // File Dialog
                attribs[count + 7] = doc.CreateAttribute("FileDialog");
                attribs[count + 7].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.FileDialog).ToString().ToLower();

                // Aggregate View
                attribs[count + 8] = doc.CreateAttribute("AggregateView");
                attribs[count + 8].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.AggregateView).ToString().ToLower();

                // Include Root Folder
                attribs[count + 9] = doc.CreateAttribute("IncludeRootFolder");
                attribs[count + 9].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeRootFolder).ToString().ToLower();

                // Include Versions
                attribs[count + 10] = doc.CreateAttribute("IncludeVersions");
                attribs[count + 10].Value = ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.IncludeVersions).ToString().ToLower();
            }

            return attribs;
        }

        #endregion

        #endregion

        /// <summary>
        /// The 2007 package schema has no user resources (they came with 2010), so the resource rows stay out of the package.
        /// </summary>
        public void AddCustomResource(System.Data.IDataReader reader)
        {
            Logger.Write("v2007.ExportList.AddCustomResource - a 2007 package holds no user resources; skipped", System.Diagnostics.TraceLevel.Info);
        }
    }
}
