/*
 * Adapts the SharePoint 2010 folder reader to SharePoint 2013 by subclassing it and changing only
 * what differs by version. The two factory overrides make child folders and items come back as
 * SharePointFolder2013 and SharePointItem2013. As a result, all the loading and filtering
 * inherited from SharePointFolder2010 runs unchanged while producing 2013 objects. The version
 * property reports v2013, and the platform version is read from the site on demand and cached.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Controls;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Declares no fields of its own; platformVersion, used below, comes from a base class.
    /// </summary>
    class SharePointFolder2013 : SharePointFolder2010
    {
        /// <summary>
        /// Passes every argument straight to SharePointFolder2010, so the non-empty parentId check
        /// applies here too.
        /// </summary>
        public SharePointFolder2013(Guid id,
            Guid siteId,
            Guid parentId,
            string dirName,
            string leafName,
            string listDirName,
            string displayPath,
            Guid webId,
            Guid listId,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Enumerations.SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider,
            List<FieldColumn> fieldsColumns,
            string key,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
            : base(id, siteId, parentId, dirName, leafName, listDirName, displayPath, webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType,  dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion)
        {

        }

        /// <summary>
        /// Returning the 2013 type keeps folders created through this factory on the 2013 code as
        /// well.
        /// </summary>
        protected override SharePointFolder CreateSharePointFolderInstance(Guid id,
            Guid siteId,
            Guid parentId,
            string dirName,
            string leafName,
            string listDirName,
            string displayPath,
            Guid webId,
            Guid listId,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            Enumerations.SharePointFolderType folderType,
            ISharePointFolderDataProvider dataProvider,
            List<FieldColumn> fieldsColumns,
            string key,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
        {
            return new SharePointFolder2013(id, siteId, parentId, dirName, leafName, listDirName, displayPath, webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType, dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion);
        }

        /// <summary>
        /// This factory is called by the inherited GetSharePointItemFromReader, so items read by
        /// the 2010 logic are built as SharePointItem2013.
        /// </summary>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId,
            Guid parentId,
            string listDirName,
            Enumerations.ListFlags.Flag listFlags,
            Enumerations.SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider,
            string displayPath,
            List<FieldColumn> fieldsColumns,
            string key,
            Enumerations.SharePointSiteWebTemplate siteWebTemplate,
            bool containedInHiddenList,
            int productVersion,
            int webUiVersion)
        {
            return new SharePointItem2013(itemData,
                webId,
                parentId,
                listDirName,
                listFlags,
                listServerTemplate,
                dataProvider as ISharePointItemDataProvider,
                displayPath,
                fieldsColumns,
                key,
                siteWebTemplate,
                containedInHiddenList, 
                productVersion,
                webUiVersion);
        }

        public override SPDeployment.SharePointVersion SharePointVersion
        {
            get
            {
                // This replaces the base class's v2010.
                return SPDeployment.SharePointVersion.v2013;
            }
        }

        /// <summary>
        /// Gets the platform version of the SharePoint server installation.
        /// </summary>
        public override string PlatformVersion
        {
            // The query runs only while platformVersion is null or empty, and once a value is read
            // it is reused. If the reader returns no row, the field stays unset and the next get
            // queries again.
            get
            {
                // if the platform version is empty and platform version
                // needs to be retrieved
                if (string.IsNullOrEmpty(platformVersion))
                {
                    // open an reader
                    using(IDataReader reader = this.dataProvider.GetPlatformVersion(siteId))
                    {
                        // if read is successful
                        if(reader.Read())                        
                        {
                            // get the column value
                            platformVersion = DbConvert.To<string>(reader["PlatformVersion"]);
                        }                        
                    }
                }

                // return the value
                return platformVersion;
            }
        }
    }
}
