/*
 * Defines the enums used by the service data contracts, plus three WCF service contracts:
 * ITargetService, IDownloadService and IContentTransferService. Enum members that travel on the
 * wire carry EnumMember; extra names without it are aliases set equal to a marked member, so code
 * using either name gets the same numeric value. Most enums number their members implicitly from
 * 0, while some, such as TokenStatus, give explicit values, and this decides what an unset field
 * means. Many target service operations come in families where each later form adds a language,
 * version or feature argument to the basic one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Service.Types
{
  /// <summary>
  /// Unknown is 0, so an unset CBAState field reads as Unknown rather than No.
  /// </summary>
  [DataContract]
  public enum CBAState
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Yes,
    [EnumMember]
    No,
    /// <summary>
    /// For example CBAState.True, Supported and Yes are all 1, while False and NotEnabled both
    /// equal No, which is 2.
    /// </summary>
    True = Yes, False = No, NotEnabled = No, // names 013 uses
    Supported = Yes, // name 016 uses
  }

  [DataContract]
  public enum CBAValidationResult
  {
    [EnumMember]
    ValidUser,
    [EnumMember]
    InvalidUser,
    [EnumMember]
    UnsupportedAuthType, //old SP claims, etc. or anything that is not claims.
    [EnumMember]
    Timeout,
    /// <summary>
    /// Four aliases fold onto two marked values: Passed and Success become ValidUser (0), Failed
    /// and ManageableFailure become InvalidUser (1), so a received InvalidUser cannot tell Failed
    /// from ManageableFailure.
    /// </summary>
    Passed = ValidUser, Success = ValidUser, Failed = InvalidUser, ManageableFailure = InvalidUser, // names 013 uses
  }

  [DataContract]
  [Flags]
  public enum ContentTypeFeatureFlags
  {
    [EnumMember]
    None = 0,
    [EnumMember]
    Site = 1,
    TargetSiteCollectionFeatures = Site, // name 013 uses
    /// <summary>
    /// Web equals None (0) and so sets no bit: Site | Web == Site, and a Web request is recognised
    /// only by the Site bit being clear.
    /// </summary>
    Web = None // name 016 uses: a web's own features, no site collection features added
  }

  [DataContract]
  public enum CreateSiteAuthenticationType
  {
    [EnumMember]
    Windows,
    [EnumMember]
    Forms,
    /// <summary>
    /// Both aliases equal Forms (1); Windows is 0 and therefore the default.
    /// </summary>
    FBA = Forms, FormsBased = Forms // names 013 uses
  }
  /// <summary>
  /// Success is 0, so a zero-initialised field reads as success.
  /// </summary>
  [DataContract]
  public enum CreateSiteCollectionError
  {
    [EnumMember]
    Success,
    
    [EnumMember]
    Unknown,
    
    [EnumMember]
    ContentDatabaseCapacityFull,
    
    [EnumMember]
    WebApplicationNotFound,
    
    [EnumMember]
    OwnerLoginNotFound,
    
    [EnumMember]
    LoginFailedForOwner,
    
    [EnumMember]
    SiteCollectionAlreadyExists,

    [EnumMember]
    UnsupportedAuthenticationType,

    [EnumMember]
    LanguageNotSupportedOnServer,

    [EnumMember]
    AccessDenied,

    [EnumMember]
    SiteTemplateNotInstalled,

    // names 013 uses
    SiteExists = SiteCollectionAlreadyExists, BadOwnerLogin = LoginFailedForOwner, ConnectionProblem = Unknown, OtherError = Unknown,
    /// <summary>
    /// ConnectionProblem and OtherError both equal Unknown, so once assigned they cannot be told
    /// apart from each other or from Unknown; NoContentDatabase likewise becomes
    /// ContentDatabaseCapacityFull.
    /// </summary>
    NoContentDatabase = ContentDatabaseCapacityFull, WebAppNotFound = WebApplicationNotFound
  }
  /// <summary>
  /// Members take 0 (Unknown) through 7 (FinalFixup) in declaration order.
  /// </summary>
  [Serializable]
  [DataContract]
  public enum DeploymentStatus
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    Started,
    [EnumMember]
    InProgress,
    [EnumMember]
    Compressing,
    [EnumMember]
    Uncompressing,
    [EnumMember]
    Completed,
    [EnumMember]
    Canceled,

    /// <summary>
    /// When restoring the site, perform a round of fixups on a finally imported web/list item/list/file to finalize link fixups and lookups
    /// </summary>
    [EnumMember]
    FinalFixup
  }

  /// <summary>
  /// Values run FatalError 0, Error 1, Warning 2, Information 3, so a numeric test such as type
  /// &lt;= Error selects FatalError and Error only.
  /// </summary>
  [Serializable]
  [DataContract]
  public enum ErrorType
  {
    [EnumMember]
    FatalError,
    [EnumMember]
    Error,
    [EnumMember]
    Warning,
    [EnumMember]
    Information
  }

  /// <summary>
  /// Site is 0 and therefore the default; Invalid is the last member, with value 6.
  /// </summary>
  [Serializable]
  [DataContract]
  public enum ObjectType
  {
    [EnumMember]
    Site,
    [EnumMember]
    Web,
    [EnumMember]
    Folder,
    [EnumMember]
    List,
    [EnumMember]
    ListItem,
    [EnumMember]
    File,
    [EnumMember]
    Invalid
  }

  /// <summary>
  /// InvalidToken is explicitly 0, so default(TokenStatus) and any zero-initialised field mean
  /// invalid; only ValidToken is 1.
  /// </summary>
  [DataContract]
  public enum TokenStatus
  {
    [EnumMember]
    ValidToken = 1,
    [EnumMember]
    InvalidToken = 0,
    Valid = ValidToken, Invalid = InvalidToken // names 013 uses
  }
  
  /// <summary>
  /// Unknown is 0; the aliases Explicit and Wildcard equal 1 and 2.
  /// </summary>
  [DataContract]
  public enum ManagedPathType
  {
    [EnumMember]
    Unknown,
    [EnumMember]
    ExplicitInclusion,
    [EnumMember]
    WildcardInclusion,
    Explicit = ExplicitInclusion, Wildcard = WildcardInclusion // names 013 uses
  }

  /// <summary>
  /// Explicit values 0 to 2 keep the numbers fixed even if the members are reordered.
  /// </summary>
  [DataContract]
  public enum SPXImportUserInfoDateTimeOption
  {
    [EnumMember]
    None = 0,
    [EnumMember]
    ReplaceUserWithSystemAccount = 1,
    [EnumMember]
    ImportAll = 2
  }

  /// <summary>
  /// Implicit numbering gives None 0, WssOnly 1 and All 2.
  /// </summary>
  [DataContract]
  public enum SPXIncludeSecurity
  {
    [EnumMember]
    None,
    [EnumMember]
    WssOnly,
    [EnumMember]
    All
  }
  /// <summary>
  /// Numbering starts at 1, so 0, the value of an unset field, matches none of Append, Overwrite or
  /// Ignore.
  /// </summary>
  [DataContract]
  public enum SPXUpdateVersions
  {
    [EnumMember]
    Append = 1,
    [EnumMember]
    Overwrite = 2,
    [EnumMember]
    Ignore = 3,
  }

  /// <summary>
  /// Numbering starts at 1; the aliases Item and SubWeb equal ListItem (3) and FolderWithLists (6).
  /// </summary>
  [DataContract]
  public enum SPXSPRecycleBinItemType
  {
    // These values are from 
    // http://msdn.microsoft.com/library/microsoft.sharepoint.spobjecttype.aspx
    [EnumMember]
    File = 1,
    [EnumMember]
    FileVersion = 2,
    [EnumMember]
    ListItem = 3,
    [EnumMember]
    List = 4,
    [EnumMember]
    Folder = 5,
    [EnumMember]
    FolderWithLists = 6,
    [EnumMember]
    Attachment = 7,
    Item = ListItem, SubWeb = FolderWithLists, // names 016 uses
  }

  // Contract for the target service, which runs on the SharePoint machine
  // The target service handles lists, folders, fields, etc.
  [ServiceContract]
  public interface ITargetService
  {
    /// <summary>
    /// Every operation in this contract takes an AuthenticationToken as its first argument.
    /// </summary>
    [OperationContract]
    HeartbeatResponse Heartbeat(AuthenticationToken token);

    /// <summary>
    /// Retrieves the information about the SharePoint Version of the target being passed in
    /// </summary>
    /// <param name="url">The url at which the version of SharePoint should be determined</param>
    [OperationContract]
    TargetInformation GetTargetInformation(AuthenticationToken token, Uri url);

    /// <summary>
    /// The list field operations come in four shapes: located by site url or by lcid, each with a
    /// version form that adds sharePointExperience; all return a CompressedString.
    /// </summary>
    [OperationContract]
    CompressedString GetListFeatureFields(
      AuthenticationToken token,
      Uri url,
      int webTemplate,
      Guid? featureId,
      int type);

    // Since webtemplate conversion now gives us all webTemplates we have to have a way to check version number as well, until SP re-accommodates templateID in the XSR.
    [OperationContract]
    CompressedString GetListFeatureFieldsByVersion(
      AuthenticationToken token,
      Uri url,
      int webTemplate,
      Guid? featureId,
      int type,
      int sharePointExperience);


    [OperationContract]
    CompressedString GetListFeatureFieldsByLanguage(
      AuthenticationToken token,
      int lcid,
      int webTemplate,
      Guid? featureId,
      int type);

    // Since webtemplate conversion now gives us all webTemplates we have to have a way to check version number as well, until SP re-accommodates templateID in the XSR.
    [OperationContract]
    CompressedString GetListFeatureFieldsByLanguageAndVersion(
      AuthenticationToken token, 
      int lcid, 
      int webTemplate, 
      Guid? featureId,
      int type,
      int sharePointExperience);

    /// <summary>
    /// Same four-way split as the feature field operations, but without webTemplate or featureId.
    /// </summary>
    [OperationContract]
    CompressedString GetListBaseTypeFields(
      AuthenticationToken token,
      Uri url,
      int type);

    [OperationContract]
    CompressedString GetListBaseTypeFieldsByVersion(
      AuthenticationToken token,
      Uri url,
      int type,
      int sharePointExperience);

    [OperationContract]
    CompressedString GetListBaseTypeFieldsByLanguage(
      AuthenticationToken token, 
      int lcid,
      int type);

    [OperationContract]
    CompressedString GetListBaseTypeFieldsByLanguageAndVersion(
      AuthenticationToken token,
      int lcid,
      int type,
      int sharePointExperience);

    [OperationContract]
    List<int> GetInstanceIDs(AuthenticationToken token, Uri url);


    /// <summary>
    /// Three forms grow by steps: the second adds authenticationType at the end, the third also
    /// inserts compatibilityLevel before webTemplate. All take lcid as uint, unlike the int lcid
    /// elsewhere in this contract.
    /// </summary>
    [OperationContract]
    CreateSiteCollectionResponse CreateSiteCollection(
      AuthenticationToken token,
      Uri webApplicationUri,
      string relativeUrl,
      string title,
      string description,
      uint lcid,
      string webTemplate,
      string ownerLogin,
      string ownerPassword
      );

    [OperationContract]
    CreateSiteCollectionResponse CreateSiteCollectionWithAuthentication(
      AuthenticationToken token,
      Uri webApplicationUri,
      string relativeUrl,
      string title,
      string description,
      uint lcid,
      string webTemplate,
      string ownerLogin,
      string ownerPassword,
      CreateSiteAuthenticationType authenticationType
      );

    [OperationContract]
    CreateSiteCollectionResponse CreateSiteCollectionWithAuthenticationAndVersion(
      AuthenticationToken token,
      Uri webApplicationUri,
      string relativeUrl,
      string title,
      string description,
      uint lcid,
      int compatibilityLevel,
      string webTemplate,
      string ownerLogin,
      string ownerPassword,
      CreateSiteAuthenticationType authenticationType
      );

    [OperationContract]
    string GetTemplateNameById(AuthenticationToken token, int id, int LCID);
    /// <summary>
    /// Same lookup as GetTemplateNameById with an extra compatibilityLevel argument.
    /// </summary>
    [OperationContract]
    string GetTemplateNameByIdAndVersion(AuthenticationToken token, int id, int LCID, int compatibilityLevel);

    // fields
    [OperationContract]
    Dictionary<Guid, PCSPFieldType> GetFields(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url);
    /// <summary>
    /// Field lookups return PCSPFieldType values keyed by Guid; the WithFeatures forms add a
    /// feature Guid list and ContentTypeFeatureFlags, and the fullest form takes url, lcid and
    /// compatibilityLevel together. GetFieldsByLanguage alone takes no url.
    /// </summary>
    [OperationContract]
    Dictionary<Guid, PCSPFieldType> GetFieldsWithFeatures(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url, List<Guid> features, ContentTypeFeatureFlags featureFlags);
    [OperationContract]
    Dictionary<Guid, PCSPFieldType> GetFieldsByLanguage(AuthenticationToken token, List<Guid> lookupFieldIds, int lcid);
    [OperationContract]
    Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageWithFeatures(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url, int lcid, List<Guid> features, ContentTypeFeatureFlags featureFlags);

    [OperationContract]
    Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageWithFeaturesAndVersion(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url, int lcid, int compatibilityLevel, List<Guid> features, ContentTypeFeatureFlags featureFlags);

    // content types
    [OperationContract]
    Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformation(AuthenticationToken token, List<string> contentTypeIds, Uri url);
    /// <summary>
    /// Results map string keys to SortedDictionary instances, each keeping its string keys ordered
    /// by the default string comparer; the last form adds sharePointExperience after the flags.
    /// </summary>
    [OperationContract]
    Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformationWithFeatures(AuthenticationToken token, List<string> contentTypeIds, Uri url, List<Guid> features, ContentTypeFeatureFlags featureFlags);

    [OperationContract]
    Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformationWithFeaturesAndVersion(AuthenticationToken token, List<string> contentTypeIds, Uri url, List<Guid> features, ContentTypeFeatureFlags featureFlags, int sharePointExperience);

    /// <summary>
    /// Takes the site collection address as a string rather than a Uri and reports only a bool.
    /// </summary>
    [OperationContract]
    bool DeleteSiteCollection(AuthenticationToken token, string siteCollectionUrl);

    /// <summary>
    /// The match uses directory, leaf name and item kind; the ID of the returned RecycleBinItem is
    /// the Guid DeleteRecycleBinItem takes.
    /// </summary>
    [OperationContract]
    RecycleBinItem CheckRecycleBinForItem(AuthenticationToken token, Uri url, string dirName, string leafName, SPXSPRecycleBinItemType itemType);

    [OperationContract]
    bool DeleteRecycleBinItem(AuthenticationToken token, Uri url, Guid id);
  }

  /// <summary>
  /// Download may fail with an ImportFaultContract detail, the same fault type Import declares.
  /// </summary>
  [ServiceContract]
  public interface IDownloadService
  {
    [OperationContract]
    [FaultContract(typeof(ImportFaultContract))]
    DownloadResponse Download(DownloadRequest request);
  }

  [ServiceContract]
  public interface IContentTransferService
  {
    [OperationContract]
    [FaultContract(typeof(ImportFaultContract))]
    ImportResponse Import(ImportRequest request);

    /// <summary>
    /// Cleanup declares no fault contract, so unlike Import it cannot return an ImportFaultContract
    /// as a typed fault.
    /// </summary>
    [OperationContract]
    CleanupResponse Cleanup(CleanupRequest request);
  }
}
