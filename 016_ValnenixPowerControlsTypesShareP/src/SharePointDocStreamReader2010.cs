/*
 * Opens a document's content through its version information. The version row supplies the size
 * and an internal version, and the inherited Initialize2010 uses them to open the content,
 * possibly writing it to outputFilename. Both out flags stay false when hasStream is false or the
 * version query returns no row.
 */
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using System;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
	internal class SharePointDocStreamReader2010 : SharePointFileReader
	{
		#region Constructors

		internal SharePointDocStreamReader2010(bool hasStream, int itemUiVersion, bool isCurrentVerion, int? version,
			Guid siteId, Guid parentId, Guid itemId, byte level,
			ISharePointItemDataProvider dataProvider, string outputFilename,
			out bool openedOkay, out bool wroteToFile)
		{
			const string METHOD = "SharePointDocStreamReader2010.SharePointDocStreamReader2010";

			Logger.MethodStart(METHOD, dataProvider);

			openedOkay = false;
			wroteToFile = false;

			if (hasStream)
			{
				int uiVersionToUse = version.HasValue ? version.Value : itemUiVersion;

				using (var reader = dataProvider.GetVersionInformation(siteId, parentId, itemId, uiVersionToUse))
				{
					if (reader.Read())
					{
						//SharePoint 2010 version of Size
						size = DbConvert.ToNullable<int>(reader["Size"]);
						// Initialize2010 receives InternalVersion, not the UI version, to locate
						// the content.
						var internalVersion = DbConvert.To<int>(reader["InternalVersion"]);

						openedOkay = Initialize2010(dataProvider, siteId, itemId, internalVersion,
														outputFilename, out wroteToFile);
					}
				}
			}

			Logger.MethodEnd(METHOD);
		}
		#endregion
	}
}
