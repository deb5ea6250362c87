/*
 * Writes the rows of one database table to a caller-supplied stream as CSV, and reports progress
 * through begin, update and completed events. ProcessData raises the begin event, gets the table's
 * columns, reports any unsupported ones, then hands ExportRows to the table provider, which calls
 * it with a data reader. ExportRows picks one value function per column, writes an optional
 * header, then one record per row, and raises an update event after each row. Every outcome of
 * ProcessData ends in a completed event: a normal finish, a cancel, or a failure carrying the
 * exception. AsyncOperationInfo must be set before any row is written, because the per-row cancel
 * check throws when it is null.
 */
using System;
using Valnenix.Data;
using Valnenix.Data.Sql;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SQL.Enumerations;
using System.IO;
using CsvHelper;
using CsvHelper.Configuration;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Valnenix.Controls;
using Valnenix.Diagnostics.AOP.Aspects;

namespace Valnenix.PowerControls.Types.SQL.Export.CSV
{
    public class DatabaseTableExportProcess : IProcess, ISupportAsyncOperationInfo
    {
        private readonly TableName sourceTableName;
        private readonly Stream outputStream;
        private readonly SQLCopyDataOptions sqlCopyDataOptions;
        private readonly IDbTableColumnProvider columnsProvider;
        private readonly IDbPerformActionOnTableProvider sourceDbPerformActionOnTableProvider;
        private readonly CsvOptions csvOptions;

        public AsyncOperationInfo AsyncOperationInfo { get; set; }
        public event EventHandler<ProcessBeginArgs> BeginEvent;
        public event EventHandler<ProcessCompletedArgs> CompletedEvent;
        public event EventHandler<ProcessUpdateArgs> UpdateEvent;

        /// <summary>
        /// Reads the column at its ordinal and converts it to text; a database null comes back as
        /// DBNull, whose ToString gives an empty string.
        /// </summary>
        private readonly Func<IDataReader, ColumnInformation, string> GetValueFunc = (IDataReader reader, ColumnInformation ci) => reader.GetValue(ci.OrdinalPosition).ToString();
        /// <summary>
        /// Computed and unsupported columns get fixed placeholder text, so every record still has
        /// one field per column.
        /// </summary>
        private readonly Func<IDataReader, ColumnInformation, string> GetComputedFunc = (IDataReader reader, ColumnInformation ci) => "<COMPUTED>";
        private readonly Func<IDataReader, ColumnInformation, string> GetUnsupportedFunc = (IDataReader reader, ColumnInformation ci) => "<UNSUPPORTED>";

        public DatabaseTableExportProcess(TableName sourceTableName, Stream outputStream, 
            SQLCopyDataOptions sqlCopyDataOptions, 
            IDbTableColumnProvider columnsProvider, 
            IDbPerformActionOnTableProvider sourceDbPerformActionOnTableProvider,
            CsvOptions csvOptions)
        {
            this.sourceTableName = sourceTableName;
            this.outputStream = outputStream;
            this.sqlCopyDataOptions = sqlCopyDataOptions;
            this.columnsProvider = columnsProvider;
            this.sourceDbPerformActionOnTableProvider = sourceDbPerformActionOnTableProvider;
            this.csvOptions = csvOptions;
        }
             
