/*
 * Holds the outcome of inspecting a set of database files: the database identity, counts of data,
 * log and file-stream files, the detected version, the primary file path, a result code and any
 * caught exception.
 */
using System;
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SQL.DbFile
{
   public class MsDbFileInfo
   {
      public enum InfoResult
      {
         Success,
         PrivKeyError,
         DbGuidMismatch,
         InvalidDbFile,
         MissingDbFiles,
         NotSupportedDb,
         FileNotFound,
		 UnsupportedDatabaseVersion,
      }

      public Guid DbGuid { get; set; }
      public int FileCount { get; set; }
      public int LogCount { get; set; }
      public int FileStreamCount { get; set; }
      public DatabaseVersion DbVersion { get; set; }
      public string PathToPrimaryDbFile { get; set; }
      public InfoResult Result { get; set; }
      public Exception Exception { get; set; }
   }
}
