using System;
using System.Collections.Generic;
using System.Data.Common;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using System.Linq;
using System.Collections.ObjectModel;
using System.Data;

namespace Valnenix.PowerControls.Types.SharePoint
{
    class SharePointDataStore2016 : SharePointDataStore2013
    {
        internal SharePointDataStore2016(SharePointDataStoreDataProvider sharePointDataStoreDataProvider, DbConnectionStringBuilder connectionStringBuilder, ReadOnlyCollection<ISharePointContentDatabaseDataProvider> contentDbDataProviders)
            : base(sharePointDataStoreDataProvider, connectionStringBuilder, contentDbDataProviders)
        {
            string methodName = "SharePointDataStore2016::SharePointDataStore2016()";
            Logger.MethodStart(methodName);

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Test constructor.
        /// </summary>
        internal SharePointDataStore2016()
        {
            string methodName = "SharePointDataStore2016::SharePointDataStore2016()";
            Logger.MethodStart(methodName);

            Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// Creates an instance of the SharePointSite2016
        /// </summary>
        /// <param name="key">Unique identifier for current object instance.</param>
        /// <param name="parentWebId">Parent guid [could be "empty guid"]</param>
        /// <param name="languageId">Language lcid</param>
        /// <param name="provisionConfig">Provision config</param>
        /// <param name="productVersion">Product / SP version</param>
        /// <param name="webUiVersion">Web UI version</param>
        protected override SharePointSite CreateSite(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            return new SharePointSite2016(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
        }

        #region DataStore methods incompatible with new arch vs old arch

        protected override Dictionary<Guid, HashSet<Guid>> PrepareSetOfValidSiteCollections(ISharePointContentDatabaseDataProvider provider, Dictionary<Guid, HashSet<Guid>> sitesToValidate)
        {
            string methodName = "SharePointDataStore2016::PrepareSetOfValidSiteCollections";
            Logger.MethodStart(methodName);

            Dictionary<Guid, HashSet<Guid>> sitesToClean = null;
            try
            {
                sitesToClean = new Dictionary<Guid, HashSet<Guid>>(sitesToValidate);
                RemoveSiteMasterSitesFromTheList(provider, sitesToClean);

                return sitesToClean;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>Checks whether the site id of the current record is among the valid site ids.</summary>
        /// <param name="readerToGetSiteIdToCheck">Reader to access the source Db</param>
        /// <param name="validSiteIds">HashSet(Guid) id's to validate by</param>
        protected override bool IsSideValid(IDataReader readerToGetSiteIdToCheck, HashSet<Guid> validSiteIds)
        {
            int idx = readerToGetSiteIdToCheck.GetOrdinal("tp_SiteId");
            Guid siteId = readerToGetSiteIdToCheck.GetGuid(idx);

            return validSiteIds.Contains(siteId);
        }

        protected override HashSet<Guid> GetGuidsOfUnsupportedSitesForProvider(ISharePointContentDatabaseDataProvider dataProvider)
        {
            return GetSiteMastersGuids(dataProvider);
        }

        #endregion

        #region Aux methods


        /// <summary>
        /// Removes SiteMaster ids from all of the pairs of site ids expected in them.
        /// </summary>
        /// <param name="provider">Provider</param>
        /// <param name="sitesToClean">Single dictionary of all sites from all of the lists of filtered Database entries.</param>
        private void RemoveSiteMasterSitesFromTheList(ISharePointContentDatabaseDataProvider provider, Dictionary<Guid, HashSet<Guid>> sitesToClean)
        {
            string methodName = "SharePointDataStore2016::RemoveSiteMasterSitesFromTheList";
            Logger.MethodStart(methodName);

            try
            {
                using (IDataReader reader = provider.GetSiteMasters())
                {
                    int ndx = reader.GetOrdinal("SiteId");
                    while (reader.Read())
                    {
                        Guid siteMasterId = reader.GetGuid(ndx);
                        KeyValuePair<Guid, HashSet<Guid>>[] siteMasterCollections = sitesToClean.Where(f => f.Key == siteMasterId).ToArray();
                        foreach (KeyValuePair<Guid, HashSet<Guid>> siteMasterEntry in siteMasterCollections)
                        {
                            sitesToClean.Remove(siteMasterEntry.Key);
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        private HashSet<Guid> GetSiteMastersGuids(ISharePointContentDatabaseDataProvider dataProvider)
        {
            HashSet<Guid> siteMastersGuids = new HashSet<Guid>();
            using (IDataReader reader = dataProvider.GetSiteMasters())
            {
                while (reader.Read())
                {
                    Guid siteMasterId = DbConvert.To<Guid>(reader["SiteId"]);
                    // There may be more then one SiteMaster entry in the WSS_Content or separate DB.
                    if (!siteMastersGuids.Contains(siteMasterId))
                    {
                        siteMastersGuids.Add(siteMasterId);
                    }
                }
            }

            return siteMastersGuids;
        }

        #endregion


    }
}
