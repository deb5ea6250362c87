using System;

namespace Valnenix.Data.Sql
{
    /// <summary>A table column: name, SQL Server type name, CLR type, whether computed, and its 0-based reader ordinal.</summary>
    public class ColumnInformation
    {
        public string Name { get; set; }
        public bool IsComputed { get; set; }
        public string SqlType { get; set; }
        public Type Type { get; set; }
        public int OrdinalPosition { get; set; }
    }
}
