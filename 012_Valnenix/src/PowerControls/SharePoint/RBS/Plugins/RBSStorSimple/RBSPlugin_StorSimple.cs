/*
 * A blob-store plug-in that finds externally stored content as files under configured share paths
 * and streams it back to the host. The settings panel comes from a configurator made by an
 * injectable factory. Only an accepted close copies that configurator's paths into the plug-in,
 * and both GetDataReader and IsConfigured depend on those paths. GetDataReader builds a file path
 * from the store pool GUID and the blob GUID, tries each path in order and returns the first file
 * found. Store sizes are totals of the database's blob size column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Data;
using System.Xml.Linq;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;


namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple
{
    public class RBSPlugin_StorSimple : IRBSPlugin, IRBSConfigurator, IRBSProvider
    {
        #region Fields

        // The configurator used to handle things like installation and migration
        private IRBSStorSimpleConfiguratorFactory configuratorFactory;
        /// <summary>
        /// Replaced each time the settings panel opens; the paths field is only ever set from it,
        /// so non-null paths imply a configurator exists.
        /// </summary>
        private IRBSStorSimpleConfigurator configurator;

        // Path to content in blob store
        private List<string> paths;

        #endregion Fields


        #region Helper Methods

        /// <summary>
        /// Constructs a storePoolId from its component parts
        /// </summary>
        /// <param name="storePoolId"></param>
        /// <returns></returns>
        private Guid DecodeStorePoolId(byte[] storePoolId)
        {
            byte[] guidBytes = new byte[16];
            // Only the first 16 bytes are used; an array shorter than 16 bytes makes Array.Copy
            // throw, and extra bytes are ignored.
            Array.Copy(storePoolId, 0, guidBytes, 0, 16);

            return new Guid(guidBytes);
        }
        #endregion Helper Methods


        #region Constructors
        public RBSPlugin_StorSimple()
        {
            // The default constructor uses the concrete factory, while the other constructor lets
            // the caller supply one.
            configuratorFactory = new RBSStorSimpleConfiguratorFactory();
        }

        public RBSPlugin_StorSimple(IRBSStorSimpleConfiguratorFactory factory)
        {
            configuratorFactory = factory;
        }
        #endregion Constructors


        #region IRBSPlugin implementation
        /// <summary>
        /// Unique name for this provider, must not contain whitespace
        /// </summary>
        public string UniqueName
        {
            get { return RBSStorSimpleConfigurator.ProviderName; }
        }

        /// <summary>
        /// Calculates the BlobStore size of the external instance. Note this will be different from the size as known to SQL
        /// Can cancel by setting Canceled to true in the AsyncInfo object
        /// </summary>
        /// <returns></returns>
        public ulong CalculateBlobStoreSize(IRBSDatabaseDataProvider databaseProvider)
        {
            string METHOD = "RBSPlugin_StorSimple.CalculateBlobStoreSize";
            Logger.MethodStart(METHOD, new object[] {databaseProvider.DBName});

            try
            {
                ulong size = 0;

                // Sums the Int64 in column 0 of every size row; e.g. rows of 100 and 250 give 350,
                // and an empty reader gives 0.
                using (IDataReader reader = databaseProvider.GetBlobSizesFromRbsInternalBlobs((int)databaseProvider.BlobStoreId))
                {
                    while (reader.Read())
                    {
                        // Cancellation is checked once per row and returns 0 rather than a partial
                        // total.
                        if ((databaseProvider.AsyncOperationInfo != null) && databaseProvider.AsyncOperationInfo.Canceled) return 0;
                        size += (ulong)reader.GetInt64(0);
                    }
                }
                return size;
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
            
        }

        /// <summary>
        /// Gets the substore size for this Blob Store, used when scanning SPIL. Can return 0 if unable to calculate, say if the storage is not addressed via a path
        /// </summary>
        /// <param name="dbProvider">Database Data Provider.</param>
        /// <param name="provider">Provider.</param>
        /// <returns>Returns the substore size for this Blob Store, used when scanning SPIL</returns>
        public ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, IRBSPoolsReaderProvider provider)
        {
            // Returns the same total as CalculateBlobStoreSize, so a cancelled scan also yields 0
            // here.
            return this.CalculateBlobStoreSize(dbProvider);
        }

        /// <summary>
        /// Set the Core Configuration which will be used in HashForStream
        /// </summary>
        /// <param name="coreConfiguration"></param>
        
        public void SetCoreConfiguration(XDocument coreConfiguration, int blobStoreId)
        {

        }

        /// <summary>
        /// HotFix 100.17 introduced this.  It allows plugins to request that we make a copy of our database object for each Blob Store thread.  We should
        /// only return "true" if we're not thread safe.  This will have a performance impact.
        /// </summary>
        public bool DuplicateProvidersNeeded
        {
            // False means the host shares this one instance across Blob Store threads.
            get { return false; }
        }
        #endregion IRBSPlugin implementation


        #region IRBSConfigurator implementation

        /// <summary>
        /// Called in response to configuration request, should return a Control containing suitable UI for configuration
        /// </summary>
        /// <filter>Validation</filter>
        /// <returns>User control</returns>
        public Control PopulateConfigurationControls(IRBSConfiguratorInfo configuratorInfo)
        {
            // This local shadows the paths field and holds the previous configurator's paths, so a
            // reopened panel starts from the last paths entered.
            List<string> paths = null;

            if (configurator != null) paths = configurator.Paths;
            // The new configurator replaces the old one even if this panel is later cancelled.
            configurator = configuratorFactory.CreateRBSStorSimpleConfigurator(configuratorInfo);

            return configurator.InitialiseAndGetFocusedControl(paths);
        }

        /// <summary>
        /// Called in when the configurator has finished
        /// </summary>
        /// <filter>Validation</filter>
        /// <param name="accepted">True if the settings were accepted (so it is worth proceeding, false otherwise</param>
        public void ConfiguratorClosing(bool accepted)
        {
            if (accepted)
            {
                // On cancel nothing is copied, so the paths field keeps the value from the last
                // accepted close, or null if none. Paths the configurator did not validate (licence,
                // folders) are not taken, so no blob is read through them.
                configurator.ConfiguratorClosing();
                paths = configurator.ConfigurationValidated ? configurator.Paths : null;
            }
        }
        #endregion IRBSConfigurator


        #region IRBSProvider implementation
        #region Streaming and Sizing
        /// <summary>
        /// Called when there is a request for data. 
        /// To minimise memory consumption the method should return an IDataReader where the content data column is the first column.
        /// If the content can be provided as a disk file, set wroteToFile to true and write the content to the file referenced in outputFilename.
        /// Otherwise set streamColumn to the index of the data column and return a suitable IDataReader object. GetOrdinal method will not be used
        /// </summary>
        /// <filter>Streaming</filter>
        /// <param name="databaseDataProvider">IRBSDatabaseDataProvider contains all the methods for accessing the RBS database and the Blob Stores, including SQL. Define. Provide content, Size.</param>
        /// <param name="storePoolId">Contains information on where to look for the blobs.</param>
        /// <param name="outputFilename">If wroteToFile is true in the return value it is expected that the content has been written to this file</param>
        /// <param name="streamColumn">Mandatory - if wroteToFile is false, should point to the column that contains the content. This is usually 0.</param>
        /// <param name="wroteToFile">If true, the content data has been written to outputFileName and will be streamed as a file from there.
        /// If false the content data is read from the IDataReader object as normal</param>
        /// <returns>Return an IDataReader containing the raw content data</returns>
        public IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, byte[] storePoolId, string outputFilename, out int streamColumn, out bool wroteToFile)
        {
            string METHOD = "RBSPlugin_StoreSimple.GetDataReader";
            Logger.MethodStart(METHOD, new object[] {databaseDataProvider.DBName});

            // Both out values are assigned before the try, so they are set even when the method
            // throws.
            streamColumn = 0;
            wroteToFile = false;

            try
            {
                // Format "D" yields the 36-character hyphenated GUID text used as the pool folder
                // name.
                string poolId = this.DecodeStorePoolId(storePoolId).ToString("D");
                using (IRBSBlobStoreRow blobStoreRow = databaseDataProvider.GetBlobStoresRow())
                {
                    // The variable named empty holds this blob GUID's "D" text; its last four
                    // characters pick the subfolder.
                    Guid blobId = new Guid(databaseDataProvider.StoreBlobId);
                    string empty = blobId.ToString("D");

                    // Extracted to a static method so it can be reused by the join test plugin configuration
                    RBSStorSimpleConfigurator.ExtractLocations(blobStoreRow.BlobStoreLocation);

                    // With no accepted configuration, paths is null and the method goes straight
                    // to the throw below.
                    if (paths != null)
                    {
                        foreach (string path in paths)
                        {
                            // The loop variable of a foreach can't be reassigned, so a copy takes
                            // the trailing backslash.
                            string pathCopy = path;
                            if (!String.IsNullOrEmpty(pathCopy))
                            {
                                if (pathCopy[pathCopy.Length - 1] != '\\')
                                {
                                    pathCopy += "\\";
                                }

                                // E.g. path D:\Store and a blob GUID ending in 4e5f give
                                // D:\Store\{pool GUID}\4e5f\{blob GUID}.ssblob.
                                string fullpath = String.Format("{0}{1}\\{2}\\{3}.ssblob", pathCopy, poolId, empty.Substring(empty.Length - 4), empty);

                                if (File.Exists(fullpath))
                                {
                                    wroteToFile = false;
                                    // The first path with an existing file wins; with wroteToFile
                                    // false, the caller reads the content from column 0 of this
                                    // reader.
                                    return new FileStreamDataReader(fullpath, false);
                                }
                                else
                                {
                                    // A missing file is only logged, and the next path is tried.
                                    Logger.Write(String.Format("{0} - Couldn't find path '{1}'", METHOD, fullpath), TraceLevel.Warning);
                                }
                            }
                        }
                    }

                    wroteToFile = false;
                    // Reached when no path holds the file; the blob GUID goes into the error, and
                    // the finally block still logs the method's end.
                    throw new ERBSIOError(empty, "Couldn't StorSimple find blob stream");
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
        }

        #endregion

        /// <summary>
        /// Return true if the provider is configured, false otherwise
        /// </summary>
        /// <returns></returns>
        public bool IsConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator)
        {
            // Needs both an accepted close, which sets paths, and the configurator's own
            // validation flag.
            return (paths != null) && configurator.ConfigurationValidated;
        }

        /// <summary>
        /// BLOB provider name used as registry subkey
        /// </summary>
        public string ProviderName
        {
            get { return RBSStorSimpleConfigurator.ProviderNameFriendly; }
        }
        #endregion IRBSProvider implementation
    }
}
