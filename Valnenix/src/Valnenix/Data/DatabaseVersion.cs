namespace Valnenix.Data
{
    /// <summary>The SQL Server version that wrote a database.</summary>
    public enum DatabaseVersion
    {
        Unknown = 0,
        Sql2000,
        Sql2005,
        Sql2008,
        Sql2009,
        Sql2012,
        Sql2014,
        Sql2016,
        Sql2017,
        Sql2019,
        Sql2022
    }
}
