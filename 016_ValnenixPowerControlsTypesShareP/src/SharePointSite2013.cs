/*
 * Represents a SharePoint 2013 site as a subclass of SharePointSite2010 and overrides each version
 * hook. The factories produce 2013 site and list objects, remote event receiver URLs become
 * allowed, and SharePointVersion reports v2013. PlatformVersion adds a lazy lookup: it reads the
 * value through the site's data provider the first time it is needed and caches it in the
 * inherited platformVersion field.
 */
#region Using

using System;
using System.Data;

using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.Data;

#endregion

namespace Valnenix.PowerControls.Types.SharePoint
{
	internal class SharePointSite2013 : SharePointSite2010
	{
		public SharePointSite2013(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion) :
			base (title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion)
		{
		}

		protected override SharePointSite CreateSharePointSiteInstance(string title, string fullDirName, string displayPath, Guid webId, Guid siteId, SharePointSiteWebTemplate webTemplate, ISharePointSiteDataProvider dataProvider, string key, Guid? parentWebId, int languageId, int provisionConfig, int productVersion, int webUiVersion)
		{
			return new SharePointSite2013(title, fullDirName, displayPath, webId, siteId, webTemplate, dataProvider, key, parentWebId, languageId, provisionConfig, productVersion, webUiVersion);
		}

		protected override SharePointList CreateSharePointListInstance(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId, string displayPath, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate, ISharePointListDataProvider dataProvider, string key, bool hiddenList, int productVersion, int webUiVersion)
		{
			// Lists are created as SharePointList2013 and keep both the product and the web UI
			// versions.
			return new SharePointList2013(title, id, siteId, webId, rootFolderId, displayPath, listFlags, listServerTemplate, siteWebTemplate, dataProvider, key, hiddenList, productVersion, webUiVersion);
		}

		public override bool CanHaveResources
		{
			get { return true; }
		}

		public override bool CanHaveEventReceiverRemoteUrl
		{
			// This is the only capability flag whose value differs from SharePointSite2010.
			get { return true; }
		}

		public override string PlatformVersion
		{
			get 
			{ 
				// Both null and empty trigger a query, so a stored empty string or a missing row
				// makes every read query the provider again.
				if (string.IsNullOrEmpty(platformVersion))
				{
					// The using block disposes the reader after the first row is handled, whether
					// or not a row came back.
					using (IDataReader reader = dataProvider.GetPlatformVersion(this.siteId))
					{
						// Only the first row is read. With no row the field keeps its previous
						// value, which is then returned and may be null.
						if (reader.Read())
							platformVersion = DbConvert.To<string>(reader["PlatformVersion"]);
					}
				}

				return platformVersion;
			}
		}

		public override SharePointVersion SharePointVersion
		{
			get { return SharePointVersion.v2013; }
		}

		public override bool CanHaveFeatureVersion
		{
			get { return true; }
		}

		public override bool CanHaveUIVersion
		{
			get { return true; }
		}
	}
}
