namespace Valnenix.Data.MsSql
{
    /// <summary>The product name of a SQL Server version and whether it is supported.</summary>
    public class SqlServerInfo
    {
        public SqlServerInfo(string serverVersionName, bool isSupported)
        {
            ServerVersionName = serverVersionName;
            IsSupported = isSupported;
        }

        public string ServerVersionName { get; private set; }
        public bool IsSupported { get; private set; }
    }
}
