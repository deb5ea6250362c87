/*
 * Lists process states with explicit values starting at None = 0; the CSV export reports
 * UnsupportedColumns, CopyCompletedSuccessfully and CopyCompletedWithErrors through its update
 * event.
 */
namespace Valnenix.PowerControls.Types.SQL.Enumerations
{
    public enum SqlProcessStatus
    {
        None = 0,
        GenericError = 1,
        CopyBegin = 2,
        CopyCompletedSuccessfully = 3,
        CopyCompletedWithErrors = 4,
        TableExists = 5,
        SchemaCreated = 6,
        UnsupportedColumns = 7,
        RelatedTables = 8,
    }
}
