/*
 * Supplies the loader settings for this brand's configuration: a fresh BrandConfigLoaderData
 * naming the encrypted schema resource, the output file and the keys. BrandSpecific passes this
 * provider to its loader the first time texts or features are needed.
 */
namespace Valnenix.Branding.PCSPBrandConfig.BrandResourceWrapper
{
    using System.IO;
    using System.Reflection;

    using Valnenix.Config.ConfigLoader;
    using Valnenix.Config.ConfigLoader.Types;

    /// <summary>
    /// <see cref="ConfigLoader"/> data provider for PCSPBrandConfig.
    /// </summary>
    internal class BrandConfigLoaderDataProvider : IBrandConfigLoaderDataProvider
    {
        #region Public Methods

        /// <summary>
        /// Gets <see cref="BrandConfigLoaderData"/> for PCSPBrandConfig.
        /// </summary>
        /// <returns>Returns <see cref="BrandConfigLoaderData"/> for PCSPBrandConfig.</returns>
        public BrandConfigLoaderData GetBrandConfigLoaderData()
        {
            // The output file is SP.dat beside the assembly that called this method, read on each
            // call; a caller loaded from folder bin gives bin\SP.dat. No previous key is set.
            BrandConfigLoaderData brandConfigLoaderData = new BrandConfigLoaderData()
                                                              {
                                                                  IsXmlSchemaEncrypted = true,
                                                                  SchemaResourceName = "Valnenix.Branding.PCSPBrandConfig.ConfigSchema.EncryptedBrandConfiguration.xsd",
                                                                  OutputFileName = Path.Combine(
                                                                      Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "SP.dat"),
                                                                  ConfigurationKey = "CONFIGURATION_KEY_PLACEHOLDER",
                                                                  PrevConfigurationKey = null,
                                                              };
            // Each call builds a new object, so one caller's changes never reach later results.
            return brandConfigLoaderData;
        }

        #endregion
    }
}
