/*
 * Contract for loading a brand configuration of type T from provider-supplied data.
 */
namespace Valnenix.Config.ConfigLoader.Types {
    public interface IBrandConfigLoader<T>
    {
        T LoadBrandConfiguration (IBrandConfigLoaderDataProvider loaderDataProvider);
       }
}
