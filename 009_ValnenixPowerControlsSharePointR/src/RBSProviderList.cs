using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    /// <summary>
    /// Handles a list of RBS providers
    /// </summary>
    public class RBSProviderList : IRBSProviderList
    {
        /// <summary>
        /// List of providers
        /// </summary>
        List<IRBSPlugin> pluginList = new List<IRBSPlugin>();

        /// <summary>
        /// List of unsupported provider names
        /// </summary>
        List<string> unsupportedProviders = new List<string>();

        /// <summary>
        /// Returns a list of unsupported providers
        /// </summary>
        /// <returns>List of provider names</returns>
        public List<string> UnsupportedProviders
        {
            get
            {
                return unsupportedProviders;
            }
        }
        #region IRBSProviderList Members

        /// <summary>
        /// Gets a data reader for a blob
        /// </summary>
        /// <param name="databaseDataProvider">Information about the database</param>
        /// <param name="storePoolId">Id of the pool containing the blob</param>
        /// <param name="outputFilename">Filename where the data blob should be written to</param>
        /// <param name="streamColumn">Which column does the contents come in</param>
        /// <param name="wroteToFile">Whether the result was written to the file</param>
        /// <returns>
        /// DataReader for blob
        /// </returns>
        public IDataReader
            GetDataReader(IRBSDatabaseDataProvider databaseDataProvider,
                          byte[] storePoolId, string outputFilename,
                          out int streamColumn, out bool wroteToFile)
        {
            string methodName = "RBSProviderList.GetDataReader";
            
            Logger.MethodStart(methodName,
                databaseDataProvider.DBName);

            try
            {
                using
                (
                    IRBSBlobStoreRow storeInfo = databaseDataProvider.GetBlobStoresRow()
                )
                {
                    string storageProviderID = storeInfo.ProviderId;

                    foreach (IRBSPlugin plugin in pluginList)
                    {
                        if (plugin.UniqueName == storageProviderID)
                        {
                            return ((IRBSProvider)plugin).GetDataReader(databaseDataProvider, storePoolId,
                                outputFilename, out streamColumn, out wroteToFile);
                        }
                    }

                    //storeInfo will be disposed here automatically!
                }

                throw new ERBSUnableToObtainProviderInformation(databaseDataProvider.DBName);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Gets the Rbs size for the blob store
        /// </summary>
        /// <param name="dbProvider">The db provider to get info from</param>
        /// <param name="providerName">The provider whose size is to be calculated</param>
        /// <returns>The size of the blob store</returns>
        public ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, 
            string providerName, IRBSPoolsReaderProvider provider)
        {
            string methodName = "RBSProviderList.GetRBSSize";
            
            Logger.MethodStart(methodName,
                dbProvider.DBName);

            try
            {
                foreach (IRBSPlugin plugin in pluginList)
                {
                    if (plugin.UniqueName == providerName)
                    {
                        return ((IRBSProvider)plugin).GetRBSSizeForBlobStore(dbProvider, provider);
                    }
                }

                throw new ERBSUnableToObtainProviderInformation(dbProvider.DBName);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Configures all the providers
        /// </summary>
        /// <param name="databaseConfigurator">Database related provider</param>
        /// <param name="configuratorUIHelper">UI related provider</param>
        /// <returns>If there was a change to the configuration</returns>
        public RBSConfigurationResult ConfigureProviders(IRBSDatabaseConfigurationHelper databaseConfigurator,
            IRBSConfiguratorUIHelper configuratorUIHelper)
        {
            string methodName = "RBSProviderList.ConfigureProviders";

            Logger.MethodStart(methodName);
            
            RBSConfigurationResult result = RBSConfigurationResult.Completed;

            try
            {
                // query if OK to open with unsupported providers
                if (unsupportedProviders.Count > 0 &&
                    !configuratorUIHelper.ContinueOpeningWithUnsupportedProviders(unsupportedProviders))
                {
                    result = RBSConfigurationResult.Cancelled;

                    return result;
                }

                result = ConfigurePlugins(databaseConfigurator, configuratorUIHelper, this.pluginList);

                if (result == RBSConfigurationResult.Completed)
                {
                    //just double-check that all required skips are valid
                    foreach (IRBSPlugin plugin in pluginList)
                    {
                        if (!((IRBSProvider)plugin).IsConfigured(databaseConfigurator))
                        {
                            result = RBSConfigurationResult.Skipped;
                            break;
                        }
                    }
                }

                return result;
            }
            finally
            {
                Logger.MethodEnd(methodName, result);
            }
        }

        /// <summary>
        /// Performs the actual plugin configuration process.
        /// Controlled by the master configuration process.
        /// </summary>
        /// <param name="databaseConfigurator"></param>
        /// <param name="configuratorUIHelper"></param>
        /// <param name="pluginsToConfigure"></param>
        /// <returns></returns>
        private static RBSConfigurationResult
            ConfigurePlugins(IRBSDatabaseConfigurationHelper databaseConfigurator,
                IRBSConfiguratorUIHelper configuratorUIHelper, List<IRBSPlugin> pluginsToConfigure)
        {
            RBSConfigurationResult result = RBSConfigurationResult.Completed;

            // handle provider configuration
            if (pluginsToConfigure.Count > 0)
            {
                result = RBSConfigurationResult.Cancelled;

                int index = 0;

                // go through all providers
                do
                {
                    Logger.Write(string.Format("'{0}' is going to be configured.", pluginsToConfigure[index].UniqueName));

                    result = RBSHandler.ConfigureRBSProvider(pluginsToConfigure[index], databaseConfigurator,
                        configuratorUIHelper, index, pluginsToConfigure.Count);

                    switch (result)
                    {
                        // cancel: abort import
                        case RBSConfigurationResult.Cancelled:
                            Logger.Write("Provider configuration was cancelled.");

                            break;

                        // skip: stop configuring
                        case RBSConfigurationResult.Skipped:
                            Logger.Write("Provider configuration was skipped.");

                            break;

                        // previous: go back
                        case RBSConfigurationResult.Previous:

                            Logger.Write("Provider configuration Previous.");
                            
                            --index;
                            break;

                        // next: go forward if possible, or else complete
                        case RBSConfigurationResult.Next:

                            Logger.Write("Provider configuration Next.");

                            ++index;

                            if (index >= pluginsToConfigure.Count)
                            {
                                result = RBSConfigurationResult.Completed;
                            }
                            break;
                    }

                } while (result == RBSConfigurationResult.Previous || result == RBSConfigurationResult.Next);
            }

            return result;
        }

        /// <summary>
        /// Evaluates if the providers are configured correctly and
        /// completely
        /// </summary>
        /// <param name="databaseConfigurator">Database helper</param>
        /// <returns>
        /// The evaluation result
        /// </returns>
        public bool AreConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator)
        {
            // go through all providers
            foreach (IRBSPlugin plugin in pluginList)
            {
                if (!((IRBSProvider)plugin).IsConfigured(databaseConfigurator))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region RBSProviderList

        /// <summary>
        /// Adds a new supported provider to the list
        /// </summary>
        /// <param name="provider">New provider</param>
        internal void AddSupportedProvider(IRBSPlugin provider)
        {
            //before we add it.. make sure it is not a duplicate...
            //not a concurrent one.

            foreach (IRBSPlugin existingProvider in pluginList)
            {
                if (existingProvider.UniqueName == provider.UniqueName)
                {
                    if (!existingProvider.DuplicateProvidersNeeded)
                    {
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("Concurrent provider duplication is not supported.");
                    }
                }
            }


            //add the provider, since it is not a duplicate.
            pluginList.Add(provider);
        }

        /// <summary>
        /// Validates the list of providers
        /// </summary>
        internal void Validate()
        {
            string unsupportedProvidersString = "";

            foreach (IRBSPlugin plugin in pluginList)
            {
                if (-1 == unsupportedProvidersString.IndexOf(
                    string.Format("'{0}'", plugin.UniqueName)))
                {
                    if (!string.IsNullOrEmpty(unsupportedProvidersString))
                    {
                        unsupportedProvidersString += ", ";
                    }

                    unsupportedProvidersString += "'" + plugin.UniqueName + "'";
                }
            }
        }

        /// <summary>
        /// Adds a name to the unsupported provider list
        /// </summary>
        /// <param name="providerName">Name of unsupported provider</param>
        internal void AddUnsupportedProvider(string providerName)
        {
            if (!unsupportedProviders.Contains(providerName))
            {
                unsupportedProviders.Add(providerName);
            }
        }

        #endregion
    }
}
