/*
 * Opens a document stream for one item version through the shredded RBS base reader. When the item
 * has a stream, it looks up that version's record, reads its size, then scans the item's documents
 * to decide which version number goes to the base Initialize call, whose result becomes
 * openedOkay.
 */
using System.Data;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    class SharePointDocStreamReader2016 : SharePointShreddedRbsFileReader
    {
        internal SharePointDocStreamReader2016(bool hasStream, int itemUiVersion, bool isCurrentVerion, int? version, System.Guid siteId, System.Guid parentId, System.Guid itemId, byte level,
            ISharePointItemDataProvider dataProvider, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string methodName = "SharePointDocStreamReader2016.SharePointDocStreamReader2016";
            Logger.MethodStart(methodName, dataProvider);

            openedOkay = false;
            wroteToFile = false;

            if (hasStream)
            {
                // An explicit version wins, otherwise the item's UI version is used: version null
                // and itemUiVersion 512 gives 512.
                int internalVersion = version.HasValue ? version.Value : itemUiVersion;
                int currentVersion = internalVersion;
                int size = 0;
                using (IDataReader reader = dataProvider.GetVersionInformation(siteId, parentId, itemId, internalVersion))
                {
                    // No version record means no initialization, so openedOkay stays false.
                    if (reader.Read())
                    {
                        this.size = DbConvert.ToNullable<int>(reader["Size"]);
                        using (IDataReader versionReader = dataProvider.GetAllCurrentAndNonCurrentDocsForItem(siteId, parentId, itemId))
                        {
                            while (versionReader.Read())
                            {
                                int itemVersion = DbConvert.To<int>(versionReader["UIVersion"]);
                                // A matching UIVersion among the listed documents turns the
                                // requested version into 0, so with 512 present Initialize
                                // receives 0, otherwise 512.
                                if (itemVersion == internalVersion)
                                {
                                    currentVersion = 0;
                                    break;
                                }
                            }
                        }

                        openedOkay = Initialize(siteId, itemId, level, dataProvider, currentVersion, size, true);
                    }
                }
            }

            Logger.MethodEnd(methodName);
        }
    }
}
