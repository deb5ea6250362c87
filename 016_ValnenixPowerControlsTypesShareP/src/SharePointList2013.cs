using System;
using System.Collections.Generic;
using System.Data;

using Valnenix.PowerControls.Types.SharePoint.Enumerations;

using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
  internal class SharePointList2013 : SharePointList2010
  {
    /// <summary>Initializes a new instance of the SharePointList2013 class.</summary>
    /// <param name="title">The title.</param>
    /// <param name="id">The id.</param>
    /// <param name="siteId">The id of the site collection containing this object.</param>
    /// <param name="webId">The id of the web containing this object.</param>
    /// <param name="rootFolderId">The id of the root folder.</param>
    /// <param name="displayPath">The display path.</param>
    /// <param name="listFlags">The list flags.</param>
    /// <param name="listServerTemplate">The list server template.</param>
    /// <param name="siteWebTemplate">The site web template.</param>
    /// <param name="dataProvider">The data provider.</param>
    /// <param name="hiddenList">Specified wether this list is part of a hidden list.</param>
    public SharePointList2013(
      string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath, Valnenix.PowerControls.Types.SharePoint.Enumerations.ListFlags.Flag listFlags,
      SharePointListServerTemplate listServerTemplate, Types.SharePoint.Enumerations.SharePointSiteWebTemplate siteWebTemplate,
      ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion, int webUiVersion)
      : base(
          title, id, siteId, webId, rootFolderId, displayPath, listFlags,
          listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion, webUiVersion)
    {
    }

    /// <summary>Returns an instance of the SharePoint 2013 folder.</summary>
    /// <param name="id">The id.</param>
    /// <param name="siteId">The id of the site collection containing this object.</param>
    /// <param name="parentId">The id of the container this object is contained in.</param>
    /// <param name="dirName">Name of the dir.</param>
    /// <param name="leafName">Name of the leaf.</param>
    /// <param name="listDirName">Name of the list dir.</param>
    /// <param name="displayPath">The display path.</param>
    /// <param name="webId">The id of the web containing this object.</param>
    /// <param name="listId">The list id.</param>
    /// <param name="listFlags">The list flags.</param>
    /// <param name="listServerTemplate">The list server template.</param>
    /// <param name="siteWebTemplate">The site web template.</param>
    /// <param name="folderType">Type of the folder.</param>
    /// <param name="dataProvider">The data provider.</param>
    /// <param name="fieldColumns">The list fields ordered by column name.</param>
    /// <param name="containedInHiddenList">Specifies wether this folder is iself a hidden list or wether it is contained in a hidden list.</param>
    protected override SharePointFolder CreateSharePointFolderInstance(
        Guid id, Guid siteId, Guid parentId, string dirName, string leafName, string listDirName, string displayPath, Guid webId, Guid listId, Enumerations.ListFlags.Flag listFlags,
        SharePointListServerTemplate listServerTemplate, Enumerations.SharePointSiteWebTemplate siteWebTemplate, SharePointFolderType folderType,
        Valnenix.Data.SharePoint.ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldColumns, string key, bool containedInHiddenList, int productVersion, int webUiVersion)
    {
      return new SharePointFolder2013(
          id, siteId, parentId, dirName, leafName, listDirName, displayPath, webId, listId,
          listFlags, listServerTemplate, siteWebTemplate,
          folderType, dataProvider, fieldColumns, key, containedInHiddenList, productVersion, webUiVersion);
    }

#   region CanHaveResources property
    public override bool CanHaveResources
    {
      get { return true; }
    }
#   endregion

#   region CanHaveEventReceiverRemoteUrl property
    public override bool CanHaveEventReceiverRemoteUrl
    {
      get { return true; }
    }
#   endregion

#   region Followable property
    public override bool Followable
    {
      get
      {
        bool result = false;
        // Do query to fetch data.
        using (IDataReader dr = this.dataProvider.GetFollowable(this.siteId, this.id))
        {
          if (dr.Read())
          {
            result = DbConvert.To<bool>(dr["Followable"]);
          }
        }
        return result;
      }
    }
#   endregion

    /// <summary>Gets the version of SharePoint.</summary>
    /// <value>The version.</value>
    public override SharePointVersion SharePointVersion
    {
      get { return SharePointVersion.v2013; }
    }

    public override String PlatformVersion
    {
      get
      {
        if (String.IsNullOrEmpty(platformVersion))
        {
          using (IDataReader dr = dataProvider.GetPlatformVersion(this.siteId))
          {
            if (dr.Read())
            {
              platformVersion = DbConvert.To<string>(dr["PlatformVersion"]);
            }
          }
        }
        return platformVersion;
      }
    }
  }
}
