/*
 * Opens a SharePoint attachment for reading through the shredded RBS base reader; the constructor
 * leaves wroteToFile false and sets openedOkay only from the base Initialize result.
 */
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    class SharePointAttachmentReader2016 : SharePointAttachmentShreddedRbsReader
    {
        internal SharePointAttachmentReader2016(SharePointAttachment attachment, ISharePointItemDataProvider dataProvider, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string methodName = "SharePointAttachmentReader2016.SharePointAttachmentReader2016";
            Logger.MethodStart(methodName);

            Attachment = attachment;
            wroteToFile = false;
            openedOkay = false;
            // Without an internal version no initialization is attempted and openedOkay stays
            // false.
            if (attachment.internalVersion.HasValue)
            {
                int level = 0;
                byte maxLevels = 1;
                int size = 0;

                openedOkay = Initialize(attachment.siteId, attachment.id, maxLevels, dataProvider, level, size, true);
            }

            Logger.MethodEnd(methodName);
        }
    }
}
