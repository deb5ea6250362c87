/*
 * Keeps one target version's manifest objects on disk in a FixedDiskCache and hands callers a
 * light flyweight per object in place of the object. AddItem writes the object and runs its Id,
 * ParentWebId and Url through a shared StringPool, plus one extra key for list items, files and
 * folders. It then returns a flyweight subtype chosen by ObjectType. GetItem and GetRange read
 * objects back by the flyweight's Offset and OriginalType. InitializeCache must run first, since
 * objectCache stays null until then, and Dispose releases the disk cache so that Initialized turns
 * false.
 */
using System;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>What the cache reads of a manifest object: the v2016 and v2019 SPGenericObject.</summary>
    internal interface IManifestObject
    {
        /// <summary>
        /// The members the cache reads; both versions' SPGenericObject implement it, so one generic
        /// cache class serves v2016 and v2019.
        /// </summary>
        object Item { get; }
        string Id { get; }
        SPObjectType ObjectType { get; }
        string ParentWebId { get; }
        string Url { get; }
    }

    /// <summary>The v2016 cache.</summary>
    internal class ManifestObjectCache : ManifestObjectCache<SPGenericObject>
    {
    }

    /// <summary>Keeps the manifest objects of one target version (v2016, v2019) in a FixedDiskCache and hands out flyweights (as v2013.ManifestObjectCache).</summary>
    internal class ManifestObjectCache<T> : IManifestObjectCache, IDisposable where T : class, IManifestObject
    {
        private FixedDiskCache<T> objectCache;
        private StringPool stringPool = new StringPool();
        private bool disposed;

        /// <summary>
        /// Reached only when Dispose was not called; Dispose(false) leaves objectCache alone, since
        /// it may already have been finalized, and only clears the fields.
        /// </summary>
        ~ManifestObjectCache()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && objectCache != null)
                {
                    objectCache.Dispose();
                }
                objectCache = null;
                stringPool = null;
                disposed = true;
            }
        }

        public void InitializeCache(bool deleteFileOnClose, string filePath)
        {
            objectCache = new FixedDiskCache<T>(deleteFileOnClose, filePath);
        }

        internal SPGenericObjectFlyweight AddItem<TItem>(TItem item) where TItem : T
        {
            var reference = objectCache.AddItem(item);
            string id = stringPool.Add(item.Id), webId = stringPool.Add(item.ParentWebId), url = stringPool.Add(item.Url);
            // The casts assume Item holds the payload that matches ObjectType: an SPListItem gives
            // its DocId, an SPFile its ListId and an SPFolder its ContainingDocumentLibrary, and a
            // mismatched or null Item throws. item.GetType() is kept so GetItem can read the
            // object back as its concrete type.
            switch (item.ObjectType)
            {
                case SPObjectType.SPListItem:
                    return new SPListItemFlyweight(item.GetType(), reference, item.ObjectType, id, webId, url, stringPool.Add(((SPListItem)item.Item).DocId));
                case SPObjectType.SPFile:
                    return new SPFileFlyweight(item.GetType(), reference, item.ObjectType, id, webId, url, stringPool.Add(((SPFile)item.Item).ListId));
                case SPObjectType.SPFolder:
                    return new SPFolderFlyweight(item.GetType(), reference, item.ObjectType, id, webId, url, stringPool.Add(((SPFolder)item.Item).ContainingDocumentLibrary));
                default:
                    return new SPGenericObjectFlyweight(item.GetType(), reference, item.ObjectType, id, webId, url);
            }
        }

        internal T GetItem(SPGenericObjectFlyweight flyweight)
        {
            return objectCache.GetItem(flyweight.Offset, flyweight.OriginalType);
        }

        internal T[] GetRange(List<SPGenericObjectFlyweight> flyweights, int index, int count)
        {
            // Clamps to the flyweights that exist: with 10 flyweights, index 8 and count 5, the
            // test 10 >= 13 fails and size is max(0, 2) = 2; with index 12 the size is 0 and an
            // empty array is returned.
            int size = flyweights.Count >= index + count ? count : Math.Max(0, flyweights.Count - index);
            var result = new T[size];
            for (int i = 0; i < size; i++)
            {
                result[i] = GetItem(flyweights[index + i]);
            }
            return result;
        }

        internal bool Initialized
        {
            get { return objectCache != null; }
        }
    }
}
