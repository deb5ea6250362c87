/*
 * Opens a fresh connection from the provider for each action, runs the action on it, and disposes
 * it afterwards.
 */
using System;
using System.Data;

namespace Valnenix.Data.Sql
{
    /// <summary>Opens a new connection for each action and closes it afterwards.</summary>
    public class OpenCloseConnectionManager : IDbConnectionManager
    {
        private readonly IDbConnectionProvider connectionProvider;

        public OpenCloseConnectionManager(IDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        public void Execute(Action<IDbConnection> action)
        {
            // Disposal closes the connection whether the action returns or throws, so the action
            // must not keep the connection for later use.
            using (IDbConnection connection = connectionProvider.GetConnection())
            {
                connection.Open();
                action(connection);
            }
        }
    }
}
