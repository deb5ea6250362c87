namespace Valnenix.Data
{
    /// <summary>Cell value and column type of a column whose SQL type cannot be read.</summary>
    public struct UnsupportedSqlType
    {
    }

    /// <summary>Cell value and column type of a binary column that cannot be read (e.g. FILESTREAM).</summary>
    public struct UnsupportedBinarySqlType
    {
    }

    /// <summary>Cell value of a computed column, whose value is not stored.</summary>
    public struct ComputedSqlType
    {
    }
}
