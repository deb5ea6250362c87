/*
 * Runs a SQL statement on a connection from the injected connection manager and returns its scalar
 * result converted to T.
 */
namespace Valnenix.Data.Sql
{
    public class DbExecutor : IDbExecutor
    {
        private readonly IDbConnectionManager connectionManager;

        public DbExecutor(IDbConnectionManager connectionManager)
        {
            this.connectionManager = connectionManager;
        }

        public T ExecuteScalar<T>(string sql)
        {
            // The result is assigned inside the callback, so it stays default(T) if the manager
            // never runs the action.
            T result = default(T);
            connectionManager.Execute(connection =>
            {
                // Resolves to the CreateCommand extension with no values, so the command gets no
                // parameters.
                using (var command = connection.CreateCommand(sql))
                {
                    result = command.ExecuteScalar().To<T>();
                }
            });
            return result;
        }
    }
}
