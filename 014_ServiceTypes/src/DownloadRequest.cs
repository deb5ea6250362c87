using System;
using System.ServiceModel;

namespace Service.Types
{
    /// <summary>
    /// Request object that encapsulates the authentication token and package name.
    /// </summary>
    [MessageContract]
    public class DownloadRequest
    {
        /// <summary>
        /// The authentication token.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public AuthenticationToken Token;

        /// <summary>
        /// The name of the Wsp file to download.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public String SetupPath;

        /// <summary>
        /// Initializes a new instance fo the DownloadRequest object.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="setupPath">The name of the setup package.</param>
        public DownloadRequest(AuthenticationToken token, String setupPath)
        {
            Token = token;
            SetupPath = setupPath;
        }

        /// <summary>
        /// Initializes a new instance fo the DownloadRequest object.
        /// </summary>
        public DownloadRequest()
        {
            Token = null;
            SetupPath = null;
        }
    }
}
