using System.IO;
using System.ServiceModel;

namespace Service.Types
{
    /// <summary>
    /// Response to the DownloadRequest. Contains a Stream of the file content.
    /// </summary>
    [MessageContract]
    public class DownloadResponse
    {
        /// <summary>
        /// False if the file wasn't found.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public bool Found;

        /// <summary>
        /// The file stream.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream FileStream;

        /// <summary>
        /// Initializes a new instance fo the DownloadResponse object.
        /// </summary>
        /// <param name="fileStream">File stream.</param>
        /// <param name="found">True the file was found.</param>
        public DownloadResponse(Stream fileStream, bool found)
        {
            Found = found;
            FileStream = fileStream;
        }

        /// <summary>
        /// Initializes a new instance fo the DownloadResponse object.
        /// </summary>
        public DownloadResponse()
        {
            Found = false;
            FileStream = null;
        }
    }
}
