/*
 * Copies one database table into a target database as a single process that reports its progress.
 * ProcessData drives the run: it hands the shared AsyncOperationInfo to the table copier, raises
 * the begin event and makes sure the target schema exists. Only when the target table is absent
 * does it report related tables and unsupported binary columns, create the table from the source's
 * definition script and stream rows from a source reader into the copier. Progress goes out
 * through UpdateEvent, and the copier's row events are relayed only for the duration of CopyData.
 * The run ends by raising CompletedEvent, when subscribed, with success, cancellation or the
 * caught exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SQL.Enumerations;

namespace Valnenix.PowerControls.Types.SQL
{
    public class DatabaseTableCopyToDatabaseTableCollectionManager : IProcess, ISupportAsyncOperationInfo  
    {
        private IDbFileTableDefinitionProvider _msDbFileTableDefinitionProvider;
        private IDbPerformActionOnTableProvider _sourceDbPerformActionOnTableProvider;
        private IDbTableColumnProvider _sourceDbTableColumnProvider;
        private TableName _sourceTableName;
        /// <summary>
        /// May be null: GetTargetTableName then falls back to the source name, but
        /// SendBeginProcessEvent rejects a null value whenever BeginEvent has subscribers.
        /// </summary>
        private SQLCopyDataOptions _sqlCopyDataOptions;        
        private IDbTableCreator _targetDbTableProvider;
        private IDbSchemaCreator _targetDbSchemaCreator;
        private IDbTableCopier _targetDbTableCopier;
        private IColumnsGatherer _columnsGatherer;
        private IDbTableDependencyProvider _sourceTableDependencyProvider;

        /// <summary>
        /// Handed to the table copier by SetupPasteDataProviderAsyncOperationInfo, and its Canceled
        /// flag is read back when the completed event is sent.
        /// </summary>
        public AsyncOperationInfo AsyncOperationInfo
        {
            get; 
            set;
        }

        public event EventHandler<ProcessBeginArgs> BeginEvent;

        public event EventHandler<ProcessCompletedArgs> CompletedEvent;

        public event EventHandler<ProcessUpdateArgs> UpdateEvent;
        

        public DatabaseTableCopyToDatabaseTableCollectionManager(TableName sourceTableName,                                                                 
            IDbFileTableDefinitionProvider msDbFileTableDefinitionProvider,            
            IDbPerformActionOnTableProvider sourcedbPerformActionOnTableProvider,
            IDbTableColumnProvider sourceDbTableColumnProvider,
            IDbTableCreator targetDbTableCreator,
            IDbSchemaCreator targetDbSchemaCreator,
            IDbTableCopier targetDbTableCopier,
            SQLCopyDataOptions sqlCopyDataOptions,
            IColumnsGatherer columnsGatherer,
            IDbTableDependencyProvider sourceTableDependencyProvider)
        {
            _msDbFileTableDefinitionProvider = msDbFileTableDefinitionProvider;
            _sourceDbPerformActionOnTableProvider = sourcedbPerformActionOnTableProvider;
            _sourceDbTableColumnProvider = sourceDbTableColumnProvider;
            _targetDbTableProvider = targetDbTableCreator;
            _targetDbSchemaCreator = targetDbSchemaCreator;
            _targetDbTableCopier = targetDbTableCopier;
            _sourceTableName = sourceTableName;
            _sqlCopyDataOptions = sqlCopyDataOptions;
            _columnsGatherer = columnsGatherer;
            _sourceTableDependencyProvider = sourceTableDependencyProvider;
        }

        public void ProcessData()
        {
            var eventString = "ProcessData";

            try
            {   
                // Must run before any copying so the copier works with the same AsyncOperationInfo
                // as this manager; if the copier does not implement ISupportAsyncOperationInfo the
                // cast throws and the run ends in the general catch below.
                SetupPasteDataProviderAsyncOperationInfo();
                SendBeginProcessEvent();
                
                var targetTableName = GetTargetTableName();
                CreateSchemaIfNotExist(targetTableName.Schema);

                // An existing target table is left untouched: no rows are copied, and only the
                // TableExists update sent by DoesTableExists precedes completion.
                if (DoesTableExists(targetTableName) == false)
                {
                    ReportReferentialIntegrityConstraints();

                    ReportUnsupportedBinaryColumnTypes(_columnsGatherer);
                    // Only non-computed column names are passed on to CopyData, so computed
                    // columns are not part of the copy list.
                    var columnsToMap = FilterOutComputedColumns(_columnsGatherer);

                    // The table must exist before CopyData runs, because CopyToTarget writes into
                    // targetTableName.
                    CreateTable(targetTableName);

                    CopyData(targetTableName, columnsToMap);
                }

                SendProcessCompletedEvent();
            }
            catch (OperationAbortedException)
            {
                // A cancellation is logged at Info level and reported as cancelled, with no
                // exception and no table name, unlike the error path below.
                Logger.Write(string.Format("{0} - user canceled", eventString), TraceLevel.Info);
                                
                if (CompletedEvent != null)
                {
                    var args = new ProcessCompletedArgs(null, true,null, AsyncOperationInfo);
                    CompletedEvent(this, args);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including the converted exceptions rethrown by
                // CreateSchemaIfNotExist, CreateTable and CopyData, is logged and handed to the
                // completed event together with the source table name, so callers learn of it
                // through the event rather than through a thrown exception.
                Logger.Write(string.Format("{0} - Error copying table '{1}' : {2}", eventString, _sourceTableName.ToString(), ex.ToString()), TraceLevel.Error);
                                
                if (CompletedEvent != null)
                {
                    var args = new ProcessCompletedArgs(ex,false, _sourceTableName.ToString(), AsyncOperationInfo);
                    CompletedEvent(this, args);
                }
            }                        
        }

        /// <summary>
        /// Sends one RelatedTables update that lists the source table's dependencies, with
        /// duplicates removed by TableDependencyComparer and the rest joined by ", "; sends nothing
        /// when there are none.
        /// </summary>
        private void ReportReferentialIntegrityConstraints()
        {
            //put these dependencies as a warning for user
            var tableDependencies = _sourceTableDependencyProvider.GetTableDependencies(_sourceTableName)
                .Distinct(new TableDependencyComparer());

            if (tableDependencies.Any())
            {
                var dependencyString = string.Join(", ", tableDependencies);
                SendProcessUpdateEvent(PowerControlsObjectType.Table, SqlProcessStatus.RelatedTables, dependencyString);
            }
        }

        /// <summary>
        /// Returns the source column names whose IsComputed flag is false; ProcessData passes them
        /// to CopyData as columnsToMap.
        /// </summary>
        private IEnumerable<string> FilterOutComputedColumns(IColumnsGatherer columnsGatherer)
        {
            return columnsGatherer.GatherColumnNames(_sourceTableName, x => !x.IsComputed);                                            
        }

        /// <summary>
        /// The source provider opens the source table and hands its reader to CopyToTarget, which
        /// writes into targetTableName, while the copier's row events are relayed as Row updates; a
        /// null columnsToMap is passed through unchanged.
        /// </summary>
        public void CopyData(TableName targetTableName,
            IEnumerable<string> columnsToMap = null)
        {
            try
            {
                var sqlPasteDataProvider = _targetDbTableCopier;
                                
                // Handlers are attached before the copy starts so no row report is missed, and the
                // finally block detaches them so a later call does not report the same rows twice.
                sqlPasteDataProvider.DbRowsCopied += sqlPasteDataProvider_SqlRowsCopied;
                sqlPasteDataProvider.DbXRowsCopiedFailed += sqlPasteDataProviderOnSqlRowsCopiedFailed;

                //PerformActionOnTable opens connection from which reader is retreived!
                
                _sourceDbPerformActionOnTableProvider.PerformActionOnTable(_sourceTableName,
                    dataReader => _targetDbTableCopier.CopyToTarget(targetTableName, 1000, dataReader, columnsToMap));

            }            
            catch (Exception ex)
            {
                // Exceptions leave this method only after
                // PowerControlsSqlExceptionProcessor.Process has converted them.
                var wrappedException = PowerControlsSqlExceptionProcessor.Process(ex);
                throw wrappedException;
            }
            finally
            {
                _targetDbTableCopier.DbRowsCopied -= sqlPasteDataProvider_SqlRowsCopied;
                _targetDbTableCopier.DbXRowsCopiedFailed -= sqlPasteDataProviderOnSqlRowsCopiedFailed;
            }
        }

        /// <summary>
        /// Every occurrence of the source's bracketed full name in the source definition script is
        /// replaced by the target's; with no NewTableName both names are equal, so the script runs
        /// unchanged.
        /// </summary>
        public void CreateTable(TableName targetTableName)
        {
            try
            {
                string tableDefinition =
                    _msDbFileTableDefinitionProvider.GetTableDefinition(_sourceTableName);                

                tableDefinition = tableDefinition.Replace(
                               _sourceTableName.EscapedFullNameWithBrackets,
                               targetTableName.EscapedFullNameWithBrackets);
                _targetDbTableProvider.CreateTable(tableDefinition);                                

                // The update carries the source table name even when the target table has a
                // different name.
                SendProcessUpdateEvent(PowerControlsObjectType.Table, SqlProcessStatus.CopyCompletedSuccessfully, _sourceTableName.ToString());                                
            }            
            catch (Exception ex)
            {
                var wrappedException = PowerControlsSqlExceptionProcessor.Process(ex);
                throw wrappedException;
            }
        }

        /// <summary>
        /// Besides answering, sends a TableExists update naming the target when the table is
        /// already there.
        /// </summary>
        public bool DoesTableExists(TableName targetTableName)
        {            
            if (_targetDbTableProvider.TableExists(targetTableName))
            {                                                
                SendProcessUpdateEvent(PowerControlsObjectType.Table, SqlProcessStatus.TableExists, targetTableName.ToString());
                return true;
            }

            return false;
        }

        public void SetupPasteDataProviderAsyncOperationInfo()
        {
            ((ISupportAsyncOperationInfo)_targetDbTableCopier).AsyncOperationInfo = AsyncOperationInfo;            
        }
        
        /// <summary>
        /// Uses NewTableName only when both the options and that name are set; for example, null
        /// options or a null NewTableName yield the source table name, so the copy keeps its name
        /// in the target database.
        /// </summary>
        public TableName GetTargetTableName()
        {
            TableName targetTableName;
            if (_sqlCopyDataOptions != null && _sqlCopyDataOptions.NewTableName != null)
            {
                targetTableName = _sqlCopyDataOptions.NewTableName;
            }
            else
            {
                //copying to same table name
                targetTableName = _sourceTableName;
            }
            return targetTableName;
        }

        /// <summary>
        /// Creates the schema only when it is missing and sends SchemaCreated only in that case;
        /// errors are converted the same way as in CreateTable.
        /// </summary>
        public void CreateSchemaIfNotExist(string schema)
        {
            try
            {
                if (_targetDbSchemaCreator.SchemaExists(schema) == false)
                {
                    _targetDbSchemaCreator.CreateSchema(schema);
                    SendProcessUpdateEvent(PowerControlsObjectType.Table, SqlProcessStatus.SchemaCreated, schema);
                }
            }
            catch (Exception ex)
            {
                var wrappedException = PowerControlsSqlExceptionProcessor.Process(ex);
                throw wrappedException;
            }
        }

        /// <summary>
        /// Totals come from the options' Counts, and the first two counters start at zero; the null
        /// check runs only when BeginEvent has subscribers, so without subscribers null options or
        /// Counts are accepted.
        /// </summary>
        public void SendBeginProcessEvent()
        {
            if (BeginEvent != null)
            {                
                int rowTotal = 0;
                int tableTotal = 0;

                if (_sqlCopyDataOptions == null || _sqlCopyDataOptions.Counts == null)
                {
                    throw new ArgumentException("SQLCopyDataOptions and SQLCopyDataOptions.Counts cannot be null");
                }

                rowTotal = _sqlCopyDataOptions.Counts.NumberOfSqlRows;
                tableTotal = _sqlCopyDataOptions.Counts.NumberOfSqlTables;                

                var args = new ProcessBeginArgs(0, 0, tableTotal, rowTotal, AsyncOperationInfo);
                BeginEvent(this, args);
            }
        }

        /// <summary>
        /// The cancelled flag is AsyncOperationInfo.Canceled, or false when no AsyncOperationInfo
        /// is set.
        /// </summary>
        public void SendProcessCompletedEvent()
        {
            if (CompletedEvent != null)
            {
                bool cancelled = false;

                if (AsyncOperationInfo != null)
                {
                    cancelled = this.AsyncOperationInfo.Canceled;
                }
                var args = new ProcessCompletedArgs(null, cancelled, null, AsyncOperationInfo);
                CompletedEvent(this, args);
            }
        }

        /// <summary>
        /// All progress reports pass through here; rowCounts is filled only by the row events
        /// relayed from the copier.
        /// </summary>
        public void SendProcessUpdateEvent(PowerControlsObjectType objectType,
            SqlProcessStatus processStatus,
            string statusString,
            Data.CopyRowCounts rowCounts = null)
        {
            if (UpdateEvent != null)
            {
                SqlProcessUpdateArgs args = new SqlProcessUpdateArgs(objectType, AsyncOperationInfo, processStatus, statusString, rowCounts);
                UpdateEvent(this, args);
            }
        }
        
        /// <summary>
        /// Forwards the copier's RowsCount for copied rows as a Row update with an empty status
        /// string.
        /// </summary>
        void sqlPasteDataProvider_SqlRowsCopied(object sender, DbRowCopyEventArgs rowCountArgs)
        {
            SendProcessUpdateEvent(PowerControlsObjectType.Row, SqlProcessStatus.CopyCompletedSuccessfully, string.Empty, rowCountArgs.RowsCount);
        }

        /// <summary>
        /// Same as the handler above, but marks the rows as CopyCompletedWithErrors for copies the
        /// copier reports as failed.
        /// </summary>
        void sqlPasteDataProviderOnSqlRowsCopiedFailed(object sender, DbRowCopyEventArgs rowCountArgs)
        {
            SendProcessUpdateEvent(PowerControlsObjectType.Row, SqlProcessStatus.CopyCompletedWithErrors, string.Empty, rowCountArgs.RowsCount);
        }

        /// <summary>
        /// Sends one UnsupportedColumns update listing the source columns whose Type equals
        /// UnsupportedBinarySqlType; because the comparison is Type.Equals, derived types do not
        /// match.
        /// </summary>
        public void ReportUnsupportedBinaryColumnTypes(IColumnsGatherer columnsGatherer)
        {
            var unsupportedBinaryColumns = columnsGatherer.GatherColumnNames(
                _sourceTableName,
                x => x.Type.Equals(typeof(UnsupportedBinarySqlType)));

            if (unsupportedBinaryColumns.Count() > 0)
            {
                string columnsString = string.Join(", ", unsupportedBinaryColumns);
                SendProcessUpdateEvent(PowerControlsObjectType.Table, SqlProcessStatus.UnsupportedColumns, columnsString);
            }
        }
    }
}
