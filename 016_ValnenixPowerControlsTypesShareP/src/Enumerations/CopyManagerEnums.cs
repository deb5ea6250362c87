using System;
using System.Collections.Generic;
using System.Linq;
using Valnenix.PowerControls.Types.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{

    #region enum AllDocsType

    /// <summary>
    /// Represents various object types that can be all docs types
    /// </summary>
    public enum AllDocsType
    {
        Item,
        Folder,
        Site
    }

    #endregion

    #region enum CopyErrorActions

    public enum CopyErrorActions
    {
        Overwrite,
        Continue,
        Cancel,
        Rename
    }

    #endregion

    #region enum CustomPermsScopeType

    /// <summary>
    /// Represents scope of custom permissions
    /// </summary>
    public enum CustomPermsScopeType
    {
        Site,
        List,
        ItemAndFolder
    }

    #endregion

    #region enum DocFlags

    /// <summary>
    /// Flags detailing how document should be published
    /// </summary>
    [Flags]
    public enum DocFlags
    {
        /// <summary>
        /// There is a stream (an actual file) associated wth this document/item
        /// </summary>
        HasStream = 64,
        /// <summary>
        /// Item is currently checked out to a user
        /// </summary>
        /// <remarks>Check AllUserData.tp_CheckoutUserId for the User Id name</remarks>
        CheckedOut = 32
    }

    #endregion

    #region enum ExportFlags

    [Flags]
    public enum ExportFlags
    {
        None = 0x00,
        MaintainMessagePath = 0x01,
        ExportSubFolders = 0x02,
        ExportingRootNode = 0x04,
        ExportCurrentVersion = 0x08,
        ExportPreviousVersions = 0x10
    }

    #endregion

    #region enum ExportTypes

    [Flags]
    public enum ExportTypes
    {
        None = 0x00,
        NativeFile = 0x01,
        Metadata = 0x02,
        All = NativeFile | Metadata
    }

    #endregion
    #region FeaturesFlags

    /// <summary>
    /// Values that specify tye Features that a site can provide.  This is a different set of values from SiteFlags.
    /// </summary>
    public enum FeaturesFlags
    {
        None = 0x00,
        EnterpriseSiteCollection = 0x01,
        PublishingInfrastructure = 0x02,
        SitesList = 0x04,
        ReportCenterCreation = 0x08,
        PublishingResources = 0x10
    }

    #endregion

    #region enum FieldsToSearch

    public enum FieldsToSearch { ItemData,ItemFileData, All, None = ItemData }

    #endregion

    #region enum FileVersionPartt

    /// <summary>
    /// These values represent the four levels of a VersionInfo object
    /// </summary>
    public enum FileVersionPart
    {
        MajorVersion,
        MinorVersion,
        ReleaseVersion,
        BuildVersion
    }

    #endregion

    #region enum FilterPagesListId

    public enum FilterPagesListId : int
    {
        Default = 0,
        /// <summary>
        /// Never should it be considered to be filtered
        /// </summary>
        Never = 1,
        /// <summary>
        /// When doing site copy (exist or new) will consider these pages to be filtered while existing pages will throw an all orphaned pages exception
        /// </summary>
        SiteCopy2013 = 2
    }

    #endregion

    #region enum HResults

    /// <summary>
    /// An enumeration of common HRESULTs with decimal values.
    /// </summary>
    public enum HResults
    {
        // If your connection to the database drops in-flight.  It happens!
        NetworkNameNotAvailable = unchecked((int)0x80070040),//-2147024832
        NetworkLocationUnreachable = unchecked((int)0x800704CF),//-2147023665
        NetworkPathNotFound = unchecked((int)0x80070035),//-2147024843
        FileNotFoundException = unchecked((int)0x80070002),//-2147024894
        NotEnoughStorageSpace = unchecked((int)0x80070070),//-2147024784
    }

    #endregion

    #region enum ItemCopyType

    /// <summary>
    /// Represents an objects copy type
    /// </summary>
    public enum ItemCopyType
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Item type
        /// </summary>
        Item = 1,
        /// <summary>
        /// DocLib type
        /// </summary>
        Document = 2
    }

    #endregion

    #region enum ListCreationFlags

    [FlagsAttribute]
    public enum ListCreationFlags
    {
        None = 0x00,
        SetupWorkFlowAssociations = 0x1, // indicates to create workflow associations during list create
        SiteCopyOperation = 0x02, // indicates creating a list that is being cloned during a site copy operation
        ExistingSiteCopy = 0x04 // Indicates the list already existed
    }

    #endregion

    #region enum MeetingWorkspaceType

    /// <summary>
    /// Enumeration to describe meeting workspace sites
    /// </summary>
    public enum MeetingWorkspaceType { Unknown, MeetingWorkspace, MeetingWorkspaceWithRecurrence, OtherSite };

    #endregion

    #region enum ProcessTypeAndVersion

    /// <summary>
    /// Flags to determine copy/export and version to use
    /// </summary>
    public enum ProcessTypeAndVersion
    {
        /// <summary>
        /// Flag for SP2007 copy mechanisms with SP2007, SP2010 and SP2013 sources
        /// </summary>
        CopySharePoint2007 = 1,
        /// <summary>
        /// Flag for SP2007 export operations with SP2007, SP2010 and SP2013 sources
        /// </summary>
        ExportSharePoint2007 = 2,
        CopySqlAll = 3
    }

    #endregion

    #region enum PutFlags
    [Flags]
    public enum PutFlags
    {
        UpdateIfTimestampNotChanged = 0x00000001,
        UnconditionallyUpdate = 0x00000002,
        DoNotAddToSourceControl = 0x00000004,
        KeepCheckedOut = 0x00000008,
        CreateDirectory = 0x00000010,
        Checkin = 0x00000020,
        Atomic = 0x00000040,
        CreateThicket = 0x00000080,
        ReturnMetadataForThicket = 0x00000100,
        PermissionChecking = 0x00000200,
        SynchronizeMetaInfo = 0x00000400,
        DoNotIncrementInternalVersion = 0x00000800,
        VersionShortTerm = 0x00001000,
        Migrate = 0x00002000,
        TreatAsVersioningEnabled = 0x00004000,
        DoNotChangeModifiedBy = 0x00008000,
        Publish = 0x00010000,
        UpdateNoVersion = 0x00020000,
        UnpublishDocument = 0x00040000,
        AddDocumentAtDefaultPublishLevel = 0x00080000,
        SystemUpdate = 0x00100000,
        DoNotCheckForRequiredFields = 0x00200000,
        PreserveItemVersion = 0x00800000,
        KeepCheckedOutToLocal = 0x02000000
    }

    #endregion

    #region enum SharePointFolderTypee

    /// <summary>
    /// Enum that represents the SharePoint folder type
    /// </summary>
    public enum SharePointFolderType
    {
        Unknown,
        ListRootFolder,
        NormalFolder
    }

    #endregion

    #region enum SharePointLevels

    public enum SharePointLevels
    {
        Unknown = 0,
        MajorVersion = 1,
        MinorVersion = 2,
        CheckedOutVersion = 255
    }

    #endregion

    #region enum SharePointListBaseType

    /// <summary>
    /// Enum to represent the List type in SharePoint
    /// </summary>
    public enum SharePointListBaseType
    {
        Unknown = -1,
        GenericList = 0,
        DocumentLibrary = 1,
        DiscussionForum = 3,
        Survey = 4,
        Issues = 5
    }

    #endregion

    #region enum SharePointListServerTemplate

    /// <summary>
    /// Some of these constants tell the server what to create a new instance of the list from (which list Server or API should be using to create the type of list).
    /// These constants are used in catalogs and web pages and other among other things
    /// </summary>
    public enum SharePointListServerTemplate
    {
        InvalidType = -1, // this is returned if we can't construct a type
        NoListTemplate = 0x00000000,
        GenericList = 100, // Used to build Custom lists and is the basis of several other lists
        DocumentLibrary = 101, // This is the list base that we check for in the code to see if a list is a document library
        Survey = 102, // This is the list base that is checked for in the code to see if a list is a survey list
        Links = 103, // Calendar, TaskList, PortalBase, and Test MMS.
        Announcements = 104, // Calendar, TaskList, PortalBase, and Test MMS.
        Contacts = 105, // TaskList, PortalBase, and Test MMS.
        Events = 106, // TaskList, PortalBase, and Test MMS.
        Tasks = 107, // This constant tells the server to build a task list
        DiscussionBoard = 108, // Calendar
        PictureLibrary = 109, // This is the list base that this code uses to determine if a list is a picture library
        DataSources = 110,
        WebTemplateCatalog = 111,
        UserInformation = 112,
        WebPartGallery = 113,
        ListTemplateCatalog = 114,
        XMLForm = 115,
        MasterPageCatalog = 116,
        NoCodeWorkflows = 117,
        WorkflowProcess = 118,
        WebPageLibrary = 119, // PortalBase, ListInstance FirstDocument
        CustomGrid = 120, // PortalBase, ListInstance FeatureItems and ListInstance FirstColumn
        SolutionCatalog = 121,
        NoCodePublic = 122,
        ThemeCatalog = 123,
        DesignCatalog = 124,
        DataConnectionLibrary = 130,
        WorkflowHistory = 140,
        GanttTasks = 150,
        Meetings = 200, // MeetingBase is the base for all meeting tempaltes
        Agenda = 201,
        MeetingUser = 202,
        Decision = 204,
        MeetingObjective = 207,
        TextBox = 210,
        ThingsToBring = 211,
        HomePageLibrary = 212,
        PortalSitesList = 300, // MeetingBase and PortalBase
        Posts = 301, //  Blog site template brings in Posts MMS Template for the Posts list
        Comments = 302, //  Blog site template brings in Comments MMS Template for the Comments list
        Categories = 303, //  Blog site template brings Categories MMS Template for the Categories list
        USysApplicationLog = 398, // system
        MSysASO = 399, // system
        Facility = 402,
        Whereabouts = 403,
        CallTrack = 404,
        Circulation = 405,
        Timecard = 420,
        Holidays = 421,
        KpiList = 432,
        ReportLibrary = 433,
        ReferenceLibrary = 434,
        PerformancePointContent = 450,
        DataConnectionForPerformancePoint = 470,
        Dashboards = 480,
        IMEDic = 499,
        ProcessDiagrams = 506,
        Microfeed = 544,
        ExternalList = 600, // This constant is used to tell the desgin repository not to make a list
        PublishingEnterprisePages = 850,
        AssetLibrary = 851,
        IssueTracking = 1100, // MeetingBase and PortalBase
        AdminTasks = 1200,
        HealthRules = 1220,
        HealthReports = 1221,
        TranslationLibrary = 1300,
        LanguagesAndTranslators = 1301,
        RecordLibrary = 1302,
        PersonalDocumentLibrary = 2002, // Personalize Document Library site template
        PrivateDocumentLibrary = 2003, // Private Document Library site template
        SlideLibrary = 2100,
        ConvertedForms = 10102 // this server template is used to tell the code that it is dealing with a display form, does not bring anything over
    }
    #endregion
}
