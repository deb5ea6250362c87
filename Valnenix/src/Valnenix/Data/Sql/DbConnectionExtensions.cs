using System.Data;

namespace Valnenix.Data.Sql
{
    public static class DbConnectionExtensions
    {
        /// <summary>A command on the connection whose values are given as parameters @p0, @p1, ...</summary>
        public static IDbCommand CreateCommand(this IDbConnection connection, string sql, params object[] values)
        {
            IDbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>"[name]" with closing brackets doubled, for names that cannot be parameters.</summary>
        public static string Bracket(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
