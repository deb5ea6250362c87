using System;
using System.ServiceModel;

namespace Service.Types
{
    /// <summary>
    /// Request object that encapsulates the temp folder cleanup.
    /// </summary>
    [MessageContract]
    public class CleanupRequest
    {
        /// <summary>
        /// The authentication token.
        /// </summary>
        [MessageHeader(MustUnderstand = true)]
        public AuthenticationToken Token;

        /// <summary>
        /// The import job identifier.  This is the name of the temp folder on the server.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Guid ImportJobId;

        /// <summary>
        /// Initializes a new instance fo the CleanupRequest object.
        /// </summary>
        /// <param name="token">The authentication token.</param>
        /// <param name="importJobId">The import job.</param>
        public CleanupRequest(AuthenticationToken token, Guid importJobId)
        {
            Token = token;
            ImportJobId = importJobId;
        }

        /// <summary>
        /// Initializes a new instance fo the CleanupRequest object.
        /// </summary>
        public CleanupRequest()
        {
            Token = null;
            ImportJobId = Guid.Empty;
        }
    }

    /// <summary>
    /// Response to the CleanupRequest.
    /// </summary>
    [MessageContract]
    [Serializable]
    public class CleanupResponse
    {
        /// <summary>
        /// True if the deletion is successful.
        /// </summary>
        [MessageBodyMember]
        public bool Success;

        /// <summary>
        /// Initializes a new instance fo the CleanupResponse object.
        /// </summary>
        public CleanupResponse()
        {
        }

        /// <summary>
        /// Initializes a new instance fo the CleanupResponse object.
        /// </summary>
        /// <param name="success">True if the temp folder was successfully deleted.</param>
        public CleanupResponse(bool success)
        {
            Success = success;
        }
    }
}
