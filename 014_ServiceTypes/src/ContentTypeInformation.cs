/*
 * Holds a content type's attributes and its child XML fragments as strings, and converts them to
 * and from a ContentType XML element. It also merges incoming FieldRefs, XmlDocuments and
 * EventReceivers fragments into the ones already held. FromXml reads attributes and no-namespace
 * child elements from a blob, and the Merge methods rewrite the fragment fields in place. ToString
 * parses those fragments again to assemble the output, so each fragment field must stay a single
 * well-formed element or null. Attribute values stay strings throughout, including flags such as
 * ReadOnly and Sealed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;

namespace Service.Types
{
    [DataContract]
    public class ContentTypeInformation
    {
        [DataMember]
        public string ID;

        [DataMember]
        public string Name;

        [DataMember]
        public string Group;

        [DataMember]
        public string Description;

        /// <summary>
        /// NewDocumentControl, RequireClientRenderingOnNew, Version and NextChildByte are set by
        /// neither constructor nor FromXml; they reach ToString output only when assigned directly.
        /// </summary>
        [DataMember]
        public string NewDocumentControl;

        [DataMember]
        public string RequireClientRenderingOnNew;

        [DataMember]
        public string ReadOnly;

        [DataMember]
        public string Sealed;

        [DataMember]
        public string FeatureId;

        [DataMember]
        public string DefaultResourceFile;

        [DataMember]
        public string Version;

        [DataMember]
        public string NextChildByte;

        /// <summary>
        /// Folder, DocumentTemplate, FieldRefs, XmlDocuments and EventReceivers each hold a
        /// complete XML element as text, which ToString parses back with XElement.Parse.
        /// </summary>
        [DataMember]
        public string Folder;

        [DataMember]
        public string DocumentTemplate;

        [DataMember]
        public string FieldRefs;

        [DataMember]
        public string XmlDocuments;

        [DataMember]
        public string EventReceivers;

        /// <summary>
        /// Overwrite, OverwriteFeatureId and DefaultResourceFile are carried in the contract but
        /// are not written by ToString.
        /// </summary>
        [DataMember]
        public string Overwrite;

        [DataMember]
        public string OverwriteFeatureId;

        /// <summary>
        /// Parameter order differs from field order: overwrite and overwriteFeatureId come before
        /// featureId, so positional callers must follow this list.
        /// </summary>
        public ContentTypeInformation(
            string id, 
            string name, 
            string group, 
            string description, 
            string readOnly, 
            string isSealed, 
            string overwrite, 
            string overwriteFeatureId,
            string featureId, 
            string defaultResourceFile, 
            string folder,
            string documentTemplate,
            string fieldRefs,
            string xmlDocuments,
            string eventReceivers)
        {
            ID = id;
            Name = name;
            Group = group;
            Description = description;
            ReadOnly = readOnly;
            Sealed = isSealed;
            FeatureId = featureId;
            DefaultResourceFile = defaultResourceFile;
            Folder = folder;
            DocumentTemplate = documentTemplate;
            FieldRefs = fieldRefs;
            XmlDocuments = xmlDocuments;
            EventReceivers = eventReceivers;
            Overwrite = overwrite;
            OverwriteFeatureId = overwriteFeatureId;
        }

        /// <summary>
        /// Leaves every field null; ToString then throws at the ID attribute until ID is set.
        /// </summary>
        public ContentTypeInformation()
        {
        }

        /// <summary>
        /// Merges the FieldRefs of the current content type with the
        /// incoming Field Refs.
        /// </summary>
        /// <param name="fieldRefsXml">FieldRefs XML.</param>
        public void MergeFieldRefs(String fieldRefsXml)
        {
            // An absent incoming fragment leaves FieldRefs unchanged.
            if (String.IsNullOrEmpty(fieldRefsXml))
            {
                return;
            }

            // With nothing to merge into, the incoming text is adopted verbatim without being
            // parsed.
            if (String.IsNullOrEmpty(FieldRefs))
            {
               FieldRefs = fieldRefsXml;
                return;
            }

            // Existing FieldRef children are matched only in this namespace, while incoming
            // children are dispatched by local name alone, ignoring case.
            XNamespace cs = @"http://schemas.microsoft.com/sharepoint/";

            XElement elementToMerge = XElement.Parse(fieldRefsXml);
            XElement existingElement = XElement.Parse(FieldRefs);
            // Children are applied in document order, so a later entry for the same ID overrides
            // an earlier one. Example: existing A, B plus incoming FieldRef A, RemoveFieldRef B,
            // FieldRef C gives B, A, then A, then A, C.
            foreach (XElement element in elementToMerge.Elements())
            {
                if (element.Name.LocalName.Equals(
                        "RemoveFieldRef",
                        StringComparison.CurrentCultureIgnoreCase))
                {
                    // Every element compared here must carry an ID attribute, or reading Value
                    // throws NullReferenceException.
                    var existing = 
                        from fieldRefElement in
                            existingElement.Elements(cs + "FieldRef")
                        where 
                            fieldRefElement.Attribute("ID").Value ==
                            element.Attribute("ID").Value
                        select fieldRefElement;
                    if (existing.Count() > 0)
                    {
                        // Only the first match is removed; a RemoveFieldRef with no match is
                        // ignored.
                        existing.First().Remove();
                    }
                }
                else if (element.Name.LocalName.Equals(
                    "FieldRef",
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    var existing =
                        from fieldRefElement in
                            existingElement.Elements(cs + "FieldRef")
                        where
                            fieldRefElement.Attribute("ID").Value ==
                            element.Attribute("ID").Value
                        select fieldRefElement;
                    if (existing.Count() == 0)
                    {
                        // Add clones an element that already has a parent, so the incoming tree
                        // keeps its children and the loop over it continues.
                        existingElement.Add(element);
                    }
                    else
                    {
                        // Replacing means remove then append, so an updated FieldRef moves to the
                        // end of the list.
                        existing.First().Remove();
                        existingElement.Add(element);
                    }
                }
            }

            // The merged element is written back as text with XElement.ToString, which indents it.
            FieldRefs = existingElement.ToString();
        }

        /// <summary>
        /// Merges the XmlDocument of the current content type with the
        /// incoming XmlDocument.
        /// </summary>
        /// <param name="xmlDocumentsXml">XmlDocuments XML.</param>
        public void MergeXmlDocuments(String xmlDocumentsXml)
        {
            // The empty-input rules match MergeFieldRefs, except that literal xmlns=""
            // declarations are stripped from the adopted text.
            if (String.IsNullOrEmpty(xmlDocumentsXml))
            {
                return;
            }

            if (String.IsNullOrEmpty(XmlDocuments))
            {
                XmlDocuments = xmlDocumentsXml.Replace("xmlns=\"\"", String.Empty);
                return;
            }

            // The held text is stripped of xmlns="" before parsing; the incoming text is parsed as
            // given.
            XmlDocuments = XmlDocuments.Replace("xmlns=\"\"", String.Empty);
            XNamespace cs = @"http://schemas.microsoft.com/sharepoint/";

            XElement xmlDocumentToMerge = XElement.Parse(xmlDocumentsXml);
            XElement existingElement = XElement.Parse(XmlDocuments);
            foreach (XElement element in xmlDocumentToMerge.Elements())
            {
                if (element.Name.LocalName.Equals(
                    "XmlDocument",
                    StringComparison.CurrentCultureIgnoreCase))
                {
                    // XmlDocument entries are keyed by their NamespaceURI attribute, which every
                    // compared element needs; other incoming children are skipped.
                    var existing =
                        from fieldRefElement in
                            existingElement.Elements(cs + "XmlDocument")
                        where
                            fieldRefElement.Attribute("NamespaceURI").Value ==
                            element.Attribute("NamespaceURI").Value
                        select fieldRefElement;
                    if (existing.Count() == 0)
                    {
                        existingElement.Add(element);
                    }
                    else
                    {
                        // A match is replaced by the incoming copy, which lands at the end of the
                        // list.
                        existing.First().Remove();
                        existingElement.Add(element);
                    }
                }
            }

            XmlDocuments = existingElement.ToString();
        }

        /// <summary>
        /// Merges the Event Recievers on the current content type with the
        /// events on the incoming content type.
        /// </summary>
        /// <param name="eventRecieversXml">EventReceivers XML.</param>
        public void MergeEventRecievers(String eventRecieversXml)
        {
            // EventReceivers are not merged element by element: an incoming fragment is taken only
            // when none is held, and a held one is kept unchanged otherwise.
            if (String.IsNullOrEmpty(eventRecieversXml))
            {
                return;
            }

            if (String.IsNullOrEmpty(EventReceivers))
            {
                EventReceivers = eventRecieversXml;
            }
        }

        /// <summary>
        /// Override the ToString to generate the XML format.
        /// </summary>
        /// <returns>Converts the class to XML</returns>
        public override string ToString()
        {
            // See http://msdn.microsoft.com/en-us/library/aa543443.aspx
            XElement element = new XElement("ContentType");
            // ID is written unconditionally, and XAttribute rejects a null value, so ID must be
            // set.
            element.Add(new XAttribute("ID", ID));
            // Name, Group, Description, FeatureId and Version are skipped only when null, so an
            // empty string is written as an empty attribute.
            if (Name != null)
            {
                element.Add(new XAttribute("Name", Name));
            }
            if (Group != null)
            {
                element.Add(new XAttribute("Group", Group));
            }
            if (Description != null)
            {
                element.Add(new XAttribute("Description", Description));
            }
            if (FeatureId != null)
            {
                element.Add(new XAttribute("FeatureId", FeatureId));
            }
            if (Version != null)
            {
                element.Add(new XAttribute("Version", Version));
            }
            // These flag-like attributes are skipped when null or empty.
            if (!String.IsNullOrEmpty(Sealed))
            {
                element.Add(new XAttribute("Sealed", Sealed));
            }
            if (!String.IsNullOrEmpty(ReadOnly))
            {
                element.Add(new XAttribute("ReadOnly", ReadOnly));
            }
            if (NewDocumentControl != null)
            {
                element.Add(new XAttribute("NewDocumentControl", NewDocumentControl));
            }
            if (!String.IsNullOrEmpty(RequireClientRenderingOnNew))
            {
                element.Add(new XAttribute("RequireClientRenderingOnNew", RequireClientRenderingOnNew));
            }
            if (!String.IsNullOrEmpty(NextChildByte))
            {
                element.Add(new XAttribute("NextChildByte", NextChildByte));
            }
            // Each fragment is parsed and appended as a child in the order DocumentTemplate,
            // Folder, FieldRefs, XmlDocuments, EventReceivers; malformed text throws here.
            if (DocumentTemplate != null)
            {
                element.Add(XElement.Parse(DocumentTemplate));
            }
            if (Folder != null)
            {
                element.Add(XElement.Parse(Folder));
            }
            if (FieldRefs != null)
            {
                element.Add(XElement.Parse(FieldRefs));
            }
            if (XmlDocuments != null)
            {
                XElement xmlDocumentsElement = XElement.Parse(XmlDocuments);
                // An XmlDocument whose inner content starts with "<" has that markup replaced by
                // the base64 of its UTF-8 bytes. Content that starts otherwise, such as text
                // already encoded, is left as is. Example: <XmlDocument><a /></XmlDocument> has
                // body "<a />" and so is encoded.
                foreach (XElement childElement in xmlDocumentsElement.Elements())
                {
                    if (childElement.Name.LocalName == "XmlDocument")
                    {
                        StringBuilder builder = new StringBuilder();
                        foreach (XNode childNode in childElement.Nodes())
                        {
                            builder.Append(childNode.ToString());
                        }
                        string xmlDocumentBody = builder.ToString();
                        if (xmlDocumentBody.StartsWith("<"))
                        {
                            string encodedXmlDocumentBody = Convert.ToBase64String(
                                Encoding.UTF8.GetBytes(xmlDocumentBody));
                            childElement.ReplaceNodes(encodedXmlDocumentBody);
                        }
                    }
                }
                // Only this parsed copy is encoded; the XmlDocuments field itself keeps the raw
                // markup.
                element.Add(xmlDocumentsElement);
            }
            if (EventReceivers != null)
            {
                element.Add(XElement.Parse(EventReceivers));
            }

            return element.ToString();
        }

        /// <summary>
        /// Creates a new ContentTypeInformation object from the
        /// specified elemenet.
        /// </summary>
        /// <param name="xmlBlob">String with the root element 
        /// defining the content type attributes.</param>
        /// <returns>a ContentTypeInformation with the attribute
        /// values for the given XE element.</returns>
        public static ContentTypeInformation FromXml(String xmlBlob)
        {
            // A null or empty blob throws ArgumentException; malformed XML throws from
            // XElement.Parse.
            if (String.IsNullOrEmpty(xmlBlob))
            {
                throw new ArgumentException("xmlBlob cannot be null or empty.");
            }

            XElement element = XElement.Parse(xmlBlob);
            // Attributes and children are looked up with no namespace, so names that carry a
            // namespace come back null.
            String id = GetAttribute(element, "ID");
            String name = GetAttribute(element, "Name");
            String group = GetAttribute(element, "Group");
            String description = GetAttribute(element, "Description");
            String readOnly = GetAttribute(element, "ReadOnly");
            String isSealed = GetAttribute(element, "Sealed");
            String featureId = GetAttribute(element, "FeatureId");
            String overwrite = GetAttribute(element, "Overwrite");
            String folder = GetElement(element, "Folder");
            String documentTemplate = GetElement(element, "DocumentTemplate");
            String fieldRefs = GetElement(element, "FieldRefs");
            String xmlDocuments = GetElement(element, "XmlDocuments");
            String eventReceivers = GetElement(element, "EventReceivers");
            // The FeatureId value fills both OverwriteFeatureId and FeatureId, DefaultResourceFile
            // is null, and Overwrite comes from its own attribute.
            return new ContentTypeInformation(
                id,
                name,
                group,
                description,
                readOnly,
                isSealed,
                overwrite,
                featureId,
                featureId,
                null,
                folder,
                documentTemplate,
                fieldRefs,
                xmlDocuments,
                eventReceivers);
        }

        /// <summary>
        /// Returns the attribute's value, or null when the attribute is absent.
        /// </summary>
        private static String GetAttribute(XElement element, String name)
        {
            XAttribute attribute = element.Attribute(XName.Get(name));
            if (attribute != null)
            {
                return attribute.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the first matching child's full outer XML, tags included, or null when there is
        /// none.
        /// </summary>
        private static String GetElement(XElement element, String name)
        {
            XElement childElement = element.Element(XName.Get(name));
            if (childElement != null)
            {
                return childElement.ToString();
            }
            return null;
        }
    }
}
