-- A sample SharePoint content database for the file-reading stand-in (a SQLite file in place of the database files).
--
--   sqlite3 WSS_Content.mdf < SampleContentDatabase.sql
--
-- Tables and columns carry the content-database names; the tables are the union of what the versions 2007 to
-- Subscription Edition use for browsing (e.g. AllUserData has the 2007 columns tp_DirName/tp_LeafName/tp_ContentType
-- and the 2010 columns tp_DocId/tp_ParentId), so one file serves every version. Columns are declared with SQL Server
-- type names, which Mono.Data.Sqlite turns into the CLR types the code reads (UNIQUEIDENTIFIER -> Guid,
-- TINYINT -> byte, SMALLINT -> short, INT -> int, BIGINT -> long, BIT -> bool, FLOAT -> double, DATETIME -> DateTime,
-- NVARCHAR/NTEXT -> string, VARBINARY/IMAGE -> byte[]). GUIDs are written as lower-case text, which is how the
-- stand-in passes Guid parameters.
--
-- The build in Versions picks the command file; this script writes a SharePoint 2007 build. For another version:
--   sqlite3 WSS_Content.mdf "UPDATE Versions SET Version = '14.0.7015.1000' WHERE VersionId = '00000000-0000-0000-0000-000000000000'"
-- (2010: 14.0.4762.1000, 2010 SP1: 14.0.7015.1000, 2013: 15.0.4569.1000, 2016: 16.0.4351.1000,
--  2019: 16.0.10337.12109, Subscription Edition: 16.0.14326.20450)
--
-- Contents: site collection sites/demo (root web "Demo", sub-site "Team"), users and a group; in Demo the document
-- library "Shared Documents" (folder Reports, three documents, Budget.xlsx with two earlier versions), the custom
-- list "Projects" (text, number, date, choice, lookup and user fields; its field Notes is kept in a second row of
-- each item, row ordinal 1, as SharePoint does when a list has more fields than one row holds) and the hidden
-- "User Information List";
-- in Team the list "Announcements". Both webs have the permissions of one scope (ffffffff-0000-0000-0000-000000000001).

-- The content database's schema version: the row with the empty VersionId holds the build.
CREATE TABLE Versions (
    VersionId UNIQUEIDENTIFIER NOT NULL,
    Version NVARCHAR(64) NOT NULL,
    TimeStamp DATETIME);

-- Site collections.
CREATE TABLE Sites (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    FullUrl NVARCHAR(255) NOT NULL,
    RootWebId UNIQUEIDENTIFIER,
    OwnerID INT,
    SecondaryContactID INT,
    TimeCreated DATETIME);

-- Site collections in the site recycle bin (2010 SP1 and later).
CREATE TABLE SiteDeletion (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DeletionTime DATETIME,
    Restorable BIT);

-- Site masters, the site collections new ones are copied from (2016 and later).
CREATE TABLE SiteMasters (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    TemplateName NVARCHAR(255));

-- Sites (webs); a site collection's root web has no parent.
CREATE TABLE Webs (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    SiteId UNIQUEIDENTIFIER NOT NULL,
    FullUrl NVARCHAR(255) NOT NULL,
    ParentWebId UNIQUEIDENTIFIER,
    Title NVARCHAR(255),
    Description NVARCHAR(4000),
    WebTemplate INT NOT NULL,
    ProvisionConfig SMALLINT NOT NULL,
    Language INT NOT NULL,
    ProductVersion SMALLINT NOT NULL,
    UIVersion TINYINT NOT NULL,
    Author INT,
    TimeCreated DATETIME);

-- Lists. tp_Fields is the list schema: a version prefix, then <Field> elements whose ColName names the AllUserData
-- column that holds the field.
CREATE TABLE AllLists (
    tp_WebId UNIQUEIDENTIFIER NOT NULL,
    tp_ID UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    tp_Title NVARCHAR(255) NOT NULL,
    tp_Description NVARCHAR(4000),
    tp_RootFolder UNIQUEIDENTIFIER NOT NULL,
    tp_ServerTemplate INT NOT NULL,
    tp_BaseType INT NOT NULL,
    tp_Flags BIGINT NOT NULL,
    tp_Author INT,
    tp_Created DATETIME NOT NULL,
    tp_Modified DATETIME NOT NULL,
    tp_ItemCount INT NOT NULL,
    tp_Fields NTEXT,
    tp_ContentTypes NTEXT);

-- Documents, folders and list items as files: Type 0 file, 1 folder, 2 a web's own row; a web's folders have no list.
CREATE TABLE AllDocs (
    Id UNIQUEIDENTIFIER NOT NULL PRIMARY KEY,
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DirName NVARCHAR(256) NOT NULL,
    LeafName NVARCHAR(128) NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    ListId UNIQUEIDENTIFIER,
    ParentId UNIQUEIDENTIFIER NOT NULL,
    DoclibRowId INT,
    Type TINYINT NOT NULL,
    Size INT,
    Level TINYINT NOT NULL,
    UIVersion INT NOT NULL,
    InternalVersion INT NOT NULL,
    IsCurrentVersion BIT NOT NULL,
    DocFlags INT,
    SetupPath NVARCHAR(255),
    SetupPathUser NVARCHAR(255),
    SetupPathVersion TINYINT,
    CheckinComment NVARCHAR(1023),
    MetaInfo VARBINARY(8000),
    TimeCreated DATETIME NOT NULL,
    TimeLastModified DATETIME NOT NULL);

-- Earlier versions of documents.
CREATE TABLE AllDocVersions (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    Id UNIQUEIDENTIFIER NOT NULL,
    UIVersion INT NOT NULL,
    Level TINYINT NOT NULL,
    Size INT,
    DocFlags INT,
    CheckinComment NVARCHAR(1023),
    MetaInfo VARBINARY(8000),
    TimeCreated DATETIME NOT NULL);

