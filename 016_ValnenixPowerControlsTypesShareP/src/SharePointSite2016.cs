/*
 * Represents a site whose related objects are built with the 2016 classes, and reports which
 * 2016-based release its database belongs to. The two factory overrides keep the type level: sites
 * and lists created through them are SharePointSite2016 and SharePointList2016 rather than the
 * 2013 classes, while the base class supplies everything else. The version property asks the data
 * provider for the content database version each time it is read.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
    using System;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.Data.SharePoint;
    using Valnenix.Data;
    using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

    internal class SharePointSite2016 : SharePointSite2013
    {
        public SharePointSite2016(string title,string fullDirName,string displayPath,Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate,ISharePointSiteDataProvider dataProvider,string key,Guid? parentWebId,int languageId,int provisionConfig,int productVersion,int webUiVersion)
            : base(title,fullDirName,displayPath,webId,siteId,webTemplate,dataProvider,key,parentWebId,languageId,provisionConfig,productVersion,webUiVersion)
        {
        }

        /// <summary>
        /// Returning this class, not the base type, keeps sites that the base class creates through
        /// this factory at the 2016 level, so their lists also come from the 2016 override below.
        /// </summary>
        protected override SharePointSite CreateSharePointSiteInstance(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
        {
            return new SharePointSite2016(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
        }

        // Childs are of type SharePointList2016 instead of SharePointList2013!
        protected override SharePointList CreateSharePointListInstance(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion, int webUiVersion)
        {
            return new SharePointList2016(title, id, siteId, webId, rootFolderId, displayPath, listFlags, listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion, webUiVersion);
        }

        /// <summary>
        /// Exact matches on two database versions select Subscription Edition and 2019; every other
        /// value, including builds not listed here, falls through to v2016.
        /// </summary>
        public override SharePointVersion SharePointVersion
        {
            get
            {
                // The provider held for the site is viewed as a content database provider to reach
                // GetSharePointVersion; the result is not cached, so each get makes a new call.
                ISharePointContentDatabaseDataProvider dataProvider_content = dataProvider as ISharePointContentDatabaseDataProvider;
                SharePointDatabaseVersion contentDatabaseVersion = dataProvider_content.GetSharePointVersion();
                // Check to see if this is SharePoint Server Subscription edition.
                if (contentDatabaseVersion == SharePointDatabaseVersion.v16_0_13426_SE)
                {
                    return SharePointVersion.vSubscriptionEdition;
                }
                // Check to see if this is 2019.
                else
                    if (contentDatabaseVersion == SharePointDatabaseVersion.v16_0_10430_FS)
                {
                    return SharePointVersion.v2019;
                }
                // If it's none of those we assume 2016.
                else
                {
                    return SharePointVersion.v2016;
                }
            }
        }
    }
}
