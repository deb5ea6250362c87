/*
 * Builds in-memory lookup tables of list field XML from the site templates installed on disk.
 * ProcessTemplateFiles must run first. It reads the webtemp*.xml files for one version folder and
 * language to get template IDs and setup paths. For each template it then reads ONET.XML, each
 * list template's SCHEMA.XML fields, and each base type's field definitions. The lookup methods
 * only read the dictionaries filled there and return null for anything not found. Every table is
 * filled with Dictionary.Add, which throws on a key already present, so an instance is filled by
 * one ProcessTemplateFiles call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Service.Types;

namespace Valnenix.PowerControls.SharePoint.Service {
    using Diagnostics;

    internal class SharePointTemplatesManager {
        #region Private Fields
        /// <summary>
        /// Web template ID to a map from list type to that template's SCHEMA.XML field XML.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, string>> webTemplateTypeFieldsXML =
            new Dictionary<int, Dictionary<int, string>>();
        /// <summary>
        /// Template ID to the Name attribute read from the webtemp files.
        /// </summary>
        private readonly Dictionary<int, string> templateIdTemplateName = new Dictionary<int, string>();
        /// <summary>
        /// List type to field XML taken only from template ID 0; LookupSiteTemplate uses it as a
        /// fallback.
        /// </summary>
        private readonly Dictionary<int, string> globalServerTemplateFieldsXML = new Dictionary<int, string>();
        /// <summary>
        /// List base type to the concatenated outer XML of every MetaData/Fields node seen for that
        /// type, across all processed ONET.XML files.
        /// </summary>
        private readonly Dictionary<int, string> globalListBaseTypeFieldsXML = new Dictionary<int, string>();
        #endregion

        #region Constructor
        public SharePointTemplatesManager() {
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Example: subPath 15 and LCID 1033 search ...\web server extensions\15\TEMPLATE\1033\XML
        /// for webtemp files; a missing folder makes Directory.GetFiles throw out of this method.
        /// </summary>
        internal void ProcessTemplateFiles(int LCID, int subPath)
        {
            const string methodName = "SharePointTemplatesManager.ProcessTemplateFiles";
            try
            {
                // GetTemplates also fills templateIdTemplateName as a side effect and returns
                // template ID to setup path.
                var templates = this.GetTemplates(subPath, LCID);
                // Each setup path is resolved relative to this root.
                string templatesRootPath = StaticFunctions.GetTemplateRootPath(subPath);
                foreach (var templateName in templates)
                {
                    ProcessTemplate(
                        templatesRootPath,
                        templateName.Key,
                        templateName.Value);
                }
            }
            finally
            {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Returns null for an ID that no webtemp file listed.
        /// </summary>
        internal string GetTemplateNameById(int id) {
            const string methodName = "SharePointTemplatesManager.GetTemplateNameById";
            try {
                string templateName = null;
                this.templateIdTemplateName.TryGetValue(id, out templateName);
                return templateName;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Returns the template's own schema first, then template 0's, then null. Example:
        /// webTemplate 1 and listType 101 return template 1's entry for 101 if it has one, else the
        /// global entry for 101. The fallback also applies when template 1 is known but lacks list
        /// type 101.
        /// </summary>
        internal string LookupSiteTemplate(int webTemplate, int listType) {
            const string methodName = "SharePointTemplatesManager.LookupSiteTemplate";
            try {
                Logger.MethodStart(
                    methodName,
                    new object[] {
                        webTemplate,
                        listType
                    });
                string result = null;
                Dictionary<int, string> typesForWebTemplate = null;
                if (this.webTemplateTypeFieldsXML.TryGetValue(webTemplate, out typesForWebTemplate))
                {
                    typesForWebTemplate.TryGetValue(listType, out result);
                }
                else
                {
                    Logger.Write(
                        string.Format("{0} - Unable to find web template {1}", methodName, webTemplate),
                        TraceLevel.Warning);
                }
                if (result == null) {
                    Logger.Write(
                        string.Format("{0} - Checking global server template fields", methodName),
                        TraceLevel.Verbose);
                    this.globalServerTemplateFieldsXML.TryGetValue(listType, out result);
                }
                return result;
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Returns null when no BaseType with this Type attribute was processed.
        /// </summary>
        internal string LookupListBaseTypeFields(int listType) {
            const String METHOD_NAME = "SharePointTemplatesManager.LookupListBaseTypeFields";
            try {
                Logger.MethodStart(
                    METHOD_NAME);
                string result = null;
                this.globalListBaseTypeFieldsXML.TryGetValue(listType, out result);
                return result;
            } finally {
                Logger.MethodEnd(
                    METHOD_NAME);
            }
        }
        #endregion

        #region Private Methods
        private Dictionary<int, string> GetTemplates(int subPath, int LCID)
        {
            const string methodName = "SharePointTemplatesManager.GetTemplates";
            try
            {
                Logger.MethodStart(
                    methodName);
                var result = new Dictionary<int, string>();
                // Backslashes are replaced by the platform separator after combining, so the
                // @-string segments work on either separator.
                var searchPath = Path.Combine(
                    Path.Combine(
                        Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.ProgramFiles),
                            @"Common Files\Microsoft Shared\web server extensions"),
                        string.Format(
                            "{0}",
                            subPath)),
                    string.Format(
                        @"TEMPLATE\{0}\XML",
                        LCID)).Replace('\\', Path.DirectorySeparatorChar);
                foreach (var file in Directory.GetFiles(
                    searchPath,
                    "webtemp*.xml",
                    SearchOption.TopDirectoryOnly))
                {
                    // parse xml
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // Per-file try: a malformed file or bad template entry is logged and the rest
                    // of that file is skipped. Templates added before the failure stay in both
                    // dictionaries.
                    try
                    {
                        doc.Load(file);
                        var templates = doc.DocumentElement;
                        // Files whose root element is not Templates are ignored without logging.
                        if (templates.Name == "Templates")
                        {
                            // enumerate available web templates
                            foreach (XmlNode template in templates.SelectNodes("Template"))
                            {
                                var nameAttr = template.Attributes["Name"];
                                var setupPathAttr = template.Attributes["SetupPath"];
                                // ID must be present and parse as int. Name must also be present,
                                // or the next lines throw into the per-file catch.
                                var id = int.Parse(template.Attributes["ID"].Value);
                                var templateName = nameAttr.Value;
                                // Without SetupPath, the path defaults to sitetemplates\<Name>;
                                // for example, Name "X" gives sitetemplates\X.
                                var templatePath = setupPathAttr != null
                                    ? setupPathAttr.Value
                                    : string.Format("sitetemplates\\{0}", templateName);
                                // A template ID repeated across files makes this Add throw before
                                // the name is recorded; the per-file catch skips the rest of that
                                // file.
                                result.Add(id, templatePath);
                                this.templateIdTemplateName.Add(id, templateName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(String.Format("{0} - Unable to process {1}: {2}", methodName, file, ex.Message));
                    }
                }
                return result;
            }
            finally
            {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Reads root\setupPath\XML\ONET.XML. If the file is missing, the template gets no entry,
        /// and LookupSiteTemplate logs a warning and uses the global fallback.
        /// </summary>
        private void ProcessTemplate(string templateRoot, int templateId, string setupPath)
        {
            const string methodName = "SharePointTemplatesManager.ProcessTemplate";
            try {
                Logger.MethodStart(
                    methodName);
                var targetFile = Path.Combine(
                    templateRoot,
                    setupPath);
                targetFile = Path.Combine(
                    targetFile,
                    @"XML\ONET.XML").Replace('\\', Path.DirectorySeparatorChar);
                if (File.Exists(targetFile)) {
                    Logger.Write(
                        string.Format(
                            "{0} - processing file {1}",
                            methodName,
                            targetFile),
                        TraceLevel.Info);
                    // The entry is created before loading, so ProcessListTemplate can index it; a
                    // parse failure leaves it empty or partial. This Add sits outside the inner
                    // try, so a repeated template ID propagates out of ProcessTemplateFiles.
                    this.webTemplateTypeFieldsXML.Add(templateId, new Dictionary<int, string>());
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    try {
                        doc.Load(targetFile);

                        // Only a Project root is read; any other root leaves the template's map
                        // empty.
                        if (doc.DocumentElement.Name == "Project") {
                            foreach (
                                XmlNode listTemplate in doc.SelectNodes(
                                    "Project/ListTemplates/ListTemplate")) {
                                ProcessListTemplate(
                                    templateRoot,
                                    templateId,
                                    setupPath,
                                    listTemplate);
                            }

                            // handle base type fields
                            foreach (XmlNode baseType in doc.SelectNodes("Project/BaseTypes/BaseType")) {
                                // Base types from every template feed one shared table, so a base
                                // type defined in several ONET.XML files accumulates each copy of
                                // its fields.
                                ProcessListBaseTypeFields(
                                    baseType);
                            }
                        }
                    } catch (Exception ex) {
                        Logger.Write(string.Format("{0} - Unable to process {1}: {2}", methodName, targetFile, ex.Message));
                    }
                } else {
                    Logger.Write(
                        string.Format(
                            "{0} - unable to find {1}",
                            methodName,
                            targetFile),
                        TraceLevel.Warning);
                }
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        /// <summary>
        /// Schema location: root\setupPath\Lists\&lt;Name&gt;\SCHEMA.XML when the list template has
        /// no SetupPath, otherwise root\&lt;SetupPath&gt;\SCHEMA.XML.
        /// </summary>
        private void ProcessListTemplate(
            string templateRoot,
            int templateId,
            string setupPath,
            XmlNode listTemplate) {
            const string methodName = "SharePointTemplatesManager.ProcessListTemplate";
            try {
                Logger.MethodStart(
                    methodName);
                var name = listTemplate.Attributes["Name"];
                var listTemplateSetupPath = listTemplate.Attributes["SetupPath"];
                var listType = listTemplate.Attributes["Type"];
                // work out schema location
                var targetFile = templateRoot;
                if (listTemplateSetupPath == null) {
                    targetFile = Path.Combine(
                        targetFile,
                        setupPath);
                    targetFile = Path.Combine(
                        targetFile,
                        "Lists");
                    targetFile = Path.Combine(
                        targetFile,
                        name.Value);
                } else {
                    targetFile = Path.Combine(
                        targetFile,
                        listTemplateSetupPath.Value);
                }
                targetFile = Path.Combine(
                    targetFile,
                    "SCHEMA.XML").Replace('\\', Path.DirectorySeparatorChar);
                if (File.Exists(targetFile)) {
                    Logger.Write(
                        string.Format(
                            "{0} - Processing file {1}",
                            methodName,
                            targetFile),
                        TraceLevel.Info);
                    // Stores the field XML that XmlFieldParser extracts from the schema file.
                    var schema = XmlFieldParser.ExtractFieldsFromFile(
                        targetFile);
                    // Type must parse as int. A Type repeated within one template throws into
                    // ProcessTemplate's catch, skipping the remaining list templates and base
                    // types of that ONET.XML.
                    var id = int.Parse(listType.Value);
                    this.webTemplateTypeFieldsXML[templateId].Add(id, schema);
                    // build up global list as well
                    if (templateId == 0) {
                        this.globalServerTemplateFieldsXML.Add(id, schema);
                    }
                } else {
                    Logger.Write(
                        string.Format(
                            "{0} - Unable to find file {1}",
                            methodName,
                            targetFile),
                        TraceLevel.Warning);
                }
            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }

        private void ProcessListBaseTypeFields(XmlNode listBaseType) {
            const String methodName = "SharePointTemplatesManager.ProcessListBaseTypeFields";
            try {
                Logger.MethodStart(
                    methodName);
                // Type is required; a missing attribute or non-numeric value throws into
                // ProcessTemplate's catch.
                var id = Int32.Parse(
                    listBaseType.Attributes["Type"].Value);
                foreach (XmlNode fieldDef in listBaseType.SelectNodes("MetaData/Fields")) {
                    var schema = fieldDef.OuterXml;
                    if (!this.globalListBaseTypeFieldsXML.ContainsKey(id)) {
                        this.globalListBaseTypeFieldsXML.Add(
                            id,
                            schema);
                    } else {
                        // Fragments are appended as plain strings. For example,
                        // "<Fields>A</Fields>" followed by "<Fields>B</Fields>" gives
                        // "<Fields>A</Fields><Fields>B</Fields>", which has no single root
                        // element.
                        this.globalListBaseTypeFieldsXML[id] += schema;
                    }
                }

            } finally {
                Logger.MethodEnd(
                    methodName);
            }
        }
        #endregion
    }
}
