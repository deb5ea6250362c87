using System;
using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Response to a site collection creation request.
    /// </summary>
    [DataContract]
    public class CreateSiteCollectionResponse {

        /// <summary>
        /// The status of the operation.
        /// </summary>
        [DataMember]
        public CreateSiteCollectionError Result;

        /// <summary>
        /// The URL of the site collection.
        /// </summary>
        [DataMember]
        public String SiteCollectionUrl;

        /// <summary>
        /// Initializes a new instance of the CreateSiteCollectionResponse class.
        /// </summary>
        public CreateSiteCollectionResponse()
        {
        }

  

    }
}
