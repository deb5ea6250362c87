using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Fault contract when a site collection cannot be created.
    /// </summary>
    [DataContract]
    public class CreateSiteCollectionFaultContract
    {
        /// <summary>
        /// Sets the type of error.
        /// </summary>
        [DataMember]
        public CreateSiteCollectionError Error;

        /// <summary>
        /// Initializes a new instance of the CreateSiteCollectionFaultContract object.
        /// </summary>
        public CreateSiteCollectionFaultContract()
        {
            Error = CreateSiteCollectionError.Unknown;
        }

        /// <summary>
        /// Initializes a new instance of the CreateSiteCollectionFaultContract object.
        /// </summary>
        /// <param name="error">The type of error.</param>
        public CreateSiteCollectionFaultContract(CreateSiteCollectionError error)
        {
            Error = error;
        }
    
    }
}