-- Item data: one row per item and UI version (512 = 1.0); the field columns are named by tp_Fields.
CREATE TABLE AllUserData (
    tp_ID INT NOT NULL,
    tp_ListId UNIQUEIDENTIFIER NOT NULL,
    tp_SiteId UNIQUEIDENTIFIER NOT NULL,
    tp_RowOrdinal TINYINT NOT NULL,
    tp_Version INT NOT NULL,
    tp_Author INT,
    tp_Editor INT,
    tp_Modified DATETIME NOT NULL,
    tp_Created DATETIME NOT NULL,
    tp_HasAttachment BIT NOT NULL,
    tp_IsCurrent BIT NOT NULL,
    tp_DirName NVARCHAR(256),
    tp_LeafName NVARCHAR(128),
    tp_ContentType NVARCHAR(255),
    tp_ContentTypeId VARBINARY(512),
    tp_DeleteTransactionId VARBINARY(16) NOT NULL,
    tp_Level TINYINT NOT NULL,
    tp_IsCurrentVersion BIT NOT NULL,
    tp_UIVersion INT NOT NULL,
    tp_GUID UNIQUEIDENTIFIER NOT NULL,
    tp_ModerationStatus INT NOT NULL,
    tp_Size INT NOT NULL,
    tp_Ordering VARCHAR(512),
    tp_ThreadIndex VARBINARY(512),
    tp_InstanceID INT,
    tp_CopySource NVARCHAR(260),
    tp_HasCopyDestinations BIT,
    tp_WorkflowVersion INT,
    tp_WorkflowInstanceID UNIQUEIDENTIFIER,
    tp_ParentId UNIQUEIDENTIFIER NOT NULL,
    tp_DocId UNIQUEIDENTIFIER NOT NULL,
    nvarchar1 NVARCHAR(255), nvarchar2 NVARCHAR(255), nvarchar3 NVARCHAR(255), nvarchar4 NVARCHAR(255),
    int1 INT, int2 INT, int3 INT,
    float1 FLOAT, float2 FLOAT,
    datetime1 DATETIME, datetime2 DATETIME,
    bit1 BIT,
    ntext1 NTEXT);

-- Users and domain groups of a site collection.
CREATE TABLE UserInfo (
    tp_SiteID UNIQUEIDENTIFIER NOT NULL,
    tp_ID INT NOT NULL,
    tp_DomainGroup BIT NOT NULL,
    tp_SystemID VARBINARY(512),
    tp_Deleted INT NOT NULL,
    tp_SiteAdmin BIT NOT NULL,
    tp_Login NVARCHAR(255) NOT NULL,
    tp_Title NVARCHAR(255) NOT NULL,
    tp_Email NVARCHAR(255),
    tp_MobilePhone NVARCHAR(127),
    tp_Flags INT NOT NULL);

-- SharePoint groups of a site collection and their members.
CREATE TABLE Groups (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    ID INT NOT NULL,
    Title NVARCHAR(255) NOT NULL,
    Description NVARCHAR(512),
    Owner INT NOT NULL,
    OwnerIsUser BIT NOT NULL,
    RequestEmail NVARCHAR(255),
    Flags INT NOT NULL);

CREATE TABLE GroupMembership (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    GroupId INT NOT NULL,
    MemberId INT NOT NULL);

-- Content types of a site collection; Definition is the <ContentType> element (its Name attribute is the name).
CREATE TABLE ContentTypes (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    Class TINYINT NOT NULL,
    Scope NVARCHAR(256) NOT NULL,
    ContentTypeId VARBINARY(512) NOT NULL,
    Version INT NOT NULL,
    Definition NTEXT);

-- Copy: the tables a copy reads besides those above (multi-value field values, links, lists' and webs' settings of
-- 2010 and later, content type usage, comments, event receivers, features, navigation, permissions, roles and their
-- assignments, resources, web parts, workflow associations); the columns a copy reads of the tables above are added
-- at the end of the script, after the rows.
CREATE TABLE AllLinks (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DirName NVARCHAR(256),
    LeafName NVARCHAR(128),
    ParentId UNIQUEIDENTIFIER,
    DocId UNIQUEIDENTIFIER,
    FieldId UNIQUEIDENTIFIER,
    LinkNumber INT NOT NULL,
    TargetDirName NVARCHAR(256) NOT NULL,
    TargetLeafName NVARCHAR(128) NOT NULL);

CREATE TABLE AllListsPlus (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    ListId UNIQUEIDENTIFIER NOT NULL,
    TitleResource NVARCHAR(255),
    DescriptionResource NVARCHAR(255),
    DataSource NTEXT,
    EntityId INT,
    ValidationFormula NTEXT,
    ValidationMessage NVARCHAR(1024),
    Followable BIT);

CREATE TABLE AllUserDataJunctions (
    tp_SiteId UNIQUEIDENTIFIER NOT NULL,
    tp_DirName NVARCHAR(256),
    tp_LeafName NVARCHAR(128),
    tp_DocId UNIQUEIDENTIFIER,
    tp_ParentId UNIQUEIDENTIFIER,
    tp_FieldId UNIQUEIDENTIFIER NOT NULL,
    tp_IsCurrentVersion BIT NOT NULL,
    tp_UIVersion INT NOT NULL,
    tp_Level TINYINT NOT NULL,
    tp_Ordinal INT NOT NULL,
    tp_Id INT NOT NULL);

CREATE TABLE ContentTypeUsage (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    ContentTypeId VARBINARY(512) NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    ListId UNIQUEIDENTIFIER NOT NULL,
    IsFieldId BIT NOT NULL,
    Class BIT NOT NULL);

CREATE TABLE Perms (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    ScopeId UNIQUEIDENTIFIER NOT NULL,
    RoleDefWebId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    ScopeUrl NVARCHAR(260) NOT NULL,
    AnonymousPermMask BIGINT NOT NULL);

CREATE TABLE Resources (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    ListId UNIQUEIDENTIFIER NOT NULL,
    ResourceName NVARCHAR(255) NOT NULL,
    BitType BIT NOT NULL,
    LCID INT NOT NULL,
    BitDirty BIT NOT NULL,
    NvarcharVal NVARCHAR(255),
    NtextVal NTEXT);

CREATE TABLE RoleAssignment (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    ScopeId UNIQUEIDENTIFIER NOT NULL,
    RoleId INT NOT NULL,
    PrincipalId INT NOT NULL);

CREATE TABLE Roles (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    RoleId INT NOT NULL,
    Title NVARCHAR(255) NOT NULL,
    Description NVARCHAR(512),
    PermMask BIGINT NOT NULL,
    Hidden BIT NOT NULL,
    RoleOrder INT NOT NULL,
    Type TINYINT NOT NULL);

CREATE TABLE WebParts (
    tp_SiteId UNIQUEIDENTIFIER NOT NULL,
    tp_ID UNIQUEIDENTIFIER NOT NULL,
    tp_ListId UNIQUEIDENTIFIER,
    tp_Type TINYINT,
    tp_Flags INT,
    tp_DisplayName NVARCHAR(255),
    tp_PageUrlID UNIQUEIDENTIFIER NOT NULL,
    tp_PartOrder INT,
    tp_ZoneID NVARCHAR(64),
    tp_IsIncluded BIT,
    tp_FrameState TINYINT,
    tp_View NTEXT,
    tp_WebPartTypeId UNIQUEIDENTIFIER,
    tp_AllUsersProperties VARBINARY(8000),
    tp_PerUserProperties VARBINARY(8000),
    tp_UserID INT,
    tp_Source NTEXT,
    tp_CreationTime DATETIME,
    tp_Level TINYINT,
    tp_Version INT,
    tp_BaseViewID TINYINT,
    tp_ContentTypeId VARBINARY(512),
    tp_WebPartIdProperty NVARCHAR(255),
    tp_SolutionId UNIQUEIDENTIFIER,
    tp_Assembly NVARCHAR(255),
    tp_Class NVARCHAR(255));

