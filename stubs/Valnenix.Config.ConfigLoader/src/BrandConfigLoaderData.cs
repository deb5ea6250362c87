// Stands in for the data class of the missing core brand-configuration loader assembly: what a brand
// hands the loader (data file, schema resource, keys). Written from its callers in the brand configurations.
namespace Valnenix.Config.ConfigLoader
{
    public class BrandConfigLoaderData
    {
        public bool IsXmlSchemaEncrypted { get; set; }
        public string SchemaResourceName { get; set; }
        public string OutputFileName { get; set; }
        public string ConfigurationKey { get; set; }
        public string PrevConfigurationKey { get; set; }
    }
}
