using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Service.Types
{
    /// <summary>
    /// Contains import results and error information.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ImportResult
    {
        /// <summary>
        /// Total number of objects processed.
        /// </summary>
        [DataMember]
        public Int32 ObjectsProcessed;

        /// <summary>
        /// Total number of objects in the package that need to be processed.
        /// </summary>
        [DataMember]
        public Int32 ObjectsTotal;

        /// <summary>
        /// The status of the import job.
        /// </summary>
        [DataMember]
        public DeploymentStatus DeploymentStatus;

        /// <summary>
        /// Contains fatal error information.
        /// </summary>
        [DataMember]
        public List<ErrorInformation> FatalErrors = new List<ErrorInformation>();

        /// <summary>
        /// Contains error information.
        /// </summary>
        [DataMember]
        public List<ErrorInformation> Errors = new List<ErrorInformation>();

        /// <summary>
        /// Contains warning information.
        /// </summary>
        [DataMember]
        public List<ErrorInformation> Warnings = new List<ErrorInformation>();

        /// <summary>
        /// Contains informational messages.
        /// </summary>
        [DataMember]
        public List<ErrorInformation> Information = new List<ErrorInformation>();

        /// <summary>
        /// The import job id. This represents the 
        /// temp folder name on the server.
        /// </summary>
        [DataMember]
        public Nullable<Guid> ImportJobId;

        /// <summary>
        /// Initializes a new instance fo the ImportResult object.
        /// </summary>
        public ImportResult()
        {
        }

        /// <summary>
        /// Initializes a new instance fo the ImportResult object.
        /// </summary>
        /// <param name="objectsProcessed">Number of object processed.</param>
        /// <param name="objectsTotal">Total number of objects.</param>
        /// <param name="deploymentStatus">The status of the import.</param>
        /// <param name="importJobId">The remote import job id.</param>
        public ImportResult(Int32 objectsProcessed, Int32 objectsTotal, DeploymentStatus deploymentStatus, Nullable<Guid> importJobId)
        {
            ObjectsProcessed = objectsProcessed;
            ObjectsTotal = objectsTotal;
            DeploymentStatus = deploymentStatus;
            ImportJobId = importJobId;
        }

        /// <summary>
        /// Adds the error information to the import result structure.
        /// </summary>
        /// <param name="error">The error order.</param>
        public void AddErrorInformation(ErrorInformation error)
        {
            switch (error.ErrorType)
            {
                case ErrorType.FatalError:
                    FatalErrors.Add(error);
                    break;
                case ErrorType.Error:
                    Errors.Add(error);
                    break;
                case ErrorType.Warning:
                    Warnings.Add(error);
                    break;
                case ErrorType.Information:
                    Information.Add(error);
                    break;
            }
        }
    }
}
