/*
 * Declares a factory that builds a version-information provider and a databases provider, each
 * from a connection string.
 */
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
    public interface IProvidersFactory
    {
        IDbVersionInformationProvider CreateVersionInformationProvider(string connectionString);
        IDatabasesProvider CreateDatabasesProvider(string connectionString);
    }
}
