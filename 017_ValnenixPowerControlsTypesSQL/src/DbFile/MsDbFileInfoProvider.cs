/*
 * Runs the library file check over a list of database files and turns its outcome into an
 * MsDbFileInfo. The loader reports its findings through ref locals. Each known exception type it
 * throws is caught, stored, and mapped to one InfoResult code. Any other exception type leaves the
 * method uncaught. The locals are copied into the result after the try, so a failed call still
 * returns whatever values the loader had assigned before throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Valnenix.Data;
using Valnenix.Data.SqlLib;

namespace Valnenix.PowerControls.Types.SQL.DbFile
{
   public class MsDbFileInfoProvider : IMsDbFileInfoProvider
   {
      public MsDbFileInfo GetInfo(List<string> files, string keyFilepath, string keyPass)
      {
         MsDbFileInfo info = new MsDbFileInfo();

         info.Exception = null;
         // Success stands unless one of the catch blocks below overwrites it.
         info.Result = MsDbFileInfo.InfoResult.Success;

         Guid dbGuid = Guid.Empty;
         int fileCount = 0;
         int logCount = 0;
         int fileStreamCount = 0;
         DatabaseVersion dbVersion = default(DatabaseVersion);
         string pathToPrimaryDbFile = null;

         try
         {
            // The locals are passed by ref, so each assignment the loader makes lands in them at
            // once and survives an exception thrown later.
            SqlLibFileVerifier.LoadFiles(
               files, 
               false, 
               ref dbGuid, 
               ref dbVersion,
               ref fileCount,
               ref logCount,
               ref fileStreamCount, 
               ref pathToPrimaryDbFile, 
               keyFilepath, 
               keyPass);
         }
         catch (SqlLibPrivateKeyFileException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.PrivKeyError;
         }
         catch (SqlLibDbGuidMismatchException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.DbGuidMismatch;
         }
         catch (SqlLibInvalidDatabaseFileException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.InvalidDbFile;
         }
         catch (SqlLibMissingDatabaseFilesException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.MissingDbFiles;
         }
         catch (NotSupportedException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.NotSupportedDb;
         }
         catch (FileNotFoundException e)
         {
            info.Exception = e;
            info.Result = MsDbFileInfo.InfoResult.FileNotFound;
         }
		 catch (UnsupportedDatabaseVersionException e)
		 {
			 info.Exception = e;
			 // Only this failure carries data back: the version from the exception replaces the
			 // local, so callers see which version was rejected.
			 dbVersion = e.Version;
			 info.Result = MsDbFileInfo.InfoResult.UnsupportedDatabaseVersion;
		 }

		 info.DbGuid = dbGuid;
		 info.DbVersion = dbVersion;
		 info.FileCount = fileCount;
		 info.FileStreamCount = fileStreamCount;
		 info.LogCount = logCount;
		 info.PathToPrimaryDbFile = pathToPrimaryDbFile;

	     return info;
      }
   }
}
