/*
 * Appends XML-serialized items to one file and reads them back by byte offset and length. AddItem
 * writes each item at the end of the stream and returns a reference to it. GetItem seeks to that
 * offset and deserializes through a StreamWrapper given the stored length. Checkpoints record the
 * file length so RollbackCheckpoint can truncate later appends, and disposal closes the stream and
 * may delete the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache
{
    public class FixedDiskCache<T> : IDisposable
    {
        /// <summary>
        /// Keyed by runtime type so that AddItem and GetItem build each type's serializer once and
        /// then reuse it.
        /// </summary>
        private Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();
        private FileStream stream;
        private String path;
        private bool disposed = false;
        private bool deleteFileOnClose = true;
       
        public FixedDiskCache(bool deleteFileOnClose, String filePath)
        {
            this.deleteFileOnClose = deleteFileOnClose;
            path = filePath;
            // OpenOrCreate keeps any existing contents, so new items land after them.
            stream = new FileStream(path, FileMode.OpenOrCreate);
        }

        ~FixedDiskCache()
        {
            Dispose(false);
        }

        public FixedDiskCacheReference AddItem(T item)
        {
            if (disposed) {
                throw new ObjectDisposedException("FixedDiskCache");
            }

            // GetItem moves the position, so without this seek a write could overwrite earlier
            // items.
            stream.Seek(0, SeekOrigin.End);
            long offset = stream.Position;

            XmlSerializer serializer;
            if (!serializers.TryGetValue(item.GetType(), out serializer)) {
                serializer = new XmlSerializer(item.GetType());
                serializers.Add(item.GetType(), serializer);
            }
            serializer.Serialize(stream, item);

            // For example, an item written from offset 100 to position 350 gives a reference of
            // (100, 250).
            return new FixedDiskCacheReference(offset, (int)(stream.Position - offset));
        }

        public T GetItem(FixedDiskCacheReference reference, Type type)
        {
            if (disposed) {
                throw new ObjectDisposedException("FixedDiskCache");
            }

            // An offset equal to the length passes this check.
            if (reference.offset > stream.Length) {
                throw new ArgumentOutOfRangeException();
            }

            stream.Position = reference.offset;

            XmlSerializer serializer;
            if (!serializers.TryGetValue(type, out serializer)) {
                serializer = new XmlSerializer(type);
                serializers.Add(type, serializer);
            }
            using (StreamWrapper streamWrapper = new StreamWrapper(stream, reference.length)) {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Stops the reader from rejecting characters that are not valid in XML.
                settings.CheckCharacters = false;
                return (T)serializer.Deserialize(XmlReader.Create(streamWrapper, settings));
            }
        }

        public FixedDiskCacheCheckpoint GenerateCheckpoint()
        {
            return new FixedDiskCacheCheckpoint(stream.Length);
        }

        public void RollbackCheckpoint(FixedDiskCacheCheckpoint checkpoint)
        {
            stream.Position = checkpoint.Offset;
            // Everything appended after the checkpoint is cut off, and references to those items
            // point past the new end.
            stream.SetLength(checkpoint.Offset);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed) {
                if (disposing) {
                    stream.Dispose();
                    stream = null;
                }

                if (deleteFileOnClose) {
                    try {
                        if (File.Exists(path)) {
                            File.Delete(path);
                        }
                    } catch (IOException) {
                        // Delete failures are rethrown only from Dispose and are ignored when
                        // called from the finalizer.
                        if (disposing) {
                            throw;
                        }
                    }
                }

                path = null;

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
