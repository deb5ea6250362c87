/*
 * Holds a content type's identifier bytes in three forms (base, own and list-level) and a flag, as
 * settable state with no checks between them. GenerateNewListContentTypeId is the only computation
 * here: it builds a new list-level identifier from a given one.
 */
using System;
using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    public class ContentTypeIdInfo
    {
        public ContentTypeIdInfo() { }

        /// <summary>
        /// Copies the input, then appends one zero delimiter byte and the 16 bytes of a new random
        /// GUID. An input of n bytes gives n + 17 bytes, and each call gives a different result.
        /// The array passed in is left unchanged.
        /// </summary>
        public byte[] GenerateNewListContentTypeId(byte[] contentTypeId)
        {
            byte delimeter = 0;
            List<byte> list = new List<byte>(contentTypeId) { delimeter };
            list.AddRange(Guid.NewGuid().ToByteArray());
            return list.ToArray();
        }

        public byte[] BaseContentTypeId
        {
            get { return this.baseContentTypeId; }
            set { this.baseContentTypeId = value; }
        }

        public byte[] ContentTypeId
        {
            get { return this.contentTypeId; }
            set { this.contentTypeId = value; }
        }

        public byte[] ListContentTypeId
        {
            get { return this.listContentTypeId; }
            set { this.listContentTypeId = value; }
        }

        public bool CustomContentTypeId
        {
            get { return customContentTypeId; }
            set { this.customContentTypeId = value; }
        }

        private byte[] baseContentTypeId;
        private byte[] contentTypeId;
        private byte[] listContentTypeId;
        private bool customContentTypeId;
    }
}
