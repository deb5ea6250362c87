using System;
using System.IO;
using System.ServiceModel;

namespace Service.Types
{
    /// <summary>
    /// Request object that encapsulates the authentication token, 
    /// upload file name, and file stream.
    /// </summary>
    [MessageContract]
    public class ImportRequest
    {
        /// <summary>
        /// The authentication token.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public AuthenticationToken Token;

        /// <summary>
        /// The URL of the object.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public String Url;

        /// <summary>
        /// Options to use during the import process.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public CopyOptions CopyOptions;

        /// <summary>
        /// The unique import job id.  This corresponds to the folder name
        /// on the server.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public Nullable<Guid> ImportJobId;

        /// <summary>
        /// The starting offset.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public long StartingOffset;

        /// <summary>
        /// The length of the stream.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public long Length;

        /// <summary>
        /// Total size of the data copied.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public long TotalSize;

        /// <summary>
        /// The file stream to transfer.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream ImportStream;

        /// <summary>
        /// Initializes a new instance fo the ImportRequest object.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="url">The URL of the object.</param>
        /// <param name="copyOptions">Options to use during the import process.</param>
        /// <param name="importstream">The import .exml file.</param>
        /// <param name="importJobId">The import job.</param>
        /// <param name="startingOffset">The uploading chunk's starting offset.</param>
        /// <param name="length">The ulaoding chunk's length.</param>
        /// <param name="totalSize">Total size of the data being uploaded.</param>
        public ImportRequest(
            AuthenticationToken token, 
            String url,
            CopyOptions copyOptions,
            Stream importstream, 
            Nullable<Guid> importJobId,
            long startingOffset,
            long length,
            long totalSize)
        {
            Token = token;
            Url = url;
            CopyOptions = copyOptions;
            ImportStream = importstream;
            ImportJobId = importJobId;
            StartingOffset = startingOffset;
            Length = length;
            TotalSize = totalSize;
        }

        /// <summary>
        /// Initializes a new instance fo the ImportRequest object.
        /// </summary>
        public ImportRequest()
        {
            Token = null;
            Url = null;
            CopyOptions = null;
            ImportStream = null;
            ImportJobId = null;
            StartingOffset = 0;
            Length = 0;
            TotalSize = 0;
        }
    }

    /// <summary>
    /// Response to the ImportRequest.
    /// </summary>
    [MessageContract]
    [Serializable]
    public class ImportResponse
    {
        /// <summary>
        /// The import result.
        /// </summary>
        [MessageBodyMember]
        public ImportResult ImportResult;

        /// <summary>
        /// Initializes a new instance fo the ImportResponse object.
        /// </summary>
        public ImportResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance fo the ImportResponse object.
        /// </summary>
        /// <param name="importResult">The import result.</param>
        public ImportResponse(ImportResult importResult)
        {
            ImportResult = importResult;
        }
    }
}
