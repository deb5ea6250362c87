/*
 * Declares two registration methods that take an IPcContainer and a key; the SQL Server variant
 * also takes a connection string.
 */
namespace Valnenix.PowerControls.Types.SQL
{
    public interface IDependencyRegistrator
    {
        void RegisterMsDbFileDependecies(IocTools.DependencyInjection.IPcContainer unityContainer, string key);
        void RegisterSqlServerDependecies(IocTools.DependencyInjection.IPcContainer unityContainer, string connectionString, string key);
    }
}
