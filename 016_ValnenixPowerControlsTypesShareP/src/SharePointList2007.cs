using System;
using System.Collections.Generic;

using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
    internal class SharePointList2007 : SharePointList
    {
        #region constructors
        public SharePointList2007(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath,
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate,
            ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion)
            : base(title, id, siteId, webId, rootFolderId, displayPath,
                  listFlags, listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion, productVersion)
        {
        }
        #endregion constructors
        
        /// <summary>
        /// Creates a SharePoint folder instance.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="siteId">Site ID.</param>
        /// <param name="parentId">Parent ID.</param>
        /// <param name="dirName">Directory name.</param>
        /// <param name="leafName">Leaf name.</param>
        /// <param name="listDirName">List directory name.</param>
        /// <param name="displayPath">Display path.</param>
        /// <param name="webId">Web ID.</param>
        /// <param name="listId">List ID.</param>
        /// <param name="listFlags">List flags.</param>
        /// <param name="listServerTemplate">List server template.</param>
        /// <param name="siteWebTemplate">Site web template.</param>
        /// <param name="folderType">Folder type.</param>
        /// <param name="dataProvider">Data provider.</param>
        /// <param name="fieldsColumns">Fields columns.</param>
        /// <param name="key">Key.</param>
        /// <param name="containedInHiddenList">bool indicating whether the item is contained in a hidden list.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="webUiVersion">Web UI version.</param>
        /// <returns>Returns a SharePoint folder instance.</returns>
        protected override SharePointFolder CreateSharePointFolderInstance(Guid id, Guid siteId, Guid parentId, string dirName,
            string leafName, string listDirName, string displayPath, Guid webId, Guid listId, ListFlags.Flag listFlags,
            SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate,
            SharePointFolderType folderType, ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldsColumns,
            string key, bool containedInHiddenList, int productVersion, int webUiVersion)
        {
            SharePointFolder folder = new SharePointFolder2007(id, siteId, parentId, dirName, leafName, listDirName, displayPath,
                webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType, dataProvider,
                fieldsColumns, key, containedInHiddenList, productVersion);
            return folder;
        }

        /// <summary>
        /// Gets a value indicating whether this list and its content can have resources.
        /// </summary>
        /// <value><c>true</c> if the list and its content can have resources; otherwise, <c>false</c>.</value>
        public override bool CanHaveResources
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this list and its content can have an event receiver remote URL.
        /// </summary>
        /// <value><c>true</c> if the list and its content can have an event receiver remote URL; otherwise, <c>false</c>.</value>
        public override bool CanHaveEventReceiverRemoteUrl
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the list of lists and some other data and populates the internal data structures with it.
        /// </summary>
        protected override void LoadAllListsPlus()
        {
            // Do nothing here because it is not needed for 2007.
        }

        /// <summary>
        /// Gets the SharePoint version.
        /// </summary>
        /// <value>The SharePoint version.</value>
        public override SharePointVersion SharePointVersion
        {
            get
            {
                return SharePointVersion.v2007;
            }
        }
    }
}
