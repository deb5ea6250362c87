// Stands in for the missing core brand-configuration loader. The brand configuration is stored encrypted
// (data file, encrypted schema resource, placeholder keys); by the owner's rule on hidden data this build
// has no decoder and ships no plain data, so the loader loads nothing and the caller reports
// "Unable to read settings.". Internal, so that the brand assemblies see only the public facade of the same name.
namespace Valnenix.Config.ConfigLoader
{
    internal class BrandConfigLoader<T>
    {
        public T DecryptAndLoadConfig(BrandConfigLoaderData data)
        {
            return default(T);
        }
    }
}
