/*
 * Supports RBS configuration across providers. CommandLineArgumentPrescan removes the
 * -rbsfilestream and -rbsstorsimple switch/value pairs from a command line, stores their values in
 * static lists and returns the arguments that remain. Callers then read FileStreamArgs, which
 * empties its list on each read, and StorSimpleArgs, which stays until the next prescan or clear.
 * For the database OEM check, the DoIsAValidOEMPath hook and DatabasePath must both be set before
 * DatabasePassesOEMCheck is called. The interfaces define how plugins, provider lists,
 * configurator UIs and database helpers exchange data readers, blob-store sizes and configuration
 * controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.ObjectModel;

using Valnenix.Controls;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon
{
    /// <summary>
    /// Holds one -rbsstorsimple value split at its first '=': "C:\Old=D:\New" gives orgPath
    /// "C:\Old" and newPath "D:\New", while an item with no '=' becomes orgPath with an empty
    /// newPath.
    /// </summary>
    public class StorSimpleCLIINfo
    {
        string orgPath;

        string newPath;

        public StorSimpleCLIINfo (string commandLineItem)
        {
            // Only the first '=' splits the item, so "a=b=c" gives orgPath "a" and newPath "b=c".
            int index = commandLineItem.IndexOf('=');
            if (-1 == index)
            {
                this.newPath = "";
                this.orgPath = commandLineItem;
            }
            else
            {
                this.newPath = commandLineItem.Substring(index + 1);
                this.orgPath = commandLineItem.Substring(0, index);
            }
        }

        /// <summary>
        /// Lowercasing happens on each read; the stored paths keep the case they were given.
        /// </summary>
        public string OrgPathLowerCase
        {
            get
            {
                return this.orgPath.ToLower();
            }
        }

        public string NewPathLowerCase
        {
            get
            {
                return this.newPath.ToLower();
            }
        }
    }

    public class ApplicationInfo
    {
        string myTitle;
        string myVersion;

        /// <summary>
        /// Takes the title from the entry assembly's AssemblyTitleAttribute and the version from
        /// its assembly name, so both depend on the host executable.
        /// </summary>
        public ApplicationInfo()
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.GetEntryAssembly();
            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyTitleAttribute));

            myTitle = titleAttribute.Title;
            myVersion = asm.GetName().Version.ToString();
        }

        /// <summary>
        /// Uses the supplied strings as they are, with no reflection.
        /// </summary>
        public ApplicationInfo(string title, string version)
        {
            this.myVersion = version;
            this.myTitle = title;
        }

        /// <summary>
        /// Returns the version of the given assembly
        /// </summary>
        public static string AssemblyVersion(System.Reflection.Assembly asm)
        {
            System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(asm, typeof(System.Reflection.AssemblyTitleAttribute));
            return asm.GetName().Version.ToString();
        }

        public string Title
        {
            get { return myTitle; }
        }

        public string Version
        {
            get { return myVersion; }
        }

        public string TitleAndVersion
        {
            get
            {
                return this.Title + " v" + this.Version;
            }
        }
    }

    /// <summary>
    /// All of the state here is static and shared by every caller, and the constructor ignores its
    /// fetcher argument, so instances carry no state.
    /// </summary>
    public class RBSCommonSupport
    {
        public RBSCommonSupport(BrandedStringFetcher brandedStringFetcher)
        {

        }

        //---------------------------------------------------------------------
        private static bool GotAValueForParam(string switchId, string[] args, ref int index, out string value)
        {
            // The switch match ignores case, and the switch counts only when another argument
            // follows it. A switch given as the last argument returns false, and the caller keeps
            // it as an ordinary argument.
            if ((args[index].ToLower() == switchId.ToLower()) &&
                    (index + 1 < args.Length))
            {
                // Moving the shared index onto the value means the caller's loop increment then
                // skips past it, so the value never reaches the remaining argument list.
                ++index;
                value = args[index];
                return true;
            }

            value = String.Empty;

            return false;
        }

        private static void ClearCLIOptions()
        {
            // Both lists are replaced rather than cleared, so a ReadOnlyCollection taken earlier
            // from StorSimpleArgs still shows the old entries.
            fileStreamArgs = new List<string>(); 
            storSimpleArgs = new List<StorSimpleCLIINfo>(); 
        }
        
        //---------------------------------------------------------------------
        private static List<string> fileStreamArgs = new List<string>();

        //---------------------------------------------------------------------
        public static List<string> FileStreamArgs
        { 
            get 
            {
                // The getter drains the list: the first read returns a copy of the paths, and
                // later reads return an empty list until another prescan adds more.
                List<string> newList = new List<string>(fileStreamArgs);
                fileStreamArgs.Clear();
                return newList;
            } 
        }

        //---------------------------------------------------------------------
        private static List<StorSimpleCLIINfo> storSimpleArgs = new List<StorSimpleCLIINfo>();

        //---------------------------------------------------------------------
        public static System.Collections.ObjectModel.ReadOnlyCollection<StorSimpleCLIINfo> StorSimpleArgs
        {
            // This wraps the current list without copying or draining it, so repeated reads see
            // the same entries.
            get { return storSimpleArgs.AsReadOnly(); }
        }
        //---------------------------------------------------------------------
        public static List<string> CommandLineArgumentPrescan(string[] args)
        {
            // Clearing first ensures the lists hold only values from this call's arguments.
            ClearCLIOptions();
            
            List<string> argList = new List<string>();

            for (int i = 0; i < args.Length; ++i)
            {
                string thepath;
                // With args {"-RBSFileStream", "C:\X", "/q"}, the first two arguments are
                // consumed, "c:\x" is stored lowercased, and the method returns ["/q"].
                if (GotAValueForParam("-rbsfilestream", args, ref i, out thepath))
                {
                    thepath = thepath.ToLower();
                    fileStreamArgs.Add(thepath);
                }
                else if (GotAValueForParam("-rbsstorsimple", args, ref i, out thepath))
                {
                    // A "*" value is consumed together with its switch but is not recorded, so it
                    // leaves no StorSimple entry.
                    if (thepath != "*")
                    {
                        storSimpleArgs.Add(new StorSimpleCLIINfo(thepath));
                    }
                }
                else
                {
                    // Arguments that are not a recognised switch/value pair pass through in their
                    // original order and case.
                    argList.Add(args[i]);
                }
            }

            return argList;
        }


        public static void ClearCommandLineOptions()
        {
            ClearCLIOptions();
        }

        //---------------------------------------------------------------------
        public static void AddPathForDeferredOEMCheck(string path)
        {
            // Paths are appended with no duplicate check, so the same path may be queued more than
            // once.
            deferredPathsForOEMCheck.Add(path);
        }

        public static void ClearDeferredOEMPaths()
        {
            // A new list replaces the old one, so any reference previously obtained from
            // DeferredOEMPaths keeps its old contents.
            deferredPathsForOEMCheck = new List<string>();
        }
        //---------------------------------------------------------------------
        private static List<string> deferredPathsForOEMCheck = new List<string>();

        public static List<string> DeferredOEMPaths
        {
            // This returns the live list rather than a copy, so changes made by callers affect the
            // queued paths.
            get { return deferredPathsForOEMCheck; }
        }

        /// <summary>
        /// Successful and Completed share the value of Success (2), so all three compare equal.
        /// </summary>
        public enum RBSConfigurationResult
        {
            Cancelled = 0,
            Skipped = 1,
            Success = 2,
            Previous = 3,
            Next = 4,
            Unsuccessful = 5,
            NotApplicable = 6,
            Successful = Success,
            Completed = Success,
        }

        public enum RBSPlugInConfigStatus
        {
            Incomplete = 0,
            Complete = 1,
        };

        /// <summary>
        /// The hook stays null until a caller assigns it, and DatabasePassesOEMCheck invokes it
        /// directly, so the hook must be set before that check runs.
        /// </summary>
        private static IsAValidOEMPath isAValidOEMPath = null;

        public static IsAValidOEMPath DoIsAValidOEMPath
        {
            get { return isAValidOEMPath; }
            set { isAValidOEMPath = value; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Delegate for the FileStream configurator to get a string from the configurator.
        /// 
        /// This allows localised versions of strings to used by stand-alone and combined providers.
        /// </summary>
        /// <param name="stringID">The ID of the string</param>
        /// <returns>The localised string</returns>
        public delegate string BrandedStringFetcher(string stringID);

        //---------------------------------------------------------------------
        /// <summary>
        /// Delegate for telling the provider if the configurator is valid
        /// </summary>
        public delegate void ConfigurationValidityState(bool configuratorIsValid);

        //---------------------------------------------------------------------
        /// <summary>
        /// Delegate for telling the provider to display its help
        /// </summary>
        public delegate void DisplayConfigurationHelp(string rbsProviderName);

        //---------------------------------------------------------------------
        /// <summary>
        /// Delegate for telling the provider to display a invalid container message
        /// </summary>
        public delegate void DisplayErrorInvalidContainer(string filePath, int reason);

        //---------------------------------------------------------------------
        /// <summary>
        /// Delegate for telling the UI helper it can continue in spite of unsupportedProviders
        /// </summary>
        public delegate bool ContinueOpeningWithUnsupportedProviders(List<string> providerList);

        //---------------------------------------------------------------------
        public delegate bool IsAValidOEMPath(string path, out string errorMessage);

        /// <summary>
        /// The path is write-only from outside and is read only by DatabasePassesOEMCheck, so set
        /// it before that check.
        /// </summary>
        private static string databasePath;

        public static string DatabasePath { set { databasePath = value; } }

        //---------------------------------------------------------------------
        public static bool DatabasePassesOEMCheck(out string errorMessage)
        {
            // The stored database path is passed to the hook, and errorMessage is whatever the
            // hook writes; the result matches the hook's answer.
            if (DoIsAValidOEMPath(databasePath, out errorMessage))
            {
                return true;
            }
            return false;
        }
    }

    //=========================================================================
    public interface IRBSConfigurator
    {
        /// <summary>
        /// A configurator returns a Control holding its settings UI, built from the supplied info.
        /// ConfiguratorClosing then reports whether the user accepted those settings.
        /// </summary>
        Control PopulateConfigurationControls(IRBSConfiguratorInfo configuratorInfo);
        void ConfiguratorClosing(bool accepted);
    }

    //---------------------------------------------------------------------
    /// <summary>
    /// Contains information that cannot be held by the provider about the configuror state.
    /// </summary>
    public interface IRBSConfiguratorInfo
    {
        /// <summary>
        /// Supplies what a configurator needs from its host: the parent control, a callback to
        /// report whether the settings are valid, a connection string, and the database and UI
        /// helpers.
        /// </summary>
        Control ParentControl { get; }
        RBSCommonSupport.ConfigurationValidityState ValidationSignal { get; }
        string DatabaseConnectionString { get; }
        IRBSDatabaseConfigurationHelper DatabaseConfigurator { get; }
        IRBSConfiguratorUIHelper ConfiguratorUIHelper { get; }
    }

    //---------------------------------------------------------------------
    public interface IRBSConfiguratorUIHelper
    {
        /// <summary>
        /// The int reason matches the return value of
        /// IRBSDatabaseConfigurationHelper.FileStreamContainerIsValid, and it is passed to the
        /// DisplayErrorInvalidContainer delegate shape.
        /// </summary>
        void FileStream_DisplayInvalidContainer(string filePath, int reason);
        bool ContinueOpeningWithUnsupportedProviders(List<String> providerList);

        string STR_RBS_UI_GROUPBOX { get; }
        string STR_RBS_UI_GROUPBOX_NO_X_OF_Y { get; }
        /// <summary>
        /// Configuration data is read and written as string arrays under a string id; the setter
        /// returns a bool.
        /// </summary>
        string[] GetConfigurationData(string configId);
        bool SetConfigurationData(string configId, string[] newValue);
        string ButtonNextCaption { get; }
        string ButtonFinishCaption { get; }

        void DisplayHelp(string rbsProviderName);
        bool ValidateLicensing(string rbsProviderName);
    }

    public interface IRBSDatabaseDataProvider : ISupportAsyncOperationInfo
    {
        /// <summary>
        /// Gives providers access to blob-store and table data as IDataReader results, along with
        /// identifiers of the store and database.
        /// </summary>
        byte[] StoreBlobId { get; }
        short BlobStoreId { get; }
        IDataReader GetBlobStream(string tableName, int tableNumber, string schemaSuffix);
        IRBSBlobStoreRow GetBlobStoresRow();
        IDataReader GetOwners();
        /// <summary>
        /// Follows the Try pattern: the bool tells whether table names were found for the owner,
        /// and the names come back in a read-only collection.
        /// </summary>
        bool TryGetTableNames(string ownerName, out ReadOnlyCollection<string> tables);
        string DBName { get; }
        IDataReader GetBlobSizes(string tableName);
        IDataReader GetBlobSizesFromRbsInternalBlobs(int blobStoreId);
    }

    public interface IRBSPoolsReaderProvider : ISupportAsyncOperationInfo
    {
        /// <summary>
        /// Yields a reader over internal pools, which IRBSProvider.GetRBSSizeForBlobStore receives
        /// through this interface.
        /// </summary>
        IDataReader GetReaderForInternalPools();
    }


    //=========================================================================
    public interface IRBSBlobStoreRow : IDisposable
    {
        /// <summary>
        /// The row is IDisposable, so callers of GetBlobStoresRow should dispose it once they have
        /// read the provider id and location.
        /// </summary>
        string ProviderId { get; }
        string BlobStoreLocation { get; }
    }

    //=========================================================================
    public interface IRBSDatabaseConfigurationHelper
    {
        /// <summary>
        /// Database-side operations used during configuration: adding a FileStream header, checking
        /// a container, and reading blob-store rows.
        /// </summary>
        uint FileStreamAddHeader(string filePath);

        bool FileStreamContainerIsInitialised { get; }
        /// <summary>
        /// Returns an int code rather than a bool; that code is the reason passed to
        /// FileStream_DisplayInvalidContainer.
        /// </summary>
        int FileStreamContainerIsValid(string filePath);

        IDataReader GetBlobStoresRow();
    }

    //=========================================================================
    public interface IRBSProviderList
    {
        //---------------------------------------------------------------------
        IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, byte[] storePoolId, string outputFilename, out int streamColumn, out bool wroteToFile);


        //---------------------------------------------------------------------
        ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, string providerName, IRBSPoolsReaderProvider provider);

        //---------------------------------------------------------------------
        /// <summary>
        /// Support for demand configuration/'data portal creation' (DPC) configuration.
        /// 
        /// This interface supports the configuration of all registered RBS providers.
        /// </summary>
        /// <param name="databaseConfigurator">Support for the actual configuration of the database.</param>
        /// <param name="configuratorUIHelper">Support for the insertion of the USER INTERFACE controls of an individual provider.</param>
        RBSCommonSupport.RBSConfigurationResult ConfigureProviders(IRBSDatabaseConfigurationHelper databaseConfigurator, IRBSConfiguratorUIHelper configuratorUIHelper);

        //---------------------------------------------------------------------
        bool AreConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator);

        //---------------------------------------------------------------------
        List<string> UnsupportedProviders { get; }
    }

    //=========================================================================
    public interface IRBSProvider
    {
        /// <summary>
        /// A provider reads blob data for a store pool, either as a reader or by writing to
        /// outputFilename. The out parameters give the stream column and say whether a file was
        /// written.
        /// </summary>
        string ProviderName { get; }

        //---------------------------------------------------------------------
        IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, byte[] storePoolId, string outputFilename, out int  streamColumn, out bool wroteToFile);

        //---------------------------------------------------------------------
        ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, IRBSPoolsReaderProvider provider);

        //---------------------------------------------------------------------
        /// <summary>
        /// identifies if the provider has been configured
        /// </summary>
        bool IsConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator);
    }

    //=========================================================================
    public interface IRBSPlugin : IRBSProvider, IRBSConfigurator
    {
        /// <summary>
        /// A plugin combines the provider and configurator roles and adds a unique name, a
        /// duplicate-providers flag, and core configuration given as an XDocument with a blob-store
        /// id.
        /// </summary>
        string UniqueName { get; }

        bool DuplicateProvidersNeeded { get; }

        //---------------------------------------------------------------------
        void SetCoreConfiguration(XDocument coreConfiguration, int blobStoreId);
    }
}
