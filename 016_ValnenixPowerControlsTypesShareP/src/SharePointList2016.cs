/*
 * Specializes the 2013 SharePoint list for 2016-era content databases by overriding two things.
 * The first is the folder factory, so folders the list creates are SharePointFolder2016 objects
 * that carry the list's site, web, flags, templates and version numbers. The second is the
 * reported SharePoint version, which is worked out again from the data provider's database version
 * on every read.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
	using System;
	using System.Collections.Generic;
	using Valnenix.Data.SharePoint;
	using Valnenix.PowerControls.Types.SharePoint.Enumerations;
	using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

	using Valnenix.Diagnostics;
	using static Valnenix.PowerControls.Types.SharePoint.Enumerations.ListFlags;

	internal class SharePointList2016 : SharePointList2013
	{
		/// <summary>
		/// Every argument goes straight to the 2013 base, and no 2016-specific state is added.
		/// </summary>
		public SharePointList2016(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath, Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion, int webUiVersion) : base(title, id, siteId, webId, rootFolderId, displayPath, listFlags, listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion, webUiVersion)
		{
		}

		protected override SharePointFolder CreateSharePointFolderInstance(Guid id, Guid siteId, Guid parentId, string dirName, string leafName, string listDirName, string displayPath, Guid webId, Guid listId, Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, SharePointFolderType folderType, ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldsColumns, string key, bool containedInHiddenList, int productVersion, int webUiVersion)
		{
			// All nineteen arguments are forwarded in order, so the new folder inherits the
			// hidden-list flag and version numbers given by the caller.
			return new SharePointFolder2016(id, siteId, parentId, dirName, leafName, listDirName, displayPath, webId, listId, listFlags, listServerTemplate, siteWebTemplate, folderType, dataProvider, fieldsColumns, key, containedInHiddenList, productVersion, webUiVersion);
		}

		public override SharePointVersion SharePointVersion
		{
			get
			{
				// The provider must also implement ISharePointContentDatabaseDataProvider.
				// Otherwise the as-cast yields null and this call throws NullReferenceException.
				SharePointDatabaseVersion databaseVersion = (this.dataProvider as ISharePointContentDatabaseDataProvider).GetSharePointVersion();
				// This is the same mapping as SharePointItem2016: SP16 gives v2019, SPSE gives
				// vSubscriptionEdition, and any other value gives v2016.
				if (databaseVersion == SharePointDatabaseVersion.SP16)
					return SharePointVersion.v2019;
				if (databaseVersion == SharePointDatabaseVersion.SPSE)
					return SharePointVersion.vSubscriptionEdition;
				return SharePointVersion.v2016;
			}
		}
	}

}
