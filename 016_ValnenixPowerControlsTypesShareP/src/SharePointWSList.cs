/*
 * Wraps one server list, built from the XML node the data provider returns for it, and answers
 * browsing, column, row, sorting and enumeration calls mostly by passing them to a root folder
 * object that it creates on first use. The constructor copies identity, version limits, flags and
 * other attributes from the node into fields. Refresh later re-reads only the version limits and
 * flags through the provider. One provider instance serves both the list and its root folder, and
 * it also holds the asynchronous operation info. Once disposed, the root folder is released and
 * nearly every member throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Xml;

using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint
{
	/// <summary>
	/// Most members follow one pattern: log the start, throw ObjectDisposedException if disposed,
	/// forward to RootFolder, and log the end in a finally block so the end is logged even when the
	/// folder call throws.
	/// </summary>
	public class SharePointWSList : IPowerControlsObject, IPowerControlsList, Valnenix.Controls.ISupportAsyncOperationInfo, IDisposable, IListServerTemplate
	{

		#region Constructor and Destructor

		public SharePointWSList(Uri siteUrl, XmlNode list, ISharePointWSDataProvider sharePointWSDataStoreDataProvider,
			string key, string siteCollectionUrl, Guid siteCollectionId, string displayPath, int lookupFieldThreshold)
		{
			string met = "SharePointWSList.SharePointWSList";

			Logger.MethodStart(met, new object[] { siteUrl, list, sharePointWSDataStoreDataProvider, key, siteCollectionUrl, siteCollectionId });

			try
			{

				// Every argument is checked before any attribute is read, so a bad argument fails
				// before any field is set; an empty key or site collection URL is rejected the
				// same way as null.
				if (siteUrl == null)
				{
					Logger.Write("siteUrl == null", TraceLevel.Error);
					throw new ArgumentNullException("siteUrl is null.");
				}

				if (list == null)
				{
					Logger.Write("list == null", TraceLevel.Error);
					throw new ArgumentNullException("list is null.");

				}

				if (sharePointWSDataStoreDataProvider == null)
				{
					Logger.Write("sharePointWSDataStoreDataProvider == null", TraceLevel.Error);
					throw new ArgumentNullException("Data provider is null.");

				}

				if (string.IsNullOrEmpty(key))
				{
					Logger.Write("key == null", TraceLevel.Error);
					throw new ArgumentNullException("key is null.");

				}

				if (string.IsNullOrEmpty(siteCollectionUrl))
				{
					Logger.Write("siteCollectionUrl == null", TraceLevel.Error);
					throw new ArgumentNullException("siteCollectionUrl is null.");

				}

				if (siteCollectionId == Guid.Empty)
				{
					Logger.Write("siteCollectionId == Guid.Empty", TraceLevel.Error);
					throw new ArgumentNullException("siteCollectionId is Guid.Empty.");

				}

				// The node must carry every attribute read below. A missing attribute makes the
				// indexer return null, and the .Value access then throws NullReferenceException; a
				// malformed GUID, integer or boolean throws FormatException.
				this.webId = new Guid(list.Attributes["WebId"].Value);

				this.listId = new Guid(list.Attributes["ID"].Value);

				this.serverTemplate = list.Attributes["ServerTemplate"].Value;

				this.sharePointWSDataStoreDataProvider = sharePointWSDataStoreDataProvider;

				this.siteUrl = siteUrl;

				this.title = list.Attributes["Title"].Value;

				// Enum.Parse accepts either a member name or a numeric string, so a numeric
				// template value outside the defined members still parses to that number, while
				// any other unknown text throws ArgumentException. The raw text is also kept in
				// serverTemplate for the root folder.
				this.listServerTemplate = (SharePointListServerTemplate)Enum.Parse(typeof(SharePointListServerTemplate), list.Attributes["ServerTemplate"].Value.ToString());

				this.key = key;

				this.siteCollectionUrl = siteCollectionUrl;

				this.siteCollectionId = siteCollectionId;

				this.webFullUrl = list.Attributes["WebFullUrl"].Value;

				this.majorVersionLimit = int.Parse(list.Attributes["MajorVersionLimit"].Value);

				this.majorWithMinorVersionsLimit = int.Parse(list.Attributes["MajorWithMinorVersionsLimit"].Value);

				this.hidden = Convert.ToBoolean(list.Attributes["Hidden"].Value);

				// The attribute is parsed as a 64-bit integer and cast straight to the flags enum,
				// so bits with no named member are kept as they are.
				this.flags = (ListFlags.Flag)Convert.ToInt64(list.Attributes["Flags"].Value);

				this.displayPath = displayPath;

				// This replaces the field's initial value of 8 with the caller's threshold, which
				// is later handed to the root folder.
				this.lookupFieldThreshold = lookupFieldThreshold;

				// An empty FeatureId leaves featureId as Guid.Empty and only logs a warning, so
				// readers of FeatureId must allow for an empty GUID.
				if (!string.IsNullOrEmpty(list.Attributes["FeatureId"].Value))
					this.featureId = new Guid(list.Attributes["FeatureId"].Value);
				else
					Logger.Write(string.Format("{0} - No feature Id for list {1} at {2}", met, this.listId.ToString(), this.webFullUrl), TraceLevel.Warning);

				// TryParse writes the enum's default on failure, so Unknown is set explicitly for
				// any unrecognised base type text.
				if (!Enum.TryParse<SharePointListBaseType>(list.Attributes["BaseType"].Value, out this.baseType))
					this.baseType = SharePointListBaseType.Unknown;

			}
			finally
			{
				Logger.MethodEnd(met);
			}
		}

		/// <summary>
		/// Runs only if Dispose was not called. Passing false leaves the root folder alone, since
		/// that object may already have been finalized, and only marks this object disposed.
		/// </summary>
		~SharePointWSList()
		{
			Dispose(false);
		}

		#endregion

		#region Methods


		/// <summary>
		/// The disposed check sits outside the try, so a disposed list throws without a matching
		/// MethodEnd log entry. The lookup itself is done by the root folder, which is fetched from
		/// the server on first use.
		/// </summary>
		public virtual bool ListItemExists(string dirPath, string leafName)
		{
			string met = "SharePointWSList.ListItemExists";

			Logger.MethodStart(met, new object[] { dirPath, leafName });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.ListItemExists(dirPath, leafName);
			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// Same lookup by item GUID; the root folder decides what counts as existing.
		/// </summary>
		public virtual bool ListItemExists(Guid itemId)
		{
			string met = "SharePointWSList.ListItemExists";

			Logger.MethodStart(met, new object[] { itemId });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.ListItemExists(itemId);
			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// Builds a dictionary keyed by the raw content type id strings the provider returns for
		/// this list. Duplicates keep their first entry and the id "0x" is left out, so ids "0x",
		/// "0x0101", "0x0101" give one entry keyed "0x0101". An empty provider result gives an
		/// empty dictionary.
		/// </summary>
		public Dictionary<string, ContentTypeIdInfo> GetContentTypes()
		{
			string met = "SharePointWSList.GetContentTypes";

			Logger.MethodStart(met);

			if (this.disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointWSList");
			}

			try
			{
				Dictionary<string, ContentTypeIdInfo> contentTypes = new Dictionary<string, ContentTypeIdInfo>();

				foreach (string contentType in sharePointWSDataStoreDataProvider.GetContentTypes(listId.ToString()))
				{
					// The id info is computed for every string, including ones the test below then
					// skips.
					ContentTypeIdInfo contentTypeIdInfo = SharePointStaticFunctions.GetContentTypeIdInfo(contentType);

					if (!contentTypes.ContainsKey(contentType) && contentType != "0x")
						contentTypes.Add(contentType, contentTypeIdInfo);
				}

				return contentTypes;
			}
			finally
			{
				Logger.MethodEnd(met);
			}
		}

		/// <summary>
		/// Re-reads the list from the provider but updates only the two version limits and the
		/// flags. Title, hidden state, the cached root folder and the cached relative path keep
		/// their old values. A missing attribute throws part-way, leaving the fields assigned
		/// before it already updated.
		/// </summary>
		public virtual void Refresh()
		{

			string met = "SharePointWSList.Refresh";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				XmlNode list = this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString());

				this.majorVersionLimit = int.Parse(list.Attributes["MajorVersionLimit"].Value);

				this.majorWithMinorVersionsLimit = int.Parse(list.Attributes["MajorWithMinorVersionsLimit"].Value);

				this.flags = (ListFlags.Flag)Convert.ToInt64(list.Attributes["Flags"].Value);

			}
			finally
			{

				Logger.MethodEnd(met);

			}

		}

		#endregion

		#region IDisposable Pattern

		/// <summary>
		/// The disposed flag makes repeated calls do nothing. Only an explicit Dispose releases the
		/// root folder; either path sets disposed, after which the guarded members throw.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{

			if (!this.disposed)
			{

				if (disposing && this.rootFolder != null)
				{

					this.rootFolder.Dispose();
					// Clearing the reference would let RootFolder rebuild it, but the disposed
					// check there throws first.
					this.rootFolder = null;

				}

				this.disposed = true;
			}
		}


		#endregion

		#region Private Methods

		/// <summary>
		/// Fetches the list node again instead of keeping the constructor's node, and builds the
		/// root folder from its RootFolder attribute, which is passed both as the folder's location
		/// and as its last path argument.
		/// </summary>
		private void GetRootFolder()
		{

			string met = "SharePointWSList.GetRootFolder";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				XmlNode list = this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString());

				// The folder's display path joins the list's path, the platform separator and the
				// list title: DisplayPath "Sites\Team" and title "Docs" give "Sites\Team\Docs" on
				// Windows, and a null DisplayPath gives "\Docs" because string.Format renders null
				// as empty.
				this.rootFolder = new SharePointWSFolder(this, list.Attributes["RootFolder"].Value, this.DisplayName, string.Format("{0}{1}{2}", this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName), this.sharePointWSDataStoreDataProvider, this.key, this.serverTemplate, true, list.Attributes["RootFolder"].Value, this.lookupFieldThreshold);

			}
			finally
			{

				Logger.MethodEnd(met);

			}

		}

		#endregion

		#region Properties


		/// <summary>
		/// The root folder receives this same provider instance, so state set on it, such as the
		/// asynchronous operation info, is seen by both.
		/// </summary>
		public ISharePointWSDataProvider TargetDataProvider
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.sharePointWSDataStoreDataProvider;

			}
		}

		public Guid Id
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.listId;

			}
		}

		public Guid WebId
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.webId;

			}
		}

		/// <summary>
		/// Comes from the root folder, so the first read triggers the server call that builds it.
		/// </summary>
		public virtual Uri Url
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.RootFolder.Url;

			}
		}

		public bool Hidden
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.hidden;

			}
		}

		public int MajorVersionLimit
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.majorVersionLimit;

			}
		}

		public int MajorWithMinorVersionsLimit
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.majorWithMinorVersionsLimit;

			}
		}

		public ListFlags.Flag Flags
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.flags;

			}
		}

		public string WebFullUrl
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.webFullUrl;

			}
		}

		public string SiteCollectionUrl
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.siteCollectionUrl;

			}
		}

		public Guid SiteCollectionId
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.siteCollectionId;

			}
		}

		public Uri SiteUrl
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.siteUrl;

			}
		}

		/// <summary>
		/// Created on first access by GetRootFolder and reused until Dispose. Every forwarding
		/// member goes through here, so loaded rows, sort order and enumeration state belong to
		/// this one folder and are shared by all callers of this list.
		/// </summary>
		public SharePointWSFolder RootFolder
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				if (this.rootFolder == null)
				{

					GetRootFolder();

				}

				return this.rootFolder;

			}
		}


		public SharePointListServerTemplate ListServerTemplate
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.listServerTemplate;

			}
		}


		/// <summary>
		/// Decodes escapes in the path part of Url; for example "/sites/team/Shared%20Documents"
		/// becomes "/sites/team/Shared Documents". HttpUtility.UrlDecode also turns '+' into a
		/// space.
		/// </summary>
		public string AbsolutePath
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return HttpUtility.UrlDecode(this.Url.AbsolutePath);

			}
		}

		/// <summary>
		/// Computed once and cached in relativeFolderPath. An empty result counts as not cached, so
		/// it is recomputed on every read if the two URLs are equal.
		/// </summary>
		public string RelativeFolderPath
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				if (String.IsNullOrEmpty(this.relativeFolderPath))
				{

					// Both URLs are lowercased before comparing, so the cached result is lowercase
					// as well.
					string absoluteUrl = this.siteUrl.ToString().ToLower();
					string uriString = this.Url.ToString().ToLower();

					if (!absoluteUrl.EndsWith("/"))
						absoluteUrl += "/";

					Uri absoluteUrlUri = new Uri(absoluteUrl);
					Uri uriStringUri = new Uri(uriString);

					Uri relativeUri = absoluteUrlUri.MakeRelativeUri(uriStringUri);

					this.relativeFolderPath =
						HttpUtility.UrlDecode(relativeUri.ToString());

				}

				return this.relativeFolderPath;

			}
		}

		public Guid FeatureId
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.featureId;

			}
		}

		/// <summary>
		/// Asks the provider for the list and reports false on any exception instead of throwing.
		/// It has no disposed check of its own, but TargetDataProvider and Id throw
		/// ObjectDisposedException after disposal, and the catch turns that into false.
		/// </summary>
		public virtual bool Exists
		{
			get
			{

				bool exists = false;

				try
				{

					this.TargetDataProvider.GetList(this.Id.ToString());

					exists = true;

				}
				catch (Exception ex)
				{

					Logger.Write(string.Format("{0} - Unable to get site: {1}", "SharePointWSList.Exists", ex.Message), TraceLevel.Error);

				}

				return exists;

			}
		}

		public SharePointListBaseType BaseType
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSList");
				}

				return this.baseType;
			}
		}

		#endregion

		#region IPowerControlsObject Members

		/// <summary>
		/// Copies the root folder's children into a new list, so the returned collection is
		/// separate from the one the folder returned.
		/// </summary>
		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{

			string met = "SharePointWSList.GetChildren";

			Logger.MethodStart(met, new object[] { types, args });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				List<IPowerControlsObject> children = new List<IPowerControlsObject>();

				ReadOnlyCollection<IPowerControlsObject> childrenInFolder = this.RootFolder.GetChildren(types, args);

				children.AddRange(childrenInFolder);

				return children.AsReadOnly();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
		{

			// Passes null args, so the root folder gets no background worker arguments.
			return this.GetChildren(types, (DoWorkEventArgs)null);

		}

		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{

			string met = "SharePointWSList.GetChildCount";

			Logger.MethodStart(met, new object[] { types, args });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				// The count comes from the root folder using only types; args is not passed on.
				return this.RootFolder.GetChildCount(types);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public virtual int GetChildCount(PowerControlsObjectTypes types)
		{

			return this.GetChildCount(types, (DoWorkEventArgs)null);

		}

		/// <summary>
		/// Starts from an empty set and adds only the requested operations that apply. AddItem and
		/// DeleteList are granted whenever requested, while DeleteItem depends on the selection.
		/// For example, asking for AddItem and DeleteItem with one folder and one file selected
		/// returns AddItem only.
		/// </summary>
		public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
		{

			string met = "SharePointWSList.GetOperationsAllowed";

			Logger.MethodStart(met, new object[] { operations, pcObjects });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				// The null check sits inside the try, so MethodEnd is still logged when it throws.
				if (pcObjects == null)
				{

					Logger.Write("pcObjects == null", TraceLevel.Error);

					throw new ArgumentNullException("pcObjects");

				}

				Operations operationsAllowed = new Operations();

				if ((operations & Operations.AddItem) > 0)
					operationsAllowed |= Operations.AddItem;

				if ((operations & Operations.DeleteItem) > 0)
				{

					// With an empty selection neither branch runs, so DeleteItem is not granted.
					if (pcObjects.Count == 1)
					{

						// A single object can be deleted if it's a folder or a file
						if (pcObjects[0].ObjectType == PowerControlsObjectType.Folder || pcObjects[0].ObjectType == PowerControlsObjectType.File)
							operationsAllowed |= Operations.DeleteItem;
					}
					else if (pcObjects.Count > 1)
					{

						bool allFiles = true;
						foreach (IPowerControlsObject o in pcObjects)
						{

							if (o.ObjectType != PowerControlsObjectType.File)
							{
								allFiles = false;
								break;
							}
						}

						// Multiple objects can only be deleted at once if they are all files
						if (allFiles)
							operationsAllowed |= Operations.DeleteItem;

					}

				}

				if ((operations & Operations.DeleteList) > 0)
					operationsAllowed |= Operations.DeleteList;

				Logger.MethodEnd(met, operationsAllowed);

				return operationsAllowed;

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
		{

			// Wraps the single object in a one-element list, so it follows the single-selection
			// rule for DeleteItem.
			return this.GetOperationsAllowed(operations, new List<IPowerControlsObject>(new IPowerControlsObject[] { pcObject }));

		}

		public Operations GetOperationsAllowed(Operations operations)
		{

			// The empty list means this overload never grants DeleteItem.
			return this.GetOperationsAllowed(operations, new List<IPowerControlsObject>());

		}

		/// <summary>
		/// Starts an item enumeration that GetNextItem continues and CloseItemGet ends. All three
		/// reach the same root folder instance, so the enumeration state belongs to that folder
		/// rather than to this list.
		/// </summary>
		public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
		{

			string met = "SharePointWSList.GetFirstItem";

			Logger.MethodStart(met, new object[] { includeDiscussionFolderAsItem });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.GetFirstItem(out childObject, includeDiscussionFolderAsItem);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}


		public bool GetNextItem(out IPowerControlsObject childObject)
		{

			string met = "SharePointWSList.GetNextItem";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.GetNextItem(out childObject);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// Throws once the list is disposed, so an open enumeration must be closed before Dispose.
		/// </summary>
		public void CloseItemGet()
		{

			string met = "SharePointWSList.CloseItemGet";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				this.RootFolder.CloseItemGet();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// Items and folders are counted by the root folder, as the other item members are.
		/// </summary>
		public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
		{
			this.RootFolder.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
		}

		/// <summary>
		/// Opening the entry id reads the list's schema from the server again.
		/// </summary>
		public IEntryId<IPowerControlsObject> GetEntryId()
		{
			return new SharePointWSEntryId(() => new SharePointWSList(this.siteUrl, this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString()),
				this.sharePointWSDataStoreDataProvider, this.key, this.siteCollectionUrl, this.siteCollectionId, this.displayPath, this.lookupFieldThreshold));
		}

		public string DisplayName
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.title;

			}
		}

		public PowerControlsObjectType ObjectType
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return PowerControlsObjectType.List;

			}
		}

		/// <summary>
		/// Returns this object even after Dispose, as it has no disposed check.
		/// </summary>
		public IPowerControlsList List
		{

			get
			{
				return this;
			}

		}

		public string DisplayPath
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.displayPath;

			}
		}


		public string Key
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.key;

			}
		}

		#endregion

		#region IPowerControlsList Members


		/// <summary>
		/// Load, Clear and the column, row, value and sort members below all act on the root
		/// folder's data. This list adds only the disposed check and logging.
		/// </summary>
		public void Load()
		{

			string met = "SharePointWSList.Load";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				this.RootFolder.Load();
			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public void Clear()
		{

			string met = "SharePointWSList.Clear";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				this.RootFolder.Clear();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
		{

			string met = "SharePointWSList.GetColumnDefinitions";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				return this.RootFolder.GetColumnDefinitions();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public void ClearColumns()
		{

			string met = "SharePointWSList.ClearColumns";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				this.RootFolder.ClearColumns();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public int GetRowCount()
		{

			string met = "SharePointWSList.GetRowCount";

			Logger.MethodStart(met);


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				return this.RootFolder.GetRowCount();

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// rowIndex is passed through without a range check; the valid range is whatever the root
		/// folder currently holds.
		/// </summary>
		public object GetValue(int rowIndex, string columnName)
		{

			string met = "SharePointWSList.GetValue";

			Logger.MethodStart(met, new object[] { rowIndex, columnName });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				return this.RootFolder.GetValue(rowIndex, columnName);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public object GetValueByDisplayName(int rowIndex, string displayName)
		{

			string met = "SharePointWSList.GetValueByDisplayName";

			Logger.MethodStart(met, new object[] { rowIndex, displayName });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				return this.RootFolder.GetValueByDisplayName(rowIndex, displayName);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
		{

			string met = "SharePointWSList.TryGetColumnNameByDisplayName";

			Logger.MethodStart(met, new object[] { displayName });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				return this.RootFolder.TryGetColumnNameByDisplayName(displayName, out columnName);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public IPowerControlsObject GetItem(int rowIndex)
		{

			string met = "SharePointWSList.GetItem";

			Logger.MethodStart(met, new object[] { rowIndex });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.GetItem(rowIndex);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
		{

			string met = "SharePointWSList.GetItems";

			Logger.MethodStart(met, new object[] { rowIndexes });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{
				return this.RootFolder.GetItems(rowIndexes);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		/// <summary>
		/// The sort is applied to the shared root folder, so SortColumn and SortDirection report
		/// that folder's current state.
		/// </summary>
		public void Sort(string columnName, SortDirection direction)
		{

			string met = "SharePointWSList.Sort";

			Logger.MethodStart(met, new object[] { columnName, direction });


			if (this.disposed)
			{

				Logger.Write("this.disposed", TraceLevel.Error);

				throw new ObjectDisposedException("SharePointWSList");

			}

			try
			{

				this.RootFolder.Sort(columnName, direction);

			}
			finally
			{

				Logger.MethodEnd(met);

			}
		}

		public string SortColumn
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.RootFolder.SortColumn;

			}
		}


		public SortDirection SortDirection
		{
			get
			{

				if (this.disposed)
				{

					Logger.Write("this.disposed", TraceLevel.Error);

					throw new ObjectDisposedException("SharePointWSList");

				}

				return this.RootFolder.SortDirection;

			}
		}

		/// <summary>
		/// Constant false, with no disposed check.
		/// </summary>
		public bool IsDataLimited
		{
			get
			{
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Stored on the provider rather than on this list, so setting it also affects the root
		/// folder and every other user of the same provider. It has no disposed check.
		/// </summary>
		Controls.AsyncOperationInfo Controls.ISupportAsyncOperationInfo.AsyncOperationInfo
		{
			get
			{
				return this.sharePointWSDataStoreDataProvider.AsyncOperationInfo;
			}
			set
			{
				this.sharePointWSDataStoreDataProvider.AsyncOperationInfo = value;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{

			// Releases the root folder, then suppresses the finalizer because nothing is left for
			// it to do.
			this.Dispose(true);

			GC.SuppressFinalize(this);

		}

		#endregion

		#region Fields

		/// <summary>
		/// Source of every server call; set once in the constructor and never replaced.
		/// </summary>
		private ISharePointWSDataProvider sharePointWSDataStoreDataProvider;
		private Uri siteUrl;
		/// <summary>
		/// Built by GetRootFolder; null until first use and after Dispose.
		/// </summary>
		private SharePointWSFolder rootFolder;
		/// <summary>
		/// Once true, stays true; almost every member checks it and throws ObjectDisposedException.
		/// </summary>
		private bool disposed;
		private int lookupFieldThreshold = 8;

		private Guid listId;
		private Guid webId;
		private string title;
		private SharePointListServerTemplate listServerTemplate;
		private string key;
		private int majorVersionLimit;
		private int majorWithMinorVersionsLimit;
		private bool hidden;
		private ListFlags.Flag flags;
		private string webFullUrl;
		/// <summary>
		/// Raw ServerTemplate text handed to the root folder; listServerTemplate holds the parsed
		/// enum value.
		/// </summary>
		private string serverTemplate;
		private string siteCollectionUrl;
		private Guid siteCollectionId;
		private Guid featureId;
		/// <summary>
		/// Cache for RelativeFolderPath; neither Refresh nor Dispose clears it.
		/// </summary>
		private string relativeFolderPath;
		private string displayPath;
		private SharePointListBaseType baseType;

		#endregion

	}

}
