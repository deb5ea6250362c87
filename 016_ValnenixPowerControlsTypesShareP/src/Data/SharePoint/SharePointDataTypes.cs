using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Valnenix.Data.SqlLib;

namespace Valnenix.Data.SharePoint
{
    /// <summary>The properties of one content database.</summary>
    public class ContentDatabaseProperties
    {
        public string SharePointVersionString { get; set; }
        public DatabaseProperties DatabaseProperties { get; set; }
    }

    /// <summary>A user of a site collection.</summary>
    public class SharePointUserInformation
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Title { get; set; }
        public byte[] SystemId { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public int Flags { get; set; }
        public bool DomainGroup { get; set; }
        public int Deleted { get; set; }
    }

    /// <summary>Opens a content database from its files (database, log, file-stream header) rather than from a server.</summary>
    public class SPSqlLibConnectionStringBuilder : DbConnectionStringBuilder
    {
        private const string FilesKey = "Files";

        public void AddBackupFiles(IList<string> files)
        {
            // Appends to the paths already stored, without removing duplicates. Files {"a.mdf"}
            // plus {"a.ldf"} is stored as "a.mdf|a.ldf".
            this[FilesKey] = string.Join("|", Files.Concat(files));
        }

        public IList<string> Files
        {
            get
            {
                object files;
                // An absent key gives an empty list. Otherwise the stored string is split on '|',
                // so a path containing '|' comes back as two entries.
                return TryGetValue(FilesKey, out files) ? ((string)files).Split('|') : new string[0];
            }
        }

        public string TempPath
        {
            // Null when no temporary path has been set.
            get { object v; return TryGetValue("TempPath", out v) ? (string)v : null; }
            set { this["TempPath"] = value; }
        }

        public SqlLibLogPlayMode LogPlayMode
        {
            // Stored as the enum's name. An unset key reads as None, and a name Enum.Parse does
            // not know throws.
            get { object v; return TryGetValue("LogPlayMode", out v) ? (SqlLibLogPlayMode)System.Enum.Parse(typeof(SqlLibLogPlayMode), (string)v) : SqlLibLogPlayMode.None; }
            set { this["LogPlayMode"] = value.ToString(); }
        }
    }
}