        [MethodExecutionInfo]
        public void ProcessData()
        {
            // Prefix for the log messages written by the catch blocks below.
            var current = "ProcessData";

            try
            {
                SendBeginProcessEvent();

                var columns = columnsProvider.GetColumns(sourceTableName);

                ReportUnsupportedColumnTypes(columns);

                CopyData(columns);

                SendProcessCompletedEvent();
            }
            catch (OperationAbortedException)
            {
                // A cancel still raises a completed event, with true in the same argument position
                // where SendProcessCompletedEvent passes its canceled flag.
                Logger.Write($"{current} - user canceled", System.Diagnostics.TraceLevel.Info);
                if (CompletedEvent != null)
                {
                    var pca = new ProcessCompletedArgs(null, true, null, AsyncOperationInfo);
                    CompletedEvent(this, pca);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and then passed on in the completed event, along
                // with the table name, instead of being rethrown.
                Logger.Write($"{current} - Error copying table '{sourceTableName.ToString()}' : {ex.ToString()}", System.Diagnostics.TraceLevel.Error);
                if (CompletedEvent != null)
                {
                    var pca = new ProcessCompletedArgs(ex, false, sourceTableName.ToString(), AsyncOperationInfo);
                    CompletedEvent(this, pca);
                }
            }
        }

        private void SendBeginProcessEvent()
        {
            if(BeginEvent != null)
            {
                int nrows = 0;
                int ntables = 0;

                // The options are validated only when a begin handler is attached; without one,
                // null options are not detected here.
                if (sqlCopyDataOptions == null || sqlCopyDataOptions.Counts == null)
                {
                    throw new ArgumentException("SQLCopyDataOptions and SQLCopyDataOptions.Counts cannot be null");
                }

                // Table and row totals come from the caller's options, not from counting the
                // table.
                nrows = sqlCopyDataOptions.Counts.NumberOfSqlRows;
                ntables = sqlCopyDataOptions.Counts.NumberOfSqlTables;

                var ba = new ProcessBeginArgs(0, 0,
                                              ntables,
                                              nrows,
                                              AsyncOperationInfo);

                BeginEvent(this, ba);
            }
        }

        private void SendProcessCompletedEvent()
        {
            if(CompletedEvent != null)
            {
                bool canceled = false;

                // Without AsyncOperationInfo the run is reported as not canceled.
                if(AsyncOperationInfo != null)
                {
                    canceled = AsyncOperationInfo.Canceled;
                }

                var pca = new ProcessCompletedArgs(null, canceled, null, AsyncOperationInfo);
            
                CompletedEvent(this, pca);
            }
        }

        private void SendProcessUpdateEvent(PowerControlsObjectType objectType, SqlProcessStatus processStatus, string statusString, CopyRowCounts rowCounts = null)
        {
            if(UpdateEvent != null)
            {
                var e = new SqlProcessUpdateArgs(objectType, AsyncOperationInfo, processStatus, statusString, rowCounts);

                UpdateEvent(this, e);
            }
        }

        private void ReportUnsupportedColumnTypes(IEnumerable<ColumnInformation> cols)
        {
            // Deferred query: Any and the name join below each enumerate cols again.
            var unSupportedCols =
                from ci in cols
                where ! ci.IsSupported()
                select ci;

            if (unSupportedCols.Any())
            {
                // For example, unsupported columns A and B produce the status text "A, B".
                var sb = string.Join(", ", unSupportedCols.Select(ci => ci.Name));
                SendProcessUpdateEvent(Valnenix.PowerControls.Types.Enumerations.PowerControlsObjectType.Column, SqlProcessStatus.UnsupportedColumns, sb);
            }
        }           

        [HandleException]
        [MethodExecutionInfo]
        private void CopyData(IEnumerable<ColumnInformation> cols)
        {
            // The provider supplies the reader and invokes ExportRows with it, so all CSV writing
            // happens inside this callback.
            sourceDbPerformActionOnTableProvider.PerformActionOnTable(sourceTableName, (dataReader) => ExportRows(dataReader, cols) );
        }

        private void ExportRows(IDataReader dataReader, IEnumerable<ColumnInformation> cols)
        {
            int rowsCopied = 0;
            int rowsFailed = 0;

            if (cols == null)
            {
                throw new ArgumentNullException(nameof(cols));
            }

            var funcs = new List<Func<IDataReader, ColumnInformation, string>>();

            // Both writers are created with leaveOpen true, so the caller still owns outputStream
            // after the export. Disposing the writers at the end of the block flushes what they
            // buffered.
            using (var sw = new StreamWriter(this.outputStream, this.csvOptions.Encoding, 1024, true))
            using (var csvw = new CsvWriter(sw, this.ToCsvConfiguration(this.csvOptions), true))
            {
                // funcs is filled in the same order as cols. The row loop indexes it by
                // OrdinalPosition, which relies on the ordinals running 0, 1, 2 in that order. A
                // column that is both computed and unsupported gets the computed placeholder,
                // because that check comes first.
                foreach (var ci in cols)
                {
                    if (ci.IsComputed)
                    {
                        funcs.Add(GetComputedFunc);
                    }
                    else if(! ci.IsSupported())
                    {
                        funcs.Add(GetUnsupportedFunc);
                    }
                    else
                    {
                        funcs.Add(GetValueFunc);
                    }

                    // Header names are written as plain fields of the first record; that record is
                    // ended by the first NextRecord in the row loop.
                    if (this.csvOptions.IncludeHeader)
                    {
                        csvw.WriteField(ci.Name);
                    }
                }

                // NextRecord ends the record in progress. With a header, it runs before row 1 to
                // end the header. Without one, row 1 starts the output and each later row first
                // ends the one before.
                var firstCol = true;

                // With an empty table, only the header fields, if any, are written.
                if (dataReader.Read())
                {
                    do
                    {
                        try
                        {
                            if (!firstCol || this.csvOptions.IncludeHeader)
                            {
                                csvw.NextRecord();
                            }

                            firstCol = false;

                            foreach (var ci in cols)
                            {
                                csvw.WriteField(funcs[ci.OrdinalPosition](dataReader, ci));
                            }

                            // The pre-increment makes the count include this row; for example, the
                            // third row reports 3.
                            SendProcessUpdateEvent(PowerControlsObjectType.TableRow, SqlProcessStatus.CopyCompletedSuccessfully, string.Empty, new CopyRowCounts(++rowsCopied));

                            // Cancellation is checked after each complete row. Returning here
                            // still disposes the writers, so rows already written are flushed.
                            // ProcessData then reports completion with Canceled read as true.
                            if (IsOperationCancelled())
                            {
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            // The failed row is counted and the exception rethrown, so the export
                            // stops at the first failing row.
                            SendProcessUpdateEvent(PowerControlsObjectType.TableRow, SqlProcessStatus.CopyCompletedWithErrors, string.Empty, new CopyRowCounts(rowsCopied, ++rowsFailed));
                            throw;
                        }
                    } while (dataReader.Read());
                }
            }
        }

        /// <summary>
        /// Quote and Escape share the encapsulator, so a quote character inside a field is escaped
        /// by doubling it. The invariant culture keeps number and date formatting the same on every
        /// machine.
        /// </summary>
        private CsvConfiguration ToCsvConfiguration(CsvOptions csvOptions)
        {
            return new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                Encoding = csvOptions.Encoding,
                Delimiter = csvOptions.FieldDelimiter,
                NewLine = csvOptions.NewLineDelimiter,
                Quote = csvOptions.Encapsulator,
                Escape = csvOptions.Encapsulator,
            };
        }

        private bool IsOperationCancelled()
        {
            // A null here throws inside the row try block, so ExportRows reports it as a failed
            // row before rethrowing.
            if (AsyncOperationInfo == null)
            {
                throw new InvalidOperationException($"{nameof(AsyncOperationInfo)} cannot be null");
            }

            AsyncOperationInfo.CheckHold();

            return AsyncOperationInfo.Canceled;
        }
    }
}
