using System;
using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Fault contract when an import has an unhandled exception.
    /// </summary>
    [DataContract]
    public class ImportFaultContract
    {
        /// <summary>
        /// The exception message.
        /// </summary>
        [DataMember]
        public String ImportException;

        /// <summary>
        /// Initializes a new instance of the ImportFaultContract class.
        /// </summary>
        /// <param name="exceptionMessage">The exception message.</param>
        public ImportFaultContract(String exceptionMessage)
        {
            ImportException = exceptionMessage;
        }
    }
}
