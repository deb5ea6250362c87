using System;
using System.Data;
using System.Data.SqlClient;

namespace Valnenix.Data
{
    /// <summary>
    /// Turns an exception from a database operation into the one shown to the user: a SQL Server
    /// error becomes a DataException carrying its number and message; a user cancel
    /// (OperationAbortedException) and every other exception pass through unchanged.
    /// </summary>
    public static class PowerControlsSqlExceptionProcessor
    {
        public static Exception Process(Exception ex)
        {
            var sqlException = ex as SqlException;
            if (sqlException != null)
            {
                return new DataException(string.Format("SQL Server error {0}: {1}", sqlException.Number, sqlException.Message), ex);
            }
            return ex;
        }
    }
}
