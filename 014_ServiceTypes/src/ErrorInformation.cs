using System;
using System.Runtime.Serialization;

namespace Service.Types
{
    /// <summary>
    /// Contains import error information.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ErrorInformation
    {
        /// <summary>
        /// The id of the object in which the error occured.
        /// In the case of a configuration error, this it the solution guid
        /// of the package.
        /// </summary>
        [DataMember]
        public Guid Id;

        /// <summary>
        /// In the case of a sub object, this is the parent id of the error.
        /// Example: When a feature fails to deploy due to a missing file, the 
        /// ID will be the feature ID since this is where the error occurs, but the
        /// parent ID is the solution id.
        /// </summary>
        [DataMember]
        public Guid ParentId;


        /// <summary>
        /// The type of the SPX Object.
        /// </summary>
        [DataMember]
        public ObjectType ObjectType;

        /// <summary>
        /// Error message to be displayed in the user interface.
        /// </summary>
        [DataMember]
        public String ErrorMessage;

        /// <summary>
        /// Recommendation.
        /// </summary>
        [DataMember]
        public String Recommendation;

        /// <summary>
        /// The type of the error.
        /// </summary>
        [DataMember]
        public ErrorType ErrorType;

        /// <summary>
        /// Instatiates a new instance of the ErrorInformation class.
        /// </summary>
        public ErrorInformation()
        {
        }

        /// <summary>
        /// Instatiates a new instance of the ErrorInformation class.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="parentId">The solution id of the object.</param>
        /// <param name="objectType">The type of the object.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="recommendation">The recommendadtion.</param>
        /// <param name="errorType">The type of the error.</param>
        public ErrorInformation(
            Guid id, 
            Guid parentId, 
            ObjectType objectType, 
            String errorMessage,
            String recommendation,
            ErrorType errorType)
        {
            Id = id;
            ParentId = parentId;
            ObjectType = objectType;
            ErrorMessage = errorMessage;
            Recommendation = recommendation;
            ErrorType = errorType;
        }

        /// <summary>
        /// Instatiates a new instance of the ErrorInformation class.
        /// </summary>
        /// <param name="id">The id of the object.</param>
        /// <param name="parentId">The solution id of the object.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="recommendation">The recommendadtion.</param>
        /// <param name="errorType">The type of the error.</param>
        public ErrorInformation(
            Guid id,
            Guid parentId,
            String errorMessage,
            String recommendation,
            ErrorType errorType)
        {
            Id = id;
            ParentId = parentId;
            ObjectType = ObjectType.Invalid;
            ErrorMessage = errorMessage;
            Recommendation = recommendation;
            ErrorType = errorType;
        }
    }
}
