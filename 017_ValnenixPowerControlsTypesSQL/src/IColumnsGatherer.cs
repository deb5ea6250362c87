/*
 * Declares a contract that returns the names of a table's columns that pass a caller-supplied
 * ColumnInformation predicate.
 */
using System;
using System.Collections.Generic;
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
    public interface IColumnsGatherer
    {
        IEnumerable<string> GatherColumnNames(Valnenix.Data.TableName tableName, Func<ColumnInformation, bool> columnsPredicate);
    }
}
