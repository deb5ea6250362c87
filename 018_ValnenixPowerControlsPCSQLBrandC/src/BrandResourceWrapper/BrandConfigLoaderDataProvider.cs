/*
 * Supplies the settings a brand configuration loader needs: the embedded resource name of an
 * encrypted XML schema, the key for it, and an output file path.
 */
using System.IO;
using System.Reflection;
using Valnenix.Config.ConfigLoader;
using Valnenix.Config.ConfigLoader.Types;

namespace Valnenix.PowerControls.PCSQLBrandConfig.BrandResourceWrapper
{
    internal class BrandConfigLoaderDataProvider : IBrandConfigLoaderDataProvider
    {
        public BrandConfigLoaderData GetBrandConfigLoaderData()
        {
            return new BrandConfigLoaderData()
                   {
                       IsXmlSchemaEncrypted = true,
                       SchemaResourceName = "Valnenix.PowerControls.PCSQLBrandConfig.ConfigSchema.EncryptedBrandConfiguration.xsd",
                       OutputFileName = Path.Combine(Path.GetDirectoryName((Assembly.GetCallingAssembly().Location)), "SQL.dat"),
                       ConfigurationKey = "<configuration-key>"
                   };
        }
    }
}
