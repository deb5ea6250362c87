/*
 * Presents a collaboration site, reached through a web-service provider, as a read-only data store
 * holding one site collection with one site. The constructor checks its two inputs, asks the
 * provider for lists and rewrites the connection URL to the web's full address, resolved against
 * the original URL and stripped of a trailing slash. GetChildren then reads the site's XML,
 * resolves the site collection URL and id through the provider, and caches the web id; IsSameStore
 * later compares against that stored collection id. The display name is fetched from the
 * root-level site on first use and cached. After Dispose releases the provider, most members throw
 * ObjectDisposedException.
 */
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Net;
using System.Web;
using Valnenix.Data.SqlLib;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;
using Valnenix.Shredded.ShreddedStorage;

namespace Valnenix.PowerControls.Types.SharePoint
{
	/// <summary>
	/// Implements the store, async-progress and RBS store interfaces; identity state (site
	/// collection id, web id, display name) is filled lazily by GetChildren and DisplayName rather
	/// than by the constructor.
	/// </summary>
	public class SharePointWSDataStore : IPowerControlsDataStore, ISupportAsyncOperationInfo, IRBSDataStore
	{
		#region Constructors

		public SharePointWSDataStore(
			ISharePointWSDataProvider sharePointWSDataStoreDataProvider,
			SharePointWSConnectionStringBuilder connectionStringBuilder)
		{
			const string METHOD = "SharePointWSDataStore.SharePointWSDataStore";
			Logger.MethodStart(METHOD);
			try
			{
				// Both arguments are required; a null for either logs an error and throws before
				// any field is assigned.
				if (sharePointWSDataStoreDataProvider == null)
				{
					Logger.Write("sharePointWSDataStoreDataProvider == null", TraceLevel.Error);
					throw new ArgumentNullException("Data provider is null.");
				}

				if (connectionStringBuilder == null)
				{
					Logger.Write("connectionStringBuilder == null", TraceLevel.Error);
					throw new ArgumentNullException("connectionStringBuilder is null.");
				}

				this.sharePointWSDataStoreDataProvider = sharePointWSDataStoreDataProvider;
				this.connectionStringBuilder = connectionStringBuilder;
				// GetOperationsAllowed checks this flag, and nothing shown clears it, so a
				// constructed store counts as open.
				this.opened = true;

				// Uri(string) accepts only an absolute address, so a relative or malformed
				// connection URL throws here.
				var baseUrl = new Uri(this.connectionStringBuilder.Url);
				var webBaseXml = sharePointWSDataStoreDataProvider.GetLists();
				// The URL is rewritten only when the first returned node exists and carries
				// attributes; otherwise the connection URL is kept exactly as given.
				if (webBaseXml.ChildNodes.Count > 0 && webBaseXml.ChildNodes[0].Attributes.Count > 0)
				{
					if (webBaseXml.ChildNodes[0].Attributes["WebFullUrl"] != null)
					{
						var webUrl = new Uri(baseUrl, webBaseXml.ChildNodes[0].Attributes["WebFullUrl"].Value);
						// HtmlDecode turns entities in the returned address, such as "&amp;", back
						// into plain characters.
						this.connectionStringBuilder.Url = HttpUtility.HtmlDecode(webUrl.ToString());
					}

					this.connectionStringBuilder.Url = this.connectionStringBuilder.Url.TrimEnd('/');
				}
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}

		}

		~SharePointWSDataStore()
		{
			Dispose(false);
		}

		#endregion

