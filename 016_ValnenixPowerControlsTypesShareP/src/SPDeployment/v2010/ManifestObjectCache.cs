/*
 * Stores manifest objects in a fixed disk cache and returns, for each one, a flyweight holding its
 * disk reference plus pooled strings for its id, parent web id and URL, with one extra
 * type-specific value for list items, files and folders. InitializeCache must run before AddItem,
 * GetItem or GetRange, because the cache is null until then. GetItem reads an object back by its
 * offset and original type, logging and rethrowing on failure. GetRange pulls a slice of a
 * flyweight list through GetItem.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2010
{
	internal class ManifestObjectCache : IManifestObjectCache, IDisposable
	{
		private FixedDiskCache<SPGenericObject> objectCache;
		private bool disposed;

		#region Constructor and Finalizer
		public ManifestObjectCache()
		{
		}

		~ManifestObjectCache()
		{
			Dispose(false);
		}

		/// <summary>
		/// The disk cache is disposed only on the explicit Dispose path, while the finalizer path
		/// just drops the string pool; the disposed flag turns later calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (this.objectCache != null)
					{
						this.objectCache.Dispose();
					}
					this.objectCache = null;
				}

				this.stringPool = null;

				this.disposed = true;
			}
		}
		#endregion

		public void InitializeCache (bool deleteFileOnClose, string filePath)
		{
			this.objectCache = new FixedDiskCache<SPGenericObject>(deleteFileOnClose, filePath);
		}

		/// <summary>
		/// One pool serves every AddItem call, and each flyweight stores the string that Add
		/// returns.
		/// </summary>
		StringPool stringPool = new StringPool();
		
		internal SPGenericObjectFlyweight AddItem(SPGenericObject item)
		{
			FixedDiskCacheReference fixedDiskCacheReference = this.objectCache.AddItem(item);
			SPGenericObjectFlyweight flyweightItem = null;
			// The extra field depends on the object type: the DocId for list items, the ListId for
			// files, and the ContainingDocumentLibrary for folders. Item is cast with as and then
			// dereferenced, so it is expected to match ObjectType.
			switch (item.ObjectType)
			{
				case SPObjectType.SPListItem:
					SPListItem spListItem = item.Item as SPListItem;
					flyweightItem = new SPListItemFlyweight(item.GetType(), fixedDiskCacheReference, item.ObjectType, this.stringPool.Add(item.Id), this.stringPool.Add(item.ParentWebId), this.stringPool.Add (item.Url), this.stringPool.Add(spListItem.DocId));					
					break;
				case SPObjectType.SPFile:
					SPFile spFile = item.Item as SPFile;
					flyweightItem = new SPFileFlyweight(item.GetType(), fixedDiskCacheReference, item.ObjectType, this.stringPool.Add(item.Id), this.stringPool.Add(item.ParentWebId), this.stringPool.Add(item.Url), this.stringPool.Add(spFile.ListId));
					break;
				case SPObjectType.SPFolder:
					SPFolder spFolder = item.Item as SPFolder;
					flyweightItem = new SPFolderFlyweight(item.GetType(), fixedDiskCacheReference, item.ObjectType, this.stringPool.Add(item.Id), this.stringPool.Add(item.ParentWebId), this.stringPool.Add(item.Url), this.stringPool.Add(spFolder.ContainingDocumentLibrary));
					break;
				default:
					flyweightItem = new SPGenericObjectFlyweight(item.GetType(), fixedDiskCacheReference, item.ObjectType, this.stringPool.Add(item.Id), this.stringPool.Add(item.ParentWebId), this.stringPool.Add(item.Url));
					break;
			}

			return flyweightItem;
		}
		
		internal SPGenericObject GetItem (SPGenericObjectFlyweight flyweight)
		{
			try
			{
				// The concrete type recorded by AddItem through item.GetType() is passed in, so
				// the read-back object comes back as that type.
				var returnItem = this.objectCache.GetItem(flyweight.Offset, flyweight.OriginalType);
				return returnItem;
			}
			catch (Exception ex)
			{
				Logger.Write(string.Format("ManifestObjectCache.GetItem - Exception {0} was thrown. {1}", ex.GetType(), ex.Message), System.Diagnostics.TraceLevel.Error);
				if (flyweight != null)
				{
					Logger.Write(string.Format("Error retrieving item from cache.\n\nId = {0}\nObjectType = {1}\nParentWebId = {2}\nURL = {3}\n", 
						flyweight.Id,
						flyweight.ObjectType,
						flyweight.ParentWebId,
						flyweight.Url), System.Diagnostics.TraceLevel.Error);
				}
				
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		internal SPGenericObject[] GetRange (List<SPGenericObjectFlyweight> flyweights, int index, int count)
		{
			// Bounds check
			int mod = flyweights.Count >= (index + count) ? count : flyweights.Count - index;

			var spItems = new SPGenericObject[mod];
			
			for (int i = 0; i < mod; i++)
			{
				spItems[i] = GetItem(flyweights[index + i]);
			}

			return spItems;
		}

		internal bool Initialized
		{
			get
			{
				// This is true after InitializeCache and false again once Dispose(true) nulls the
				// cache.
				return this.objectCache != null;
			}
		}

		#region IDisposable Members
		public void Dispose()
		{
			this.Dispose(true);
			// The finalizer is suppressed because cleanup has already run.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
