using System;
using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Heartbeat response to the client which the service version.
    /// </summary>
    [DataContract]
    public class HeartbeatResponse
    {
        /// <summary>
        /// The service version.
        /// </summary>
        [DataMember(Name = "ServiceVersion", Order = 1, IsRequired = false)]
        public Int32 ServiceVersion;

        /// <summary>
        /// Status of the token.
        /// </summary>
        [DataMember(Name = "TokenStatus", Order = 2, IsRequired = false)]
        public TokenStatus TokenStatus;

        /// <summary>
        /// The maximum version supported.
        /// </summary>
        [DataMember]
        public Int32 ServiceMaxVersion;

        /// <summary>
        /// Initializes an instance of the HeartbeatResponse object.
        /// </summary>
        /// <param name="serviceVersion">The service version.</param>
        /// <param name="tokenStatus">Status of the token.</param>
        public HeartbeatResponse(Int32 serviceVersion, TokenStatus tokenStatus)
        {
            this.ServiceVersion = serviceVersion;
            this.ServiceMaxVersion = serviceVersion;
            this.TokenStatus = tokenStatus;
        }

        /// <summary>
        /// Initializes an instance of the HeartbeatResponse object.
        /// </summary>
        /// <param name="serviceVersion">The service version.</param>
        /// <param name="serviceMaxVersion">The maximum version supported.</param>
        /// <param name="tokenStatus">Status of the token.</param>
        public HeartbeatResponse(Int32 serviceVersion, Int32 serviceMaxVersion, TokenStatus tokenStatus)
        {
            this.ServiceVersion = serviceVersion;
            this.ServiceMaxVersion = serviceMaxVersion;
            this.TokenStatus = tokenStatus;
        }

        /// <summary>
        /// Initializes a new instance of the HeartbeatResponse object.
        /// </summary>
        public HeartbeatResponse()
        {
            ServiceVersion = 0;
            TokenStatus = global::Service.Types.TokenStatus.InvalidToken;
        }

        /// <summary>
        /// Called when the object is deserializing.
        /// </summary>
        /// <param name="context">Streaming context.</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            ServiceMaxVersion = 1;
            ServiceVersion = 1;
            TokenStatus = global::Service.Types.TokenStatus.InvalidToken;
        }

        /// <summary>
        /// Checks whether a specified version is supported.
        /// </summary>
        /// <param name="version">The version to check.</param>
        /// <returns>True if the version lies within the supported range.</returns>
        public bool SupportedVersion(Int32 version)
        {
            if (version >= ServiceVersion && version <= ServiceMaxVersion)
            {
                return true;
            }
            return false;
        }
    }
}