		/// <summary>
		/// Resolves the given URL to its site collection through the provider and returns true only
		/// when that id equals the one recorded by GetChildren; before GetChildren runs, the stored
		/// id is Guid.Empty.
		/// </summary>
		public bool IsSameStore(string url)
		{
			const string METHOD = "SharePointWSDataStore.IsSameStore";
			Logger.MethodStart(METHOD,
				new object[] { url });

			try
			{
				string siteUrl;
				Guid siteCollId;

				sharePointWSDataStoreDataProvider.GetSiteUrl(url.ToString(), out siteUrl, out siteCollId);

				if (siteCollId == siteCollectionId)
				{
					return true;
				}
				return false;
			}
			catch (System.Net.WebException ex)
			{
				// A 404 response means the URL resolves to no site, so the answer is false; every
				// other web error is rethrown to the caller.
				if (ex.Response is HttpWebResponse && ((HttpWebResponse)ex.Response).StatusCode == System.Net.HttpStatusCode.NotFound)
				{
					return false;
				}
				throw;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		#region Protected Attributes

		protected ISharePointWSDataProvider sharePointWSDataStoreDataProvider;
		private SharePointWSConnectionStringBuilder connectionStringBuilder;
		protected string key;
		protected bool disposed;
		private bool opened;
		private string displayName;
		private string siteCollectionUrl;
		/// <summary>
		/// Assigned only by GetChildren through the provider's GetSiteUrl call.
		/// </summary>
		private Guid siteCollectionId;
		/// <summary>
		/// Read from the site's Id attribute, or taken from the first list when that attribute
		/// cannot be parsed.
		/// </summary>
		private Guid webId;

		#endregion

		/// <summary>
		/// Backing store for the AsyncOperationInfo property.
		/// </summary>
		protected AsyncOperationProgressProvider myAsyncOperationProvider = new AsyncOperationProgressProvider();

		#region Protected Methods

		/// <summary>
		/// With disposing true the provider is disposed and cleared; from the finalizer only the
		/// flag is set. The flag is set on every path, so a later call does nothing more.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{

			if (!this.disposed)
			{
				if (disposing)
				{
					if (sharePointWSDataStoreDataProvider != null)
					{
						this.sharePointWSDataStoreDataProvider.Dispose();
						sharePointWSDataStoreDataProvider = null;
					}

				}
			}
			this.disposed = true;
		}

		#endregion

		#region Public Properties

		public Guid WebId
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return webId;
			}
		}

