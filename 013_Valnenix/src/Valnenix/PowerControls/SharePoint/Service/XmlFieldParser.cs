/*
 * Opens a template XML file and returns the markup of its Fields block found under MetaData, as
 * one string. When the parse fails with a duplicate-attribute error caused by a specific repeated
 * Name line on the LikesCount field, the file text is patched in memory and parsed once more. Any
 * other failure is rethrown after the end of the method is logged.
 */
using Valnenix.Diagnostics;
using System;
using System.IO;
using System.Xml;

namespace Valnenix.PowerControls.SharePoint.Service
{
    internal class XmlFieldParser
    {
        public XmlFieldParser()
        {

        }

        /// <summary>
        /// Returns the outer XML of the Fields element. A repaired second parse returns straight
        /// from the catch block, and the finally block still logs the end.
        /// </summary>
        internal static string ExtractFieldsFromFile(string path)
        {
            string method = "XmlFieldParser.ExtractFieldsFromFile";
            Logger.MethodStart(method, new object[] { path });

            try
            {
                Logger.Write(String.Format("{0} - Opening file {1}", method, path), System.Diagnostics.TraceLevel.Info);

                string result = null;

                using (XmlReader reader = XmlReader.Create(path))
                {
                    result = XmlReaderWrapper(reader);
                }

                return result;
            }

            #region Multiple-Include Fix
            catch (XmlException ex)
            {
                // The error is matched on message text, so any other XmlException, and any
                // exception that is not an XmlException, propagates unchanged.
                if (ex.Message.Contains("duplicate attribute"))
                {
                    // Check if the file causing the exception contains redundant attribute
                    const string DUPLICATE_ATTRIBUTE =
"<Field Name=\"LikesCount\"\r\n            ID=\"{6E4D832B-F610-41a8-B3E0-239608EFDA41}\" \r\n            Name=\"LikesCount\"\r\n";
                    // Rereads the whole file as raw text. The match needs the exact spacing and
                    // \r\n line endings given in the constant.
                    string fileText = File.ReadAllText(path);

                    if (fileText.Contains(DUPLICATE_ATTRIBUTE))
                    {
                        const string DUPLICATE_ATTRIBUTE_REMOVED =
"<Field Name=\"LikesCount\"\r\n            ID=\"{6E4D832B-F610-41a8-B3E0-239608EFDA41}\" \r\n";
                        // The replacement drops only the second Name line and keeps the ID line.
                        // Any error from this second parse is not caught here.
                        using (XmlReader reader = XmlReader.Create(new StringReader(fileText.Replace(DUPLICATE_ATTRIBUTE, DUPLICATE_ATTRIBUTE_REMOVED))))
                        {
                            return XmlReaderWrapper(reader);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                else
                {
                    throw;
                }
            }
            #endregion
            finally
            {
                Logger.MethodEnd(method);
            }
        }

        /// <summary>
        /// Descends from the root to MetaData and then to Fields. It returns that element's outer
        /// XML, so the Fields tag itself is included in the result.
        /// </summary>
        private static string XmlReaderWrapper(XmlReader reader)
        {
            // Move to the first element
            reader.MoveToContent();

            // Move to the Meta Data section
            reader.ReadToDescendant("MetaData");

            // Now find the Fields section
            reader.ReadToDescendant("Fields");

            // Return the block containing all the fields
            return reader.ReadOuterXml();
        }
    }
}
