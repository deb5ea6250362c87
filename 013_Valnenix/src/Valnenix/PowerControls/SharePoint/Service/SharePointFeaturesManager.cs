/*
 * Reads every feature definition the local SharePoint farm reports for one experience version and
 * answers lookups about the fields, content types and list templates those features declare. The
 * first public call fills four in-memory dictionaries by parsing each feature's feature.xml and
 * its element manifest files; every public method calls CacheFieldsAndContentTypes first, so the
 * dictionaries are reused for the life of the instance. When a field ID or content type ID is
 * declared by several features, the caller's feature list and the SharePoint version number decide
 * which declaration is returned. If loading fails, all four dictionaries are emptied, so the next
 * call parses everything again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.Activation;
using System.Xml;
using System.Xml.Linq;
using Service.Types;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.SharePoint.Service
{
    /// <summary>
    /// Caches feature declarations per instance; the constructor only stores the two version
    /// numbers, and no parsing happens until a public method runs.
    /// </summary>
    internal class SharePointFeaturesManager
    {
        /// <summary>
        /// Manifest lookups use XName values built from this namespace, so they match only elements
        /// in that namespace; elements in no namespace or another namespace are ignored.
        /// </summary>
        XNamespace MANIFEST_NS = "http://schemas.microsoft.com/sharepoint/";

        /// <summary>
        /// Maps a lower-cased content type ID to the declarations of that ID, keyed by the ID of
        /// the declaring feature; it is sorted by the ID text.
        /// </summary>
        private SortedDictionary<string, Dictionary<Guid, ContentTypeInformation>> allContentTypes = new SortedDictionary<string, Dictionary<Guid, ContentTypeInformation>>();
        /// <summary>
        /// Maps a field ID to its declarations, keyed by the ID of the declaring feature; a feature
        /// that declares the same field twice keeps only its first declaration.
        /// </summary>
        private Dictionary<Guid, Dictionary<Guid, PCSPFieldType>> featureFieldIds = new Dictionary<Guid, Dictionary<Guid, PCSPFieldType>>();
        /// <summary>
        /// Maps a feature ID to the name of the folder that holds its feature.xml; a feature ID
        /// seen again keeps its first name.
        /// </summary>
        private Dictionary<Guid, string> featureIdFeatureName = new Dictionary<Guid, string>();
        /// <summary>
        /// Maps a feature ID and list template Type number to the schema information of the first
        /// ListTemplate found with that Type in that feature.
        /// </summary>
        private Dictionary<Guid, Dictionary<int, ListTemplateInformation>> featureIdTypeFileName = new Dictionary<Guid, Dictionary<int, ListTemplateInformation>>();
        /// <summary>
        /// Passed to the farm query that selects which feature definitions are scanned.
        /// </summary>
        private int sharePointExperience;
        /// <summary>
        /// Chooses the resolution rules: 12 selects the first matching feature, any other value
        /// uses the overwrite, sealed and read-only rules; 15 and 16 also allow a derived resource
        /// file name, and any value above 16 makes loading fail.
        /// </summary>
        private int sharePointVersion;

        public SharePointFeaturesManager(int sharePointExperience, int sharePointVersion)
        {
            this.sharePointExperience = sharePointExperience;
            this.sharePointVersion = sharePointVersion;
        }

        /// <summary>
        /// Returns the cached dictionary itself rather than a copy, so changes made by the caller
        /// alter the cache that later calls read.
        /// </summary>
        public Dictionary<Guid, string> GetFeatures()
        {
            const string methodName = "SharePointFeatureManager.GetFeatures";

            Logger.MethodStart(methodName);
            try
            {
                CacheFieldsAndContentTypes();

                return featureIdFeatureName;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Resolves each requested field ID through GetFieldType, using the feature list to choose
        /// among several declarations.
        /// </summary>
        public Dictionary<Guid, PCSPFieldType> GetFields(List<Guid> lookupFieldIds, List<Guid> features)
        {
            const string methodName = "SharePointFeatureManager.GetFields";

            Logger.MethodStart(methodName);
            try
            {
                CacheFieldsAndContentTypes();

                var _fields = new Dictionary<Guid, PCSPFieldType>();

                foreach (Guid guid in lookupFieldIds)
                {
                    PCSPFieldType fieldType = null;
                    if (GetFieldType(guid, out fieldType, features))
                    {
                        _fields.Add(guid, fieldType);
                    }
                    else
                    {
                        // An ID with no usable declaration still gets an entry, with a null value,
                        // so the result has one key for each distinct requested ID.
                        _fields.Add(guid, null);
                    }
                }

                // The returned dictionary is a new one built from _fields, so the caller gets its
                // own instance.
                return new Dictionary<Guid, PCSPFieldType>(_fields);
            }
            catch (Exception ex)
            {
                // A repeated ID in lookupFieldIds makes Add throw, and so does a FormatException
                // from GetFieldType; both are logged here and rethrown.
                Logger.Write(string.Format("{0} - Failure {1}", methodName, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// For each requested content type ID, collects the chosen declaration of that ID and of
        /// each ancestor ID into one sorted dictionary keyed by lower-cased ID.
        /// </summary>
        public Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformation(List<string> contentTypeIds, List<Guid> features)
        {
            const string methodName = "SharePointFeatureManager.GetContentTypesInformation";
            Logger.MethodStart(methodName);

            try
            {
                CacheFieldsAndContentTypes();

                var ct = new Dictionary<string, SortedDictionary<string, ContentTypeInformation>>();

                foreach (string contentType in contentTypeIds)
                {
                    SortedDictionary<string, ContentTypeInformation> info = null;
                    // The lineage starts with the ID itself and walks up through its parents, so a
                    // result for "0x0101" can also hold an entry for "0x01" if that ID was
                    // declared by a scanned feature.
                    foreach (string id in GetContentTypeIdLineage(contentType))
                    {
                        AddContentTypeInfo(id, ref info, features);
                    }
                    // info is never null here because AddContentTypeInfo creates it on the first
                    // lineage ID; IDs not found in the cache are left out, so the dictionary can
                    // be empty. A repeated ID in contentTypeIds makes Add throw.
                    ct.Add(contentType, info);
                }

                return ct;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns null when the feature declared no ListTemplate with this Type number, or when
        /// the feature is unknown.
        /// </summary>
        public ListTemplateInformation GetListFeatureSchemaFile(Guid featureId, int baseType)
        {
            const string methodName = "SharePointFeatureManager.GetListFeatureSchemaFile";

            Logger.MethodStart(methodName);
            try
            {
                CacheFieldsAndContentTypes();

                ListTemplateInformation info = null;
                if (featureIdTypeFileName.ContainsKey(featureId) && featureIdTypeFileName[featureId].ContainsKey(baseType))
                    info = featureIdTypeFileName[featureId][baseType];

                return info;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Picks one declaration of a field among those of the features that declare it. Returns
        /// false, with fieldType null, when the field is unknown or when none of the given features
        /// declares it.
        /// </summary>
        private bool GetFieldType(Guid fieldId, out PCSPFieldType fieldType, List<Guid> features)
        {
            const string methodName = "SharePointFeatureManager.GetFieldType";

            Logger.MethodStart(methodName);
            try
            {
                fieldType = null;
                if (featureFieldIds.ContainsKey(fieldId))
                {
                    var _fieldType = featureFieldIds[fieldId];
                    // With one declaration the feature list is not consulted, so a field declared
                    // only by a feature outside the list is still returned.
                    if (_fieldType.Count == 1)
                    {
                        // If we only have one field just return it
                        fieldType = _fieldType.First().Value;
                        Logger.Write(string.Format("{0} - Selected the only field definition for {1} defined by feature {2}",
                            methodName, fieldId.ToString(), _fieldType.First().Key.ToString()), TraceLevel.Info);
                    }
                    else if(features == null || features.Count == 0)
                    {
                        // If we have no feature context just return the first
                        fieldType = _fieldType.First().Value;
                        Logger.Write(string.Format("{0} - No features pased in, selecting field definition for {1} defined by feature {2}",
                            methodName, fieldId.ToString(), _fieldType.First().Key.ToString()), TraceLevel.Info);
                    }
                    else
                    {
                        // Version 12: the first feature in the caller's list that declares the
                        // field wins, so the order of the list matters.
                        if (sharePointVersion == 12)
                        {
                            // Find the first one for SharePoint 2007
                            foreach (Guid fid in features)
                            {
                                if (_fieldType.ContainsKey(fid))
                                {
                                    fieldType = _fieldType[fid];
                                    Logger.Write(string.Format("{0} - Selected field definition for {1} defined by feature {2}",
                                        methodName, fieldId.ToString(), fid.ToString()), TraceLevel.Info);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // SharePoint 2010 rules
                            // 1. If no attributes are set use the first one
                            // 2. When overwrite = true use it and stop looking
                            // 3. When sealed or readonly = true use it as long as we are not trumping overwrite
                            bool trumpOverWrite = false;
                            // Example for features [A, B, C] that all declare the field: A has no
                            // flags, B is Sealed, C has Overwrite. A becomes the default, B
                            // replaces it because it is sealed and nothing has claimed overwrite,
                            // and C replaces B and sets trumpOverWrite, so C is returned. If
                            // instead A had Overwrite and B were sealed, A would be kept.
                            foreach (Guid fid in features)
                            {
                                if (_fieldType.ContainsKey(fid))
                                {
                                    if (fieldType == null)
                                    {
                                        // Set the first as the default
                                        fieldType = _fieldType[fid];
                                    }

                                    var candidate = _fieldType[fid];
                                    // A missing attribute counts as false. Text that bool.Parse
                                    // does not accept makes it throw FormatException, which ends
                                    // the lookup.
                                    bool overwrite = ((!string.IsNullOrEmpty(candidate.Overwrite)) && (bool.Parse(candidate.Overwrite)));
                                    bool isSealed = ((!string.IsNullOrEmpty(candidate.Sealed)) && (bool.Parse(candidate.Sealed)));
                                    bool isReadOnly = ((!string.IsNullOrEmpty(candidate.ReadOnly)) && (bool.Parse(candidate.ReadOnly)));
                                   
                                    if (overwrite && !trumpOverWrite)
                                    {
                                        // Save the first one that wants to overwrite
                                        fieldType = _fieldType[fid];
                                        trumpOverWrite = true;
                                    }

                                    if ((isSealed || isReadOnly) && !trumpOverWrite)
                                    {
                                        fieldType = _fieldType[fid];
                                        // A sealed or read-only declaration leaves trumpOverWrite
                                        // false unless it also has Overwrite, so a later overwrite
                                        // declaration can still replace it.
                                        trumpOverWrite = overwrite; // Let the next overwrite = true win
                                    }
                                }
                            }
                        }                        
                    }

                    // Null is only possible after the feature-list branches, when no listed
                    // feature declares the field.
                    if (fieldType != null)
                    {
                        return true;
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Found field {1} that is not in the list of features.", 
                            methodName, fieldId.ToString()), TraceLevel.Error);
                    }
                }

                return false;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns the ID as parsed by SPContentTypeId, followed by each parent ID in turn. The
        /// SPContentTypeId constructor rejects text that is not a valid content type ID.
        /// </summary>
        private string[] GetContentTypeIdLineage(string contentTypeId)
        {
            const string methodName = "SharePointFeatureManager.GetContentTypeIdLineage";
            Logger.MethodStart(methodName);

            try
            {
                var ctl = new List<string>();

                var spId = new SPContentTypeId(contentTypeId);
                ctl.Add(spId.ToString());

                // Stops at the first ID whose Parent equals itself; that ID is already in the
                // list.
                while (spId != spId.Parent)
                {
                    spId = spId.Parent;
                    ctl.Add(spId.ToString());
                }

                return ctl.ToArray();
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds the chosen declaration of one content type ID to contentTypeInfo, creating the
        /// dictionary on first use. An ID that is not in the cache adds nothing and logs nothing.
        /// </summary>
        private void AddContentTypeInfo(string ctid, ref SortedDictionary<string, ContentTypeInformation> contentTypeInfo, List<Guid> features)
        {
            const string methodName = "SharePointFeatureManager.AddContentTypeInfo";

            Logger.MethodStart(methodName);
            try
            {
                // The ref parameter lets the first call of a lineage loop create the dictionary
                // that later calls fill.
                if (contentTypeInfo == null)
                {
                    contentTypeInfo = new SortedDictionary<string, ContentTypeInformation>();
                }

                // Cache keys are lower-cased when they are stored, so the lookup ID is lower-cased
                // as well; mixed-case input still matches.
                string _ctid = ctid.ToLower();
                if (allContentTypes.ContainsKey(_ctid))
                {
                    var _ct = allContentTypes[_ctid];
                    ContentTypeInformation ct = null;
                    if (_ct.Count == 1)
                    {
                        ct = _ct.First().Value;
                        Logger.Write(string.Format("{0} - Selected the only content type definition for {1} defined by feature {2}",
                            methodName, _ctid, _ct.First().Key.ToString()), TraceLevel.Info);
                    }
                    else if (features == null || features.Count == 0)
                    {
                        ct = _ct.First().Value;
                        Logger.Write(string.Format("{0} - No features pased in, selecting content type definition for {1} defined by feature {2}",
                            methodName, _ctid, _ct.First().Key.ToString()), TraceLevel.Info);
                    }
                    else
                    {
                        // Version 12: the first listed feature that declares the content type
                        // wins.
                        if (sharePointVersion == 12)
                        {
                            // Find the first one for SharePoint 2007
                            foreach (Guid fid in features)
                            {
                                if (_ct.ContainsKey(fid))
                                {
                                    ct = _ct[fid];
                                    Logger.Write(string.Format("{0} - Selected content type definition for {1} defined by feature {2}",
                                        methodName, _ctid, fid.ToString()), TraceLevel.Info);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Likewise, find the first that has overwrite == true
                            foreach (Guid fid in features)
                            {
                                // Each listed feature that declares the content type replaces the
                                // previous choice, and the loop stops at the first one whose
                                // Overwrite parses as true. With features [A, B], both declaring
                                // it and neither with Overwrite, B is returned; if A had
                                // Overwrite, A would be returned. A non-boolean Overwrite value
                                // throws FormatException.
                                if (_ct.ContainsKey(fid))
                                {
                                    ct = _ct[fid];
                                    Logger.Write(string.Format("{0} - Selected content type definition for {1} defined by feature {2}",
                                        methodName, _ctid, fid.ToString()), TraceLevel.Info);
                                    if ((!string.IsNullOrEmpty(ct.Overwrite)) && (bool.Parse(ct.Overwrite)))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (ct != null)
                    {
                        contentTypeInfo.Add(_ctid, ct);
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Found content type {1} that is not in the list of features.",
                                methodName, _ctid), TraceLevel.Error);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Fills all four dictionaries from the farm's feature definitions, one feature folder at a
        /// time, and reads each element manifest listed in each feature.xml.
        /// </summary>
        private void CacheFieldsAndContentTypes()
        {
            const string methodName = "SharePointFeatureManager.CacheFieldsAndContentTypes";
            Logger.MethodStart(methodName);

            try
            {
                // Only the field and content type dictionaries are checked, so a farm whose
                // features declare neither is scanned again on every call.
                if (featureFieldIds.Count == 0 && allContentTypes.Count == 0)
                {
                    // Each definition's RootDirectory is expected to hold a feature.xml; a
                    // definition without one is logged and skipped, and the other definitions are
                    // still cached.
                    foreach (SPFeatureDefinition fd in SPFarm.Local.GetFeatureDefinitionsByVersion(sharePointExperience))
                    {
                        string featureXmlFile = Path.Combine(fd.RootDirectory, "feature.xml");
                        if (!File.Exists(featureXmlFile))
                        {
                            Logger.Write(string.Format("{0} - FeatureId '{1}' was not found at '{2}'.  Feature not cached.",
                                                       methodName, fd.Id, featureXmlFile),
                                         TraceLevel.Error);
                            continue;
                        }

                        var document = new XmlDocument();
                        document.Load(featureXmlFile);

                        string root = Path.GetDirectoryName(featureXmlFile);

                        // Only a root element whose qualified name is exactly "Feature" is
                        // processed; other documents are passed over without a log entry. A
                        // Feature element without an Id attribute makes loading fail.
                        if (document.DocumentElement.Name == "Feature")
                        {
                            string _featureId = document.DocumentElement.Attributes["Id"].Value;
                            Guid featureId = new Guid(_featureId);
                            if (!featureIdFeatureName.ContainsKey(featureId))
                                featureIdFeatureName.Add(featureId, Directory.GetParent(featureXmlFile).Name);

                            string featureFile = Directory.GetParent(featureXmlFile).FullName;

                            var defaultResourceAttr = document.DocumentElement.Attributes["DefaultResourceFile"];
                            string defaultResourceFile = null;
                            // An explicit DefaultResourceFile attribute is always used as written.
                            // Without it, the name stays null unless the version is 15 or 16 and
                            // the feature has a Resources folder with at least one .resx file.
                            if (defaultResourceAttr == null)
                            {
                                var resourcesDirectory = Path.Combine(root, "Resources");
                                switch (sharePointVersion)
                                {
                                    case 15:
                                    case 16:
                                        // If no defaultResourceFile, look for the feature name in the Resources 
                                        // folder within the Feature
                                        if (Directory.Exists(resourcesDirectory))
                                        {
                                            if (Directory.GetFiles(resourcesDirectory, "*.resx").Length > 0)
                                            {
                                                // Example: an Id of "{abc}" gives the resource name
                                                // "_FeatureIdabc". Only braces at the ends are
                                                // removed.
                                                string strippedFeatureId = _featureId.Trim(new char[] {'{', '}'});
                                                defaultResourceFile = string.Format("_FeatureId{0}", strippedFeatureId);
                                                Logger.Write(
                                                    String.Format(
                                                        "{0} - Updating defaultResourceFile for SharePoint 2013 to be '{1}'.",
                                                        methodName, defaultResourceFile), TraceLevel.Verbose);
                                            }
                                        }
                                        break;
                                    default:
                                        // Versions below 15 leave the name null. A version above
                                        // 16 throws here, but only when some feature has no
                                        // DefaultResourceFile; the catch below then empties every
                                        // cache.
                                        if (sharePointVersion > 16)
                                        {
                                            throw new InvalidOperationException(
                                                string.Format("{0} - Invalid SharePoint version {1}", methodName,
                                                              sharePointVersion));
                                        }
                                        break;
                                }
                            }
                            else
                            {
                                defaultResourceFile = defaultResourceAttr.Value;
                            }

                            // The same file is loaded again as an XDocument so the manifest list
                            // can be read with namespace-aware LINQ queries.
                            XDocument searchSchema = XDocument.Load(featureXmlFile);

                            // A feature with no ElementManifests element adds only its name to the
                            // cache.
                            XElement elementManifestXml = searchSchema.Root.Element(MANIFEST_NS + "ElementManifests");

                            if (elementManifestXml != null)
                            {
                                var elementManifestFiles = from elementManifest in elementManifestXml.Elements(
                                                                MANIFEST_NS + "ElementManifest")
                                                           where elementManifest.Attribute("Location") != null
                                                           select
                                                               new
                                                               {
                                                                   Location =
                                                                elementManifest.Attribute("Location")
                                                               .Value
                                                               };

                                foreach (var elementManifestFile in elementManifestFiles)
                                {
                                    string filePath = elementManifestFile.Location;
                                    // Each Location is resolved against the feature folder.
                                    // ElementManifest entries without a Location are skipped.
                                    var list = XDocument.Load(Path.Combine(root, filePath));
                                    var templates = from alist in list.Root.Elements(MANIFEST_NS + "ListTemplate")
                                                    where alist.Attribute("Type") != null
                                                    select
                                                        new { Type = alist.Attribute("Type").Value, Name = alist.Attribute("Name").Value };

                                    foreach (var t in templates)
                                    {
                                        // The Type attribute must be an integer; other text makes
                                        // int.Parse throw and loading fail.
                                        int type = int.Parse(t.Type);
                                        if (!featureIdTypeFileName.ContainsKey(featureId))
                                        {
                                            featureIdTypeFileName.Add(featureId,
                                                                      new Dictionary<int, ListTemplateInformation>());
                                        }
                                        // If a feature declares the same Type more than once,
                                        // across all its manifests, only the first template is
                                        // kept.
                                        if (!featureIdTypeFileName[featureId].ContainsKey(type))
                                        {
                                            // Example: a template named "MyList" in folder F gives
                                            // the path F\MyList\schema.xml; whether that file
                                            // exists is not checked.
                                            string listPath = Path.Combine(root, t.Name);
                                            listPath = Path.Combine(listPath, "schema.xml");

                                            ListTemplateInformation info =
                                                new ListTemplateInformation(defaultResourceFile, listPath, featureFile);
                                            featureIdTypeFileName[featureId].Add(type, info);
                                        }
                                    }

                                    // Only Field elements that are direct children of the manifest
                                    // root and have an ID are read; missing Name, Description and
                                    // Group become empty strings, and the full element text is
                                    // kept.
                                    var fields = from afield in list.Root.Elements(MANIFEST_NS + "Field")
                                                 where afield.Attribute("ID") != null
                                                 select new
                                                            {
                                                                ID = afield.Attribute("ID").Value,
                                                                Name =
                                                            afield.Attribute("Name") != null
                                                          ? afield.Attribute("Name").Value 
                                                          : "",
                                                                Description =
                                                            afield.Attribute("Description") != null
                                                          ? afield.Attribute("Description").Value 
                                                          : "",
                                                                Group =
                                                            afield.Attribute("Group") != null
                                                          ? afield.Attribute("Group").Value 
                                                          : "", 
                                                          Overwrite = afield.Attribute("Overwrite"),
                                                          Sealed = afield.Attribute("Sealed"),
                                                          ReadOnly = afield.Attribute("ReadOnly"),
                                                          fieldxml = afield.ToString()
                                                            };

                                    foreach (var field in fields)
                                    {
                                        Guid id = new Guid(field.ID);
                                        if (!featureFieldIds.ContainsKey(id))
                                        {
                                            featureFieldIds.Add(id, new Dictionary<Guid, PCSPFieldType>());
                                        }
                                        // Overwrite, Sealed and ReadOnly stay null when absent,
                                        // which GetFieldType treats as false.
                                        var fieldInfo = new PCSPFieldType(field.Name, field.Group,
                                                                          field.Description, field.fieldxml, featureFile,
                                                                          defaultResourceFile, 
                                                                          field.Overwrite == null ? null : (field.Overwrite.Value),
                                                                          field.Sealed == null ? null : field.Sealed.Value,
                                                                          field.ReadOnly == null ? null : field.ReadOnly.Value);
                                        // The first declaration of a field by a feature is kept;
                                        // any later one from the same feature is logged and
                                        // dropped.
                                        if (!featureFieldIds[id].ContainsKey(featureId))
                                        {
                                            featureFieldIds[id].Add(featureId, fieldInfo);
                                        }
                                        else
                                        {
                                            Logger.Write(
                                                string.Format(
                                                    "{0} - Field '{1} defined by FeatureId '{2}' was already in the dictionary.",
                                                    methodName, id.ToString(), _featureId),
                                                TraceLevel.Error);
                                        }
                                    }

                                    var contentTypes = from contentType in
                                                           list.Root.Elements(MANIFEST_NS + "ContentType")
                                                       where contentType.Attribute("ID") != null
                                                       select
                                                           new
                                                               {
                                                            ID = contentType.Attribute("ID").Value,
                                                            Name =
                                                                contentType.Attribute("Name"),
                                                            Group =
                                                                contentType.Attribute("Group"),
                                                            Description =
                                                                contentType.Attribute("Description"),
                                                            ReadOnly = contentType.Attribute("ReadOnly"),
                                                            Sealed = contentType.Attribute("Sealed"),
                                                            Overwrite = contentType.Attribute("Overwrite"),
                                                            FeatureId = contentType.Attribute("FeatureId"),
                                                            FieldRefs = contentType.Element(MANIFEST_NS + "FieldRefs"),
                                                            DocumentTemplate = contentType.Element(MANIFEST_NS + "DocumentTemplate"),
                                                            XmlDocuments = contentType.Element(MANIFEST_NS + "XmlDocuments")
                                                               };

                                    foreach (var contentType in contentTypes)
                                    {
                                        // The key is lower-cased, while ContentTypeInformation
                                        // below receives the ID in its original case.
                                        string ctid = contentType.ID.ToLower();
                                        if (!allContentTypes.ContainsKey(ctid))
                                        {
                                            allContentTypes.Add(ctid,
                                                                new Dictionary<Guid, ContentTypeInformation>());
                                        }
                                        // FieldRefs, DocumentTemplate and XmlDocuments are stored
                                        // as XML text, or null when the element is missing.
                                        var ctInfo = new ContentTypeInformation(
                                            contentType.ID,
                                            contentType.Name == null ? null : contentType.Name.Value,
                                            contentType.Group == null ? null : contentType.Group.Value,
                                            contentType.Description == null
                                                ? (string)null
                                                : contentType.Description.Value,
                                            contentType.ReadOnly == null ? null : contentType.ReadOnly.Value,
                                            contentType.Sealed == null ? null : contentType.Sealed.Value,
                                            contentType.Overwrite == null ? null : contentType.Overwrite.Value,
                                            contentType.FeatureId == null ? null : contentType.FeatureId.Value,
                                                                  _featureId, defaultResourceFile,
                                                                  null,
                                                                  contentType.DocumentTemplate == null ? null : contentType.DocumentTemplate.ToString(),
                                                                  contentType.FieldRefs == null ? null : contentType.FieldRefs.ToString(),
                                                                  contentType.XmlDocuments == null ? null : contentType.XmlDocuments.ToString(),
                                                                  null);
                                        if (!allContentTypes[ctid].ContainsKey(featureId))
                                        {
                                            allContentTypes[ctid].Add(featureId, ctInfo);
                                        }
                                        else
                                        {
                                            Logger.Write(
                                                string.Format(
                                                    "{0} - Content type '{1} defined by FeatureId '{2}' was already in the dictionary.",
                                                    methodName, ctid, _featureId),
                                                TraceLevel.Error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing every dictionary keeps a failure from leaving a partial cache; since
                // the guard checks for empty dictionaries, the next public call rescans the whole
                // farm.
                featureFieldIds.Clear();
                allContentTypes.Clear();
                featureIdFeatureName.Clear();
                featureIdTypeFileName.Clear();
                string exName = ex.GetType().ToString();
                Logger.Write(string.Format("{0} - {1}: {2}", methodName, exName, ex.Message), TraceLevel.Error);
                throw ex;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
    }
}
