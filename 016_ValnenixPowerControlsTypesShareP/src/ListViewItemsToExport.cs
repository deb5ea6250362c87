using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnenix.PowerControls.Types.Enumerations;
using RBSCommon = Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.Types.SharePoint
{

    #region interface IAppTempPathProvider

    /// <summary>
    /// Interface to implement application temp file paths
    /// </summary>
    public interface IAppTempPathProvider
    {
        string GetDefaultPcTempPath();
        string GetPcTempCopyPath();
        string GetPcTempExportPath();
        string GetPcTempPath();
        string GetPcTempSearchPath();

    }

    #endregion
    #region interface IAttachmentReader

    public interface IAttachmentReader : ISharePointDataReader, IDisposable
    {
        SharePointAttachment Attachment { get; }
    }

    #endregion

    #region interface IListServerTemplate

    /// <summary>
    /// Interface to get list server template
    /// </summary>
    public interface IListServerTemplate
    {
        Enumerations.SharePointListServerTemplate ListServerTemplate { get; }
    }

    #endregion

    #region interface IPlatformVersion

    /// <summary>
    /// Interface to get platform version of objects
    /// </summary>
    public interface IPlatformVersion
    {
        string PlatformVersion { get; }
    }

    #endregion

    #region interface IPowerControlsSharePointCopy

    /// <summary>
    /// Interface to allow create of SharePoint Copy data providers
    /// </summary>
    public interface IPowerControlsSharePointCopy
    {
        /// <summary>
        /// Get instance of copy data provider for this instance
        /// </summary>
        /// <returns>Concrete instance of copy data provider</returns>
        Data.SharePoint.ISharePointCopyDataProvider GetCopyProvider();
    }

    #endregion
    #region interface IPowerControlsSharePointPaste

    /// <summary>
    /// Interface to allow create of SharePoint Paste data providers
    /// </summary>
    public interface IPowerControlsSharePointPaste
    {
        /// <summary>
        /// Get instance of paste data provider for this instance
        /// </summary>
        /// <returns>Concrete instance of paste data provider</returns>
        Data.SharePoint.ISharePointPasteDataProvider GetPasteProvider();
    }

    #endregion

    #region interface IRBSDataStore

    /// <summary>
    /// Interface to add itemization for RBS Configuration
    /// </summary>
    public interface IRBSDataStore
    {
        /// <summary>
        /// Configures the rbs provider with the user provided properties
        /// </summary>
        /// <param name="configuratorUIHelper">Provides the controls to be used in the UI form for configuration</param>
        RBSCommon.RBSCommonSupport.RBSConfigurationResult ConfigureRBSProviders(RBSCommon.IRBSConfiguratorUIHelper configuratorUIHelper);

    }

    #endregion

    #region interface ISharePointDataReader

    /// <summary>
    /// Interface for reading data from SharePoint Content items
    /// </summary>
    /// <remarks>Instances are created from an item instance and assed to a provider that is doing the actual extraction</remarks>
    public interface ISharePointDataReader : IDisposable
    {
        /// <summary>
        /// Size of data to be extracted
        /// </summary>
        /// <remarks>May be null is some cases</remarks>
        long? Size { get; }

        /// <summary>
        /// Read data into the buffer
        /// </summary>
        /// <param name="startIndex">Start index to use, usually the offset</param>
        /// <param name="length">Length of data to read</param>
        /// <param name="buffer">Incoming buffer to fill with data read</param>
        /// <param name="bytesRead">Returns the number of bytes read</param>
        void ReadDataIntoBuffer(long startIndex, int length, byte[] buffer, out int bytesRead);

        /// <summary>
        /// Gets a stream from the underlying SharePoint column.
        /// </summary>
        /// <returns>System.IO.Stream</returns>
        System.IO.Stream GetColumnStream();

    }

    #endregion

    #region interface ISharePointItem

    /// <summary>
    /// SharePoint item interface
    /// </summary>
    public interface ISharePointItem : IPowerControlsObject
    {
        /// <summary>
        /// Get the value of a field
        /// </summary>
        /// <param name="columnName">Database column name</param>
        /// <param name="fieldValue">Returned value</param>
        /// <returns>true if field is found and not null, false if field doesn't exist or is null<br></br></returns>
        /// <remarks><para>COLUMN NAME SHOULD ALWAYS BE the Column Name or known properties in the ItemData blob, do NOT use the displayed column name.
        /// If property does exist in ItemData blob it will be returned as a string.</para>
        /// <para>Typically used to get ID/GUID references like FolderId and ListId but can be used to get any value from the ItemData blob, but only get
        /// data you need via a provider method or call GetItemData and parse returned blob yourself.</para></remarks>
        bool GetFieldValueFromItemData(string columnName, out object fieldValue);

        /// <summary>
        /// Exports item metatdata to a file
        /// </summary>
        /// <param name="metadataFile">Path and filename to output</param>
        /// <param name="displayNameMapping">Mapping of field name to display name from cutoms list template</param>
        void ExportMetadataFile(string metadataFile, Dictionary<string, string> displayNameMapping);

        /// <summary>
        /// Exports native file from this object
        /// </summary>
        /// <param name="nativeFile">Path and filename to output</param>
        /// <remarks>Only valid if HasStream returns true, othrwise nothing happens</remarks>
        void ExportNativeFile(string nativeFile);

        /// <summary>
        /// Gets array of attachment column names for this item
        /// </summary>
        /// <returns>Array</returns>
        string[] GetAttachmentNames();

        /// <summary>
        /// Saves one file for specified attachment
        /// </summary>
        /// <param name="attachment">Attachment name</param>
        /// <param name="pathAndFile">Fully qualified path and file</param>
        /// <remarks>Only 1 file since SharePoint should be enforcing uniqueness on these file names in this list</remarks>
        void SaveAttachment(string attachment, string pathAndFile);

        /// <summary>
        /// Gets a Attachment reader from the given attachment column name
        /// </summary>
        /// <param name="name">Attachment column name</param>
        /// <param name="outputFilename">Name of the output file</param>
        /// <param name="openedOkay">True if the writer was able to open the output file</param>
        /// <param name="wroteToFile">True if the writer opened and wrote data to the file</param>
        /// <returns>SharePoint data reader</returns>
        IAttachmentReader GetAttachmentReader(string name, string outputFilename, out bool openedOkay, out bool wroteToFile);

        /// <summary>
        /// Returns size of attachment data in bytes
        /// </summary>
        /// <param name="name">Attachment column name</param>
        /// <returns>Size in bytes, valid only when operation was successful</returns>
        int GetAttachmentSize(string name);

        /// <summary>
        /// Gets the column names on this list which are AllUserData columns
        /// </summary>
        /// <returns>Comma delimited list of column names to be runsed in SQL query</returns>
        string GetAllUserDataColumnNamesString();

        /// <summary>
        /// Gets a dictionary of detail values for this item
        /// </summary>
        /// <returns>Dictionary of 'display name' to value</returns>
        Dictionary<string, object> GetDetails();

        /// <summary>
        /// Instantiates DocReader instance for this item with the specified version
        /// </summary>
        /// <param name="version">Version of document to read, null to get latest<br></br></param>
        /// <param name="isCurrentVersion">true if version is the current version, false otherwise<br></br></param>
        /// <param name="level">Level of document to read, usually 0 (PUBLISHED) or 1 (DRAFT)<br></br></param>
        /// <param name="outputFilename">Name of the output file</param>
        /// <param name="openedOkay">True if the writer was able to open the output file</param>
        /// <param name="wroteToFile">True if the writer opened and wrote data to the file</param>
        /// <returns>ISharePointDataReader<br></br></returns>
        ISharePointDataReader GetDocStreamReader(int? version, bool isCurrentVersion, byte level, string outputFilename, out bool openedOkay, out bool wroteToFile);

        /// <summary>
        /// Gets a metatdata datatable for this item
        /// </summary>
        /// <param name="displayNameMapping">Dictionary of field names to the list's 'friendly' name</param>
        /// <returns>Populated DataTable or empty DataTable</returns>
        DataTable GetMetadataForItem(Dictionary<string, string> displayNameMapping);

        /// <summary>
        /// Gets the revision count for this document
        /// </summary>
        /// <returns>Count of how many revisions the document has</returns>
        int GetRevisionCount();

        #region Properties

        byte[] ContentTypeId
        {
            get;
        }

        string DirName
        {
            get;
        }

        bool HasAttachment
        {
            get;
        }

        bool HasStream
        {
            get;
        }

        /// <summary>
        /// Gets the stable surrogate Id of this item
        /// </summary>
        int Id
        {
            get;
        }

        /// <summary>
        /// Determines if this item is the current/latest version or from history
        /// </summary>
        bool IsCurrentVersion
        {
            get;
        }

        Guid ItemId
        {
            get;
        }

        string LeafName
        {
            get;
        }

        byte Level
        {
            get;
        }

        string ListDirName
        {
            get;
        }

        Guid ListId
        {
            get;
        }

        Enumerations.SharePointListServerTemplate ListServerTemplate
        {
            get;
        }

        Guid ParentId
        {
            get;
        }

        Guid SiteId
        {
            get;
        }

        Enumerations.SharePointSiteWebTemplate SiteWebTemplate
        {
            get;
        }

        int UIVersion
        {
            get;
        }

        /// <summary>
        /// Gets the Web Id of this item
        /// </summary>
        Guid WebId
        {
            get;
        }

        #endregion

    }

    #endregion

    #region interface SharePointVersion

    /// <summary>
    /// Interface to get SharePoint version
    /// </summary>
    public interface ISharePointVersion
    {
        /// <summary>
        /// Gets SharePoint version
        /// </summary>
        /// <remarks>
        /// Typically used for site and web objects to determine version.  List and item objects
        /// will also contain this value - but when sites are pasted it can be showing a pre-pasted
        /// value so need to query site again.
        /// </remarks>
        SPDeployment.SharePointVersion SharePointVersion { get; }
    }

    #endregion
}
