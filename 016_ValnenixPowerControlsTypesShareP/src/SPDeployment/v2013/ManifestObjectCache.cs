/*
 * Keeps manifest objects in a FixedDiskCache and hands back flyweight handles that carry each
 * object's disk reference, its concrete type, its object type and identifier strings drawn from a
 * shared pool. InitializeCache must run before AddItem, GetItem or GetRange, because the disk
 * cache is only created there; Initialized reports whether that has happened. AddItem writes an
 * object and builds the matching flyweight, and GetItem and GetRange use a flyweight's Offset and
 * OriginalType to read objects back from disk. Dispose releases the disk cache and drops the pool.
 */
using System;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013
{
    internal class ManifestObjectCache : IManifestObjectCache, IDisposable
    {
        /// <summary>
        /// The fixed disk cache to store objects in
        /// </summary>
        private FixedDiskCache<SPGenericObject> objectCache;
        /// <summary>
        /// Every identifier stored on a flyweight is the value returned by this pool's Add, so one
        /// pool serves all items added through this instance.
        /// </summary>
        StringPool stringPool = new StringPool();

        public ManifestObjectCache()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ManifestObjectCache"/> class.
        /// </summary>
        ~ManifestObjectCache()
        {
            // Passing false means only the pool reference is cleared here; the disk cache is
            // disposed only on the explicit Dispose path.
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once disposal has run explicitly, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>True</c> if disposing managed resources should occur. Otherwise <c>False</c> to indicate only unmanaged resources should be disposed of.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose call, or a later finalizer run, do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    if (objectCache != null)
                    {
                        objectCache.Dispose();
                    }
                    // After this, Initialized returns false.
                    objectCache = null;

                }

                stringPool = null;

                disposed = true;
            }
        }

        /// <summary>
        /// Initializes the cache.
        /// </summary>
        /// <param name="deleteFileOnClose">
        /// if set to <c>true</c> the file is automatically deleted when the cache is disposed.
        /// </param>
        /// <param name="filePath">The file path to set for the cache file. If <c>null</c> or <see cref="string.Empty"/> a '.tmp' file is created on the default temp path.</param>
        public void InitializeCache(bool deleteFileOnClose, string filePath)
        {
            // Until this runs, objectCache is null and Initialized is false.
            objectCache = new FixedDiskCache<SPGenericObject>(deleteFileOnClose, filePath);
        }

        /// <summary>
        /// Adds an item to the cache
        /// </summary>
        /// <param name="item">The item to add</param>    
        internal SPGenericObjectFlyweight AddItem(SPGenericObject item)
        {
            // The reference returned by the disk cache is passed to the flyweight, and GetItem
            // later reads the object back through the flyweight's Offset.
            var objectReference = objectCache.AddItem(item);

            SPGenericObjectFlyweight flyWeighObject = null;
            // Each known subtype adds one extra identifier taken from the wrapped Item, so Item
            // must be of the class that matches ObjectType; otherwise the as-cast yields null and
            // reading its property throws.
            switch (item.ObjectType)
            {
                case SPObjectType.SPListItem:
                    var spListItem = item.Item as SPListItem;
                    // item.GetType() keeps the concrete class so GetItem can read the object back
                    // as that type rather than the base class.
                    flyWeighObject = new SPListItemFlyweight(item.GetType(), objectReference, item.ObjectType, stringPool.Add(item.Id), stringPool.Add(item.ParentWebId), stringPool.Add(item.Url), stringPool.Add(spListItem.DocId));
                    break;
                case SPObjectType.SPFile:
                    var spFile = item.Item as SPFile;
                    flyWeighObject = new SPFileFlyweight(item.GetType(), objectReference, item.ObjectType, stringPool.Add(item.Id), stringPool.Add(item.ParentWebId), stringPool.Add(item.Url), stringPool.Add(spFile.ListId));
                    break;
                case SPObjectType.SPFolder:
                    var spFolder = item.Item as SPFolder;
                    flyWeighObject = new SPFolderFlyweight(item.GetType(), objectReference, item.ObjectType, stringPool.Add(item.Id), stringPool.Add(item.ParentWebId), stringPool.Add(item.Url), stringPool.Add(spFolder.ContainingDocumentLibrary));
                    break;
                default:
                    // Any other object type keeps only the id, parent web id and URL.
                    flyWeighObject = new SPGenericObjectFlyweight(item.GetType(), objectReference, item.ObjectType, stringPool.Add(item.Id), stringPool.Add(item.ParentWebId), stringPool.Add(item.Url));
                    break;
            }
            return flyWeighObject;
        }

        /// <summary>
        /// Gets the item from the cached data.
        /// </summary>
        /// <param name="flyweight">The fly weight.</param>
        /// <returns>The requested object</returns>
        internal SPGenericObject GetItem(SPGenericObjectFlyweight flyweight)
        {
            // Each call reads from the disk cache; nothing read back is held in memory here.
            return objectCache.GetItem(flyweight.Offset, flyweight.OriginalType);
        }

        /// <summary>
        /// Gets a range of items from the cache.
        /// </summary>
        /// <param name="flyweights">The flyweights to read.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <returns>The requested objects</returns>
        internal SPGenericObject[] GetRange(List<SPGenericObjectFlyweight> flyweights, int index, int count)
        {
            SPGenericObject[] returnObjects;

            // The range is clipped to the list's end: with 10 flyweights, index 8 and count 5, 10
            // >= 13 is false, so the size is Max(0, 2) = 2 and items 8 and 9 are read; with index
            // 12 the size is 0 and an empty array is returned.
            int arraySize = flyweights.Count >= index + count ? count : Math.Max(0, flyweights.Count - index);

            returnObjects = new SPGenericObject[arraySize];

            for (int counter = 0; counter < arraySize; counter++)
            {
                // Items are read one at a time, in list order.
                returnObjects[counter] = GetItem(flyweights[index + counter]);
            }

            return returnObjects;
        }

        /// <summary>
        /// Gets a value indicating whether the cache is initialized.
        /// </summary>
        /// <value><c>True</c> if initialized; otherwise <c>False</c>.</value>
        internal bool Initialized
        {
            get { return objectCache != null; }
        }
    }
}
