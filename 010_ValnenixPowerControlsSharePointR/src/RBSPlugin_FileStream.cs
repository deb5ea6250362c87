/*
 * Reads blobs and totals blob sizes from the RBS FILESTREAM provider's per-pool tables, and shows
 * a one-time configuration UI. SetCoreConfiguration must run for a blob store id before
 * GetDataReader or CalculateBlobStoreSize use that id, because it stores the schema suffix they
 * need to build the table name. GetRBSSizeForBlobStore walks the internal pools and adds up
 * CalculateBlobStoreSize for each one, giving zero if the async operation is canceled.
 * PopulateConfigurationControls creates the configurator that ConfiguratorClosing later uses.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;

using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.Diagnostics;
using Valnenix.Data;
#pragma warning disable 1591

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSFileStream
{
   public class RBSPlugin_FileStream : IRBSPlugin, IRBSConfigurator, IRBSProvider
   {
      // IRBS Settings
      public bool DuplicateProvidersNeeded
      {
         get { return false; }
      }

      public string UniqueName
      {
         get { return "Filestream"; }
      }

      private RBSFileStreamConfigurator configurator;
      /// <summary>
      /// Reads the first four bytes as a little-endian Int32, so {0x05,0x00,0x00,0x00} gives 5; any
      /// further bytes are ignored on little-endian hosts. On big-endian hosts the caller's array
      /// is reversed in place before the read.
      /// </summary>
      private int DecodeStorePoolId(byte[] storePoolId)
      {
         if (storePoolId == null)
         {
            throw new ArgumentNullException("storePoolId is null");
         }

         if (storePoolId.Length < 4)
         {
            throw new ArgumentException("storePoolId is not an int");
         }

         if (!BitConverter.IsLittleEndian)
         {
            Array.Reverse(storePoolId);
         }

         return BitConverter.ToInt32(storePoolId, 0);
      }

      /// <summary>
      /// Maps a blob store id to its schema suffix, with one entry per id; a lookup for an id that
      /// SetCoreConfiguration never saw throws KeyNotFoundException.
      /// </summary>
      private Dictionary<int, String> schemaSuffixes = new Dictionary<int, string>();
      public static readonly string RBS_OWNER_PREFIX = @"mssqlrbs_filestream_data_";
      public static readonly string RBS_FILESTREAM_TABLE_PREFIX = @".rbs_filestream_data_";

      // IRBS Init
      public void SetCoreConfiguration(XDocument coreConfiguration, int blobStoreId)
      {
         string methodPath = @"RBSPlugin_FileStream.SetCoreConfiguration";
         Logger.MethodStart(methodPath, blobStoreId);

         try
         {
            // Selects every config_item whose key attribute is "schema_suffix"; an item that lacks
            // a key or value attribute makes the query throw while it is enumerated.
            var values = from ci in coreConfiguration.Descendants("config_item")
                         where (ci.Attribute("key").Value == "schema_suffix")
                         select new { value = ci.Attribute("value").Value };

            // Comparing the count before and after the loop shows whether this call added a suffix
            // for blobStoreId.
            int previousNumberValues = schemaSuffixes.Count;

            foreach (var value in values)
            {
               // A second matching item, or an id already registered by an earlier call, is
               // rejected here instead of replacing the stored suffix.
               if (schemaSuffixes.ContainsKey(blobStoreId))
               {
                  throw new ERBSUnableToObtainProviderInformation(@"Core configuration - schema_suffx found more than once.");
               }

               schemaSuffixes.Add(blobStoreId, value.value);
            }

            if (schemaSuffixes.Count == previousNumberValues)
            {
               throw new ERBSUnableToObtainProviderInformation(@"Core configuration - schema_suffx not found.");
            }
         }
         finally
         {
            Logger.MethodEnd(methodPath);
         }
      }

      public Control PopulateConfigurationControls(IRBSConfiguratorInfo configuratorInfo)
      {
         // When the FILESTREAM container is already initialised, no UI is built and the
         // configurator field is left unchanged.
         if (IsConfigured(configuratorInfo.DatabaseConfigurator))
         {
            return null;
         }

         configurator = new RBSFileStreamConfigurator(configuratorInfo);
         return configurator.InitialFocusedControl;
      }

      public bool IsConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator)
      {
         string methodPath = @"RBSPlugin_FileStream.IsConfigured";
         Logger.MethodStart(methodPath);
         bool result = false;

         try
         {
            result = databaseConfigurator.FileStreamContainerIsInitialised;
            return result;
         }
         finally
         {
            Logger.MethodEnd(methodPath, result);
         }
      }

      /// <summary>
      /// Only an accepted dialog is passed on, to the configurator that
      /// PopulateConfigurationControls created.
      /// </summary>
      public void ConfiguratorClosing(bool accepted)
      {
         if (accepted)
         {
            configurator.ConfiguratorClosing();
         }
      }


      public IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, byte[] storePoolId, string outputFilename, out int streamColumn, out bool wroteToFile)
      {
         string methodPath = @"RBSPlugin_FileStream.GetDataReader";
         Logger.MethodStart(methodPath, databaseDataProvider.DBName);

         // outputFilename is never written to here, so wroteToFile is always false.
         wroteToFile = false;

         try
         {
            int storePoolIdInt = DecodeStorePoolId(storePoolId);
            string suffix = schemaSuffixes[databaseDataProvider.BlobStoreId];
            // With suffix "abc" and pool 5 this gives
            // "mssqlrbs_filestream_data_abc.rbs_filestream_data_5", the same name
            // CalculateBlobStoreSize builds from RBS_OWNER_PREFIX.
            string tableName = string.Format("mssqlrbs_filestream_data_{0}.rbs_filestream_data_{1}", suffix, storePoolIdInt);

            IDataReader reader = databaseDataProvider.GetBlobStream(tableName, storePoolIdInt, suffix);

            // Only the first row is checked. A returned reader stays on that row and the caller
            // must dispose it, reading the blob from streamColumn.
            if (reader.Read())
            {
               int filestreamColumn = reader.GetOrdinal("blob_data_filestream");
               int inlineColumn = reader.GetOrdinal("blob_data_inline");

               // The FILESTREAM column wins when both columns are non-null.
               if (!reader.IsDBNull(filestreamColumn))
               {
                  // External blob store
                  Logger.Write("Blob is external.");
                  streamColumn = filestreamColumn;
               }
               else if (!reader.IsDBNull(inlineColumn))
               {
                  // Database internal blob store
                  Logger.Write("Blob is inline.");
                  streamColumn = inlineColumn;
               }
               else
               {
                  Logger.Write("Blob not found.");
                  // A null reader with streamColumn 0 tells the caller that the row holds no blob
                  // data.
                  streamColumn = 0;
                  reader.Dispose();
                  reader = null;
               }
               return reader;
            }
            else
            {
               reader.Dispose();
               streamColumn = 0;
               return null;
            }
         }
         finally
         {
            Logger.MethodEnd(methodPath);
         }
      }


      public System.UInt64 CalculateBlobStoreSize(IRBSDatabaseDataProvider dbProvider, byte[] storePoolId)
      {
         string methodPath = @"RBSPlugin_FileStream.GetBlobSizeDataReader";
         Logger.MethodStart(methodPath, dbProvider.DBName);

         try
         {
            ulong result = 0;

            string suffix = schemaSuffixes[dbProvider.BlobStoreId];
            int storePoolIdInt = DecodeStorePoolId(storePoolId);
            string tableName = string.Format("{0}{1}.rbs_filestream_data_{2}", RBS_OWNER_PREFIX, suffix, storePoolIdInt);

            using (IDataReader reader = dbProvider.GetBlobSizes(tableName))
            {
               while (reader.Read())
               {
                  // Cancellation is checked before each row and returns 0, not a partial total.
                  if (dbProvider.AsyncOperationInfo != null && dbProvider.AsyncOperationInfo.Canceled)
                  {
                     return 0;
                  }
                  // The first column of each row is read as Int64 and cast to UInt64 before it is
                  // added; rows of 100 and 250 give 350.
                  result += (UInt64)reader.GetInt64(0);
               }
            }

            return result;
         }
         finally
         {
            Logger.MethodEnd(methodPath);
         }
      }


      public System.UInt64 GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, IRBSPoolsReaderProvider provider)
      {
         string methodPath = @"SharePointDataStore::GetRBSSizeForBlobStore";
         Logger.MethodStart(methodPath);

         ulong result = 0;
         // Each row of this reader describes one internal pool, and its store_pool_id bytes select
         // that pool's table.
         using (IDataReader reader = provider.GetReaderForInternalPools())
         {
            int storePoolOrdinal = reader.GetOrdinal("store_pool_id");
            while (reader.Read())
            {
               if (dbProvider.AsyncOperationInfo != null && dbProvider.AsyncOperationInfo.Canceled)
               {
                  Logger.MethodEnd(methodPath, null);
                  return 0;
               }
               // The store_pool_id value is converted to the byte array that DecodeStorePoolId
               // expects.
               byte[] storePool = reader[storePoolOrdinal].To<byte[]>();
               result += CalculateBlobStoreSize(dbProvider, storePool);
               // Cancellation is checked again after each pool, so a cancel during
               // CalculateBlobStoreSize also gives 0 instead of a partial total.
               if (dbProvider.AsyncOperationInfo != null && dbProvider.AsyncOperationInfo.Canceled)
               {
                  Logger.MethodEnd(methodPath, null);
                  return 0;
               }
            }
         }
         return result;
      }

      /// <summary>
      /// Returns the same fixed identifier as UniqueName.
      /// </summary>
      public string ProviderName { get { return UniqueName; } }
   }
}