		public ISharePointWSDataProvider TargetDataProvider
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return sharePointWSDataStoreDataProvider;
			}
		}
		public SharePointWSConnectionStringBuilder ConnectionString
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return connectionStringBuilder;
			}
		}
		#endregion

		#region IPowerControlsDataStore


		#region Open Datastore
		public RBSConfigurationResult ConfigureRBSProviders(IRBSConfiguratorUIHelper rbsConfigurationUIHelper)
		{
			return RBSConfigurationResult.NotApplicable;
		}

		public void Open(DbConnectionStringBuilder connectionStringBuilder)
		{
			this.Open(connectionStringBuilder, null);
		}

		/// <summary>
		/// The constructor opens the store; Open takes new settings for it (such as another lookup
		/// threshold), used by the sites that GetChildren makes from then on. Evaluators are not used.
		/// </summary>
		public void Open(DbConnectionStringBuilder connectionStringBuilder, EvaluatorContainer evaluators)
		{
			if (this.disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointWSDataStore");
			}

			var builder = connectionStringBuilder as SharePointWSConnectionStringBuilder;
			if (builder == null)
			{
				Logger.Write("connectionStringBuilder is not a SharePointWSConnectionStringBuilder", TraceLevel.Error);
				throw new ArgumentNullException("connectionStringBuilder");
			}

			this.connectionStringBuilder = builder;
			this.opened = true;
		}

		public IPowerControlsDataStoreProperties GetProperties()
		{
			return this.GetProperties(DataStoreProperties.All & ~DataStoreProperties.CalculateSizeOnDisk);
		}

		/// <summary>
		/// A web-service store has no database or blob files, so flags add nothing: the values are
		/// the connection's.
		/// </summary>
		public IPowerControlsDataStoreProperties GetProperties(DataStoreProperties flags)
		{
			if (this.disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointWSDataStore");
			}

			return new Properties(new Dictionary<string, object> {
				{ "ConnectionString", this.connectionStringBuilder.ConnectionString },
				{ "DataSource", this.connectionStringBuilder.Url },
				{ "LookupThreshold", this.connectionStringBuilder.LookupThreshold } });
		}

		private class Properties : IPowerControlsDataStoreProperties
		{
			private readonly Dictionary<string, object> values;

			internal Properties(Dictionary<string, object> values)
			{
				this.values = values;
			}

			public DataStoreType DataStoreType { get { return DataStoreType.SharePoint; } }
			public object GetValue(string keyName) { return this.values[keyName]; }
			public Type GetValueType(string keyName) { return this.values[keyName].GetType(); }
			public ReadOnlyCollection<string> GetKeys() { return new List<string>(this.values.Keys).AsReadOnly(); }
		}

		/// <summary>
		/// Adds the store's site and what it holds, as the content-database store does: the level is
		/// raised first, so maxLevel 1 counts nothing.
		/// </summary>
		public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
		{
			if (this.disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointWSDataStore");
			}

			++currentLevel;
			if ((!maxLevel.HasValue || currentLevel < maxLevel.Value) && (types & PowerControlsObjectTypes.Site) == PowerControlsObjectTypes.Site)
			{
				ReadOnlyCollection<IPowerControlsObject> sites = GetChildren(PowerControlsObjectTypes.Site);
				counts.NumberOfSites += sites.Count;
				foreach (IPowerControlsObject site in sites)
				{
					site.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
				}
			}
		}

		/// <summary>
		/// Opening the entry id opens the same web again, on a provider of its own.
		/// </summary>
		public IEntryId<IPowerControlsObject> GetEntryId()
		{
			var provider = this.sharePointWSDataStoreDataProvider;
			var builder = new SharePointWSConnectionStringBuilder { ConnectionString = this.connectionStringBuilder.ConnectionString };
			string storeKey = this.key;
			return new SharePointWSEntryId(() => new SharePointWSDataStore(provider.GetSiteDataProvider(new Uri(builder.Url)), builder) { Key = storeKey });
		}

		#endregion Open



		#region Getting Counts

		/// <summary>
		/// Always reports exactly one site, whatever the server holds, and does not check for
		/// disposal.
		/// </summary>
		public PowerControlsObjectCounts GetChildCounts()
		{
			const string METHOD = "SharePointWSDataStore.GetChildCounts";
			Logger.MethodStart(METHOD);
			try
			{
				var pcObjectCounts = new PowerControlsObjectCounts();

				// For now, we only want 1 site to show
				pcObjectCounts.NumberOfSites = 1;

				return pcObjectCounts;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}
		#endregion

		#region Properties

		public string DisplayName
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				// The first access calls GetRootLevelSite and caches its "Url" attribute; later
				// reads reuse the cached string.
				if (displayName == null)
				{
					var siteCollProps = sharePointWSDataStoreDataProvider.GetRootLevelSite();
					displayName = siteCollProps.Attributes["Url"].Value;
				}

				return displayName;
			}
		}


		public string FullDisplayName
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				// Same value as DisplayName, including its lazy load.
				return this.DisplayName;
			}
		}


		public string Key
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return key;
			}
			set
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				key = value;
			}
		}


		public DataStoreType DataStoreType
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return DataStoreType.SharePoint;
			}
		}

		public DataStoreAccessMode DataStoreAccessMode
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}
				return DataStoreAccessMode.ReadOnly;
			}
		}

		public bool HasRbsProviders
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}
				return false;
			}
		}
		#endregion

		#region Getting Children

		/// <summary>
		/// Retrieves the child objects of the SharePoint WS Data Store.
		/// </summary>
		public virtual ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			const string METHOD = "SharePointWSDataStore.GetChildren";
			Logger.MethodStart(METHOD,
				new object[] { types, args });

			try
			{
				var scratchPCObjects = new List<IPowerControlsObject>();

				// Requests that do not include the Site flag return an empty collection.
				if ((types & PowerControlsObjectTypes.Site) != PowerControlsObjectTypes.None)
				{
					var scratchSiteCollections = new List<IPowerControlsObject>();

					// Get only the current site given as "WebRoot"
					var siteCollXml = this.sharePointWSDataStoreDataProvider.GetSite();

					// The site's Url attribute must be an absolute address for this Uri
					// constructor.
					var siteUri = new Uri(siteCollXml.Attributes["Url"].Value);
					// Fills the siteCollectionUrl and siteCollectionId fields, which are passed to
					// the new site and later read by IsSameStore.
					sharePointWSDataStoreDataProvider.GetSiteUrl(siteUri.ToString(), out siteCollectionUrl, out siteCollectionId);

					try
					{
						// A missing or malformed Id is logged and swallowed, leaving webId at its
						// previous value so the fallback below can supply it.
						webId = new Guid(siteCollXml.Attributes["Id"].Value);
					}
					catch (Exception ex)
					{
						Logger.Write(string.Format("{0} - Unable to retrieve WebId: {1}.", METHOD, ex.Message), TraceLevel.Error);
					}

					var siteTitle = siteCollXml.Attributes["Title"].Value;

					// Adding site collections regardless if they are empty or not
					scratchSiteCollections.Add(new SharePointWSSite(
													siteUri,
													siteTitle,
													sharePointWSDataStoreDataProvider,
													key,
													siteCollectionUrl,
													siteCollectionId,
													DisplayName,
													connectionStringBuilder.LookupThreshold));

					// For this version of PC2007, we only want to show the first site collection and get rid of any sites.
					// We should have just an one site collection for PC2007 SharePoint Connector at this time.
					if (webId == Guid.Empty)
					{
						// Fallback: takes WebId from the first list child of the new site, which
						// requires that child to be a SharePointWSList.
						if (scratchSiteCollections.Count > 0)
						{
							var siteLists = scratchSiteCollections[0].GetChildren(PowerControlsObjectTypes.List);
							if (siteLists.Count > 0)
							{
								webId = ((SharePointWSList)siteLists[0]).WebId;
							}
						}
					}

					scratchPCObjects.AddRange(scratchSiteCollections);
				}

				// Returned as a read-only wrapper so callers cannot add or remove children.
				var readOnlyPCObjects = scratchPCObjects.AsReadOnly();

				return readOnlyPCObjects;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
		{
			return GetChildren(types, null);
		}

		/// <summary>
		/// Always returns 1 regardless of the type flags or worker arguments, and makes no provider
		/// call.
		/// </summary>
		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			const string METHOD = "SharePointWSDataStore.GetChildren";
			Logger.MethodStart(METHOD,
				new object[] { types, args });

			try
			{
				// For this version of PC2007, we only want to show the first site collection, we can assume that there is only 1 so we hardcode it for now.
				return 1;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		public int GetChildCount(PowerControlsObjectTypes types)
		{
			return GetChildCount(types, null);
		}

		#endregion

		#region Children Type

		public PowerControlsObjectType ObjectType
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return PowerControlsObjectType.DataStore;
			}
		}


		/// <summary>
		/// The store itself belongs to no list, so this is always null.
		/// </summary>
		public IPowerControlsList List
		{
			get
			{
				return null;
			}
		}

		#endregion


		#region Tag Style Properties

		public string DisplayPath
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				// A data store has no path of its own, so the path is always empty.
				return string.Empty;
			}
		}


		public AsyncOperationInfo AsyncOperationInfo
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				return this.myAsyncOperationProvider.AsyncOperationInfo;
			}
			set
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				this.myAsyncOperationProvider.AsyncOperationInfo = value;
			}
		}

		#endregion

		/// <summary>
		/// Finalization is suppressed because Dispose(true) has already released the provider.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Rejects disposed or unopened stores and a null list, then returns the subset of the
		/// requested operations that this read-only store permits.
		/// </summary>
		public Operations GetOperationsAllowed(Operations operations, IList<IPowerControlsObject> pcObjects)
		{
			const string METHOD = "SharePointWSDataStore.GetOperationsAllowed";
			Logger.MethodStart(METHOD,
				new object[] { operations, pcObjects });

			try
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSDataStore");
				}

				if (!this.opened)
				{
					Logger.Write("this.opened == false", TraceLevel.Error);
					throw new InvalidOperationException("Data Store is not open.");
				}

				if (pcObjects == null)
				{
					Logger.Write("pcObjects == null", TraceLevel.Error);
					throw new ArgumentNullException("pcObjects");
				}

				var scratchOperations = Operations.None;

				if ((operations & Operations.Export) > 0)
				{
					// Export is granted only for exactly one object of type Item; two items, or a
					// single list, drop Export from the result.
					if (pcObjects.Count == 1 && pcObjects[0].ObjectType == PowerControlsObjectType.Item)
					{
						scratchOperations |= Operations.Export;
					}
				}

				// AsyncFilter passes through whatever objects are given, so the overload with an
				// empty list can return AsyncFilter but never Export.
				if ((operations & Operations.AsyncFilter) > 0)
				{
					scratchOperations |= Operations.AsyncFilter;
				}
				return scratchOperations;
			}
			finally
			{
				Logger.MethodEnd(METHOD);
			}
		}

		public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
		{
			// Wraps the single object in a one-element list so the Export rule applies to it.
			return this.GetOperationsAllowed(operations, new List<IPowerControlsObject> { pcObject });
		}

		public Operations GetOperationsAllowed(Operations operations)
		{
			return this.GetOperationsAllowed(operations, new List<IPowerControlsObject>());
		}

		/// <summary>
		/// The discussion-folder flag has no effect; the call simply delegates to GetNextItem.
		/// </summary>
		public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
		{
			return GetNextItem(out childObject);
		}

		/// <summary>
		/// Item enumeration always reports no items: the out value is null and the result is false.
		/// </summary>
		public bool GetNextItem(out IPowerControlsObject childObject)
		{
			childObject = null;
			return false;
		}

		/// <summary>
		/// No enumeration state exists, so there is nothing to release.
		/// </summary>
		public void CloseItemGet()
		{
		}

		#endregion
	}
}
