/*
 * Supplies the BrandConfigLoaderData that a brand configuration loader decrypts and loads.
 */
namespace Valnenix.Config.ConfigLoader.Types {
    public interface IBrandConfigLoaderDataProvider {
        BrandConfigLoaderData GetBrandConfigLoaderData();
    }
}
