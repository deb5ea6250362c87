/*
 * Provides the 2016 variant of a SharePoint folder. It forwards construction unchanged to the 2013
 * folder and overrides the factory hooks so that folders and items created through them are the
 * 2016 types. It reports the product version by asking its data provider for the content database
 * version on every read of the property.
 */
using System;
using System.Collections.Generic;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
    class SharePointFolder2016 : SharePointFolder2013
    {
        /// <summary>
        /// All arguments go to the base constructor as received, and no extra state is kept here.
        /// </summary>
        public SharePointFolder2016(Guid id, Guid siteId, Guid parentId, string dirName, string leafName, string listDirName, string displayPath,
            Guid webId, Guid listId, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
            SharePointSiteWebTemplate siteWebTemplate, SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldsColumns, string key,
            bool containedInHiddenList, int productVersion, int webUiVersion)
            : base(id, siteId, parentId, dirName, leafName, listDirName, displayPath,
            webId, listId, listFlags, listServerTemplate,
            siteWebTemplate, folderType,
            dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion)
        {
        }

        /// <summary>
        /// Returns a SharePointFolder2016 built from exactly the given arguments, so folders
        /// produced through this hook carry the version mapping below.
        /// </summary>
        protected override SharePointFolder CreateSharePointFolderInstance(Guid id, Guid siteId, Guid parentId, string dirName, string leafName,
            string listDirName, string displayPath, Guid webId, Guid listId, ListFlags.Flag listFlags,
            SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate,
            SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldsColumns, string key,
            bool containedInHiddenList, int productVersion, int webUiVersion)
        {
            return new SharePointFolder2016(id, siteId, parentId, dirName, leafName,
            listDirName, displayPath, webId, listId, listFlags,
            listServerTemplate, siteWebTemplate, folderType,
            dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion);
        }

        /// <summary>
        /// Items produced through this hook are SharePointItem2016 instances. The argument order
        /// differs from the folder factory: item data comes first and there is no id or site id.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName, ListFlags.Flag listFlags,
            SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider, string displayPath,
            List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate,
            bool containedInHiddenList, int productVersion, int webUiVersion)
        {
            return new SharePointItem2016(itemData, webId, parentId, listDirName, listFlags, listServerTemplate,
                dataProvider, displayPath, fieldsColumns, key, siteWebTemplate,
                containedInHiddenList, productVersion, webUiVersion);
        }

        #region Properties

        /// <summary>
        /// The result is not cached, so each read sends a fresh version query to the data provider.
        /// </summary>
        public override PowerControls.Types.SharePoint.SPDeployment.SharePointVersion SharePointVersion
        {
            get
            {
                // The data provider is cast to the content database provider interface to reach
                // the version query.
                SharePointDatabaseVersion spVersion = (this.dataProvider as ISharePointContentDatabaseDataProvider).GetSharePointVersion();

                // Subscription-edition and cumulative-update database markers are told apart here,
                // and the latter maps to 2019.
                if (spVersion == SharePointDatabaseVersion.SPS16_SUB)
                {
                    return PowerControls.Types.SharePoint.SPDeployment.SharePointVersion.vSubscriptionEdition;
                }
                else if (spVersion == SharePointDatabaseVersion.SPS16_CU)
                {
                    return PowerControls.Types.SharePoint.SPDeployment.SharePointVersion.v2019;
                }
                else
                {
                    // Every other database version value falls through to 2016.
                    return PowerControls.Types.SharePoint.SPDeployment.SharePointVersion.v2016;
                }
            }
        }


        #endregion

    }
}
