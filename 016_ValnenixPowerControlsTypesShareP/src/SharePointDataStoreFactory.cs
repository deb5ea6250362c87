/*
 * Picks and builds the data store class for a SharePoint farm from the version its content
 * databases report. The data provider lists the content databases for the connection, using the
 * configured command files and the given evaluators; the version of the first one decides the
 * class, and the same provider, builder and database list go to the new store so it works from
 * what was already read.
 */
using System.Collections.ObjectModel;
using System.Data.Common;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>Opens a SharePoint data store of the class that fits the version of its content databases.</summary>
    public class SharePointDataStoreFactory
    {
        public IPowerControlsDataStore Open(DbConnectionStringBuilder connectionStringBuilder, EvaluatorContainer evaluators)
        {
            const string METHOD_NAME = "SharePointDataStoreFactory::Open";
            Logger.MethodStart(METHOD_NAME);
            var dataProvider = new SharePointDataStoreDataProvider();
            ReadOnlyCollection<ISharePointContentDatabaseDataProvider> providers = dataProvider.GetContentDatabases(connectionStringBuilder, ConfigurationHelper.GetCommandFiles(), evaluators);
            // Only the first content database is asked; with none, the version is Unknown and the
            // switch falls to the 2007 store.
            SharePointDatabaseVersion version = providers.Count > 0 ? providers[0].GetSharePointVersion() : SharePointDatabaseVersion.Unknown;
            Logger.MethodEnd(METHOD_NAME, version);
            switch (version)
            {
                case SharePointDatabaseVersion.SP2010:
                    return new SharePointDataStore2010(dataProvider, connectionStringBuilder, providers);
                case SharePointDatabaseVersion.SP2010SP1:
                    return new SharePointDataStore2010SP1(dataProvider, connectionStringBuilder, providers);
                case SharePointDatabaseVersion.SP2013:
                    return new SharePointDataStore2013(dataProvider, connectionStringBuilder, providers);
                case SharePointDatabaseVersion.SP2016:
                case SharePointDatabaseVersion.SP2019:
                case SharePointDatabaseVersion.SPSubscriptionEdition:
                    return new SharePointDataStore2016(dataProvider, connectionStringBuilder, providers);
                // Unknown and every version not listed above get the 2007 store.
                default:
                    return new SharePointDataStore2007(dataProvider, connectionStringBuilder, providers);
            }
        }
    }
}
