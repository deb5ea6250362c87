/*
 * Opens a reader over one SharePoint attachment by passing its site id and attachment id to the
 * inherited Initialize, and reports through openedOkay whether that worked; wroteToFile is always
 * reported false here.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
	using Valnenix.Diagnostics;
	using Valnenix.Data.SharePoint;

	/// <summary>
	///  The implementation of IAttachmentReader for reading attachment data from a SharePoint site database.
	/// </summary>
	internal class SharePointAttachmentReader2013 : SharePointAttachmentShreddedRbsReader
	{
		internal SharePointAttachmentReader2013(SharePointAttachment attachment, ISharePointItemDataProvider dataProvider, string outputFilename, out bool openedOkay, out bool wroteToFile)
		{
			string methodTag = "SharePointAttachmentReader2013.SharePointAttachmentReader2013";
			Logger.MethodStart(methodTag);

			this.Attachment = attachment;
			
			wroteToFile = false;
			openedOkay = false;
			// An attachment whose internalVersion is null is never initialized, so openedOkay
			// stays false.
			if (attachment.internalVersion != null)
			{
				int outWidth = 0;
				// Level 1 and zero width and height go to Initialize unchanged, together with
				// false.
				byte outLevel = 1;
				int outHeight = 0;

				openedOkay = Initialize(attachment.siteId, attachment.id, outLevel, dataProvider, outWidth, outHeight, false);
			}

			Logger.MethodEnd(methodTag);
		}
	}
}
