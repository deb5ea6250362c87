/*
 * Builds a content deployment package on disk and hands it to a data provider for import. Derived
 * classes produce each XML part through the abstract members. SendToContentTransferService calls
 * them in a fixed order, writes each result as <type>.xml into a per-instance temporary folder,
 * compresses that folder into a cab and passes the cab's path to the provider's Import. The folder
 * is created in the constructor and recreated on demand by GetTemporaryFolder; the send releases
 * it afterwards and deletes it when configured to. Static helpers serialize objects, normalise XML
 * text, parse booleans and XML fragments, and build the placeholder text that stands for fields.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Service.Types;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    internal abstract class ExportPackageBuilderBase
    {
        #region Constants
        /// <summary>
        /// Prefixes for the placeholders built by the Get...PlaceHolder and Get...TextToReplace
        /// helpers below.
        /// </summary>
        public const string ListFieldPlaceholderTag = "Temp_ListField";
        public const string SiteFieldPlaceholderTag = "Temp_SiteFieldTemplate";
        /// <summary>
        /// Length of a GUID in its default hyphenated form: 32 hex digits plus 4 hyphens.
        /// </summary>
        public const int GuidStringLength = 36;
        #endregion

        #region Variables
        /// <summary>
        /// Path of the working folder that every part file and the cab go into. It is null after
        /// DeleteTemporaryFolder until GetTemporaryFolder creates a new one.
        /// </summary>
        private string temporaryFolder;
        private DeploymentObjectType objectType = DeploymentObjectType.ListItem;
        protected string siteUrl = String.Empty;
        /// <summary>
        /// The cab is written inside the temporary folder it is built from.
        /// </summary>
        const string CompressedFileName = "expkg.cab";
        /// <summary>
        /// Next number that CreateFile will try. A value of 0 means it has not yet been seeded from
        /// the .dat files already on disk.
        /// </summary>
        private long fileCountHint = 0L;

        /// <summary>
        /// Field type names that IsUnsupportedFieldType reports. The set belongs to this instance
        /// and compares names case-sensitively, so additions affect only this builder.
        /// </summary>
        private HashSet<string> unsupportedFieldTypes = new HashSet<string>
        {
            "Computed",
            "Calculated",
            "ContentTypeId",
            "File",
            "WorkflowStatus",
            "WorkflowEventType",
            "Attachments"
        };

        /// <summary>
        /// The two versions are stored with every component clamped to 0 or more by the
        /// constructor.
        /// </summary>
        protected Version sharePointVersion;
        protected Version sharePointBuildVersion;
        protected long sharePointDataBaseVersion;
        #endregion

        #region Constructor
        /// <summary>
        /// Sets up or adopts the temporary folder first, so that every later file operation has a
        /// location.
        /// </summary>
        protected ExportPackageBuilderBase(string temporaryFolder, DeploymentObjectType objectType, Version sharePointVerion, Version sharePointBuildVersion, long sharePointDataBaseVersion, string siteUrl)
        {
            CreateTemporaryFolder(temporaryFolder);
            this.objectType = objectType;
            this.siteUrl = siteUrl;

            // Components of a System.Version that were never set read as -1, and the four-argument
            // constructor throws on negative values. Clamping avoids that: a version of 12.0
            // (Build and Revision -1) becomes 12.0.0.0.
            this.sharePointVersion = new Version(sharePointVerion.Major < 0 ? 0 : sharePointVerion.Major,
                sharePointVerion.Minor < 0 ? 0 : sharePointVerion.Minor,
                sharePointVerion.Build < 0 ? 0 : sharePointVerion.Build,
                sharePointVerion.Revision < 0 ? 0 : sharePointVerion.Revision);

            this.sharePointBuildVersion = new Version(sharePointBuildVersion.Major < 0 ? 0 : sharePointBuildVersion.Major,
                sharePointBuildVersion.Minor < 0 ? 0 : sharePointBuildVersion.Minor,
                sharePointBuildVersion.Build < 0 ? 0 : sharePointBuildVersion.Build,
                sharePointBuildVersion.Revision < 0 ? 0 : sharePointBuildVersion.Revision);

            this.sharePointDataBaseVersion = sharePointDataBaseVersion;
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// In the send path, CreateManifest runs just before WriteManifestToFile, which writes the
        /// manifest out.
        /// </summary>
        public abstract void CreateManifest();

        public abstract void WriteManifestToFile();

        /// <summary>
        /// The string builders return XML text. In the send path, a null or empty result means no
        /// file is written for that part.
        /// </summary>
        public abstract string CreateRootObjects();

        public abstract string CreateSystemData();

        public abstract string CreateExportSettings();

        public abstract string CreateUserGroup();

        public abstract string CreateRequirements();

        public abstract string CreateViewForms();

        public abstract string CreateLookupListMap();

        /// <summary>
        /// Runs first in the send path, before any part is built.
        /// </summary>
        protected abstract void CleanupLookupLists();
        #endregion

        #region Methods

        /// <summary>
        /// Runs every builder once and discards the returned strings. It writes no files itself and
        /// uses a different order from the send path.
        /// </summary>
        public void CompilePackage()
        {
            string methodName = "ExportPackageBuilderBase.CompilePackage";
            Logger.MethodStart(methodName);

            try
            {
                CreateExportSettings();
                CreateLookupListMap();
                CreateManifest();
                CreateRequirements();
                CreateRootObjects();
                CreateSystemData();
                CreateUserGroup();
                CreateViewForms();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Builds each part, writes its file, compresses the folder and imports the cab. The
        /// finally block releases the temporary folder whether the import succeeds or throws, so a
        /// builder is good for one send.
        /// </summary>
        public virtual ImportResult SendToContentTransferService(ISharePointWSDataProvider provider, CopyOptions copyOptions)
        {
            string methodName = "ExportPackageBuilderBase.SendToContentTransferService";
            Logger.MethodStart(methodName);

            FileStream fileStream = null;

            try
            {
                // Lookup list cleanup must happen before CreateRootObjects and CreateLookupListMap
                // produce output that depends on it.
                CleanupLookupLists();

                string xml = CreateRootObjects();
                // Writing with overwrite false keeps any <type>.xml already in the folder, so only
                // the first text written for each type is used.
                WriteXmlToFile(xml, DeploymentFileType.RootObjectMap, false);

                xml = CreateExportSettings();
                WriteXmlToFile(xml, DeploymentFileType.ExportSettings, false);

                xml = CreateUserGroup();
                WriteXmlToFile(xml, DeploymentFileType.UserGroup, false);

                xml = CreateRequirements();
                WriteXmlToFile(xml, DeploymentFileType.Requirements, false);

                // The manifest is written by the derived class, not through WriteXmlToFile.
                CreateManifest();
                WriteManifestToFile();

                xml = CreateSystemData();
                WriteXmlToFile(xml, DeploymentFileType.SystemData, false);

                xml = CreateViewForms();
                WriteXmlToFile(xml, DeploymentFileType.ViewFormsList, false);

                xml = CreateLookupListMap();
                WriteXmlToFile(xml, DeploymentFileType.LookupListMap, false);

                // Compression covers every file written to the temporary folder, including files
                // from CreateFile and AddFieldCollection.
                string temporaryFolderFilePath = CreateCabFile();

                return provider.Import(temporaryFolderFilePath, copyOptions, SharePointStaticFunctions.ChunkSizeInBytes);
            }
            finally
            {
                Logger.MethodEnd(methodName);

                if (fileStream != null)
                {
                    fileStream.Close();
                }
                // Runs after the import call has returned or thrown.
                DeleteTemporaryFolder();
            }
        }

        /// <summary>
        /// Maps each part type to its XML namespace. Unknown types log a warning and return an
        /// empty string, and Serialize then writes without a namespace.
        /// </summary>
        public static string GetNamespace(DeploymentFileType fileType)
        {
            string namespaceValue = String.Empty;
            switch (fileType)
            {
                case DeploymentFileType.ExportSettings:
                    namespaceValue = "urn:deployment-exportsettings-schema";
                    break;

                case DeploymentFileType.LookupListMap:
                    namespaceValue = "urn:deployment-lookuplistmap-schema";
                    break;

                case DeploymentFileType.Manifest:
                    namespaceValue = "urn:deployment-manifest-schema";
                    break;

                case DeploymentFileType.Requirements:
                    namespaceValue = "urn:deployment-requirements-schema";
                    break;

                case DeploymentFileType.RootObjectMap:
                    namespaceValue = "urn:deployment-rootobjectmap-schema";
                    break;

                case DeploymentFileType.SystemData:
                    namespaceValue = "urn:deployment-systemdata-schema";
                    break;

                case DeploymentFileType.UserGroup:
                    namespaceValue = "urn:deployment-usergroupmap-schema";
                    break;

                case DeploymentFileType.ViewFormsList:
                    namespaceValue = "urn:deployment-viewformlist-schema";
                    break;

                default:
                    Logger.Write("GetNamespace - Cannot find namespace for " + fileType.ToString(), System.Diagnostics.TraceLevel.Warning);
                    break;
            }

            return namespaceValue;
        }

        /// <summary>
        /// Case-insensitive "true"/"false" and exact "0"/"1" are recognised. Anything else, such as
        /// "yes" or " 1", as well as null or empty input, returns defaultValue.
        /// </summary>
        public static bool GetBoolean(string value, bool defaultValue)
        {
            bool returnValue = defaultValue;

            if (!String.IsNullOrEmpty(value))
            {
                if (String.Compare(value, "FALSE", true) == 0)
                {
                    returnValue = false;
                }
                else if (String.Compare(value, "TRUE", true) == 0)
                {
                    returnValue = true;
                }
                else if (value == "0")
                {
                    returnValue = false;
                }
                else if (value == "1")
                {
                    returnValue = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Parses a fragment that may have several top-level elements and returns them. It returns
        /// null for empty input or when there are no children, and LoadXml throws on malformed
        /// text.
        /// </summary>
        public static XmlElement[] GetXmlElementsFromXmlBlob(string xmlBlob, DeploymentFileType fileType)
        {
            string methodName = "ExportPackageBuilderBase::GetXmlElementFromSourceXmlBlob";
            Logger.MethodStart(methodName);

            List<XmlElement> nodeList = new List<XmlElement>();
            try
            {
                if (String.IsNullOrEmpty(xmlBlob))
                {
                    return null;
                }

                string namespaceValue = GetNamespace(fileType);

                // Wrapping in an XmlBlob root lets multiple sibling elements parse as one
                // document. For every type except Manifest, the root declares the part's namespace
                // so that unprefixed children inherit it.
                string doc = fileType == DeploymentFileType.Manifest ? $"<XmlBlob>{xmlBlob}</XmlBlob>"
                                                                     : $"<XmlBlob xmlns=\"{namespaceValue}\">{xmlBlob}</XmlBlob>";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(doc);

                XmlNodeList xmlNodeListBlob = xmlDoc.GetElementsByTagName("XmlBlob");
                if (xmlNodeListBlob.Count > 0)
                {
                    foreach (XmlElement node in xmlNodeListBlob[0].ChildNodes)
                    {
                        nodeList.Add(node);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            // An empty list becomes null rather than an empty array, so callers must check for
            // null in both cases.
            if (nodeList.Count != 0)
            {
                return nodeList.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Grid wins over everything. Calendar is chosen only without Grid or Chart, Chart only
        /// without Grid, and Gantt only when none of the other three is set; otherwise the result
        /// is RECURRENCE. For example, Calendar plus Chart gives CHART, and Gantt plus Calendar
        /// gives CALENDAR.
        /// </summary>
        public static string GetViewType(ViewFlags.Flag viewFlags)
        {
            string recurrence = "RECURRENCE";
            if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.GridView))
                recurrence = "GRID";
            else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.CalendarView) &&
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.GridView) && 
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ChartView))
                recurrence = "CALENDAR";
            else if (ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ChartView) &&
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.GridView))
                recurrence = "CHART";
            else if(ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.GanttView) &&
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.GridView) &&
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.ChartView) && 
                !ViewFlags.IsBitSet(viewFlags, ViewFlags.Flag.CalendarView))
                recurrence = "GANTT";
            return recurrence;
        }

        public string GetTemporaryFolder()
        {
            string methodName = "ExportPackageBuilderBase.GetTemporaryFolder";
            Logger.MethodStart(methodName);

            try
            {
                // Recreates a new GUID-named folder under the configured root when the field was
                // cleared or the folder was removed. A call after DeleteTemporaryFolder therefore
                // gets a different, empty folder.
                if (this.temporaryFolder == null || Directory.Exists(this.temporaryFolder) == false)
                {
                    this.temporaryFolder = Path.Combine(SharePointStaticFunctions.TemporaryRootFolder, Guid.NewGuid().ToString());
                    Directory.CreateDirectory(this.temporaryFolder);
                }

                return this.temporaryFolder;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public bool TempExportFileExists(string tempFile)
        {
            return File.Exists(tempFile);
        }

        /// <summary>
        /// Every call goes through GetTemporaryFolder, so the path follows any folder recreation.
        /// </summary>
        public string GetTempExportFilePath(string fileId)
        {
            return Path.Combine(GetTemporaryFolder(), fileId + ".xml");
        }

        /// <summary>
        /// Splits a field collection fragment into field XML, which is written to
        /// &lt;fileId&gt;.xml, and the Index elements, which are returned in indexes. It also adds
        /// every list GUID that the fields reference to lookupListMap.
        /// </summary>
        public void AddFieldCollection(string allListsTpFields, string fileId, ref HashSet<Guid> lookupListMap, bool filterPagesContentTypeField, out string indexes)
        {
            string methodName = "ExportPackageBuilderBase.AddFieldCollection";
            Logger.MethodStart(methodName);

            try
            {
                // Set before any early return, so indexes stays null for empty input or input with
                // no '<'.
                indexes = null;

                if (String.IsNullOrEmpty(allListsTpFields))
                {
                    return;
                }

                // Drops any text before the first '<', so "abc<Field/>" becomes "<Field/>" and
                // text with no '<' becomes empty.
                allListsTpFields = allListsTpFields.IndexOf('<') < 0 ? String.Empty : allListsTpFields.Substring(allListsTpFields.IndexOf('<'));

                if (String.IsNullOrEmpty(allListsTpFields))
                {
                    return;
                }

                string namespaceValue = GetNamespace(DeploymentFileType.Manifest);
                string wrappedFields = String.Format("<Fields>{0}</Fields>", allListsTpFields);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(wrappedFields);
                // Empty elements are self-closed before InnerXml and OuterXml are read, so the
                // text search further down compares strings produced by the same serialization.
                CleanXmlDoc(xmlDoc);

                XmlNodeList xmlIndexNodes = xmlDoc.SelectNodes("//Fields/Index");
                StringBuilder sbIndexNodesOuterXml = new StringBuilder();

                // SelectNodes is run again after each pass until no Index element directly under
                // the root remains. Their outer XML is concatenated in order of removal.
                while (xmlIndexNodes.Count > 0)
                {
                    for (int i = 0; i < xmlIndexNodes.Count; i++)
                    {
                        sbIndexNodesOuterXml.Append(xmlIndexNodes[i].OuterXml);
                        XmlNode fieldsElement = xmlDoc.ChildNodes[0];
                        fieldsElement.RemoveChild(xmlIndexNodes[i]);
                    }

                    xmlIndexNodes = xmlDoc.SelectNodes("//Fields/Index");
                }

                // The string now holds the fields without their Index elements.
                allListsTpFields = xmlDoc.ChildNodes[0].InnerXml;

                if (filterPagesContentTypeField)
                {
                    XmlNodeList xmlNodeListSelected = xmlDoc.SelectNodes("//Fields/Field[@Name='ContentType' and @Format='Dropdown' and @PIAttribute='ContentTypeID']");

                    if (xmlNodeListSelected.Count > 0)
                    {
                        for (int i = 0; i < xmlNodeListSelected.Count; i++)
                        {
                            // The ContentType field is removed from the text only. It stays in
                            // xmlDoc, so any list it references is still collected below.
                            int startPos = allListsTpFields.IndexOf(xmlNodeListSelected[i].OuterXml);
                            allListsTpFields = allListsTpFields.Remove(startPos, xmlNodeListSelected[i].OuterXml.Length);
                        }
                    }
                }

                // Both Field and FieldRef elements are searched at any depth.
                AddFieldCollectionsLookUpFields(xmlDoc.GetElementsByTagName("Field"), ref lookupListMap);
                AddFieldCollectionsLookUpFields(xmlDoc.GetElementsByTagName("FieldRef"), ref lookupListMap);

                // Overwrites any existing file with the same fileId.
                File.WriteAllText(GetTempExportFilePath(fileId), allListsTpFields);
                indexes = sbIndexNodesOuterXml.ToString();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds the GUID from each node's List attribute to the set. Nodes without the attribute,
        /// or whose value does not parse as a GUID, add nothing.
        /// </summary>
        private void AddFieldCollectionsLookUpFields(XmlNodeList fieldNodes, ref HashSet<Guid> lookupListMap)
        {
            string methodName = "v2007.ExportList.AddFieldCollectionLookUpFields";
            Logger.MethodStart(methodName);

            try
            {
                foreach (XmlNode node in fieldNodes)
                {
                    Guid id = Guid.Empty;
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        if (attribute.Name == "List")
                        {
                            try
                            {
                                // Text that is not a GUID, for example a list name, is skipped by
                                // catching FormatException.
                                id = new Guid(attribute.Value);
                                break;
                            }
                            catch (FormatException) { }
                        }
                    }

                    // Guid.Empty is never added, and the set itself prevents duplicates.
                    if (id != Guid.Empty && lookupListMap.Contains(id) == false)
                    {
                        lookupListMap.Add(id);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Produces "Temp_ListField:" followed by the GUID in hyphenated form, 36 characters long.
        /// </summary>
        public static string GetListFieldPlaceHolder(Guid id)
        {
            return String.Format("{0}:{1}", ListFieldPlaceholderTag, id);
        }

        /// <summary>
        /// For Guid.Empty, returns only the opening '&lt;Field Name="Temp_ListField:' so a caller
        /// can find any list field placeholder. Otherwise it returns the full self-closing element,
        /// which must match the package text character for character, including the space before
        /// "/&gt;".
        /// </summary>
        public static string GetListFieldTextToReplace(Guid id)
        {
            if (id == Guid.Empty)
            {
                return String.Format("<Field Name=\"{0}:", ListFieldPlaceholderTag);
            }

            return String.Format("<Field Name=\"{0}:{1}\" />",
                ListFieldPlaceholderTag,
                id);
        }

        public static string GetFieldTemplatePlaceHolder(Guid id)
        {
            return String.Format("{0}:{1}", SiteFieldPlaceholderTag, id);
        }

        /// <summary>
        /// Same scheme as GetListFieldTextToReplace, but it uses the ID attribute and the site
        /// field tag.
        /// </summary>
        public static string GetFieldTemplateTextToReplace(Guid id)
        {
            if (id == Guid.Empty)
            {
                return String.Format("<Field ID=\"{0}:",
                    SiteFieldPlaceholderTag);
            }

            return String.Format("<Field ID=\"{0}:{1}\" />",
                SiteFieldPlaceholderTag,
                id);
        }

        /// <summary>
        /// Creates an empty, uniquely named .dat file in the temporary folder and returns its path.
        /// </summary>
        protected string CreateFile()
        {
            string methodName = "ExportPackageBuilderBase.CreateFile";
            Logger.MethodStart(methodName);

            try
            {
                string file = string.Empty;

                // While the counter is 0 it is seeded with the number of existing .dat files. For
                // example, three existing files make the search start at 00000003.dat.
                if (fileCountHint <= 0L)
                {
                    string[] files = Directory.GetFiles(GetTemporaryFolder(), "*.dat");
                    fileCountHint = (files == null ? 0 : files.Length);
                }

                while (fileCountHint < UInt32.MaxValue)
                {
                    // The name is eight upper-case hex digits, so 26 becomes 0000001A.dat.
                    string fileName = string.Format("{0}.dat", fileCountHint.ToString("X8"));
                    file = Path.Combine(GetTemporaryFolder(), fileName);
                    if (!File.Exists(file))
                    {
                        // The counter moves past the name just taken, so the next call starts one
                        // number higher.
                        File.Create(file).Close();
                        fileCountHint++;
                        break;
                    }
                    fileCountHint++;
                }
                return file;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Serializes an object to XML text in the part's namespace, self-closes empty elements and
        /// strips empty or SharePoint default namespace declarations.
        /// </summary>
        protected string Serialize(Object obj, DeploymentFileType fileType)
        {
            string methodName = "ExportPackageBuilderBase.Serialize";
            Logger.MethodStart(methodName);

            StringWriterWithEncoding textWriter = null;

            try
            {
                string namespaceValue = GetNamespace(fileType);

                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                StringBuilder stringBuilder = new StringBuilder();

                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.CloseOutput = false;

                textWriter = new StringWriterWithEncoding(stringBuilder, Encoding.UTF8);

                // An empty namespace, from an unmapped type, leaves the serializer's defaults in
                // place.
                if (String.IsNullOrEmpty(namespaceValue))
                {
                    serializer.Serialize(textWriter, obj);
                }
                else
                {
                    // Registering the namespace with an empty prefix makes it the default xmlns,
                    // so elements carry no prefix.
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add(String.Empty, namespaceValue);
                    serializer.Serialize(textWriter, obj, ns);
                }

                // The text is reparsed so that CleanXmlDoc can work on nodes before the final text
                // is produced.
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(stringBuilder.ToString());

                CleanXmlDoc(doc);

                return CleanXml(doc.OuterXml);
            }
            finally
            {
                if (textWriter != null)
                {
                    textWriter.Close();
                }
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// The folder is removed only when configuration allows it. The field is cleared in every
        /// case, so the next GetTemporaryFolder call starts a new folder and a folder that was not
        /// deleted stays on disk.
        /// </summary>
        protected void DeleteTemporaryFolder()
        {
            string methodName = "ExportPackageBuilderBase.DeleteTemporaryFolder";
            Logger.MethodStart(methodName);

            try
            {
                // If the configuration specifies that we should delete the temporary folders then do so.
                if (SharePointStaticFunctions.DeleteTemporaryFolders &&
                    (this.temporaryFolder != null) &&
                    Directory.Exists(this.temporaryFolder))
                {
                    Directory.Delete(this.temporaryFolder, true);
                }
            }
            finally
            {
                this.temporaryFolder = null;

                Logger.MethodEnd(methodName);
            }
        }

        protected string CreateCabFile()
        {
            string methodName = "ExportPackageBuilderBase.CreateCabFile";
            Logger.MethodStart(methodName);

            try
            {
                // The cab is placed in the same folder it compresses, and its path is returned to
                // the caller.
                FileCompressor.CompressFiles(GetTemporaryFolder(), Path.Combine(GetTemporaryFolder(), CompressedFileName));
                return Path.Combine(GetTemporaryFolder(), CompressedFileName);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// This is a plain text replace, so the space before the attribute remains: '&lt;Fields
        /// xmlns=""&gt;' becomes '&lt;Fields &gt;'.
        /// </summary>
        public static string CleanXml(string xml)
        {
            StringBuilder sb = new StringBuilder(xml);
            sb.Replace("xmlns=\"\"", String.Empty);
            sb.Replace("xmlns=\"http://schemas.microsoft.com/sharepoint/\"", String.Empty);

            return sb.ToString();
        }

        public static void CleanXmlDoc(XmlDocument doc)
        {
            // Selects elements whose string value is empty and that have no child elements.
            // Setting IsEmpty makes them serialize as '<X />' while keeping their attributes. An
            // element holding only spaces has a non-empty value and is not matched.
            foreach (XmlElement node in doc.SelectNodes("//*[. = '' and count(*) = 0]"))
            {
                node.IsEmpty = true;
            }
        }

        protected virtual bool IsUnsupportedFieldType(string fieldTypeName)
        {
            // Exact, case-sensitive lookup in the instance set.
            return unsupportedFieldTypes.Contains(fieldTypeName);
        }

        protected void AddUnsupportedFieldTypesToBaseSet(List<string> additionalFieldsNames)
        {
            // A null list is ignored, and names already present are not duplicated.
            if (additionalFieldsNames != null)
            {
                foreach (string currentFieldName in additionalFieldsNames)
                {
                    this.unsupportedFieldTypes.Add(currentFieldName);
                }
            }
        }

        /// <summary>
        /// Writes non-empty XML as &lt;type&gt;.xml in UTF-8. An existing file is kept unless
        /// overwrite is true.
        /// </summary>
        private void WriteXmlToFile(string xml, DeploymentFileType fileType, bool overwrite)
        {
            string methodName = "ExportPackageBuilderBase.WriteToFile";
            Logger.MethodStart(methodName);

            StreamWriter streamWriter = null;

            try
            {
                if (String.IsNullOrEmpty(xml))
                {
                    return;
                }

                // -1 selects the unnumbered file name.
                string filePath = GetFilePath(fileType, -1);

                if (!File.Exists(filePath) || overwrite)
                {
                    File.WriteAllText(filePath, xml, Encoding.UTF8);
                }
            }
            finally
            {
                if (streamWriter != null)
                {
                    streamWriter.Close();
                }
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// An existing path is reused as is. A null or empty path gets a new GUID-named folder
        /// under the configured root, and any other path is created.
        /// </summary>
        private void CreateTemporaryFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                this.temporaryFolder = folderPath;
            }
            else if (String.IsNullOrEmpty(folderPath))
            {
                this.temporaryFolder = Path.Combine(SharePointStaticFunctions.TemporaryRootFolder, Guid.NewGuid().ToString());
                Directory.CreateDirectory(this.temporaryFolder);
            }
            else
            {
                this.temporaryFolder = folderPath;
                Directory.CreateDirectory(temporaryFolder);
            }
        }

        /// <summary>
        /// A positive fileNumber is appended to the name: Manifest and 2 give Manifest2.xml, while
        /// 0 or -1 give Manifest.xml.
        /// </summary>
        protected string GetFilePath(DeploymentFileType fileType, int fileNumber)
        {
            string methodName = "ExportPackageBuilderBase.GetFilePath";
            Logger.MethodStart(methodName);

            try
            {
                if (fileNumber > 0)
                {
                    return Path.Combine(GetTemporaryFolder(), String.Format("{0}{1}.xml", fileType.ToString(), fileNumber));
                }

                return Path.Combine(GetTemporaryFolder(), String.Format("{0}.xml", fileType.ToString()));
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// Parsed form of one name/type/access/value entry.
        /// </summary>
        internal class MetaDict
        {
            internal string Name = string.Empty;

            internal string Value;

            internal string Value2;

            internal MetaInfoDictionaryEntryAccess Access = MetaInfoDictionaryEntryAccess.ReadWrite;

            internal MetaInfoDictionaryEntryValueType Type = MetaInfoDictionaryEntryValueType.String;

            private MetaDict() { }

            /// <summary>
            /// The name runs up to the first ':' that is not at position 0 and not preceded by '\'.
            /// The next two characters are the type and access codes, one character is skipped, and
            /// the rest is the value. For example, "Title:SW|Hello" gives name "Title", type 'S',
            /// access 'W' and value "Hello". Input too short after the colon throws.
            /// </summary>
            internal static MetaDict Parse(string input)
            {
                string methodName = "MetaDict.Parse";
                Logger.MethodStart(methodName);

                try
                {
                    if (String.IsNullOrEmpty(input))
                    {
                        return null;
                    }

                    MetaDict credentialProperty = new MetaDict();

                    // Example format: "aa1b2ab09:SB\\;8A:::10000"

                    // Get the position of the : following aa1b2ab09 which is the name
                    int delimiterPosition = 0;
                    // A leading ':' or an escaped '\:' counts as part of the name.
                    for (int i = 0; i < input.Length; i++)
                    {
                        if (input[i] == ':')
                        {
                            if (i > 0)
                            {
                                if (input[i - 1] != '\\')
                                {
                                    delimiterPosition = i;
                                    break;
                                }
                            }
                        }
                    }

                    // With no qualifying colon, delimiterPosition stays 0, so the name is empty
                    // and the codes are read from positions 1 and 2.
                    string name = input.Substring(0, delimiterPosition);
                    credentialProperty.Name = name;

                    // Codes are upper-cased, so 's' and 'S' give the same enum value.
                    char type = Char.ToUpper(input[delimiterPosition + 1]);
                    char access = Char.ToUpper(input[delimiterPosition + 2]);
                    string value = input.Substring(delimiterPosition + 4);

                    credentialProperty.Value = value;
                    // The character's code becomes the enum value directly, so 'S' converts to 83.
                    // Value2 is not set by this method.
                    credentialProperty.Type = (MetaInfoDictionaryEntryValueType)type;
                    credentialProperty.Access = (MetaInfoDictionaryEntryAccess)access;

                    return credentialProperty;
                }
                finally
                {
                    Logger.MethodEnd(methodName);
                }
            }
        }
        #endregion
    }
}
