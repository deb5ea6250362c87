using System;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager
{
    #region interface ICopyManagerProviderProgress

    /// <summary>
    /// Interface used to conduct feedback from Copy Providers
    /// </summary>
    internal interface ICopyManagerProviderProgress
    {
        /// <summary>
        /// Implementer should update user interface doing copy so it knows it is beginning a copy operation
        /// </summary>
        /// <param name="numberOfSites">Number of sites to be copied</param>
        /// <param name="numberOfLists">Number of lists to be copied</param>
        /// <param name="numberOfHiddenLists">Number of hidden lists to be copied</param>
        /// <param name="numberOfFolders">Number of folders to be copied</param>
        /// <param name="numberOfHiddenFolders">Number of hidden folders to be copied</param>
        /// <param name="numberOfItems">Number of items to be copied</param>
        /// <param name="numberOfHiddenItems">Number of hidden items to be copied</param>
        void OnCopyBegin(int numberOfSites, int numberOfLists, int numberOfHiddenLists, int numberOfFolders, int numberOfHiddenFolders, int numberOfItems, int numberOfHiddenItems);

        /// <summary>
        /// Implementer should update user interface that copy operation is completed
        /// </summary>
        /// <param name="copyException">Exception for finally block<br></br></param>
        void OnCopyCompleted(Exception copyException);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <param name="formatInserts">Array of strings to insert info<br></br></param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, params string[] formatInserts);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <param name="formatInserts">Array of strings to insert info<br></br></param>
        /// <param name="messages">Array of strings to append to name, comes afte each value in StoredProc array</param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, string[] formatInserts, string[] messages);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <param name="uiVersion">the UIVersion for lists only</param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, int? uiVersion);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <param name="error">Stored procedure result<br></br></param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, StoredProcedureErrors error);

        /// <summary>
        /// Update the progress
        /// </summary>
        /// <param name="dirName">dirname of object<br></br></param>
        /// <param name="leafName">leafname of object<br></br></param>
        /// <param name="id">id of Object<br></br></param>
        /// <param name="copyObjectType">Type of object<br></br></param>
        /// <param name="copyStatus">status of the update<br></br></param>
        /// <param name="uiVersion">the UIVersion for lists only</param>
        /// <param name="error">Stored procedure result<br></br></param>
        /// <param name="formatInserts">Array of strings to insert info<br></br></param>
        /// <returns> CopyErrorAction to telll the provider if we need to not overwrite or cancel<br></br></returns>
        CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, int? uiVersion, StoredProcedureErrors error, string[] formatInserts);

    }

    #endregion

    #region enum ProcessStatusSeverity

    public enum ProcessStatusSeverity
    {
        None,
        Instance,
        AllInstances,
        InstanceAndDescendents,
        Abort
    }

    #endregion
}
