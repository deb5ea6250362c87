/*
 * Stands in for a real provider list: it satisfies IRBSProviderList, but every member throws the
 * ERBSException given to the constructor, so any caller using it fails with that stored error on
 * first use instead of reading blobs or configuring providers.
 */
using System.Collections.Generic;
using System.Data;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    public class RBSProviderWarningHandler : IRBSProviderList
    {
        #region Private Data

        /// <summary>
        /// The exception rethrown by every member; if it is null, each throw raises a
        /// NullReferenceException instead.
        /// </summary>
        ERBSException rbsException;

        string dbName;

        #endregion

        #region RBSProviderWarningHandler

        public RBSProviderWarningHandler( ERBSException rbsException, string dbName)
        {
            this.rbsException = rbsException;
            this.dbName = dbName;
        }

        #endregion

        #region IRBSProviderList Members

        public IDataReader GetDataReader(IRBSDatabaseDataProvider databaseDataProvider, 
            byte[] storePoolId, string outputFilename, out int streamColumn, 
            out bool wroteToFile)
        {
            // The out parameters need no assignment here because the method always throws before
            // returning.
            throw rbsException;
        }

        public RBSConfigurationResult 
            ConfigureProviders(IRBSDatabaseConfigurationHelper databaseConfigurator, 
                IRBSConfiguratorUIHelper configuratorUIHelper)
        {
            throw rbsException;
        }

        public bool AreConfigured(IRBSDatabaseConfigurationHelper databaseConfigurator)
        {
            throw rbsException;
        }

        public List<string> UnsupportedProviders
        {
            get
            {
                // Even reading the unsupported names raises the stored error rather than returning
                // a list.
                throw rbsException;
            }
        }


        public ulong GetRBSSizeForBlobStore(IRBSDatabaseDataProvider dbProvider, 
            string providerName, IRBSPoolsReaderProvider provider)
        {
            throw rbsException;
        }

        #endregion
    }
}
