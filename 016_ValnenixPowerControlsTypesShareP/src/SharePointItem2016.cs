/*
 * Specializes the 2013 SharePoint item for 2016-era content databases. The constructor passes all
 * state to the base unchanged, and only these points are overridden: the entry id, the document
 * stream and attachment readers, the factory for new item instances, and the reported product
 * version. Both reader getters build a 2016 reader, read whether it opened from openedOkay, and
 * return null when it did not. The version property queries the data provider each time it is
 * read, so the provider must also implement ISharePointContentDatabaseDataProvider.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{

	using System.Collections.Generic;
	using Valnenix.Data.SharePoint;
	using Valnenix.PowerControls.Types.SharePoint.Enumerations;
	using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

	using System;
	using Valnenix.Diagnostics;
	using static Valnenix.PowerControls.Types.SharePoint.Enumerations.ListFlags;

	internal class SharePointItem2016 : SharePointItem2013
	{
		public SharePointItem2016(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName, Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion) : base(itemData, webId, parentId, listDirName, listFlags, listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList, productVersion, webUiVersion)
		{
		}

		/// <summary>
		/// The entry id is built from the same state as this item, except that fieldsColumns is
		/// left out.
		/// </summary>
		public override IEntryId<IPowerControlsObject> GetEntryId()
		{
			return new SharePointItemEntryId2016(itemData, webId, parentId, listDirName, listFlags, listServerTemplate, dataProvider, displayPath, key, siteWebTemplate, containedInHiddenList, productVersion, webUiVersion);
		}

		public override ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level, string outputFilename, out bool openedOkay, out bool wroteToFile)
		{
			string methodTag = "SharePointItem2016.GetDocStreamReader";
			Logger.MethodStart(methodTag);

			// The reader's constructor assigns both out values, so this early false is replaced
			// when construction completes.
			wroteToFile = false;
			ISharePointDataReader docStreamReader = new SharePointDocStreamReader2016(HasStream, UIVersion, isCurrentVersion, version, SiteId, ParentId, ItemId, level, dataProvider, outputFilename, out openedOkay, out wroteToFile);
			// A reader that failed to open is disposed before null is returned, so the caller gets
			// either an open reader or null.
			if (!openedOkay)
			{
				Logger.Write(methodTag + ": failed to open the doc stream for reading.");
				docStreamReader.Dispose();
				docStreamReader = null;
			}

			Logger.MethodEnd(methodTag);
			return docStreamReader;
		}

		public override IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile)
		{
			string methodTag = "SharePointItem2016.GetAttachmentReader";
			Logger.MethodStart(methodTag, name);

			wroteToFile = false;
			int id = 0; // designator for first attachment or first version of an attachment
			// id starts at 0 and is passed by ref, so the lookup can change it, but it is not read
			// again in this method.
			SharePointAttachment attachment = ValidateArgsAndGetAttachment(name, 0, ref id);
			IAttachmentReader attachmentReader = new SharePointAttachmentReader2016(attachment, dataProvider, outputFilename, out openedOkay, out wroteToFile);
			// A failed attachment reader is replaced by null, and openedOkay tells the caller why
			// it got no reader.
			if (!openedOkay)
			{
				Logger.Write(methodTag + " : failed to open the attachment for reading.");
				attachmentReader = null;
			}

			Logger.MethodEnd(methodTag);
			return attachmentReader;
		}

		/// <summary>
		/// Overriding this factory means that base-class code creating items through it gets
		/// SharePointItem2016 objects, which keep these overrides.
		/// </summary>
		protected override SharePointItem CreateSharePointItemInstance(Dictionary<string, object> itemData, Guid webId, Guid parentId, string listDirName, Flag listFlags, SharePointListServerTemplate listServerTemplate, ISharePointItemDataProvider dataProvider, string displayPath, List<FieldColumn> fieldsColumns, string key, SharePointSiteWebTemplate siteWebTemplate, bool containedInHiddenList, int productVersion, int webUiVersion)
		{
			return new SharePointItem2016(itemData, webId, parentId, listDirName, listFlags, listServerTemplate, dataProvider, displayPath, fieldsColumns, key, siteWebTemplate, containedInHiddenList, productVersion, webUiVersion);
		}

		public override SharePointVersion SharePointVersion
		{
			get
			{
				// The as-cast gives null if the provider lacks
				// ISharePointContentDatabaseDataProvider, and the call then throws
				// NullReferenceException.
				SharePointDatabaseVersion databaseVersion = (this.dataProvider as ISharePointContentDatabaseDataProvider).GetSharePointVersion();
				// SP16 maps to v2019 and SPSE to vSubscriptionEdition. Any other database version
				// falls through to v2016.
				if (databaseVersion == SharePointDatabaseVersion.SP16)
					return SharePointVersion.v2019;
				if (databaseVersion == SharePointDatabaseVersion.SPSE)
					return SharePointVersion.vSubscriptionEdition;
				return SharePointVersion.v2016;
			}
		}
	}

}
