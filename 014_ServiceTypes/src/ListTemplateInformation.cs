/*
 * Holds a list template's default resource file, schema path and feature root directory as
 * settable strings. Unlike most types here, it carries no data-contract attributes.
 */
namespace Service.Types
{
    public class ListTemplateInformation
    {
        public ListTemplateInformation(
            string defaultResourceFile,
            string schemaPath,
            string rootDirectory)
        {
            DefaultResourceFile = defaultResourceFile;
            SchemaPath = schemaPath;
            FeatureRootDirectory = rootDirectory;
        }

        public string DefaultResourceFile { get; set; }

        public string SchemaPath { get; set; }

        public string FeatureRootDirectory { get; set; }
    }
}
