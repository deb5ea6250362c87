/*
 * Loads a brand configuration of type T by getting loader data from the provider, passing it to
 * the decrypting loader in the parent namespace, and throwing ApplicationException if the result
 * is null.
 */
using System;
using Valnenix.Config.ConfigLoader;

namespace Valnenix.Config.ConfigLoader.Types {
    public class BrandConfigLoader<T> :
        IBrandConfigLoader<T>
    {
        public T LoadBrandConfiguration(IBrandConfigLoaderDataProvider loaderDataProvider) {
            T toReturn = DecryptAndLoadBrandConfiguration (loaderDataProvider);
            ValidateBrandConfiguration (toReturn);
            return toReturn;
        }

        private T DecryptAndLoadBrandConfiguration(IBrandConfigLoaderDataProvider loaderDataProvider) {
            // Fully qualified because this class shares its name with the parent namespace's
            // loader.
            var loader = new Valnenix.Config.ConfigLoader.BrandConfigLoader<T>();
            BrandConfigLoaderData config = loaderDataProvider.GetBrandConfigLoaderData ();

            return loader.DecryptAndLoadConfig (config);
        }

        private void ValidateBrandConfiguration(T brandConfig) {
            if (brandConfig == null) {
                throw new ApplicationException ("Unable to read settings.");
            }
        }
    }
}
