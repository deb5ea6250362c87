/*
 * Attaches SharePoint attachment metadata to file readers whose reading logic comes from base
 * classes. The two abstract classes store the attachment and report its size from it. The two
 * concrete readers do the opening in their constructors and report the outcome through out flags.
 * The first asks the data provider for a stream keyed by site, parent, id and level and checks the
 * "Content" column of the first row. The second needs the attachment's internal version and hands
 * the opening to the inherited Initialize2010, which can also report that it wrote to a file.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Diagnostics;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Used to asynch stream file attachments from SharePoint
    /// </summary>
    public abstract class SharePointAttachmentReader : SharePointFileReader, IAttachmentReader
    {
        /// <summary>
        /// Assigned by the derived constructors through the protected setter before any other work,
        /// so Size can read it.
        /// </summary>
        private SharePointAttachment attachment;

        internal SharePointAttachmentReader()
        {
        }

        public SharePointAttachment Attachment
        {
            get
            {
                return attachment;
            }
            protected set
            {
                attachment = value;
            }
        }

        /// <summary>
        /// Reads the size from the stored attachment rather than from the opened stream, so it is
        /// available even when opening failed.
        /// </summary>
        public override Nullable<long> Size
        {
            get
            {
                return attachment.size;
            }
        }
    }

    internal class SharePointAttachmentReader2007 : SharePointAttachmentReader
    {
        internal SharePointAttachmentReader2007(SharePointAttachment attachment, ISharePointItemDataProvider dataProvider, out bool openedOkay)
        {
            string methodName = "SharePointAttachmentReader2007.SharePointAttachmentReader2007";
            Logger.MethodStart(methodName);
            // Set first so that every path that does not reach a non-null Content value leaves the
            // flag false.
            openedOkay = false;

            this.Attachment = attachment;

            // The returned reader goes into the inherited DataReader, which later reads depend on.
            DataReader = dataProvider.GetStream(attachment.siteId, attachment.parentId, attachment.id, attachment.level);

            // When the stream has no rows, openedOkay stays false and no error is logged.
            if (DataReader.Read())
            {
                // Keeps the ordinal in the inherited columnIndex field so that later reads do not
                // have to look up the column by name again.
                this.columnIndex = DataReader.GetOrdinal("Content");

                // A row whose Content is DBNull counts as a failed open and is logged as an error.
                if (!DataReader.IsDBNull(this.columnIndex))
                {
                    Logger.Write(string.Format("{0} - Content was opened.", methodName));
                    openedOkay = true;
                }
                else
                {
                    Logger.Write(string.Format("{0} - Failed to open.", methodName), TraceLevel.Error);
                }
            }

            Logger.MethodEnd(methodName);
        }
    }

    internal class SharePointAttachmentReader2010 : SharePointAttachmentReader
    {
        internal SharePointAttachmentReader2010(SharePointAttachment attachment, ISharePointItemDataProvider dataProvider, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string methodName = "SharePointAttachmentReader2010.SharePointAttachmentReader2010";
            Logger.MethodStart(methodName);
            this.Attachment = attachment;
            // Both out parameters are assigned before any branch, because the missing-version path
            // must still return values for them.
            openedOkay = false;
            wroteToFile = false;

            // Without an internal version the attachment cannot be opened this way, so both flags
            // stay false and an error is logged.
            if (attachment.internalVersion.HasValue)
            {
                // Success and the file-written flag both come from Initialize2010, which receives
                // the target file name unchanged.
                openedOkay = Initialize2010(dataProvider, attachment.siteId, attachment.id, attachment.internalVersion.Value, outputFilename, out wroteToFile);
            }
            else
            {
                Logger.Write(string.Format("{0} - 'InternalVersion' missing from the attachment.", methodName), TraceLevel.Error);
            }
            Logger.MethodEnd(methodName);
        }
    }

    /// <summary>
    /// Used to asynch stream file attachments from SharePoint
    /// </summary>
    internal abstract class SharePointAttachmentShreddedRbsReader : SharePointShreddedRbsFileReader, IAttachmentReader
    {
        private SharePointAttachment attachment;

        internal SharePointAttachmentShreddedRbsReader()
        {
        }

        public SharePointAttachment Attachment
        {
            get
            {
                return attachment;
            }
            protected set
            {
                attachment = value;
            }
        }

        /// <summary>
        /// Same rule as in the non-RBS reader: Attachment must be assigned before Size is read.
        /// </summary>
        public override Nullable<long> Size
        {
            get
            {
                return attachment.size;
            }
        }
    }
}
