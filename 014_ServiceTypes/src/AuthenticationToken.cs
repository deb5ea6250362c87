using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Service.Types
{
    /// <summary>
    /// Authentication token used by the deployment client and server.
    /// </summary>
    [DataContract]
    public class AuthenticationToken
    {
        /// <summary>
        /// The token.
        /// </summary>
        [DataMember]
        public byte[] Token;

        /// <summary>
        /// The name of the OEM.
        /// </summary>
        [DataMember]
        public string OEMIdentifier;

        /// <summary>
        /// Initializes a new instance of the AuthenticationToken class.
        /// </summary>
        public AuthenticationToken()
        {
            Token = null;
            OEMIdentifier = String.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the AuthenticationToken class.
        /// </summary>
        /// <param name="token">Token</param>
        /// <param name="oem">OEM Name</param>
        public AuthenticationToken(byte[] token, String oem)
        {
            Token = token;
            OEMIdentifier = oem;
        }
    }
}
