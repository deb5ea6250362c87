/*
 * Opens a SharePoint document's content row for reading. It picks a data-provider query, moves the
 * reader to its first row, and records the row's Size and the ordinal of its Content column for
 * the inherited reader. When the requested version is the current one, it reads the item stream.
 * Otherwise it tries the version stream and falls back to the item stream if that returns no row.
 * openedOkay is true only when a row was read and its Content column is not null.
 */
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using System;
using System.Diagnostics;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
	internal class SharePointDocStreamReader2007 : SharePointFileReader
	{
		#region Constructors

		internal SharePointDocStreamReader2007(bool hasStream, int itemUiVersion, bool isCurrentVerion, int? version,
			Guid siteId, Guid parentId, Guid itemId, byte level,
			ISharePointItemDataProvider dataProvider, out bool openedOkay)
		{
			const string METHOD = "SharePointDocStreamReader2007.SharePointDocStreamReader2007";

			Logger.MethodStart(METHOD, dataProvider);

			openedOkay = false;

			if (hasStream)
			{
				// A null version means the item's own UI version. For example, version null with
				// itemUiVersion 512 gives 512, which takes the item-stream branch when
				// isCurrentVerion is true.
				int uiVersionToUse = version.HasValue ? version.Value : itemUiVersion;

				if (isCurrentVerion && itemUiVersion == uiVersionToUse)
				{
					DataReader = dataProvider.GetStream(siteId, parentId, itemId, level);

					if (DataReader.Read())
					{
						// Size is read only when the row has that column; otherwise size keeps its
						// prior value.
						if (SharePointStaticFunctions.ReaderContainsField(DataReader, "Size"))
							size = DbConvert.ToNullable<int>(DataReader["Size"]);

						columnIndex = DataReader.GetOrdinal("Content");
						if (!DataReader.IsDBNull(columnIndex))
							openedOkay = true;
						else
							Logger.Write(string.Format("{0} - Failed to open doc stream.", METHOD), TraceLevel.Error);
					}
				}
				else
				{
					DataReader = dataProvider.GetVersionStream(siteId, itemId, uiVersionToUse);
					if (DataReader.Read())
					{
						if (SharePointStaticFunctions.ReaderContainsField(DataReader, "Size"))
							size = DbConvert.ToNullable<int>(DataReader["Size"]);

						columnIndex = DataReader.GetOrdinal("Content");
						if (!DataReader.IsDBNull(columnIndex))
							openedOkay = true;
						else
							Logger.Write(string.Format("{0} - Failed to open doc stream.", METHOD), TraceLevel.Error);
					}
					else
					{
						// The version stream returned no row, so DataReader is replaced with the
						// item stream and the same Size and Content checks are repeated.
						DataReader = dataProvider.GetStream(siteId, parentId, itemId, level);
						if (DataReader.Read())
						{
							if (SharePointStaticFunctions.ReaderContainsField(DataReader, "Size"))
								size = DbConvert.ToNullable<int>(DataReader["Size"]);

							columnIndex = DataReader.GetOrdinal("Content");
							if (!DataReader.IsDBNull(columnIndex))
								openedOkay = true;
							else
								Logger.Write(string.Format("{0} - Failed to open doc stream.", METHOD), TraceLevel.Error);
						}
					}
				}
			}

			Logger.MethodEnd(METHOD);
		}
		#endregion
	}
}
