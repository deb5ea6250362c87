using Valnenix.PowerControls.Types;

namespace Valnenix.Data
{
    /// <summary>What is known about an opened database: how it is reached and its versions.</summary>
    public class DatabaseProperties
    {
        public DataStoreType DataStoreType { get; set; }
        public string ConnectionString { get; set; }
        public string Database { get; set; }
        public string DatabaseVersion { get; set; }
        public string DataSource { get; set; }
        public string ServerVersion { get; set; }
    }
}
