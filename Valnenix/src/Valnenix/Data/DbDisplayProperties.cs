using System.Data.Common;
using System.IO;
using Valnenix.Data.Sql;

namespace Valnenix.Data
{
    /// <summary>
    /// Names a database after its connection string: the catalog (or, for a database file, the
    /// file name without extension), and in full the data source followed by the catalog.
    /// </summary>
    public class DbDisplayProperties : IDbDisplayProperties
    {
        private readonly IDbConnectionProvider connectionProvider;

        public DbDisplayProperties(IDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        private string Get(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionProvider.GetConnection().ConnectionString };
            object value;
            return builder.TryGetValue(key, out value) ? (string)value : null;
        }

        public string DisplayName
        {
            get { return Get("Initial Catalog") ?? Path.GetFileNameWithoutExtension(Get("Data Source")); }
        }

        public string FullDisplayName
        {
            get
            {
                string catalog = Get("Initial Catalog");
                return catalog == null ? Get("Data Source") : Get("Data Source") + "\\" + catalog;
            }
        }
    }
}
