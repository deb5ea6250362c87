/*
 * Declares three factories: one builds a contents list from a TableName, one builds a collection
 * object from a display path and key, and one builds a table object from a TableName, display path
 * and key.
 */
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SQL
{
    public interface IDatabaseTableContentsListFactory
    {
        IPowerControlsList CreateTableContentsList(TableName tableName);
    }


    public interface IDatabaseTableCollectionFactory
    {
        IPowerControlsObject CreateTableCollection(string displayPath, string key);
    }

    public interface IDatabaseTableFactory
    {
        IPowerControlsObject CreateTable(TableName tableName, string displayPath, string key);
    }
}
