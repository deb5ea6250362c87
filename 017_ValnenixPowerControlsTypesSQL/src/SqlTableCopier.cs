/*
 * Streams rows from a data reader into a SQL Server table with SqlBulkCopy and raises events for
 * progress and failure. Each copy creates a bulk copy object from the provider's connection
 * string, optionally maps named columns, and writes the reader to the server. Progress is reported
 * after every row, and an attached AsyncOperationInfo is consulted on each report so that a
 * cancellation stops the copy.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
   public class SqlTableCopier : IDbTableCopier, ISupportAsyncOperationInfo
   {
      private IDbExecutor dbExecutor;
	  private IDbConnectionProvider dbConnectionProvider;

      #region Ctor
      public SqlTableCopier(IDbExecutor dbExecutor, IDbConnectionProvider dbConnectionProvider)
      {
         this.dbExecutor = dbExecutor;
		 this.dbConnectionProvider = dbConnectionProvider;
      }
      #endregion

      #region Copy
      public void CopyToTarget(TableName tableName, int batchSize, IDataReader sourceRows, System.Collections.Generic.IEnumerable<string> columnsToMap = null)
      {
         // The using block disposes the bulk copy whether WriteToServer succeeds or throws.
         using (SqlBulkCopy bulkCopy = CreateBulkCopyForTarget(tableName, batchSize))
         {
            try
            {
               bulkCopy.SqlRowsCopied += new SqlRowsCopiedEventHandler(bulkCopy_SqlRowsCopied);
               SetColumnsForMappingIfAvailable(bulkCopy, columnsToMap);

               bulkCopy.WriteToServer(sourceRows);
            }
            catch
            {
			   // On any exception, including the OperationAbortedException that follows a
			   // cancellation, listeners get the batch size as the failed count before the
			   // exception is rethrown.
			   FireEventWithCopiedFailedRowCount(batchSize);
               throw;
            }
         }
      }

	  protected void SetColumnsForMappingIfAvailable(SqlBulkCopy bulkCopy, System.Collections.Generic.IEnumerable<string> columnsToMap)
	  {
         if (columnsToMap != null)
		 {
            foreach (var columnToMap in columnsToMap)
			{
				// Each name is wrapped in brackets on both sides, so a source column maps to the
				// destination column of the same name; once any mapping is added, unmapped columns
				// are not copied.
				bulkCopy.ColumnMappings.Add(String.Format("[{0}]", columnToMap), String.Format("[{0}]", columnToMap));
			}
		 }
	  }

      protected void bulkCopy_SqlRowsCopied(object sender, SqlRowsCopiedEventArgs e)
      {
         // RowsCopied is cumulative for the operation, so with NotifyAfter at 1 the values run 1,
         // 2, 3 and so on; Convert.ToInt32 throws OverflowException past int.MaxValue.
         FireEventWithCopiedRowCount(Convert.ToInt32(e.RowsCopied));
         if (AsyncOperationInfo != null)
         {
            AsyncOperationInfo.CheckHold();
            if (AsyncOperationInfo.Canceled)
            {
               // Setting Abort makes WriteToServer throw, which reaches the catch in CopyToTarget.
               e.Abort = true;
            }
         }
      }

      protected void FireEventWithCopiedRowCount(int copiedRowCount)
      {
         if (DbRowsCopied != null)
         {
            DbRowCopyEventArgs args = new DbRowCopyEventArgs(copiedRowCount, failedRowCount: null);
            DbRowsCopied(this, args);
         }
      }

	  protected void FireEventWithCopiedFailedRowCount(int failedRowCount)
	  {
		 if (DbXRowsCopiedFailed != null)
		 {
			DbRowCopyEventArgs args = new DbRowCopyEventArgs(failedRowCount: failedRowCount, copiedRowCount: null);
			DbXRowsCopiedFailed(this, args);
		 }
	  }
      #endregion
	  #region Events
	  public event EventHandler<DbRowCopyEventArgs> DbRowsCopied;
	  public event EventHandler<DbRowCopyEventArgs> DbXRowsCopiedFailed;       
      #endregion

      #region ISupportAsyncOperationInfo
      public AsyncOperationInfo AsyncOperationInfo { get; set; }
      #endregion

      #region Private
      private SqlBulkCopy CreateBulkCopyForTarget(TableName tableName, int batchSize)
      {
		 // NOTE: passing the connection string is USUALLY the best option for SqlBulkCopy, as passing IDbConnection is prone to issues depending on whether or not forward-only reader is still open etc.

		 SqlBulkCopy bulkCopy = new SqlBulkCopy(dbConnectionProvider.GetConnection().ConnectionString, SqlBulkCopyOptions.KeepIdentity);

         // Streaming lets the bulk copy read from the data reader without buffering it all, and
         // KeepIdentity keeps the identity values from the source rows.
         bulkCopy.EnableStreaming = true;
         bulkCopy.DestinationTableName = tableName.EscapedFullNameWithBrackets;
         bulkCopy.BatchSize = batchSize;
         // Notifying after each row gives per-row progress and a cancellation check per row; a
         // timeout of zero lets the copy run without a time limit.
         bulkCopy.NotifyAfter = 1;
         bulkCopy.BulkCopyTimeout = 0;
         
         return bulkCopy;
      }
      #endregion
   }
}
