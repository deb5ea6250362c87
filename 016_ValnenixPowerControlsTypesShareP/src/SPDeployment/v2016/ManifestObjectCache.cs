using System;
using System.Collections.Generic;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2013.Manifest;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest;
using SPGenericObject = Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016.Manifest.SPGenericObject;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment.v2016
{
    /// <summary>Keeps the v2016 manifest objects in a FixedDiskCache and hands out flyweights (as v2013.ManifestObjectCache).</summary>
    internal class ManifestObjectCache : IManifestObjectCache, IDisposable
    {
        private FixedDiskCache<SPGenericObject> objectCache;
        private StringPool stringPool = new StringPool();
        private bool disposed;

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
            objectCache = new FixedDiskCache<SPGenericObject>(deleteFileOnClose, filePath);
        }

        internal SPGenericObjectFlyweight AddItem(SPGenericObject item)
        {
            var reference = objectCache.AddItem(item);
            string id = stringPool.Add(item.Id), webId = stringPool.Add(item.ParentWebId), url = stringPool.Add(item.Url);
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

        internal SPGenericObject GetItem(SPGenericObjectFlyweight flyweight)
        {
            return objectCache.GetItem(flyweight.Offset, flyweight.OriginalType);
        }

        internal SPGenericObject[] GetRange(List<SPGenericObjectFlyweight> flyweights, int index, int count)
        {
            int size = flyweights.Count >= index + count ? count : Math.Max(0, flyweights.Count - index);
            var result = new SPGenericObject[size];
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
