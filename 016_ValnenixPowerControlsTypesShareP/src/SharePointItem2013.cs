using System;
using System.Collections.Generic;
using System.Data;

using Valnenix.Data;
using Valnenix.Diagnostics;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
    internal class SharePointItem2013 : SharePointItem2010
    {
        #region constructors
        public SharePointItem2013(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName,
            ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider,
            string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate,
            bool containedInHiddenList, int productVersion, int webUiVersion)
            : base(itemData, webId, parentId, listDirName, listFlags, listServerTemplate,
            dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList,
            productVersion, webUiVersion)
        {
        }
        #endregion constructors

        /// <summary>
        /// Gets an entry ID for this instance.
        /// </summary>
        /// <returns>Returns an entry ID for this instance.</returns>
        public override IEntryId<IPowerControlsObject> GetEntryId()
        {
            return new SharePointItemEntryId2013(this.itemData, this.webId, this.parentId, this.listDirName, this.listFlags, this.listServerTemplate,
                this.dataProvider, this.displayPath, this.key, this.siteWebTemplate, this.containedInHiddenList, this.productVersion, this.webUiVersion) as IEntryId<IPowerControlsObject>;
        }

        /// <summary>
        /// Gets a value indicating whether this item can have an event receiver remote URL.
        /// </summary>
        /// <value><c>true</c> if the item can have an event receiver remote URL; otherwise, <c>false</c>.</value>
        public override bool CanHaveEventReceiverRemoteUrl
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the SharePoint version.
        /// </summary>
        /// <value>The SharePoint version.</value>
        public override SharePointVersion SharePointVersion
        {
            get
            {
                return SharePointVersion.v2013;
            }
        }

        /// <summary>
        /// Gets the platform version.
        /// </summary>
        /// <value>The platform version.</value>
        public override string PlatformVersion
        {
            get
            {
                if (string.IsNullOrEmpty(this.platformVersion))
                {
                    using (IDataReader reader = dataProvider.GetPlatformVersion(this.siteId))
                    {
                        if (reader.Read())
                        {
                            this.platformVersion = DbConvert.To<string>(reader["PlatformVersion"]);
                        }
                    }
                }

                return this.platformVersion;
            }
        }

        /// <summary>
        /// Gets a document stream reader.
        /// </summary>
        /// <param name="version">Version.</param>
        /// <param name="isCurrentVersion">bool indicating whether this is the current version.</param>
        /// <param name="level">Level.</param>
        /// <param name="outputFilename">Output filename.</param>
        /// <param name="openedOkay">bool indicating whether the doc stream was opened for reading.</param>
        /// <param name="wroteToFile">bool indicating whether the doc stream was written to file.</param>
        /// <returns>Returns a document stream reader.</returns>
        public override ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level,
            string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string METHOD_NAME = "SharePointItem2013.GetDocStreamReader";
            Logger.MethodStart(METHOD_NAME);

            wroteToFile = false;
            var docStreamReader = new SharePointDocStreamReader2013(this.HasStream, this.UIVersion, isCurrentVersion,
                version, this.SiteId, this.ParentId, this.ItemId, level, dataProvider, outputFilename, out openedOkay, out wroteToFile);
            if (openedOkay == false)
            {
                Logger.Write(METHOD_NAME + ": failed to open the doc stream for reading.");
                docStreamReader.Dispose();
                docStreamReader = null;
            }

            Logger.MethodEnd(METHOD_NAME);
            return docStreamReader;
        }

        /// <summary>
        /// Gets a reader for this item's attachment.
        /// </summary>
        /// <param name="name">Attachment name.</param>
        /// <param name="outputFilename">Output filename.</param>
        /// <param name="openedOkay">bool indicating whether the attachment was opened for reading.</param>
        /// <param name="wroteToFile">bool indicating whether the attachment was written to output file.</param>
        /// <returns>Returns an attachment reader for this item's attachment.</returns>
        public override IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile)
        {
            string METHOD_NAME = "SharePointItem2013.GetAttachmentReader";
            Logger.MethodStart(METHOD_NAME, name);

            wroteToFile = false;
            int attachCount = 0;
            IAttachmentReader attachmentReader = new SharePointAttachmentReader2013(ValidateArgsAndGetAttachment(name, 0, ref attachCount),
                dataProvider, outputFilename, out openedOkay, out wroteToFile);
            if (openedOkay == false)
            {
                Logger.Write(METHOD_NAME + " : failed to open the attachment for reading.");
                attachmentReader = null;
            }

            Logger.MethodEnd(METHOD_NAME);
            return attachmentReader;
        }

        #region protected functions
        /// <summary>
        /// Creates a SharePoint item instance.
        /// </summary>
        /// <param name="itemData">Item data.</param>
        /// <param name="webId">Web ID.</param>
        /// <param name="parentId">Parent ID.</param>
        /// <param name="listDirName">List directory name.</param>
        /// <param name="listFlags">List flags.</param>
        /// <param name="listServerTemplate">List server template.</param>
        /// <param name="dataProvider">Data provider.</param>
        /// <param name="displayPath">Display path.</param>
        /// <param name="fieldsColumns">Fields columns.</param>
        /// <param name="key">Key.</param>
        /// <param name="siteWebTemplate">Site web template.</param>
        /// <param name="containedInHiddenList">bool indicating whether the item is contained in a hidden list.</param>
        /// <param name="productVersion">Product version.</param>
        /// <param name="webUiVersion">Web UI version.</param>
        /// <returns>Returns a SharePoint item instance.</returns>
        protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData,
            Guid webId, Guid parentId, string listDirName, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
            ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns,
            string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList,
            int productVersion, int webUiVersion)
        {
            SharePointItem item = new SharePointItem2013(itemData, webId, parentId, listDirName,
                listFlags, listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate,
                containedInHiddenList, productVersion, webUiVersion);
            return item;
        }
        #endregion protected functions
    }
}
