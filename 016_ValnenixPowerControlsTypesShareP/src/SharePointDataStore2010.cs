/*
 * Three content-database store versions built as a chain. The 2010 store overrides its 2007 base
 * so that it reads the web UI version from the UIVersion column and builds SharePointSite2010
 * objects. The SP1 store adds a lookup of deleted site collection ids. The 2013 store keeps both
 * behaviours and only swaps in SharePointSite2013. Each class has a constructor that hands its
 * data providers and connection string builder straight to the base, plus a parameterless test
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>A store of SharePoint 2010 content databases: 2010 site classes, web UI version from the UIVersion column.</summary>
    internal class SharePointDataStore2010 : SharePointDataStore2007
    {
        internal SharePointDataStore2010(SharePointDataStoreDataProvider sharePointDataStoreDataProvider, DbConnectionStringBuilder connectionStringBuilder, ReadOnlyCollection<ISharePointContentDatabaseDataProvider> contentDbDataProviders)
            : base(sharePointDataStoreDataProvider, connectionStringBuilder, contentDbDataProviders)
        {
        }

        /// <summary>Test constructor.</summary>
        internal SharePointDataStore2010()
        {
        }

        protected override int GetWebUiVersion(IDataRecord dr, int productVersion)
        {
            // The record must carry a UIVersion column; DbConvert.To<int> turns that column's
            // value into the version number returned.
            return DbConvert.To<int>(dr["UIVersion"]);
        }

        protected override SharePointSite CreateSite(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            // Passes every argument through unchanged and in the same order.
            return new SharePointSite2010(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
        }
    }

    /// <summary>A store of SharePoint 2010 SP1 content databases, which keep deleted site collections (skipped when browsing).</summary>
    internal class SharePointDataStore2010SP1 : SharePointDataStore2010
    {
        internal SharePointDataStore2010SP1(SharePointDataStoreDataProvider sharePointDataStoreDataProvider, DbConnectionStringBuilder connectionStringBuilder, ReadOnlyCollection<ISharePointContentDatabaseDataProvider> contentDbDataProviders)
            : base(sharePointDataStoreDataProvider, connectionStringBuilder, contentDbDataProviders)
        {
        }

        /// <summary>Test constructor.</summary>
        internal SharePointDataStore2010SP1()
        {
        }

        /// <summary>
        /// Reads every row of the deleted site collections reader and collects its SiteId. The set
        /// drops duplicates, and no rows gives an empty set. The using block disposes the reader
        /// even when a conversion throws.
        /// </summary>
        protected override HashSet<Guid> GetDeletedSiteCollectionIds(ISharePointContentDatabaseDataProvider dataProvider)
        {
            HashSet<Guid> ids = new HashSet<Guid>();
            using (IDataReader reader = dataProvider.GetDeletedSiteCollections())
            {
                while (reader.Read())
                    ids.Add(DbConvert.To<Guid>(reader["SiteId"]));
            }
            return ids;
        }
    }

    /// <summary>A store of SharePoint 2013 content databases (base of 2016).</summary>
    internal class SharePointDataStore2013 : SharePointDataStore2010SP1
    {
        internal SharePointDataStore2013(SharePointDataStoreDataProvider sharePointDataStoreDataProvider, DbConnectionStringBuilder connectionStringBuilder, ReadOnlyCollection<ISharePointContentDatabaseDataProvider> contentDbDataProviders)
            : base(sharePointDataStoreDataProvider, connectionStringBuilder, contentDbDataProviders)
        {
        }

        /// <summary>Test constructor.</summary>
        internal SharePointDataStore2013()
        {
        }

        protected override SharePointSite CreateSite(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            // Takes the same arguments as the 2010 override, and only the site class differs; a
            // store that derives from this one builds SharePointSite2013 unless it overrides
            // CreateSite again.
            return new SharePointSite2013(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
        }
    }
}
