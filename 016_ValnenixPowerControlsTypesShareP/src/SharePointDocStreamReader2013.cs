using System;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
	internal class SharePointDocStreamReader2013 : SharePointShreddedRbsFileReader
	{
		#region Constructors

		internal SharePointDocStreamReader2013(bool hasStream, int itemUiVersion, bool isCurrentVerion, int? version,
			Guid siteId, Guid parentId, Guid itemId, byte level,
			ISharePointItemDataProvider dataProvider, string outputFilename,
			out bool openedOkay, out bool wroteToFile)
		{
			const string METHOD = "SharePointDocStreamReader2013.SharePointDocStreamReader2013";

			Logger.MethodStart(METHOD, dataProvider);

			openedOkay = false;
			wroteToFile = false;

			if (hasStream)
			{
				int uiVersionToUse = version.HasValue ? version.Value : itemUiVersion; //this won't change
				var tmpUiVersion = uiVersionToUse;
				var lcs = 0;

				using (var reader = dataProvider.GetVersionInformation(siteId, parentId, itemId, uiVersionToUse))
				{
					if (reader.Read())
					{
						//SharePoint 2010 version of Size
						size = DbConvert.ToNullable<int>(reader["Size"]);

						/* -- Shredded Storage is independent of major/minor version. 
						 * If this is a minor version we need to see if a version 
						 * with a UIVersion exists in the all docs table.
						 * ---------------------------------------------------*/
						using (var reader2 = dataProvider.GetAllCurrentAndNonCurrentDocsForItem(siteId, parentId, itemId))
						{
							while (reader2.Read())
							{
								if (DbConvert.To<int>(reader2["UIVersion"]) == uiVersionToUse)
								{
									// Found the correct version number. Set the UI version
									// passed to 0 to look only at the physical version.
									tmpUiVersion = 0;
									break;
								}
							}
						}
						
						openedOkay = Initialize(siteId, itemId, level,
												dataProvider, tmpUiVersion, lcs,
												false);
					}
				}
			}

			Logger.MethodEnd(METHOD);
		}
		#endregion
	}
}
