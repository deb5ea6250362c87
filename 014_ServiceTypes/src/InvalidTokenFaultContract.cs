using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Fault contract when invalid token is provided to the server by a client.
    /// </summary>
    [DataContract]
    public class InvalidTokenFaultContract
    {
        /// <summary>
        /// Initializes a new instance of the InvalidTokenFaultContract object.
        /// </summary>
        public InvalidTokenFaultContract()
        {
        }
    }
}
