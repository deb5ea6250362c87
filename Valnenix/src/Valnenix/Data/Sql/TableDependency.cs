using System.Collections.Generic;

namespace Valnenix.Data.Sql
{
    /// <summary>A table that another table refers to through a foreign key.</summary>
    public class TableDependency
    {
        public TableDependency(TableName referencedTable)
        {
            ReferencedTable = referencedTable;
        }

        public TableName ReferencedTable { get; private set; }

        public override string ToString()
        {
            return ReferencedTable.ToString();
        }
    }

    /// <summary>Two dependencies are equal when they refer to the same table.</summary>
    public class TableDependencyComparer : IEqualityComparer<TableDependency>
    {
        public bool Equals(TableDependency x, TableDependency y)
        {
            return x.ToString() == y.ToString();
        }

        public int GetHashCode(TableDependency obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
}