CREATE TABLE DocComments (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DocId UNIQUEIDENTIFIER NOT NULL,
    Id INT NOT NULL,
    ParentId INT NOT NULL,
    Text NTEXT,
    UserId INT NOT NULL,
    Created DATETIME NOT NULL,
    UIVersion INT NOT NULL,
    ModifiedBy INT,
    ModifiedDate DATETIME,
    Location NVARCHAR(255));

CREATE TABLE EventReceivers (
    Id UNIQUEIDENTIFIER NOT NULL,
    Name NVARCHAR(256),
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    HostId UNIQUEIDENTIFIER NOT NULL,
    HostType INT NOT NULL,
    ItemId INT,
    DirName NVARCHAR(256),
    LeafName NVARCHAR(128),
    Type INT NOT NULL,
    SequenceNumber INT NOT NULL,
    Assembly NVARCHAR(256),
    Class NVARCHAR(256),
    Data NVARCHAR(256),
    Filter NVARCHAR(256),
    Credential INT NOT NULL,
    Synchronization INT,
    SolutionId UNIQUEIDENTIFIER,
    RemoteUrl NVARCHAR(4000));

CREATE TABLE Features (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    FeatureId UNIQUEIDENTIFIER NOT NULL,
    TimeActivated DATETIME NOT NULL,
    Flags INT NOT NULL,
    Properties NTEXT,
    Version NVARCHAR(64));

CREATE TABLE NavNodes (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER NOT NULL,
    Eid INT NOT NULL,
    EidParent INT NOT NULL,
    NumChildren INT NOT NULL,
    RankChild INT NOT NULL,
    ElementType TINYINT NOT NULL,
    Url NVARCHAR(260),
    DocId UNIQUEIDENTIFIER,
    Name NVARCHAR(256),
    NameResource UNIQUEIDENTIFIER,
    DateLastModified DATETIME,
    NodeMetainfo VARBINARY(8000),
    NonNavPage BIT NOT NULL,
    NavSequence BIT NOT NULL,
    ChildOfSequence BIT NOT NULL,
    QueryString NVARCHAR(260));

CREATE TABLE WebsPlus (
    Id UNIQUEIDENTIFIER NOT NULL,
    SiteId UNIQUEIDENTIFIER NOT NULL,
    AlternateMUICultures NVARCHAR(1024),
    OverwriteMUICultures BIT NOT NULL);

CREATE TABLE WorkflowAssociation (
    Id UNIQUEIDENTIFIER NOT NULL,
    SiteId UNIQUEIDENTIFIER NOT NULL,
    WebId UNIQUEIDENTIFIER,
    ListId UNIQUEIDENTIFIER,
    Name NVARCHAR(255),
    BaseId UNIQUEIDENTIFIER);

-- Ids used below (all lower case):
--   site collection aaaaaaaa-0000-0000-0000-000000000001
--   webs            bbbbbbbb-0000-0000-0000-00000000000N  (1 Demo, 2 Team)
--   lists           cccccccc-0000-0000-0000-00000000000N  (1 Shared Documents, 2 Projects, 3 User Information List, 4 Announcements)
--   AllDocs rows    dddddddd-0000-0000-0000-0000000000NN  (0N web folders, 1N list root folders, 2N folders, 3N documents, 4N-6N list items)

INSERT INTO Versions VALUES ('00000000-0000-0000-0000-000000000000', '12.0.0.6421', '2024-01-01 00:00:00');

INSERT INTO Sites VALUES ('aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', 'bbbbbbbb-0000-0000-0000-000000000001', 1, 2, '2024-01-01 09:00:00');

INSERT INTO Webs VALUES
    ('bbbbbbbb-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', NULL, 'Demo', 'The demo site', 1, 0, 1033, 4, 4, 1, '2024-01-01 09:00:00'),
    ('bbbbbbbb-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/team', 'bbbbbbbb-0000-0000-0000-000000000001', 'Team', 'The team site', 1, 0, 1033, 4, 4, 1, '2024-01-02 09:00:00');

INSERT INTO UserInfo VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 1, 0, X'010500000000000515000000000000000000000000000000F4010000', 0, 1, 'DEMO\administrator', 'Administrator', 'administrator@demo.example', NULL, 0),
    ('aaaaaaaa-0000-0000-0000-000000000001', 2, 0, X'010500000000000515000000000000000000000000000000E8030000', 0, 0, 'DEMO\alice', 'Alice Jones', 'alice@demo.example', '555-0101', 0),
    ('aaaaaaaa-0000-0000-0000-000000000001', 3, 0, X'010500000000000515000000000000000000000000000000E9030000', 0, 0, 'DEMO\bob', 'Bob Smith', 'bob@demo.example', NULL, 0);

INSERT INTO Groups VALUES ('aaaaaaaa-0000-0000-0000-000000000001', 4, 'Demo Members', 'Members of the demo site', 1, 1, NULL, 0);
INSERT INTO GroupMembership VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 4, 2),
    ('aaaaaaaa-0000-0000-0000-000000000001', 4, 3);

INSERT INTO ContentTypes VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 1, '', X'01', 0, '<ContentType ID="0x01" Name="Item" Group="List Content Types"/>'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 1, '', X'0101', 0, '<ContentType ID="0x0101" Name="Document" Group="Document Content Types"/>'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 1, '', X'0120', 0, '<ContentType ID="0x0120" Name="Folder" Group="Folder Content Types"/>'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 1, '', X'0104', 0, '<ContentType ID="0x0104" Name="Announcement" Group="List Content Types"/>');

