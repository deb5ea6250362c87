/*
 * Represents a SharePoint 2007 site by overriding the version hooks of SharePointSite. The factory
 * overrides produce 2007 site and list objects, and every capability flag reports false. The
 * constructor hands all its arguments to the base class and uses productVersion for the web UI
 * version as well.
 */
#region Using

using System;

using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

#endregion

namespace Valnenix.PowerControls.Types.SharePoint
{
	internal class SharePointSite2007 : SharePointSite
	{
		/// <summary>
		/// There is no UI version parameter, so productVersion is passed twice and fills both the
		/// product and the web UI version slots of the base constructor.
		/// </summary>
		public SharePointSite2007(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion) :
			base (title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, productVersion)
		{
		}

		/// <summary>
		/// webUiVersion is not forwarded, so the new instance gets its UI version from
		/// productVersion, as the constructor does.
		/// </summary>
		protected override SharePointSite CreateSharePointSiteInstance(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
		{
			return new SharePointSite2007(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion);
		}

		protected override SharePointList CreateSharePointListInstance(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion, int webUiVersion)
		{
			// Lists are built as SharePointList2007, whose constructor also takes no web UI
			// version.
			return new SharePointList2007(title, id, siteId, webId, rootFolderId, displayPath, listFlags, listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion);
		}

		/// <summary>
		/// Resources, remote event receiver URLs, feature versions and UI versions all report false
		/// for 2007 sites.
		/// </summary>
		public override bool CanHaveResources
		{
			get { return false; }
		}

		public override bool CanHaveEventReceiverRemoteUrl
		{
			get { return false; }
		}

		public override SharePointVersion SharePointVersion
		{
			get { return SharePointVersion.v2007; }
		}

		public override bool CanHaveFeatureVersion
		{
			get { return false; }
		}

		public override bool CanHaveUIVersion
		{
			get { return false; }
		}
	}
}
