/*
 * Test support helpers that prepare a scratch folder, describe SharePoint content databases as
 * either live SQL Server connections or sets of database files on a network share, open typed
 * SharePoint data stores from those descriptions, and then check what the tests read back. The
 * usual path is a Create*ConnectionStringBuilder method that fills a builder, an Open* method that
 * passes that builder and an EvaluatorContainer to a data store's Open, and then
 * RecursiveCountObjects or CompareReportFiles on the results. The shared state is the folder named
 * by TempPath, which most SqlLib builders are pointed at but none of them creates. A test
 * therefore calls CreateTempFolder before opening such a store and DeleteTempFiles afterwards.
 * GetDbProviderFromDataStore reaches a non-public provider on an opened store through reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Microsoft.SqlServer.Types;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Data.SqlLib;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.UnitTests
{
    /// <summary>
    /// Static class with no fields, so the helpers keep no state between calls. The only thing they
    /// share is the TempPath folder on disk and, after SetCurrentDirToAssemblyLocation, the
    /// process-wide current directory.
    /// </summary>
    public static class UnitTestHelper
    {
        #region Constants

        /// <summary>
        /// The datasource for the 2005/2007 DB.
        /// </summary>
        public const string DATASTORE_2005 = @"sqlserver-a.example";

        /// <summary>
        /// The datasource for the 2008 DB.
        /// </summary>
        public const string DATASTORE_2008 = @"sqlserver-b.example";

      /// <summary>
        /// The data store SqlLib 2007.
        /// </summary>
        public const string DATASTORE_SQLLIB_2005 = @"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin.mdf";

        /// <summary>
        /// The data store SqlLib 2008.
        /// </summary>
        public const string DATASTORE_SQLLIB_2008 = @"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin - SQL 2008\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin.mdf";

        /// <summary>
        /// The data store SqlLib 2012.
        /// </summary>
        public const string DATASTORE_SQLLIB_2012 = @"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin - SQL 2012\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin.mdf";

        /// <summary>
        /// The data store SqlLib 2008R2.
        /// </summary>
        public const string DATASTORE_SQLLIB_2008R2 = @"\\203.0.113.10\PowerControls Data\SharePoint 2010\PCVXSQL2008R2\10_5_2010 4_16_38 PM\PCVXSQL2008R2\WSS_Content.mdf";

        /// <summary>
        /// The data store SqlLib 2010SP1. (uses SQL 2008R2). 
        /// </summary>
        public const string DATASTORE_SQLLIB_SP2010SP1 = @"\\203.0.113.10\PowerControls Data\SharePoint 2010 SP1\PCVXSQL2008R2\4_3_2012 2_41_23 PM\PCVXSQL2008R2\WSS_Content_e832988d2157409e9c5707bb5a7c875a.mdf";

        /// <summary>
        /// The data store SqlLib 2013. (uses SQL 2008R2). 
        /// </summary>
        public const string DATASTORE_SQLLIB_SP2013_SQL2008R2 = @"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\WSS_Content_Everything.mdf";

        /// <summary>
        /// The data store SqlLib 2013. (uses SQL 2012). 
        /// </summary>
        public const string DATASTORE_SQLLIB_SP2013_SQL2012 = @"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\WSS_Content_Everything.mdf";

        /// <summary>
        /// The data store SqlLib 2013SP1. (uses SQL 2014). 
        /// </summary>
        public const string DATASTORE_SQLLIB_SP2013SP1_SQL2014 = @"\\203.0.113.10\PowerControls Data\SharePoint 2013 SP1\PCSP2013C\PCSQL2014A\WSS_Content_Everything\WSS_Content_Everything.mdf";


        /// <summary>
        /// Initial catalog that both CreateSql2005ConnectionStringBuilder and
        /// CreateSql2008ConnectionStringBuilder pass in, so both live connections start in this
        /// database rather than a content database.
        /// </summary>
        public const string CONFIG_DATABASE = "SharePoint_Config";

        /// <summary>
        /// Login name that the two live-server builders pass as UserID. Together with PASSWORD it
        /// gives a SQL login instead of Windows authentication, because neither builder sets
        /// IntegratedSecurity.
        /// </summary>
        public const string USER_ID = "TestUser";

        /// <summary>
        /// Passed as Password next to USER_ID by the two live-server builders. Changing it affects
        /// every live-server test in the same way.
        /// </summary>
        public const string PASSWORD = "<PASSWORD>";

        /// <summary>
        /// Version pattern whose last part is the wildcard, so it stands for any build under the
        /// 12.0 major and minor numbers.
        /// </summary>
        public const string SHAREPOINT_VERSION_STRING = "12.0.*";

        /// <summary>
        /// Absolute path on the E: drive of the machine running the tests. It is not resolved
        /// against TempPath or the assembly folder, so that drive must hold the file.
        /// </summary>
        public const string CONTENT_DATABASE_TEMPLATE_BACKUP = @"E:\Backups\20080527ContentTemplate.bak";

        /// <summary>
        /// Same kind of fixed E: drive backup path as CONTENT_DATABASE_TEMPLATE_BACKUP, pointing at
        /// a second backup file.
        /// </summary>
        public const string CONTENT_DATABASE_TEMPLATE_BACKUP_DEFAULT_SITES = @"E:\Backups\20080612ContentTemplate-sites.bak";

        /// <summary>
        /// Fixed folder on the E: drive for database files. It is independent of TempPath, so
        /// DeleteTempFiles never clears it.
        /// </summary>
        public const string CONTENT_DATABASE_Location = @"E:\Databases\UnitTests";

        #endregion Constants

        #region Public Methods

        /// <summary>
        /// Sets the current directory of the program to the location of the executing assembly.
        /// </summary>
        /// <param name="typeInAssembly"></param>
        /// <remarks>Finding the assembly's location is achieved by calling GetAssembly() passing in typeInAssembly.
        /// Use SetCurrentDirToAssemblyLocation not Directory.SetCurrentDirectory(Assembly.GetAssembly(typeOf(...)).Location)
        /// </remarks>
        public static void SetCurrentDirToAssemblyLocation(Type typeInAssembly)
        {
            // GetAssembly returns the assembly that defines the given type, Location gives the
            // full path of that assembly's file, and GetDirectoryName strips the file name.
            // Relative paths used later by the tests then resolve next to the test binaries. The
            // change applies to the whole process, including every thread and every test that runs
            // after it.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetAssembly(typeInAssembly).Location));
        }

        /// <summary>
        /// Gets the temp path.
        /// </summary>
        /// <value>The temp path.</value>
        public static string TempPath
        {
            // The path is rebuilt on each read rather than cached, so it follows the current value
            // of the system temp path.
            get
            {
                // Appends the fixed subfolder to the system temp folder. For example, a temp path
                // of C:\Temp\ gives C:\Temp\PC. The value alone does not create the folder;
                // CreateTempFolder does.
                return Path.Combine(Path.GetTempPath(), @"PC");
            }
        }

        /// <summary>
        /// Safe to call many times. The existence check skips CreateDirectory when the folder is
        /// already there, and a second call leaves existing files alone.
        /// </summary>
        public static void CreateTempFolder()
        {
            // Must run before a store that uses TempPath is opened, because none of the SqlLib
            // builder helpers that set TempPath create the folder themselves.
            if (!Directory.Exists(TempPath))
            {
                Directory.CreateDirectory(TempPath);
            }
        }

        /// <summary>
        /// Removes only the top-level *.dat and *.idx files in TempPath. The folder itself, files
        /// with other extensions and anything in subfolders stay, because GetFiles without
        /// SearchOption.AllDirectories searches only the top directory.
        /// </summary>
        public static void DeleteTempFiles()
        {
            // Without this check, DirectoryInfo.GetFiles on a missing folder would throw
            // DirectoryNotFoundException. A folder that was never created means there is nothing
            // to clean.
            if (Directory.Exists(TempPath))
            {
                // Get all the files in the directory.
                foreach (FileInfo fi in new DirectoryInfo(TempPath).GetFiles("*.dat"))
                {
                    // Each delete has its own try, so one file that cannot be removed, for
                    // instance because a store still holds it open, does not stop the rest from
                    // being deleted. A three-character extension pattern such as *.dat also
                    // matches longer extensions that start with it, such as .data.
                    try
                    {
                        fi.Delete();
                    }
                    // Ignore any errors that might occur when trying to delete a file.
                    catch (Exception)
                    {
                        // Ignore all cleanup errors.
                    }
                }

                // Get all the files in the directory.
                foreach (FileInfo fi in new DirectoryInfo(TempPath).GetFiles("*.idx"))
                {
                    // Second pass over the same folder for *.idx files, with the same per-file
                    // error handling. A failure among the .dat files does not stop this pass.
                    try
                    {
                        fi.Delete();
                    }
                    // Ignore any errors that might occur when trying to delete a file.
                    catch (Exception)
                    {
                        // Ignore all cleanup errors.
                    }
                }
            }
        }

        /// <summary>
        /// Compares the report files.
        /// </summary>
        /// <param name="reportPath1">The report path1.</param>
        /// <param name="reportPath2">The report path2.</param>
        /// <returns></returns>
        public static bool CompareReportFiles(string reportPath1, string reportPath2)
        {
            // Returns true only when both files have the same length and the same bytes in the
            // same order. Both are opened read-only with FileShare.ReadWrite, so a report that
            // another handle still has open for writing can still be read.
            try
            {
                // The nested using blocks close both streams on every exit path, including the
                // early false returns inside the loop.
                using (FileStream fs1 = new FileStream(reportPath1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // If the second file cannot be opened, the using block for the first stream
                    // still closes that stream before the exception leaves the method.
                    using (FileStream fs2 = new FileStream(reportPath2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Do a simple length comparison.
                        if (fs1.Length != fs2.Length)
                        {
                            // Files of different sizes cannot match, so this returns without
                            // reading any content. For example, files of 4096 and 4097 bytes give
                            // false here.
                            return false;
                        }

                        // Fixed 2048-byte buffers keep memory use the same whatever the file size,
                        // because the comparison works chunk by chunk.
                        byte[] buffer1 = new byte[2048];
                        byte[] buffer2 = new byte[2048];

                        // The loop ends only through one of its return statements. Because the
                        // lengths are already equal, both streams reach their end on the same
                        // pass.
                        while (true)
                        {
                            // Each pass reads up to 2048 bytes from each file. For two 5000-byte
                            // files the counts are 2048, 2048, 904 and then 0, which ends the loop
                            // at the zero check.
                            int num1 = fs1.Read(buffer1, 0, 2048);
                            int num2 = fs2.Read(buffer2, 0, 2048);

                            // Unequal counts on the same pass mean the streams are no longer
                            // aligned chunk for chunk, so the files are treated as different.
                            if (num1 != num2)
                            {
                                return false;
                            }

                            // Reached only after equal counts, so both streams are at their end at
                            // the same time and every earlier chunk matched.
                            if (num1 == 0)
                            {
                                // There are no more bytes to read, so there were no differences.
                                return true;
                            }

                            // Compares only the first num1 bytes. Bytes left in the buffers from
                            // an earlier, longer read are never looked at.
                            for (int loop = 0; loop < num1; loop++)
                            {
                                // The first differing byte ends the comparison with false, so the
                                // rest of both files is not read.
                                if (buffer1[loop] != buffer2[loop])
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing or unreadable file, or an I/O failure during reading, reaches the
                // caller as an exception rather than as a false result. Callers cannot take false
                // to mean that a file is absent.
                throw ex;
            }
        }

        /// <summary>
        /// Gets the supported web parts.
        /// </summary>
        /// <returns></returns> 
        public static IEnumerable<Guid> GetSupportedWebParts()
        {
            // Each call returns a new, empty list, so enumerating the result yields no GUIDs. The
            // caller may add to the list without affecting later calls.
            return new List<Guid>();
        }

        /// <summary>
        /// Gets the page regex lookups.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetPageRegexLookups()
        {
            // Four patterns. The first captures an anchor's href value and link text, and the
            // second captures an img src. The last two match the same tags written with &lt;, &gt;
            // and &quot; entities; the encoded anchor pattern has a middle group for the rest of
            // the tag before its text. In these verbatim strings, [""""] is a character class
            // holding the double quote, so only double-quoted attributes match. The lazy .*? keeps
            // two links on one line as separate matches. For example, <a href="x.aspx">Home</a>
            // yields x.aspx and Home. Unless the caller uses RegexOptions.Singleline, '.' stops at
            // line breaks.
            return new List<string>() { @"<a.*?href=[""""](.*?)[""""].*?>(.*?)</a>", @"<img.*?src=[""""](.*?)[""""].*?>",
                @"&lt;a.*?href=&quot;(.*?)&quot;(.*?)&gt;(.*?)&lt;/a&gt;", @"&lt;img.*?src=&quot;(.*?)&quot;.*?&gt;" };
        }

        /// <summary>
        /// Creates the SQL lib 2005 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2005ConnectionStringBuilder()
        {
            // Every fixed file-set builder here follows the same steps: a new builder, a list of
            // that database's files, AddBackupFiles, and TempPath. The builder is returned
            // unopened; an Open* helper or the test opens it.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(DATASTORE_SQLLIB_2005);
            // The log file sits in the same share folder as DATASTORE_SQLLIB_2005 and has the same
            // base name, with a _1 suffix and the LDF extension.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin_1.LDF");
            conBuilder.AddBackupFiles(mdfFiles);
            // Points the builder at the shared folder that CreateTempFolder creates and
            // DeleteTempFiles empties. This helper does not create that folder.
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib 2008 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2008ConnectionStringBuilder()
        {
            // Same steps as CreateSqlLib2005ConnectionStringBuilder, but for the copy of the same
            // content database in the SQL 2008 folder.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_2008);
            // The log file pairs with DATASTORE_SQLLIB_2008 and follows the same _1 naming as the
            // 2005 set.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin - SQL 2008\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin_1.LDF");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib 2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2012ConnectionStringBuilder()
        {
            // Same content database as the 2005 and 2008 helpers, taken from its SQL 2012 folder.
            // The data file comes from DATASTORE_SQLLIB_2012.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_2012);
            // The log file sits beside DATASTORE_SQLLIB_2012 and follows the _1 naming shared by
            // this family.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007\Unit Test Databases\Robin - SQL 2012\WSS_Content_22cb970a95004f06a0940b065141fb4a-Robin_1.LDF");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib 2008 R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2008R2ConnectionStringBuilder()
        {
            // Used by OpenSqlLib2008R2DataStore. Unlike the 2007-era sets, the log here is named
            // with a _log suffix rather than _1.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_2008R2);
            // The log file sits in the same capture folder as DATASTORE_SQLLIB_2008R2.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\PCVXSQL2008R2\10_5_2010 4_16_38 PM\PCVXSQL2008R2\WSS_Content_log.LDF");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib 2008 R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2008R2ConnectionStringBuilder2()
        {
            // Same database names as CreateSqlLib2008R2ConnectionStringBuilder, but from a
            // different capture folder. Both paths are written inline rather than taken from a
            // constant.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            // Data and log come from the same capture folder. Mixing files from two captures would
            // pair a data file with a log it was not written with.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\PCVXSQL2008R2\10_7_2010 2_55_10 PM\PCVXSQL2008R2\WSS_Content.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\PCVXSQL2008R2\10_7_2010 2_55_10 PM\PCVXSQL2008R2\WSS_Content_log.LDF");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib 2008 RBS connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLib2008RBSConnectionStringBuilder()
        {
            // Adds a third file, the filestream.hdr header from the Blobstore subfolder, after the
            // data and log files. Unlike OpenSqlLibRbsDataStore, this helper leaves LogPlayMode at
            // the builder's default.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\RBS\pcvxsp2010-2_WSS_Content_RBS\5_DelLargeFileFromSecondRecycleBin\WSS_Content_RBS.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\RBS\pcvxsp2010-2_WSS_Content_RBS\5_DelLargeFileFromSecondRecycleBin\WSS_Content_RBS_1.LDF");
            // The header path is inside the same capture folder as the data and log files, under
            // its Blobstore subfolder.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010\RBS\pcvxsp2010-2_WSS_Content_RBS\5_DelLargeFileFromSecondRecycleBin\Blobstore\filestream.hdr");
            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2010 SP1 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2010SP1ConnectionStringBuilder()
        {
            // Used by OpenSqlLibSP2010SP1DataStore. The data file comes from
            // DATASTORE_SQLLIB_SP2010SP1.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_SP2010SP1);
            // The log name is the data file's base name followed by _log.
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2010 SP1\PCVXSQL2008R2\4_3_2012 2_41_23 PM\PCVXSQL2008R2\WSS_Content_e832988d2157409e9c5707bb5a7c875a_log.LDF");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2010 SP1 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2010SP1_SQL2012ConnectionStringBuilder()
        {
            // A second SP2010 SP1 database, from the SQL 2012 unit test folder. The paths are
            // inline rather than constants, and OpenSqlLibSP2010SP1_SQL2012DataStore opens it.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\Sharepoint 2010 SP1\Unit Test Databases\pcvxsql2012\WSS_Content_36090.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\Sharepoint 2010 SP1\Unit Test Databases\pcvxsql2012\WSS_Content_36090_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2008R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder()
        {
            // The data file comes from DATASTORE_SQLLIB_SP2013_SQL2008R2, and the log sits beside
            // it. OpenSqlLibSP2013_SQL2008R2DataStore uses this builder.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_SP2013_SQL2008R2);
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2008R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder2()
        {
            // Same database name as CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder, from a
            // dated capture subfolder, so a test can read the database as it was at that capture.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\20130204_1001\2_4_2013 10_58_34 AM\PCSQL2008R2A\WSS_Content_Everything.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\20130204_1001\2_4_2013 10_58_34 AM\PCSQL2008R2A\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2008R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder3()
        {
            // Another capture of the same database under a different subfolder. The numbered
            // suffix is the only thing that tells these builders apart to callers.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\20130207_0913\WSS_Content_Everything.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_Everything\20130207_0913\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2008R2 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder4()
        {
            // A different database, WSS_Content_PreviousVersions, on the same SQL 2008 R2 host
            // folder. It lives under a different share root from the other SP2013 helpers.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint Unit Test Databases\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_PreviousVersions\WSS_Content_PreviousVersions.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint Unit Test Databases\SharePoint 2013\PCSP2012B\PCSQL2008R2A\WSS_Content_PreviousVersions\WSS_Content_PreviousVersions_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2014 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2014ConnectionStringBuilder()
        {
            // The data file comes from DATASTORE_SQLLIB_SP2013SP1_SQL2014, and the log sits in the
            // same folder. OpenSqlLibSP2013_SQL2014DataStore uses this builder.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_SP2013SP1_SQL2014);
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013 SP1\PCSP2013C\PCSQL2014A\WSS_Content_Everything\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2016_SQL2014 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2016_SQL2014ConnectionStringBuilder()
        {
            // Data and log files from the second share root, PowerControls Data2. No Open* helper
            // here uses it, so callers pass it to a data store or factory themselves.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data2\SharePoint 2016 TAP\PSCP2016c\RTM\WSS_Content_9a89ea7cd66346a78a765949fc329ba7_Copied\WSS_Content_9a89ea7cd66346a78a765949fc329ba7_Copied.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data2\SharePoint 2016 TAP\PSCP2016c\RTM\WSS_Content_9a89ea7cd66346a78a765949fc329ba7_Copied\WSS_Content_9a89ea7cd66346a78a765949fc329ba7_Copied_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2016_SQL2014 Site Masters connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2016_SQL2014_SiteMasters_ConnectionStringBuilder()
        {
            // Another database from the PowerControls Data2 root. As with the previous helper,
            // opening it is left to the caller.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data2\SharePoint 2016 TAP\PSCP2016c\RTM\WSS_Content_FastSiteCreation_05092016\WSS_Content_FastSiteCreation.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data2\SharePoint 2016 TAP\PSCP2016c\RTM\WSS_Content_FastSiteCreation_05092016\WSS_Content_FastSiteCreation_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2012ConnectionStringBuilder()
        {
            // The data file comes from DATASTORE_SQLLIB_SP2013_SQL2012.
            // OpenSqlLibSP2013_SQL2012DataStore uses this builder.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(DATASTORE_SQLLIB_SP2013_SQL2012);
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }
        
        /// <summary>
        /// Creates the SQL lib SP2013_SQL2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2012ConnectionStringBuilder2()
        {
            // Dated capture of the same SP2013 database on SQL 2012.
            // OpenSqlLibSP2013_SQL2012DataStore2 opens it.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\20130201_1456\2_1_2013 2_54_42 PM\PCSQL2012A\WSS_Content_Everything.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\20130201_1456\2_1_2013 2_54_42 PM\PCSQL2012A\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2012ConnectionStringBuilder3()
        {
            // A further capture of the same database in another subfolder. No Open* helper in this
            // class opens it.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\20130206_1009\WSS_Content_Everything.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_Everything\20130206_1009\WSS_Content_Everything_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2012ConnectionStringBuilder4()
        {
            // Co-authoring database files. Both OpenSqlLibSP2013_SQL2012DataStore3 and
            // OpenSqlLibSP2013_SQL2012DataStoreCoAuthoring open this builder, so those two helpers
            // read the same files.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint Unit Test Databases\SharePoint 2013\PCSP2012B\PCSQL2012A\Co-Authoring01\3_15_2013 12_29_14 PM\WSS_Content_CoAuthoring_01.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint Unit Test Databases\SharePoint 2013\PCSP2012B\PCSQL2012A\Co-Authoring01\3_15_2013 12_29_14 PM\WSS_Content_CoAuthoring_01_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib SP2013_SQL2012 connection string builder.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibSP2013_SQL2012ConnectionStringBuilder5()
        {
            // Database built for unit tests. OpenSqlLibSP2013_SQL2012DataStore4 opens it.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();

            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_2013_for_Unit_Tests\WSS_Content_2013_for_Unit_Tests.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2013\PCSP2012B\PCSQL2012A\WSS_Content_2013_for_Unit_Tests\WSS_Content_2013_for_Unit_Tests_log.ldf");

            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib connection string builder2.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibConnectionStringBuilder2()
        {
            // SharePoint 2007 SP1 data and log files, with the log's _1 suffix in lower-case ldf.
            // The name carries no version, unlike the other fixed builders.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007 SP1\PCVXSP2K7\3_17_2008\WSS_Content_22cb970a95004f06a0940b065141fb4a\WSS_Content_22cb970a95004f06a0940b065141fb4a.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007 SP1\PCVXSP2K7\3_17_2008\WSS_Content_22cb970a95004f06a0940b065141fb4a\WSS_Content_22cb970a95004f06a0940b065141fb4a_1.ldf");
            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib connection string builder3.
        /// </summary>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibConnectionStringBuilder3()
        {
            // Another SP1 content database from the same capture folder as
            // CreateSqlLibConnectionStringBuilder2. Its log also uses the _1 suffix.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007 SP1\PCVXSP2K7\3_17_2008\WSS_Content_d0d02f5b80304633a16362c3951292e6\WSS_Content_d0d02f5b80304633a16362c3951292e6_SP1.mdf");
            mdfFiles.Add(@"\\203.0.113.10\PowerControls Data\SharePoint 2007 SP1\PCVXSP2K7\3_17_2008\WSS_Content_d0d02f5b80304633a16362c3951292e6\WSS_Content_d0d02f5b80304633a16362c3951292e6_SP1_1.LDF");
            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib connection string builder.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibConnectionStringBuilder(IList<string> files)
        {
            // Passes the caller's list straight to AddBackupFiles, with any number of files in the
            // caller's order. The list is not copied, checked for null or checked for emptiness
            // here.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            conBuilder.AddBackupFiles(files);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }

        /// <summary>
        /// Creates the SQL lib connection string builder.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="ldfFile">The LDF file.</param>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibConnectionStringBuilder(string mdfFile, string ldfFile)
        {
            // Two-file shortcut that always puts the data file first and the log second, as the
            // fixed builders do. A null argument is added to the list as is.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(mdfFile);
            mdfFiles.Add(ldfFile);
            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.TempPath = TempPath;
            return conBuilder;
        }
        /// <summary>
        /// Creates the SQL lib connection string builder.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="ldfFile">The LDF file.</param>
        /// <returns></returns>
        public static SPSqlLibConnectionStringBuilder CreateSqlLibConnectionStringBuilder(string mdfFile, string ldfFile, string tempPathSubDir)
        {
            // Unlike the other builders, this one uses a caller-chosen folder under the system
            // temp path rather than TempPath, and creates it. For example, "Run1" gives
            // <temp>\Run1. DeleteTempFiles only looks in TempPath, so it leaves these files alone.
            // Path.Combine throws ArgumentNullException on a null subfolder and returns an
            // absolute subfolder unchanged.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> MdfFiles = new List<string>();
            MdfFiles.Add(mdfFile);
            MdfFiles.Add(ldfFile);
            conBuilder.AddBackupFiles(MdfFiles);
            conBuilder.TempPath = Path.Combine(Path.GetTempPath(), tempPathSubDir);
            // Needed because no other helper creates this per-call folder. CreateDirectory on an
            // existing path would also succeed, so the check only avoids a redundant call.
            if (!Directory.Exists(conBuilder.TempPath))
            {
                Directory.CreateDirectory(conBuilder.TempPath);
            }
            return conBuilder;
        }

        public static SqlConnectionStringBuilder CreateSql2005ConnectionStringBuilder()
        {
            // Live SQL connection to the configuration database on the DATASTORE_2005 server,
            // using the fixed test login.
            return CreateSqlConnectionStringBuilder(DATASTORE_2005, CONFIG_DATABASE, USER_ID, PASSWORD);
        }

        public static SqlConnectionStringBuilder CreateSql2008ConnectionStringBuilder()
        {
            // Identical to CreateSql2005ConnectionStringBuilder except for the server,
            // DATASTORE_2008.
            return CreateSqlConnectionStringBuilder(DATASTORE_2008, CONFIG_DATABASE, USER_ID, PASSWORD);
        }

        /// <summary>
        /// Each property is set only for a non-null argument, because SqlConnectionStringBuilder's
        /// setters throw ArgumentNullException on null. Passing null for userId and password leaves
        /// both unset, so the caller can still choose IntegratedSecurity.
        /// </summary>
        public static SqlConnectionStringBuilder CreateSqlConnectionStringBuilder(string dataSource,
            string initialCatalog, string userId, string password)
        {
            SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder();
            if (dataSource != null)
            {
                conBuilder.DataSource = dataSource;
            }
            if (initialCatalog != null)
            {
                conBuilder.InitialCatalog = initialCatalog;
            }
            if (userId != null)
            {
                conBuilder.UserID = userId;
            }
            if (password != null)
            {
                conBuilder.Password = password;
            }
            return conBuilder;
        }

        /// <summary>
        /// Opens the SQL 2005 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSql2005DataStore(EvaluatorContainer evaluators)
        {
            // Opens the live 2005 server's configuration database with the 2007 data store class.
            // The declared return type is the SharePointDataStore base, so callers see only its
            // members.
            SqlConnectionStringBuilder conBuilder = CreateSql2005ConnectionStringBuilder();
            SharePointDataStore2007 dataStore = new SharePointDataStore2007();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL 2008 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSql2008DataStore(EvaluatorContainer evaluators)
        {
            // Only the server differs from OpenSql2005DataStore; the same SharePointDataStore2007
            // class opens the connection.
            SqlConnectionStringBuilder conBuilder = CreateSql2008ConnectionStringBuilder();

			SharePointDataStore2007 dataStore = new SharePointDataStore2007();
			dataStore.Open(conBuilder, evaluators);
			return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib 2005 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLib2005DataStore(EvaluatorContainer evaluators)
        {
            // Opens the 2005 file set with a fixed SharePointDataStore2007 rather than letting
            // SharePointDataStoreFactory choose, as the OpenSqlLibDataStore overloads do. TempPath
            // must exist first.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLib2005ConnectionStringBuilder();
            SharePointDataStore2007 dataStore = new SharePointDataStore2007();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib 2008 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLib2008DataStore(EvaluatorContainer evaluators)
        {
            // Same as OpenSqlLib2005DataStore, but reads the SQL 2008 file set.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLib2008ConnectionStringBuilder();
            SharePointDataStore2007 dataStore = new SharePointDataStore2007();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib 2008 R2 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLib2008R2DataStore(EvaluatorContainer evaluators)
        {
            // From this helper on, the store class changes to SharePointDataStore2010 for the 2008
            // R2 file set. The class is chosen here, not detected from the files.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLib2008R2ConnectionStringBuilder();
            SharePointDataStore2010 dataStore = new SharePointDataStore2010();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib 2008 R2 data store2.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLib2008R2DataStore2(EvaluatorContainer evaluators)
        {
            // Same store class as OpenSqlLib2008R2DataStore, reading the second 2008 R2 capture
            // from CreateSqlLib2008R2ConnectionStringBuilder2.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLib2008R2ConnectionStringBuilder2();
            SharePointDataStore2010 dataStore = new SharePointDataStore2010();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2010 SP1 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2010SP1DataStore(EvaluatorContainer evaluators)
        {
            // Uses SharePointDataStore2010SP1 for the SP2010 SP1 file set on SQL 2008 R2.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2010SP1ConnectionStringBuilder();
            SharePointDataStore2010SP1 dataStore = new SharePointDataStore2010SP1();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2010 SP1_SQL2012 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2010SP1_SQL2012DataStore(EvaluatorContainer evaluators)
        {
            // Same store class as OpenSqlLibSP2010SP1DataStore, pointed at the SQL 2012 copy of an
            // SP1 database.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2010SP1_SQL2012ConnectionStringBuilder();
            SharePointDataStore2010SP1 dataStore = new SharePointDataStore2010SP1();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2012 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2012DataStore(EvaluatorContainer evaluators)
        {
            // SharePointDataStore2013 over the files from
            // CreateSqlLibSP2013_SQL2012ConnectionStringBuilder.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2012ConnectionStringBuilder();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2014 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2014DataStore(EvaluatorContainer evaluators)
        {
            // SharePointDataStore2013 over the SQL 2014 file set, so the 2013 store class serves
            // both SQL versions.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2014ConnectionStringBuilder();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2012 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2012DataStore2(EvaluatorContainer evaluators)
        {
            // Reads the dated capture from CreateSqlLibSP2013_SQL2012ConnectionStringBuilder2.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2012ConnectionStringBuilder2();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2012 data store3.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2012DataStore3(EvaluatorContainer evaluators)
        {
            // The numbers do not line up: this helper, numbered 3, opens builder 4, which holds
            // the co-authoring files. CreateSqlLibSP2013_SQL2012ConnectionStringBuilder3 is not
            // used by any helper here.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2012ConnectionStringBuilder4();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2012 data store4.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2012DataStore4(EvaluatorContainer evaluators)
        {
            // Opens builder 5, the database built for unit tests, so again the helper's number is
            // one less than the builder's.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2012ConnectionStringBuilder5();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2012 data store Co authoring.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2012DataStoreCoAuthoring(EvaluatorContainer evaluators)
        {
            // Opens the same builder as OpenSqlLibSP2013_SQL2012DataStore3, so both helpers read
            // the same co-authoring files.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2012ConnectionStringBuilder4();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2008R2 data store.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2008R2DataStore(EvaluatorContainer evaluators)
        {
            // SharePointDataStore2013 over the files from
            // CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2008R2 data store2.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2008R2DataStore2(EvaluatorContainer evaluators)
        {
            // Reads the dated SQL 2008 R2 capture from builder 2.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder2();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib SP2013_SQL2008R2 data store4.
        /// </summary>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static SharePointDataStore OpenSqlLibSP2013_SQL2008R2DataStore4(EvaluatorContainer evaluators)
        {
            // Reads WSS_Content_PreviousVersions from builder 4.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibSP2013_SQL2008R2ConnectionStringBuilder4();
            SharePointDataStore2013 dataStore = new SharePointDataStore2013();
            dataStore.Open(conBuilder, evaluators);
            return dataStore;
        }

        /// <summary>
        /// Opens the SQL lib data store.
        /// </summary>
        /// <param name="files">The files.</param>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static IPowerControlsDataStore OpenSqlLibDataStore(IList<string> files, EvaluatorContainer evaluators)
        {
            // Leaves the choice of concrete store to SharePointDataStoreFactory.Open and returns
            // it through IPowerControlsDataStore. Code that needs SharePointDataStore members must
            // cast the result.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibConnectionStringBuilder(files);
            SharePointDataStoreFactory o = new SharePointDataStoreFactory();
            return o.Open(conBuilder, evaluators);
        }

        /// <summary>
        /// Opens the SQL lib data store.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="ldfFile">The LDF file.</param>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static IPowerControlsDataStore OpenSqlLibDataStore(string mdfFile, string ldfFile, EvaluatorContainer evaluators)
        {
            // Two-file form of the factory path, using the shared TempPath as the fixed builders
            // do.
            SPSqlLibConnectionStringBuilder conBuilder = CreateSqlLibConnectionStringBuilder(mdfFile, ldfFile);
            SharePointDataStoreFactory o = new SharePointDataStoreFactory();
            return o.Open(conBuilder, evaluators);
        }
        /// <summary>
        /// Opens the SQL lib data store.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="ldfFile">The LDF file.</param>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static IPowerControlsDataStore OpenSqlLibDataStore(string mdfFile, string ldfFile, 
            string tempPathSubDir, EvaluatorContainer evaluators)
        {
            // Uses the three-argument builder, so the store's scratch files go to a per-call
            // folder that the builder has just created rather than to TempPath.
            SPSqlLibConnectionStringBuilder conBuilder = 
                CreateSqlLibConnectionStringBuilder(mdfFile, ldfFile, tempPathSubDir);
            SharePointDataStoreFactory o = new SharePointDataStoreFactory();
            return o.Open(conBuilder, evaluators);
        }

        /// <summary>
        /// Opens the SQL lib RBS data store.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="ldfFile">The LDF file.</param>
        /// <param name="filestreamHdrFile">The filestream HDR file.</param>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static IPowerControlsDataStore OpenSqlLibRbsDataStore(string mdfFile,
            string ldfFile, string filestreamHdrFile, EvaluatorContainer evaluators)
        {
            // Builds the list inline in the order data, log, filestream header, matching
            // CreateSqlLib2008RBSConnectionStringBuilder, but also sets the log play mode before
            // opening.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(mdfFile);
            mdfFiles.Add(ldfFile);
            mdfFiles.Add(filestreamHdrFile);
            conBuilder.AddBackupFiles(mdfFiles);
            // Sets SqlLibLogPlayMode.MaximumAvailable, which none of the
            // Create*ConnectionStringBuilder helpers do. Stores opened here and in the single-file
            // overload can therefore differ from those opened through the builders.
            conBuilder.LogPlayMode = SqlLibLogPlayMode.MaximumAvailable;
            conBuilder.TempPath = TempPath;
            SharePointDataStoreFactory o = new SharePointDataStoreFactory();
            return o.Open(conBuilder, evaluators);
        }

        /// <summary>
        /// Opens the SQL lib data store.
        /// </summary>
        /// <param name="mdfFile">The MDF file.</param>
        /// <param name="evaluators">The evaluators.</param>
        /// <returns></returns>
        public static IPowerControlsDataStore OpenSqlLibDataStore(string mdfFile, EvaluatorContainer evaluators)
        {
            // Data file only, with no log in the list. As with the RBS helper, LogPlayMode is set
            // to MaximumAvailable and the shared TempPath is used.
            SPSqlLibConnectionStringBuilder conBuilder = new SPSqlLibConnectionStringBuilder();
            List<string> mdfFiles = new List<string>();
            mdfFiles.Add(mdfFile);
            conBuilder.AddBackupFiles(mdfFiles);
            conBuilder.LogPlayMode = SqlLibLogPlayMode.MaximumAvailable;
            conBuilder.TempPath = TempPath;
            SharePointDataStoreFactory o = new SharePointDataStoreFactory();
            return o.Open(conBuilder, evaluators);
        }

        /// <summary>
        /// Recursively counts the objects.
        /// </summary>
        /// <param name="rootObject">The root object.</param>
        /// <param name="sites">The sites.</param>
        /// <param name="lists">The lists.</param>
        /// <param name="folders">The folders.</param>
        /// <param name="items">The items.</param>
        public static void RecursiveCountObjects(IPowerControlsObject rootObject, ref uint sites, ref uint lists, ref uint folders, ref uint items)
        {
            // The four counters are passed by reference and only incremented, never reset, so the
            // caller must start them at zero and can add up several roots in one set of variables.
            // The children come from GetChildren with every object type requested.
            ReadOnlyCollection<IPowerControlsObject> myColl = rootObject.GetChildren(PowerControlsObjectTypes.AllObjectTypes);
            // The finally block disposes every child in myColl even when counting, item
            // enumeration or recursion throws partway through.
            try
            {
                foreach (IPowerControlsObject rTemp in myColl)
                {
                    // Counts the child itself by its type. Types other than the four listed leave
                    // all counters unchanged.
                    switch (rTemp.ObjectType)
                    {
                        case PowerControlsObjectType.Site:
                            sites++;
                            break;
                        case PowerControlsObjectType.List:
                            lists++;
                            break;
                        case PowerControlsObjectType.Folder:
                            folders++;
                            break;
                        case PowerControlsObjectType.Item:
                            items++;
                            break;
                        default:
                            break;
                    }

                    // After the child is counted, its items are walked with GetFirstItem and
                    // GetNextItem. The finally block calls CloseItemGet on every path, including
                    // when GetFirstItem returns false or throws.
                    try
                    {
                        IPowerControlsObject firstItem;
                        // A false result means there is nothing to walk. The do-while body then
                        // never runs, so a null firstItem is never read.
                        if (rTemp.GetFirstItem(out firstItem, true))
                        {
                            do
                            {
                                try
                                {
                                    // Items are counted with the same type mapping as children.
                                    // For example, if the root yields one site, the site yields
                                    // one list, and that list's item walk yields three items, the
                                    // totals rise by one site, one list and three items.
                                    switch (firstItem.ObjectType)
                                    {
                                        case PowerControlsObjectType.Site:
                                            sites++;
                                            break;
                                        case PowerControlsObjectType.List:
                                            lists++;
                                            break;
                                        case PowerControlsObjectType.Folder:
                                            folders++;
                                            break;
                                        case PowerControlsObjectType.Item:
                                            items++;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                finally
                                {
                                    // Each item is disposed as soon as it is counted, before the
                                    // next one is fetched, so only one item from the walk is held
                                    // at a time.
                                    IDisposable disposableItem = firstItem as IDisposable;
                                    if (disposableItem != null)
                                    {
                                        disposableItem.Dispose();
                                    }
                                    // Cleared before GetNextItem assigns it again through its out
                                    // parameter.
                                    firstItem = null;
                                }
                            }
                            while (rTemp.GetNextItem(out firstItem));
                        }
                    }
                    finally
                    {
                        // Ends the item walk on rTemp before any recursion into it, so the walk is
                        // closed before the next level starts.
                        rTemp.CloseItemGet();
                    }

                    // Only sites, lists and folders are searched further. Items and other types
                    // are leaves. The call depth grows with the depth of the tree.
                    switch (rTemp.ObjectType)
                    {
                        case PowerControlsObjectType.Site:
                        case PowerControlsObjectType.List:
                        case PowerControlsObjectType.Folder:
                            RecursiveCountObjects(rTemp, ref sites, ref lists, ref folders, ref items);
                            break;

                        default:
                            break;
                    }
                }
            }
            finally
            {
                // Runs after the whole loop, so children that were recursed into are disposed only
                // once their subtrees have been fully counted.
                foreach (IPowerControlsObject child in myColl)
                {
                    IDisposable disposableChild = child as IDisposable;
                    if (disposableChild != null)
                    {
                        disposableChild.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the config content database data provider from the data store.
        /// </summary>
        /// <param name="dataStore"></param>
        /// <returns></returns>
        public static ISharePointContentDatabaseDataProvider GetDbProviderFromDataStore(SharePointDataStore dataStore)
        {
            // The explicit check gives an ArgumentNullException that names the parameter. Without
            // it, Invoke would be called with a null target for an instance method. GetMethod
            // finds the non-public instance method by its exact name, so renaming it makes
            // GetMethod return null and the Invoke call fail. If the method returns something that
            // is not an ISharePointContentDatabaseDataProvider, the 'as' cast yields null instead
            // of throwing.
            if (dataStore == null) throw new ArgumentNullException("dataStore");
            // Use reflection to obtain the protected data
            // Note: This is really only for test usage, not shipping code.
            return typeof(SharePointDataStore).GetMethod("GetConfigContentDatabaseDataProvider",
                BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dataStore, null)
                as ISharePointContentDatabaseDataProvider;
        }
        #endregion
    }
}