INSERT INTO AllLists VALUES
    ('bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'Shared Documents', 'Documents of the demo site',
     'dddddddd-0000-0000-0000-000000000011', 101, 1, 128, 1, '2024-01-01 09:00:00', '2024-03-01 10:00:00', 4,
     '12.0.0.6421.0.0<Field ID="{fa564e0f-0c70-4ab9-b863-0177e6ddd247}" Type="Text" Name="Title" DisplayName="Title" ColName="nvarchar1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000011}" Type="Choice" Name="Department" DisplayName="Department" ColName="nvarchar2"><CHOICES><CHOICE>Finance</CHOICE><CHOICE>Sales</CHOICE></CHOICES></Field>',
     '<ContentTypeRef ID="0x0101"/><ContentTypeRef ID="0x0120"/>'),
    ('bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 'Projects', 'A custom list',
     'dddddddd-0000-0000-0000-000000000012', 100, 0, 0, 1, '2024-01-01 09:05:00', '2024-02-15 16:00:00', 2,
     '12.0.0.6421.0.0<Field ID="{fa564e0f-0c70-4ab9-b863-0177e6ddd247}" Type="Text" Name="Title" DisplayName="Title" ColName="nvarchar1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000021}" Type="Number" Name="Budget" DisplayName="Budget" ColName="float1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000022}" Type="DateTime" Name="DueDate" DisplayName="Due Date" ColName="datetime1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000023}" Type="Choice" Name="Status" DisplayName="Status" ColName="nvarchar3"><CHOICES><CHOICE>Planned</CHOICE><CHOICE>Active</CHOICE><CHOICE>Done</CHOICE></CHOICES></Field><Field ID="{0e7a7e1f-0000-4000-8000-000000000024}" Type="Lookup" Name="Plan" DisplayName="Plan" List="{cccccccc-0000-0000-0000-000000000001}" ShowField="FileLeafRef" ColName="int1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000025}" Type="User" Name="ProjectOwner" DisplayName="Owner" List="UserInfo" ColName="int2"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000026}" Type="Text" Name="Notes" DisplayName="Notes" ColName="nvarchar1" RowOrdinal="1"/>',
     '<ContentTypeRef ID="0x01"/><ContentTypeRef ID="0x0120"/>'),
    ('bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000003', 'User Information List', 'The users of the site collection',
     'dddddddd-0000-0000-0000-000000000013', 112, 0, 256, 1, '2024-01-01 09:00:00', '2024-01-01 09:00:00', 2,
     '12.0.0.6421.0.0<Field ID="{fa564e0f-0c70-4ab9-b863-0177e6ddd247}" Type="Text" Name="Title" DisplayName="Name" ColName="nvarchar1"/><Field ID="{0e7a7e1f-0000-4000-8000-000000000031}" Type="Text" Name="EMail" DisplayName="Work e-mail" ColName="nvarchar4"/>',
     '<ContentTypeRef ID="0x01"/>'),
    ('bbbbbbbb-0000-0000-0000-000000000002', 'cccccccc-0000-0000-0000-000000000004', 'Announcements', 'News of the team',
     'dddddddd-0000-0000-0000-000000000014', 104, 0, 0, 2, '2024-01-02 09:00:00', '2024-02-01 08:30:00', 1,
     '12.0.0.6421.0.0<Field ID="{fa564e0f-0c70-4ab9-b863-0177e6ddd247}" Type="Text" Name="Title" DisplayName="Title" ColName="nvarchar1"/><Field ID="{7662cd2c-f069-4dba-9e35-082cf976e170}" Type="Note" Name="Body" DisplayName="Body" ColName="ntext1"/><Field ID="{6a09e75b-8d17-4698-94a8-371eda1af1ac}" Type="DateTime" Name="Expires" DisplayName="Expires" ColName="datetime2"/>',
     '<ContentTypeRef ID="0x0104"/>');

INSERT INTO AllDocs (Id, SiteId, DirName, LeafName, WebId, ListId, ParentId, DoclibRowId, Type, Size, Level, UIVersion, InternalVersion, IsCurrentVersion, DocFlags, TimeCreated, TimeLastModified) VALUES
    -- the webs' own rows and folders
    ('dddddddd-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites', 'demo', 'bbbbbbbb-0000-0000-0000-000000000001', NULL, 'dddddddd-0000-0000-0000-000000000001', NULL, 2, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', 'team', 'bbbbbbbb-0000-0000-0000-000000000002', NULL, 'dddddddd-0000-0000-0000-000000000001', NULL, 2, NULL, 1, 512, 1, 1, NULL, '2024-01-02 09:00:00', '2024-01-02 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000003', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', 'Lists', 'bbbbbbbb-0000-0000-0000-000000000001', NULL, 'dddddddd-0000-0000-0000-000000000001', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000004', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', '_catalogs', 'bbbbbbbb-0000-0000-0000-000000000001', NULL, 'dddddddd-0000-0000-0000-000000000001', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000005', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/team', 'Lists', 'bbbbbbbb-0000-0000-0000-000000000002', NULL, 'dddddddd-0000-0000-0000-000000000002', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-02 09:00:00', '2024-01-02 09:00:00'),
    -- the lists' root folders
    ('dddddddd-0000-0000-0000-000000000011', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo', 'Shared Documents', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000001', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000012', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Lists', 'Projects', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 'dddddddd-0000-0000-0000-000000000003', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:05:00', '2024-01-01 09:05:00'),
    ('dddddddd-0000-0000-0000-000000000013', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/_catalogs', 'users', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000003', 'dddddddd-0000-0000-0000-000000000004', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000014', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/team/Lists', 'Announcements', 'bbbbbbbb-0000-0000-0000-000000000002', 'cccccccc-0000-0000-0000-000000000004', 'dddddddd-0000-0000-0000-000000000005', NULL, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-02 09:00:00', '2024-01-02 09:00:00'),
    -- a folder, documents and list items
    ('dddddddd-0000-0000-0000-000000000021', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Shared Documents', 'Reports', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000011', 4, 1, NULL, 1, 512, 1, 1, NULL, '2024-01-10 11:00:00', '2024-01-10 11:00:00'),
    ('dddddddd-0000-0000-0000-000000000031', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Shared Documents', 'Budget.xlsx', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000011', 1, 0, 9120, 1, 1536, 3, 1, 256, '2024-01-05 10:00:00', '2024-03-01 10:00:00'),
    ('dddddddd-0000-0000-0000-000000000032', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Shared Documents', 'Welcome.txt', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000011', 2, 0, 27, 1, 512, 1, 1, 256, '2024-01-06 12:00:00', '2024-01-06 12:00:00'),
    ('dddddddd-0000-0000-0000-000000000033', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Shared Documents/Reports', 'Q1 Report.docx', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000021', 3, 0, 15360, 1, 512, 1, 1, 256, '2024-04-02 15:00:00', '2024-04-02 15:00:00'),
    ('dddddddd-0000-0000-0000-000000000041', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Lists/Projects', '1_.000', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 'dddddddd-0000-0000-0000-000000000012', 1, 0, NULL, 1, 512, 1, 1, NULL, '2024-02-01 09:00:00', '2024-02-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000042', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Lists/Projects', '2_.000', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 'dddddddd-0000-0000-0000-000000000012', 2, 0, NULL, 1, 1024, 2, 1, NULL, '2024-02-03 09:00:00', '2024-02-15 16:00:00'),
    ('dddddddd-0000-0000-0000-000000000051', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/_catalogs/users', '2_.000', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000003', 'dddddddd-0000-0000-0000-000000000013', 2, 0, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000052', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/_catalogs/users', '3_.000', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000003', 'dddddddd-0000-0000-0000-000000000013', 3, 0, NULL, 1, 512, 1, 1, NULL, '2024-01-01 09:00:00', '2024-01-01 09:00:00'),
    ('dddddddd-0000-0000-0000-000000000061', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/team/Lists/Announcements', '1_.000', 'bbbbbbbb-0000-0000-0000-000000000002', 'cccccccc-0000-0000-0000-000000000004', 'dddddddd-0000-0000-0000-000000000014', 1, 0, NULL, 1, 512, 1, 1, NULL, '2024-02-01 08:30:00', '2024-02-01 08:30:00');

INSERT INTO AllDocVersions (SiteId, Id, UIVersion, Level, Size, DocFlags, CheckinComment, TimeCreated) VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 512, 1, 8704, 256, 'First draft', '2024-01-05 10:00:00'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1024, 1, 8960, 256, 'Added Q2', '2024-02-01 14:00:00');

-- One AllUserData row per item and version. Budget.xlsx has versions 1.0 and 2.0 before the current 3.0, and
-- project 2 was edited once (1.0, then 2.0).
INSERT INTO AllUserData (tp_ID, tp_ListId, tp_SiteId, tp_RowOrdinal, tp_Version, tp_Author, tp_Editor, tp_Modified, tp_Created,
    tp_HasAttachment, tp_IsCurrent, tp_DirName, tp_LeafName, tp_ContentType, tp_ContentTypeId, tp_DeleteTransactionId, tp_Level,
    tp_IsCurrentVersion, tp_UIVersion, tp_GUID, tp_ModerationStatus, tp_Size, tp_ParentId, tp_DocId,
    nvarchar1, nvarchar2, nvarchar3, nvarchar4, int1, int2, float1, datetime1, datetime2, ntext1) VALUES
    -- Shared Documents
    (1, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 2, 2, '2024-01-05 10:00:00', '2024-01-05 10:00:00',
     0, 1, 'sites/demo/Shared Documents', 'Budget.xlsx', 'Document', X'0101', X'', 1, 0, 512, 'eeeeeeee-0000-0000-0000-000000000031', 0, 8704,
     'dddddddd-0000-0000-0000-000000000011', 'dddddddd-0000-0000-0000-000000000031', 'Budget 2024', 'Finance', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (1, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 2, 2, 3, '2024-02-01 14:00:00', '2024-01-05 10:00:00',
     0, 1, 'sites/demo/Shared Documents', 'Budget.xlsx', 'Document', X'0101', X'', 1, 0, 1024, 'eeeeeeee-0000-0000-0000-000000000031', 0, 8960,
     'dddddddd-0000-0000-0000-000000000011', 'dddddddd-0000-0000-0000-000000000031', 'Budget 2024', 'Finance', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (1, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 3, 2, 2, '2024-03-01 10:00:00', '2024-01-05 10:00:00',
     0, 1, 'sites/demo/Shared Documents', 'Budget.xlsx', 'Document', X'0101', X'', 1, 1, 1536, 'eeeeeeee-0000-0000-0000-000000000031', 0, 9120,
     'dddddddd-0000-0000-0000-000000000011', 'dddddddd-0000-0000-0000-000000000031', 'Budget 2024 (final)', 'Finance', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (2, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 1, 1, '2024-01-06 12:00:00', '2024-01-06 12:00:00',
     0, 1, 'sites/demo/Shared Documents', 'Welcome.txt', 'Document', X'0101', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000032', 0, 27,
     'dddddddd-0000-0000-0000-000000000011', 'dddddddd-0000-0000-0000-000000000032', 'Welcome', 'Sales', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (3, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 3, 3, '2024-04-02 15:00:00', '2024-04-02 15:00:00',
     0, 1, 'sites/demo/Shared Documents/Reports', 'Q1 Report.docx', 'Document', X'0101', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000033', 0, 15360,
     'dddddddd-0000-0000-0000-000000000021', 'dddddddd-0000-0000-0000-000000000033', 'First quarter', 'Finance', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (4, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 1, 1, '2024-01-10 11:00:00', '2024-01-10 11:00:00',
     0, 1, 'sites/demo/Shared Documents', 'Reports', 'Folder', X'0120', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000021', 0, 0,
     'dddddddd-0000-0000-0000-000000000011', 'dddddddd-0000-0000-0000-000000000021', 'Reports', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    -- Projects: Title, Budget, Due Date, Status, Plan (lookup: item id in Shared Documents), Owner (user id)
    (1, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 2, 2, '2024-02-01 09:00:00', '2024-02-01 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '1_.000', 'Item', X'01', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000041', 0, 310,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000041', 'Intranet', NULL, 'Active', NULL, 1, 2, 12500.5, '2024-06-30 00:00:00', NULL, NULL),
    (2, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 3, 3, '2024-02-03 09:00:00', '2024-02-03 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '2_.000', 'Item', X'01', X'', 1, 0, 512, 'eeeeeeee-0000-0000-0000-000000000042', 0, 300,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000042', 'Migration', NULL, 'Planned', NULL, NULL, 3, 8000, '2024-09-30 00:00:00', NULL, NULL),
    (2, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 2, 3, 2, '2024-02-15 16:00:00', '2024-02-03 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '2_.000', 'Item', X'01', X'', 1, 1, 1024, 'eeeeeeee-0000-0000-0000-000000000042', 0, 305,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000042', 'Migration', NULL, 'Done', NULL, 2, 3, 9250, '2024-09-30 00:00:00', NULL, NULL),
        -- Projects, row ordinal 1: the field Notes (nvarchar1 of the second row); the item's key columns, no content type
    (1, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 1, 1, NULL, NULL, '2024-02-01 09:00:00', '2024-02-01 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '1_.000', NULL, NULL, X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000041', 0, 0,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000041', 'New intranet portal', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (2, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 1, 1, NULL, NULL, '2024-02-03 09:00:00', '2024-02-03 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '2_.000', NULL, NULL, X'', 1, 0, 512, 'eeeeeeee-0000-0000-0000-000000000042', 0, 0,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000042', 'Move the file shares', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    (2, 'cccccccc-0000-0000-0000-000000000002', 'aaaaaaaa-0000-0000-0000-000000000001', 1, 2, NULL, NULL, '2024-02-15 16:00:00', '2024-02-03 09:00:00',
     0, 1, 'sites/demo/Lists/Projects', '2_.000', NULL, NULL, X'', 1, 1, 1024, 'eeeeeeee-0000-0000-0000-000000000042', 0, 0,
     'dddddddd-0000-0000-0000-000000000012', 'dddddddd-0000-0000-0000-000000000042', 'Move the file shares to the new farm', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL),
    -- User Information List (hidden)
    (2, 'cccccccc-0000-0000-0000-000000000003', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 1, 1, '2024-01-01 09:00:00', '2024-01-01 09:00:00',
     0, 1, 'sites/demo/_catalogs/users', '2_.000', 'Item', X'01', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000051', 0, 120,
     'dddddddd-0000-0000-0000-000000000013', 'dddddddd-0000-0000-0000-000000000051', 'Alice Jones', NULL, NULL, 'alice@demo.example', NULL, NULL, NULL, NULL, NULL, NULL),
    (3, 'cccccccc-0000-0000-0000-000000000003', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 1, 1, '2024-01-01 09:00:00', '2024-01-01 09:00:00',
     0, 1, 'sites/demo/_catalogs/users', '3_.000', 'Item', X'01', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000052', 0, 116,
     'dddddddd-0000-0000-0000-000000000013', 'dddddddd-0000-0000-0000-000000000052', 'Bob Smith', NULL, NULL, 'bob@demo.example', NULL, NULL, NULL, NULL, NULL, NULL),
    -- Announcements (in Team)
    (1, 'cccccccc-0000-0000-0000-000000000004', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 2, 2, '2024-02-01 08:30:00', '2024-02-01 08:30:00',
     0, 1, 'sites/demo/team/Lists/Announcements', '1_.000', 'Announcement', X'0104', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000061', 0, 200,
     'dddddddd-0000-0000-0000-000000000014', 'dddddddd-0000-0000-0000-000000000061', 'Kick-off', NULL, NULL, NULL, NULL, NULL, NULL, NULL, '2024-03-01 00:00:00', 'The team meets on Monday.');

-- Content: streams, attachments, remote blobs
--
-- The content of documents and attachments, stored as each version keeps it: AllDocStreams by internal version
-- (2007: inline; 2010: inline, or RbsId, the id of a blob in a remote blob store (RBS)), and from 2013 on DocStreams
-- and DocsToStreams (a version's streams, each whole or in pieces (shredded), each inline or in a blob store).
-- Earlier versions get their internal version in AllDocVersions. A content is a phrase repeated to the size:
--   Welcome.txt              27 bytes 'Welcome aboard, colleagues!', inline
--   Budget.xlsx 1.0, 2.0     8704, 8960 bytes 'Budget 2024, first draft. ', 'Budget 2024, Q2 added. ', inline
--   Budget.xlsx 3.0          9120 bytes 'Budget 2024, final. ': from 2013 on shredded in three pieces (4096, 4096, 928
--                            bytes), the third a FILESTREAM blob kept in the database; before, inline
--   Reports/Q1 Report.docx   15360 bytes 'Q1 revenue grew by four percent. ', a FILESTREAM blob in the FILESTREAM
--                            file ffffffff-0000-0000-0000-000000000033 of the database's FILESTREAM container
--   Reports/Archive 2023.docx (new: Shared Documents item 5) 2048 bytes 'Archive of 2023. ', a StorSimple blob in the
--                            file <blob store folder>/ffffffff-0000-0000-0000-000000000001/0034/ffffffff-0000-0000-0000-000000000034.ssblob
--   Plan.txt                 58 bytes 'Move the file shares in three waves; keep a rollback plan.', inline: the attachment
--                            of Projects item 2 (Lists/Projects/Attachments/2; the attachment folders are left out)
-- The files of the blob stores are not in the database; the README shows how to make them. The RBS tables are those of
-- the RBS schema mssqlrbs_resources and of the FILESTREAM provider's schema mssqlrbs_filestream_data_1: SQLite has no
-- schemas, so the file-reading stand-in keeps them as tables named schema.table. Blob store 1 is the FILESTREAM store
-- (its pool 1 is the table rbs_filestream_data_1), 2 the StorSimple store. An RbsId is the blob's id (8 bytes) and its
-- blob store's id (4 bytes), big-endian. In 2007 files the blobs cannot be read (2007 has no RBS).

ALTER TABLE AllDocVersions ADD COLUMN InternalVersion INT;

-- The content of each internal version of documents and attachments (2007, 2010).
CREATE TABLE AllDocStreams (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    Id UNIQUEIDENTIFIER NOT NULL,
    InternalVersion INT NOT NULL,
    Size INT,
    Content IMAGE,
    RbsId VARBINARY(64));

-- The streams of documents and attachments (2013 and later): Type 0 a whole stream, 1 a piece of a shredded one.
CREATE TABLE DocStreams (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DocId UNIQUEIDENTIFIER NOT NULL,
    Partition TINYINT NOT NULL,
    BSN BIGINT NOT NULL,
    Type TINYINT NOT NULL,
    Size INT,
    Content IMAGE,
    RbsId VARBINARY(64));

-- The streams of each version (HistVersion 0: the current one, else the UI version) and level; the pieces of a
-- shredded stream are joined in StreamId order.
CREATE TABLE DocsToStreams (
    SiteId UNIQUEIDENTIFIER NOT NULL,
    DocId UNIQUEIDENTIFIER NOT NULL,
    Level TINYINT NOT NULL,
    HistVersion INT NOT NULL,
    Partition TINYINT NOT NULL,
    BSN BIGINT NOT NULL,
    StreamId BIGINT NOT NULL);

-- RBS: the blob stores (their provider and core configuration), the blobs and the pools the RBS core keeps.
CREATE TABLE [mssqlrbs_resources.rbs_internal_blob_stores] (
    blob_store_id SMALLINT NOT NULL,
    blob_store_name NVARCHAR(128) NOT NULL,
    blob_store_type NVARCHAR(128) NOT NULL,
    blob_store_location NVARCHAR(1024),
    core_config NTEXT);

CREATE TABLE [mssqlrbs_resources.rbs_internal_blobs] (
    blob_id BIGINT NOT NULL,
    blob_store_id SMALLINT NOT NULL,
    store_blob_id VARBINARY(64) NOT NULL,
    store_pool_id VARBINARY(64) NOT NULL,
    length BIGINT NOT NULL);

CREATE TABLE [mssqlrbs_resources.rbs_internal_pools] (
    pool_id INT NOT NULL,
    blob_store_id SMALLINT NOT NULL,
    store_pool_id VARBINARY(64) NOT NULL);

-- The FILESTREAM store's pool 1: a blob kept inline, or the name of its file in the FILESTREAM container.
CREATE TABLE [mssqlrbs_filestream_data_1.rbs_filestream_data_1] (
    blob_id VARBINARY(64) NOT NULL,
    blob_size BIGINT NOT NULL,
    blob_data_inline IMAGE,
    blob_data_filestream VARBINARY FILESTREAM);

INSERT INTO AllDocs (Id, SiteId, DirName, LeafName, WebId, ListId, ParentId, DoclibRowId, Type, Size, Level, UIVersion, InternalVersion, IsCurrentVersion, DocFlags, TimeCreated, TimeLastModified) VALUES
    ('dddddddd-0000-0000-0000-000000000034', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Shared Documents/Reports', 'Archive 2023.docx', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000021', 5, 0, 2048, 1, 512, 1, 1, 256, '2024-01-15 08:00:00', '2024-01-15 08:00:00'),
    ('dddddddd-0000-0000-0000-000000000071', 'aaaaaaaa-0000-0000-0000-000000000001', 'sites/demo/Lists/Projects/Attachments/2', 'Plan.txt', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 'dddddddd-0000-0000-0000-000000000072', NULL, 0, 58, 1, 512, 1, 1, 256, '2024-02-03 09:00:00', '2024-02-03 09:00:00');

INSERT INTO AllUserData (tp_ID, tp_ListId, tp_SiteId, tp_RowOrdinal, tp_Version, tp_Author, tp_Editor, tp_Modified, tp_Created,
    tp_HasAttachment, tp_IsCurrent, tp_DirName, tp_LeafName, tp_ContentType, tp_ContentTypeId, tp_DeleteTransactionId, tp_Level,
    tp_IsCurrentVersion, tp_UIVersion, tp_GUID, tp_ModerationStatus, tp_Size, tp_ParentId, tp_DocId, nvarchar1, nvarchar2) VALUES
    (5, 'cccccccc-0000-0000-0000-000000000001', 'aaaaaaaa-0000-0000-0000-000000000001', 0, 1, 3, 3, '2024-01-15 08:00:00', '2024-01-15 08:00:00',
     0, 1, 'sites/demo/Shared Documents/Reports', 'Archive 2023.docx', 'Document', X'0101', X'', 1, 1, 512, 'eeeeeeee-0000-0000-0000-000000000034', 0, 2048,
     'dddddddd-0000-0000-0000-000000000021', 'dddddddd-0000-0000-0000-000000000034', 'Archive 2023', 'Finance');

UPDATE AllLists SET tp_ItemCount = 5 WHERE tp_ID = 'cccccccc-0000-0000-0000-000000000001';
UPDATE AllUserData SET tp_HasAttachment = 1 WHERE tp_ListId = 'cccccccc-0000-0000-0000-000000000002' AND tp_ID = 2;
UPDATE AllDocVersions SET InternalVersion = UIVersion / 512 WHERE Id = 'dddddddd-0000-0000-0000-000000000031';

INSERT INTO AllDocStreams (SiteId, Id, InternalVersion, Size, Content, RbsId) VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000032', 1, 27, CAST('Welcome aboard, colleagues!' AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 8704, CAST(substr(replace(printf('%.*c', 335, '#'), '#', 'Budget 2024, first draft. '), 1, 8704) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 2, 8960, CAST(substr(replace(printf('%.*c', 390, '#'), '#', 'Budget 2024, Q2 added. '), 1, 8960) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 3, 9120, CAST(substr(replace(printf('%.*c', 456, '#'), '#', 'Budget 2024, final. '), 1, 9120) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000033', 1, 15360, NULL, X'000000000000000100000001'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000034', 1, 2048, NULL, X'000000000000000300000002'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000071', 1, 58, CAST('Move the file shares in three waves; keep a rollback plan.' AS BLOB), NULL);

INSERT INTO DocStreams (SiteId, DocId, Partition, BSN, Type, Size, Content, RbsId) VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000032', 0, 1, 0, 27, CAST('Welcome aboard, colleagues!' AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 0, 1, 1, 4096, CAST(substr(replace(printf('%.*c', 456, '#'), '#', 'Budget 2024, final. '), 1, 4096) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 0, 2, 1, 4096, CAST(substr(replace(printf('%.*c', 456, '#'), '#', 'Budget 2024, final. '), 4097, 4096) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 0, 3, 1, 928, NULL, X'000000000000000200000001'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 0, 4, 0, 8704, CAST(substr(replace(printf('%.*c', 335, '#'), '#', 'Budget 2024, first draft. '), 1, 8704) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 0, 5, 0, 8960, CAST(substr(replace(printf('%.*c', 390, '#'), '#', 'Budget 2024, Q2 added. '), 1, 8960) AS BLOB), NULL),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000033', 0, 1, 0, 15360, NULL, X'000000000000000100000001'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000034', 0, 1, 0, 2048, NULL, X'000000000000000300000002'),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000071', 0, 1, 0, 58, CAST('Move the file shares in three waves; keep a rollback plan.' AS BLOB), NULL);

INSERT INTO DocsToStreams (SiteId, DocId, Level, HistVersion, Partition, BSN, StreamId) VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000032', 1, 0, 0, 1, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 0, 0, 1, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 0, 0, 2, 2),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 0, 0, 3, 3),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 512, 0, 4, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000031', 1, 1024, 0, 5, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000033', 1, 0, 0, 1, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000034', 1, 0, 0, 1, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'dddddddd-0000-0000-0000-000000000071', 1, 0, 0, 1, 1);

INSERT INTO [mssqlrbs_resources.rbs_internal_blob_stores] VALUES
    (1, 'FilestreamProvider_1', 'Filestream', 'WSS_Content_FILESTREAM', '<config_items><config_item key="schema_suffix" value="1"/></config_items>'),
    (2, 'StorSimpleArchive', 'StorSimpleBlobStore', '\\storsimple\archive', '<config_items/>');

INSERT INTO [mssqlrbs_resources.rbs_internal_pools] VALUES (1, 1, X'01000000');

INSERT INTO [mssqlrbs_resources.rbs_internal_blobs] VALUES
    (1, 1, X'FFFFFFFF000000000000000000000033', X'01000000', 15360),
    (2, 1, X'FFFFFFFF000000000000000000000031', X'01000000', 928),
    (3, 2, X'FFFFFFFF000000000000000000000034', X'FFFFFFFF000000000000000000000001', 2048);

INSERT INTO [mssqlrbs_filestream_data_1.rbs_filestream_data_1] VALUES
    (X'FFFFFFFF000000000000000000000033', 15360, NULL, 'ffffffff-0000-0000-0000-000000000033'),
    (X'FFFFFFFF000000000000000000000031', 928, CAST(substr(replace(printf('%.*c', 456, '#'), '#', 'Budget 2024, final. '), 8193, 928) AS BLOB), NULL);

-- Copy: the columns of the tables above that a copy reads, and the rows of the copy's tables.
-- The site collection's platform version (read from 2013 on).
ALTER TABLE Sites ADD COLUMN PlatformVersion NVARCHAR(64) NOT NULL DEFAULT '15';
ALTER TABLE AllLists ADD COLUMN tp_Template UNIQUEIDENTIFIER;
ALTER TABLE AllLists ADD COLUMN tp_FeatureId UNIQUEIDENTIFIER;
ALTER TABLE AllLists ADD COLUMN tp_ImageUrl NVARCHAR(255);
ALTER TABLE AllLists ADD COLUMN tp_Direction INT NOT NULL DEFAULT 0;
ALTER TABLE AllLists ADD COLUMN tp_ReadSecurity INT NOT NULL DEFAULT 1;
ALTER TABLE AllLists ADD COLUMN tp_WriteSecurity INT NOT NULL DEFAULT 1;
ALTER TABLE AllLists ADD COLUMN tp_Version INT NOT NULL DEFAULT 1;
ALTER TABLE AllLists ADD COLUMN tp_MaxMajorVersionCount INT;
ALTER TABLE AllLists ADD COLUMN tp_MaxMajorWithMinorVersionCount INT;
ALTER TABLE AllDocs ADD COLUMN WelcomePageUrl NVARCHAR(260);
ALTER TABLE ContentTypes ADD COLUMN NextChildByte TINYINT NOT NULL DEFAULT 0;
ALTER TABLE ContentTypes ADD COLUMN ResourceDir NVARCHAR(128);
-- Both webs have the permissions of the site collection's scope (ffffffff-...-01): the administrator has full
-- control, the group Demo Members contributes.
ALTER TABLE Webs ADD COLUMN ScopeId UNIQUEIDENTIFIER;
ALTER TABLE Webs ADD COLUMN FirstUniqueAncestorWebId UNIQUEIDENTIFIER;
UPDATE Webs SET ScopeId = 'ffffffff-0000-0000-0000-000000000001', FirstUniqueAncestorWebId = 'bbbbbbbb-0000-0000-0000-000000000001';
-- The web's settings (regional settings, look, navigation), defaults of a new team site.
ALTER TABLE Webs ADD COLUMN NavParentWebId UNIQUEIDENTIFIER;
ALTER TABLE Webs ADD COLUMN Flags INT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN MetaInfo VARBINARY(8000);
ALTER TABLE Webs ADD COLUMN DefTheme NVARCHAR(64);
ALTER TABLE Webs ADD COLUMN CustomizedCss NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN AlternateCSSUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN AlternateHeaderUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN CustomJSUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN MasterUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN CustomMasterUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN SiteLogoUrl NVARCHAR(260);
ALTER TABLE Webs ADD COLUMN SiteLogoDescription NVARCHAR(255);
ALTER TABLE Webs ADD COLUMN SecurityProvider NVARCHAR(255);
ALTER TABLE Webs ADD COLUMN RequestAccessEmail NVARCHAR(255);
ALTER TABLE Webs ADD COLUMN Locale INT NOT NULL DEFAULT 1033;
ALTER TABLE Webs ADD COLUMN TimeZone SMALLINT NOT NULL DEFAULT 13;
ALTER TABLE Webs ADD COLUMN Time24 BIT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN CalendarType SMALLINT NOT NULL DEFAULT 1;
ALTER TABLE Webs ADD COLUMN AdjustHijriDays SMALLINT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN AltCalendarType TINYINT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN CalendarViewOptions TINYINT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN WorkDays SMALLINT NOT NULL DEFAULT 62;
ALTER TABLE Webs ADD COLUMN WorkDayStartHour SMALLINT NOT NULL DEFAULT 480;
ALTER TABLE Webs ADD COLUMN WorkDayEndHour SMALLINT NOT NULL DEFAULT 1020;
ALTER TABLE Webs ADD COLUMN Collation SMALLINT NOT NULL DEFAULT 25;
ALTER TABLE Webs ADD COLUMN ClientTag SMALLINT NOT NULL DEFAULT 0;
ALTER TABLE Webs ADD COLUMN AllowMUI BIT NOT NULL DEFAULT 0;
UPDATE Webs SET NavParentWebId = ParentWebId, MasterUrl = '/sites/demo/_catalogs/masterpage/default.master',
    CustomMasterUrl = '/sites/demo/_catalogs/masterpage/default.master';

INSERT INTO Perms VALUES ('aaaaaaaa-0000-0000-0000-000000000001', 'ffffffff-0000-0000-0000-000000000001', 'bbbbbbbb-0000-0000-0000-000000000001',
    'bbbbbbbb-0000-0000-0000-000000000001', '/sites/demo', 0);
INSERT INTO RoleAssignment VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'ffffffff-0000-0000-0000-000000000001', 1073741829, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'ffffffff-0000-0000-0000-000000000001', 1073741827, 4);
INSERT INTO Roles VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', 'bbbbbbbb-0000-0000-0000-000000000001', 1073741829, 'Full Control', 'Has full control.', 9223372036854775807, 0, 1, 5),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'bbbbbbbb-0000-0000-0000-000000000001', 1073741827, 'Contribute', 'Can view, add, update, and delete.', 1011028719, 0, 3, 3),
    ('aaaaaaaa-0000-0000-0000-000000000001', 'bbbbbbbb-0000-0000-0000-000000000001', 1073741826, 'Read', 'Can view only.', 138612833, 0, 4, 2);

INSERT INTO ContentTypeUsage VALUES
    ('aaaaaaaa-0000-0000-0000-000000000001', X'0101', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 0, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', X'0120', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000001', 0, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', X'01', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 0, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', X'0120', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000002', 0, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', X'01', 'bbbbbbbb-0000-0000-0000-000000000001', 'cccccccc-0000-0000-0000-000000000003', 0, 1),
    ('aaaaaaaa-0000-0000-0000-000000000001', X'0104', 'bbbbbbbb-0000-0000-0000-000000000002', 'cccccccc-0000-0000-0000-000000000004', 0, 1);
