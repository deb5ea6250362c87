/*
 * Wraps one document list, identified by its site, web, list and root-folder GUIDs, which the
 * constructor checks before storing. Nearly all browsing, column, row, sort and item-enumeration
 * calls go to a root folder object. That object is built on first use by reading one row from the
 * data provider and passing it to a factory that subclasses supply. The extended list attributes
 * are filled by the subclass's LoadAllListsPlus, which runs each time one of them is read. A
 * hidden-list flag decides whether the list offers Folder/Item or HiddenFolder/HiddenItem and
 * which container type it reports. Items are walked with GetFirstItem, then GetNextItem, then
 * CloseItemGet; after Dispose most members throw ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.Diagnostics;
using System.Globalization;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint
{
  /// <summary>
  /// Abstract base for list types. Subclasses supply the folder factory, the loading of the
  /// list-plus attributes, the resource and event-receiver capability flags, and the version;
  /// everything else lives here.
  /// </summary>
  public abstract class SharePointList : IPowerControlsObject, IPowerControlsList,
                                         ISupportAsyncOperationInfo, IDisposable,
                                         IPowerControlsSharePointCopy, IPowerControlsSharePointPaste,
                                         IPlatformVersion, IListServerTemplate, ISharePointVersion
  {
    #region Member Variables

    /// <summary>
    /// Set once by the constructor. Counting, child listing, child counts and ObjectType all use it
    /// to switch between the normal view (Folder, Item, Container) and the hidden view
    /// (HiddenFolder, HiddenItem, HiddenContainer).
    /// </summary>
    private bool hiddenList;

    protected ListFlags.Flag listFlags;
    protected SharePointListServerTemplate listServerTemplate;

    /// <summary>
    /// Never null after construction. It supplies the root-folder row, the folder data provider,
    /// event receivers, resources, navigation nodes, user names, the copy and paste providers and
    /// the async operation info.
    /// </summary>
    protected ISharePointListDataProvider dataProvider;

    /// <summary>
    /// Null until GetRootFolder creates it, and null again after Dispose(true). Read it through the
    /// RootFolder property so that it is created when needed.
    /// </summary>
    protected SharePointFolder rootFolder;

    /// <summary>
    /// Set by the first Dispose call, from Dispose() or the finalizer. Almost every public member
    /// checks it first.
    /// </summary>
    protected bool disposed;

    protected string title = String.Empty;
    protected string displayName = String.Empty;
    protected string displayPath = String.Empty;
    protected Guid id = Guid.Empty;
    protected Guid siteId = Guid.Empty;
    protected Guid webId = Guid.Empty;
    protected Guid rootFolderId = Guid.Empty;
    /// <summary>
    /// Stays null until GetRootFolder reads a row that has a ParentId column.
    /// </summary>
    protected Guid? parentFolderId;
    protected SharePointSiteWebTemplate siteWebTemplate = SharePointSiteWebTemplate.Unknown;
    /// <summary>
    /// The fields from here to entityId, plus the two validation fields, are set only by the
    /// subclass's LoadAllListsPlus. Their getters call it before returning the value.
    /// </summary>
    protected string titleResource;
    protected string descriptionResource;
    protected string dataSource;
    protected int? entityId = null;
    protected string validationFormula;
    protected string validationMessage;
    protected string key = String.Empty;
    protected string platformVersion = String.Empty;
    protected int productVersion = -1;
    protected int webUiVersion = -1;

    #endregion

    #region Constructors

    /// <summary>
    /// Checks its arguments in order, so the first bad one decides the exception. For example, an
    /// empty id together with a null dataProvider throws ArgumentException for id. The title itself
    /// may be null or empty.
    /// </summary>
    public SharePointList(string title, Guid id, Guid siteId, Guid webId, Guid rootFolderId,
      string displayPath, ListFlags.Flag listFlags, SharePointListServerTemplate listServerTemplate,
      SharePointSiteWebTemplate siteWebTemplate, ISharePointListDataProvider dataProvider,
      string key, bool hiddenList, int productVersion, int webUiVersion)
    {
      const string THIS_METHOD = "SharePointList::SharePointList";
      Logger.MethodStart(THIS_METHOD, new object[]
      {
        title, id, webId, rootFolderId, dataProvider
      });

      if(id == Guid.Empty)
      {
        Logger.Write("id == Guid.Empty", TraceLevel.Error);
        throw new ArgumentException("id cannot be empty.");
      }
      
      if (siteId == Guid.Empty)
      {
        Logger.Write("siteId == Guid.Empty", TraceLevel.Error);
        throw new ArgumentException("siteId cannot be empty.");
      }
      
      if(webId == Guid.Empty)
      {
        Logger.Write("webId == Guid.Empty", TraceLevel.Error);
        throw new ArgumentException("webId cannot be empty.");
      }

      if(rootFolderId == Guid.Empty)
      {
        Logger.Write("rootFolderId == Guid.Empty", TraceLevel.Error);
        throw new ArgumentException("rootFolderId cannot be empty.");
      }

      if(dataProvider == null)
      {
        Logger.Write("dataProvider == null", TraceLevel.Error);
        throw new ArgumentNullException("dataProvider");
      }

      // An empty display path is refused because the root folder's display path is built from it.
      if (string.IsNullOrEmpty(displayPath))
      {
        Logger.Write("displayPath is null or empty.", TraceLevel.Error);
        throw new ArgumentException("displayPath cannot be null or empty.");
      }

      // The key may be empty but not null. It is passed on unchanged to the root folder.
      if(key == null)
      {
        Logger.Write("key == null", TraceLevel.Error);
        throw new ArgumentNullException("key");
      }

      this.title = title;
      // The display name starts out equal to the title. There is no setter, so only derived
      // classes can change it, through the protected field.
      this.displayName = title;
      this.displayPath = displayPath;
      this.id = id;
      this.siteId = siteId;
      this.webId = webId;
      this.rootFolderId = rootFolderId;
      this.listFlags = listFlags;
      this.listServerTemplate = listServerTemplate;
      this.siteWebTemplate = siteWebTemplate;
      this.dataProvider = dataProvider;
      this.key = key;
      this.hiddenList = hiddenList;
      this.productVersion = productVersion;
      this.webUiVersion = webUiVersion;

      Logger.MethodEnd(THIS_METHOD);
    }

    /// <summary>
    /// The finalizer passes false, so only the disposed flag is set. The root folder is left alone
    /// because it may already have been finalized.
    /// </summary>
    ~SharePointList()
    {
      Dispose(false);
    }

    #endregion

    #region Helper Functions

    /// <summary>
    /// Called only by GetRootFolder, once per list instance. It gets folder type ListRootFolder,
    /// null field columns, and the list's key, hidden flag and versions.
    /// </summary>
    protected abstract SharePointFolder CreateSharePointFolderInstance(Guid id, 
      Guid siteId, Guid parentId, string dirName, string leafName, string listDirName, 
      string displayPath, Guid webId, Guid listId, ListFlags.Flag listFlags,
      SharePointListServerTemplate listServerTemplate, SharePointSiteWebTemplate siteWebTemplate,
      SharePointFolderType folderType, ISharePointFolderDataProvider dataProvider, List<FieldColumn> fieldColumns,
      string key, bool containedInHiddenList, int productVersion, int webUiVersion);

    /// <summary>
    /// Answered by the root folder, so the first call may run the root-folder lookup.
    /// </summary>
    public string GetAllUserDataColumnNamesString()
    {
      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      return this.RootFolder.GetAllUserDataColumnNamesString();
    }

    /// <summary>
    /// args may be null; the single-argument overload passes null. A folder that is not found is
    /// returned as null and logged with the list id in braces format; no exception is thrown.
    /// </summary>
    public SharePointFolder GetChildFolder(string leafName, DoWorkEventArgs args)
    {
      const string THIS_METHOD = "SharePointList::GetChildFolder";
      Logger.MethodStart(THIS_METHOD, new object[] {leafName, args});

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      SharePointFolder folder = this.RootFolder.GetChildFolder(leafName, args);

      if (folder == null)
      {
        Logger.Write(string.Format("Folder not found.  LeafName: '{0}'  ListID: {1}", leafName, this.id.ToString("B")));
      }

      Logger.MethodEnd(THIS_METHOD);
      return folder;
    }

    public SharePointFolder GetChildFolder(string leafName)
    {
      return GetChildFolder(leafName, null);
    }
    /// <summary>
    /// The content type names come from the root folder, which is created here if it does not exist
    /// yet.
    /// </summary>
    public ReadOnlyCollection<String> GetContentTypes()
    {
      const string THIS_METHOD = "SharePointList::GetContentTypes";
      Logger.MethodStart(THIS_METHOD, new object[] { });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      ReadOnlyCollection<String> contentTypes = this.RootFolder.GetContentTypes();

      Logger.MethodEnd(THIS_METHOD);
      return contentTypes;
    }

    /// <summary>
    /// The existence check is answered by the root folder, so it may run the root-folder lookup.
    /// </summary>
    public bool DirNameLeafNamePathExists(string dirName, string leafname)
    {
      const string THIS_METHOD = "SharePointList::DirNameLeafNamePathExists";
      Logger.MethodStart(THIS_METHOD, new object[] { dirName, leafname });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      Logger.MethodEnd(THIS_METHOD);
      return this.RootFolder.DirNameLeafNamePathExists(dirName, leafname);
    }

    /// <summary>
    /// Only the site id and the caller's filters go to the provider, and the root folder is never
    /// touched. The finally block makes sure the end of the method is logged even when the provider
    /// throws.
    /// </summary>
    public List<String> GetUserCBANames(List<String> userInfoServerFilters)
    {
      const string THIS_METHOD = "SharePointList.GetUserCBANames";
      Logger.MethodStart(THIS_METHOD);

      try
      {
        return this.dataProvider.GetUserCBANames(siteId, userInfoServerFilters);
      }
      finally
      {
        Logger.MethodEnd(THIS_METHOD);
      }
    }

    /// <summary>
    /// Returns an open reader for this site, web and list. The caller owns it and must dispose it.
    /// </summary>
    public IDataReader GetEventReceivers()
    {
      const string THIS_METHOD = "SharePointList::GetEventReceivers";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      Logger.MethodEnd(THIS_METHOD);
      return this.dataProvider.GetEventReceivers(this.siteId, this.webId, this.id);
    }

    /// <summary>
    /// Returns an open reader for the list's resources, scoped to site, web and list. The caller
    /// must dispose it.
    /// </summary>
    public IDataReader GetListResources()
    {
      const string THIS_METHOD = "SharePointList::GetListResources";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      Logger.MethodEnd(THIS_METHOD);
      return this.dataProvider.GetListResources(this.siteId, this.webId, this.id);
    }

    /// <summary>
    /// Returns true as soon as the provider returns at least one navigation-node row for the given
    /// document id. Only the first Read is checked, and the reader is always closed by the using
    /// block.
    /// </summary>
    public bool OnQuickLaunch(Guid docId)
    {
      const string THIS_METHOD = "SharePointList::OnQuickLaunch";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      bool result = false;
      using (IDataReader reader = this.dataProvider.GetNavNodesByDocId(docId))
      {
        if (reader.Read())
        {
          result = true;
        }
      }

      Logger.MethodEnd(THIS_METHOD);
      return result;
    }

    /// <summary>
    /// Called on every read of TitleResource, DescriptionResource, DataSource, EntityId,
    /// ValidationFormula and ValidationMessage. Any caching of the loaded values is up to the
    /// implementation.
    /// </summary>
    protected abstract void LoadAllListsPlus();

    #endregion

    #region Protected Functions

    /// <summary>
    /// Can be called more than once; only the first call has any effect. When disposing is true,
    /// the root folder is disposed and released. When it is false (finalizer path), only the flag
    /// is set.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if(!this.disposed)
      {
        if(disposing)
        {
          if(this.rootFolder != null)
          {
            this.rootFolder.Dispose();
            this.rootFolder = null;
          }
        }
        this.disposed = true;
      }
    }

    /// <summary>
    /// Builds the root folder from the first row returned for this site and root-folder id. It
    /// throws RootFolderNotFoundException when no row comes back.
    /// </summary>
    private void GetRootFolder()
    {
      const string THIS_METHOD = "SharePointList::GetRootFolder";
      Logger.MethodStart(THIS_METHOD);

      // Already-created folders are kept, so repeated calls do not query the provider again.
      if(this.rootFolder == null)
      {
        using (IDataReader reader =
          this.dataProvider.GetRootFolder(this.siteId, this.rootFolderId))
        {
          if(reader.Read())
          {
            ISharePointFolderDataProvider fdp =
              this.dataProvider.GetSharePointFolderDataProvider();

            Guid folderId = DbConvert.To<Guid>(reader["Id"]);
            string dirName = DbConvert.To<string>(reader["DirName"]);
            string leafName = DbConvert.To<string>(reader["LeafName"]);
            // The ParentId column may be missing from the reader. In that case parentFolderId
            // stays null and Guid.Empty is passed as the parent.
            if (SharePointStaticFunctions.ReaderContainsField(reader, "ParentId"))
            {
              this.parentFolderId = DbConvert.To<Guid>(reader["ParentId"]);
            }

            // Joins the directory and leaf names with a slash, using the invariant culture. For
            // example, dirName "sites/team" and leafName "Docs" give "sites/team/Docs". An empty
            // dirName gives just "Docs".
            string listDirName = "";
            if (String.IsNullOrEmpty(dirName))
            {
              listDirName = 
                String.Format(CultureInfo.InvariantCulture, "{0}", leafName);
            }
            else
            {
              listDirName = 
                  String.Format(CultureInfo.InvariantCulture, "{0}/{1}", dirName, leafName);
            }

            // The display path is the list's display path, the platform directory separator, then
            // the display name. On Windows, DisplayPath "Server\Web" and DisplayName "Docs" give
            // "Server\Web\Docs".
            this.rootFolder =
              CreateSharePointFolderInstance(folderId,
                this.siteId,
                this.parentFolderId.HasValue ? this.parentFolderId.Value : System.Guid.Empty,
                dirName,
                leafName,
                listDirName,
                string.Format("{0}{1}{2}",
                        this.DisplayPath, Path.DirectorySeparatorChar, this.DisplayName),
                this.webId,
                this.id,
                listFlags,
                this.listServerTemplate,
                this.siteWebTemplate,
                SharePointFolderType.ListRootFolder,
                fdp,
                null,
                this.key,
                hiddenList,
                productVersion,
                webUiVersion);
          }
        }
      }

      // Also reached when the reader returned no row. The field is still null in that case, so the
      // next call to RootFolder tries the lookup again.
      if(this.rootFolder == null)
      {
        Logger.Write(String.Format("Root folder not found.  RootFolderID: {0}  ListID: {1}",
          this.rootFolderId, this.id), TraceLevel.Error);
        throw new RootFolderNotFoundException("Could not find the root folder for the list.");
      }

      Logger.MethodEnd(THIS_METHOD);
    }
    #endregion

    #region Private Functions

    /// <summary>
    /// Passes the caller's type flags unchanged to the root folder. An empty result is only logged,
    /// with the list id in braces format.
    /// </summary>
    private ReadOnlyCollection<IPowerControlsObject>
        GetChildFolders(System.ComponentModel.DoWorkEventArgs args, PowerControlsObjectTypes types)
    {
      const string THIS_METHOD = "SharePointList::GetChildFolders";
      Logger.MethodStart(THIS_METHOD, new object[] {args});

      ReadOnlyCollection<IPowerControlsObject> items =
        this.RootFolder.GetChildren(types, args);

      if (items.Count == 0)
      {
        Logger.Write(String.Format("No folders found.  ListID: {0}", this.id.ToString("B")));
      }

      Logger.MethodEnd(THIS_METHOD);

      return items;
    }

    /// <summary>
    /// Asks the root folder for a count using the Folder flag only, whatever flags were given to
    /// GetChildCount.
    /// </summary>
    private int GetChildFolderCount(DoWorkEventArgs args)
    {
      const string THIS_METHOD = "SharePointList::GetChildFolderCount";
      Logger.MethodStart(THIS_METHOD, new object[] {args});

      int count = this.RootFolder.GetChildCount(PowerControlsObjectTypes.Folder, args);

      Logger.Write("Total folders: " + count);

      Logger.MethodEnd(THIS_METHOD);
      return count;
    }

    #endregion

    #region Public Members

    /// <summary>
    /// Subclasses state whether this list type can carry resources.
    /// </summary>
    public abstract bool CanHaveResources
    {
      get;
    }

    /// <summary>
    /// Gets a value indicating whether [supports event receivers].
    /// Some list types do not have a DOCSMETAINFO record so we cannot have an event receiver remote url property.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if [supports event receivers]; otherwise, <c>false</c>.
    /// </value>
    public abstract bool CanHaveEventReceiverRemoteUrl
    {
      get;
    }

    /// <summary>
    /// May return null or empty, because the constructor does not check the title.
    /// </summary>
    public string Title
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.title;
      }
    }
    public Guid Id
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.id;
      }
    }

    public Guid SiteId
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.siteId;
      }
    }

    public Guid WebId
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.webId;
      }
    }

    public Guid RootFolderId
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.rootFolderId;
      }
    }

    /// <summary>
    /// Loads the root folder when no parent id has been read yet, since that lookup is what sets
    /// it.
    /// </summary>
    public Guid RootFolderParentId
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        if (!this.parentFolderId.HasValue)
        {
          GetRootFolder();
        }

        return this.parentFolderId.HasValue ? this.parentFolderId.Value : System.Guid.Empty;
      }
    }

    /// <summary>
    /// Every member that delegates to the root folder goes through this property. The first access
    /// runs GetRootFolder, which can throw RootFolderNotFoundException.
    /// </summary>
    private SharePointFolder RootFolder
    {
      get
      {
        if (this.disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        if (this.rootFolder == null)
        {
          GetRootFolder();
        }
        return this.rootFolder;
      }
    }

    /// <summary>
    /// Taken from the root folder's row, so reading it may trigger the root-folder lookup.
    /// </summary>
    public string DirName
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return RootFolder.DirName;
      }
    }

    /// <summary>
    /// The root folder's leaf name. Like DirName, reading it may load the root folder first.
    /// </summary>
    public string LeafName
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return RootFolder.LeafName;
      }
    }

    /// <summary>
    /// Comes from the root folder, which receives the slash-joined list directory name when it is
    /// built.
    /// </summary>
    public string FullDirName
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return RootFolder.FullDirName;
      }
    }

    public SharePointSiteWebTemplate SiteWebTemplate
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.siteWebTemplate;
      }
    }

    public SharePointListServerTemplate ListServerTemplate
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.listServerTemplate;
      }
    }

    /// <summary>
    /// Has no disposed check. It stays empty unless a derived class assigns the field or overrides
    /// the property.
    /// </summary>
    public virtual string PlatformVersion
    {
      get
      {
        return this.platformVersion;
      }
    }

    /// <summary>
    /// LoadAllListsPlus runs on every read, before the field is returned.
    /// </summary>
    public string TitleResource
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.titleResource;
      }
    }

    public string DescriptionResource
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.descriptionResource;
      }
    }

    public string DataSource
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.dataSource;
      }
    }

    public int? EntityId
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.entityId;
      }
    }

    public string ValidationFormula
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.validationFormula;
      }
    }

    public string ValidationMessage
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        LoadAllListsPlus();

        return this.validationMessage;
      }
    }

    /// <summary>
    /// Never followable at this level; derived classes can override.
    /// </summary>
    public virtual bool Followable
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Has no disposed check and returns the value given to the constructor. WebUIVersion below
    /// works the same way.
    /// </summary>
    public int ProductVersion
    {
      get
      {
        return productVersion;
      }
    }

    public int WebUIVersion
    {
      get
      {
        return webUiVersion;
      }
    }

    /// <summary>
    /// Adds to counts recursively. A null maxLevel means no depth limit. The level is checked
    /// before this list's items are counted, then incremented and checked again before folders are
    /// visited. With maxLevel 1 and currentLevel 0, items here are counted but no folders. With
    /// maxLevel 2, each child folder is also counted and called with level 1.
    /// </summary>
    public void GetPowerControlsObjectCounts(Nullable<int> maxLevel, int currentLevel,
      PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
    {
      if (maxLevel == null || (currentLevel < maxLevel))
      {
        //get a count of items that do not count for hidden lists
        if ((PowerControlsObjectTypes.Item == (PowerControlsObjectTypes.Item & types))
          && !hiddenList)
        {
          try
          {
            IPowerControlsObject pco;
            if (GetFirstItem(out pco, includeDiscussionFolderAsItem))
            {
              if (pco.ObjectType == PowerControlsObjectType.Document)
              {
                do
                {
                  // Each item is disposed right after it is counted. An "as" cast that yields null
                  // is allowed in a using statement.
                  using (pco as IDisposable)
                  {
                    ++(counts.NumberOfItems);
                  }
                  pco = null;
                }
                while (GetNextItem(out pco));
              }
              else
              {
                // The empty using only disposes the first item when the run is not counted.
                using (pco as IDisposable)
                {                    
                }
                pco = null;
              }
            }
          }
          finally
          {
            // Closes the item cursor opened by GetFirstItem, even if counting throws, so later
            // enumerations start fresh.
            CloseItemGet();
          }
        }

        //get a count of hidden items for hidden lists
        if ((PowerControlsObjectTypes.HiddenItem == (PowerControlsObjectTypes.HiddenItem & types))
          && hiddenList)
        {
          try
          {
            IPowerControlsObject pco;
            if (GetFirstItem(out pco, includeDiscussionFolderAsItem))
            {
              if (pco.ObjectType == PowerControlsObjectType.HiddenDocument)
              {
                do
                {
                  using (pco as IDisposable)
                  {
                    ++(counts.NumberOfHiddenItems);     
                  }
                  pco = null;
                }
                while (GetNextItem(out pco));
              }
              else
              {
                using (pco as IDisposable)
                {                    
                }
                pco = null;
              }
            }
          }
          finally
          {
            CloseItemGet();
          }
        }

        // Increments before recursing, so child folders receive the next level number.
        ++currentLevel;
        if (maxLevel == null || (currentLevel < maxLevel))
        {
          if (PowerControlsObjectTypes.Folder == (PowerControlsObjectTypes.Folder & types))
          {
            // GetChildren already returns nothing for Folder when the list is hidden, so no
            // folders are visited in that case.
            ReadOnlyCollection<IPowerControlsObject> folders =
                    GetChildren(PowerControlsObjectTypes.Folder);

            try
            {
              //get a count of non hidden folders for non hidden lists
              if(!hiddenList && (PowerControlsObjectTypes.Folder == (PowerControlsObjectTypes.Folder & types)))
              {
                // Only the direct child folders are added here. Deeper folders are added by each
                // folder's own recursive call.
                counts.NumberOfFolders += folders.Count;
              }

              foreach (IPowerControlsObject folder in folders)
              {
                folder.GetPowerControlsObjectCounts(
                     maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
              }
            }
            finally
            {
              // Each child folder is disposed after recursion, even when a nested count throws.
              foreach (IPowerControlsObject folder in folders)
              {
                using (folder as IDisposable)
                {
                }
              }
            }
          }

          // Hidden-folder pass. GetChildren yields folders only when the list is hidden, and each
          // one is counted and then recursed into.
          if (PowerControlsObjectTypes.HiddenFolder == (PowerControlsObjectTypes.HiddenFolder & types))
          {
            ReadOnlyCollection<IPowerControlsObject> folders =
                    GetChildren(PowerControlsObjectTypes.HiddenFolder);

            try
            {
              //get a count of hidden folders for hidden lists
              if (hiddenList && (PowerControlsObjectTypes.HiddenFolder == (PowerControlsObjectTypes.HiddenFolder & types)))
              {
                counts.NumberOfHiddenFolders += folders.Count;
              }

              foreach (IPowerControlsObject folder in folders)
              {
                folder.GetPowerControlsObjectCounts(
                     maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
              }
            }
            finally
            {
              foreach (IPowerControlsObject folder in folders)
              {
                using (folder as IDisposable)
                {
                }
              }
            }
          }
        }
      }
    }

    public IEntryId<IPowerControlsObject> GetEntryId()
    {
      Logger.Write("NotImplementedException - SharePointList::GetEntryId()", TraceLevel.Error);
      throw new NotImplementedException("The method or operation is not implemented.");
    }

    /// <summary>
    /// HiddenFolder is served only for hidden lists, and Folder only for non-hidden ones; all other
    /// flags are ignored. For example, Folder|HiddenFolder on a non-hidden list fails the first
    /// test and passes the second. Each call returns a new read-only wrapper.
    /// </summary>
    public ReadOnlyCollection<IPowerControlsObject>
        GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
    {
      const string THIS_METHOD = "SharePointList::GetChildren";
      Logger.MethodStart(THIS_METHOD, new object[] { types, args });

      if (disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      List<IPowerControlsObject> items =
          new List<IPowerControlsObject>();

      if ((types & PowerControlsObjectTypes.HiddenFolder)
       == PowerControlsObjectTypes.HiddenFolder
       && hiddenList)
      {
        items.AddRange(GetChildFolders(args, types));
      }
      else if ((types & PowerControlsObjectTypes.Folder)
       == PowerControlsObjectTypes.Folder
       && !hiddenList)
      {
        items.AddRange(GetChildFolders(args, types));
      }

      Logger.MethodEnd(THIS_METHOD);
      return items.AsReadOnly();
    }

    public ReadOnlyCollection<IPowerControlsObject>
        GetChildren(PowerControlsObjectTypes types)
    {
      return GetChildren(types, null);
    }

    /// <summary>
    /// Uses the same hidden/non-hidden choice as GetChildren. It returns 0 when neither branch
    /// applies.
    /// </summary>
    public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
    {
      const string THIS_METHOD = "SharePointList::GetChildCount";
      Logger.MethodStart(THIS_METHOD, new object[] { types, args });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      int count = 0;

      if ((types & PowerControlsObjectTypes.HiddenFolder)
       == PowerControlsObjectTypes.HiddenFolder
       && hiddenList)
      {
        count += GetChildFolderCount(args);
      }
      else if ((types & PowerControlsObjectTypes.Folder)
       == PowerControlsObjectTypes.Folder
       && !hiddenList)
      {
        count += GetChildFolderCount(args);
      }

      Logger.MethodEnd(THIS_METHOD, count);
      return count;
    }

    public int GetChildCount(PowerControlsObjectTypes types)
    {
      return GetChildCount(types, null);
    }

    /// <summary>
    /// CreateFolder and Info are granted whenever they are requested. Delete is granted for one
    /// Folder or Document, or for several objects that are all Documents, and never for an empty
    /// list. For example, Delete|Info on [Folder, Document] returns Info only.
    /// </summary>
    public Operations GetOperationsAllowed(Operations operations,
        IList<IPowerControlsObject> pcObjects)
    {
      const string THIS_METHOD = "SharePointList::GetOperationsAllowed";
      Logger.MethodStart(THIS_METHOD, new object[] { operations, pcObjects });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      if (pcObjects == null)
      {
        Logger.Write("pcObjects == null", TraceLevel.Error);
        throw new ArgumentNullException("pcObjects");
      }

      Operations result = 0;

      if ((operations & Operations.CreateFolder) > 0)
      {
        // can create folder
        result |= Operations.CreateFolder;
      }

      if ((operations & Operations.Delete) > 0)
      {
        if (pcObjects.Count == 1)
        {
          if (pcObjects[0].ObjectType == PowerControlsObjectType.Folder ||
              pcObjects[0].ObjectType == PowerControlsObjectType.Document)
          {
            // can delete
            result |= Operations.Delete;
          }
        }
        else if (pcObjects.Count > 1)
        {
          // Any object in a multi-selection that is not a Document, including a Folder, blocks
          // Delete for the whole selection.
          bool objectsAreObjectContainers = true;
          foreach (IPowerControlsObject pco in pcObjects)
          {
            if (pco.ObjectType != PowerControlsObjectType.Document)
            {
              objectsAreObjectContainers = false;
              break;
            }
          }
          if (objectsAreObjectContainers)
          {              
            // can delete
            result |= Operations.Delete;
          }
        }
      }

      if ((operations & Operations.Info) > 0)
      {
        // can get info
        result |= Operations.Info;
      }

      Logger.MethodEnd(THIS_METHOD, result);
      return result;
    }

    /// <summary>
    /// Wraps the single object in a one-element list and applies the same rules.
    /// </summary>
    public Operations GetOperationsAllowed(Operations operations,
        IPowerControlsObject pcObject)
    {
      return GetOperationsAllowed(operations,
          new List<IPowerControlsObject>(new IPowerControlsObject[] { pcObject }));
    }

    /// <summary>
    /// With an empty object list, Delete is never granted; only CreateFolder and Info can come
    /// back.
    /// </summary>
    public Operations GetOperationsAllowed(Operations operations)
    {
      return GetOperationsAllowed(operations, new List<IPowerControlsObject>());
    }

    public string DisplayName
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return displayName;
      }
    }

    /// <summary>
    /// The type follows the hidden flag fixed at construction.
    /// </summary>
    public PowerControlsObjectType ObjectType
    {
      get 
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        if (this.hiddenList)
        {
          return PowerControlsObjectType.HiddenContainer;
        }
        else
        {
          return PowerControlsObjectType.Container;
        }
      }
    }

    /// <summary>
    /// The list is its own list; there is no disposed check here.
    /// </summary>
    public IPowerControlsList List
    {
      get
      {
        return this;
      }
    }

    public string DisplayPath
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return displayPath;
      }
    }

    public string Key
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return key;
      }
    }

    /// <summary>
    /// Forces the root folder to exist before asking it to load its contents.
    /// </summary>
    public void Load()
    {
      const string THIS_METHOD = "SharePointList::Load";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      this.RootFolder.Load();

      Logger.MethodEnd(THIS_METHOD);
    }

    /// <summary>
    /// Tests the field directly, so a list whose root folder was never built does not build one
    /// just to clear it. That case is only logged.
    /// </summary>
    public void Clear()
    {
      const string THIS_METHOD = "SharePointList::Clear";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      if (this.rootFolder != null)
      {
        this.RootFolder.Clear();
      }
      else
      {
        Logger.Write("Calling clear on a list without a root folder.", TraceLevel.Error);
      }

      Logger.MethodEnd(THIS_METHOD);
    }

    public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
    {
      const string THIS_METHOD = "SharePointList::GetColumnDefinitions";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      ReadOnlyCollection<ColumnInfo> info = this.RootFolder.GetColumnDefinitions();

      Logger.MethodEnd(THIS_METHOD);
      return info;
    }

    /// <summary>
    /// Same rule as Clear: a root folder that was never built is not created just to clear its
    /// columns.
    /// </summary>
    public void ClearColumns()
    {
      const string THIS_METHOD = "SharePointList::ClearColumns";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      if (this.rootFolder != null)
      {
        this.RootFolder.ClearColumns();
      }
      else
      {
        Logger.Write("Calling ClearColumns on a list without a root folder.", TraceLevel.Error);
      }

      Logger.MethodEnd(THIS_METHOD);
    }

    /// <summary>
    /// Row counts, values and items below are all indexed on the root folder's loaded rows. The
    /// valid rowIndex range is whatever the root folder holds after Load and Sort.
    /// </summary>
    public int GetRowCount()
    {
      const string THIS_METHOD = "SharePointList::GetRowCount";
      Logger.MethodStart(THIS_METHOD);

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      int count = this.RootFolder.GetRowCount();

      Logger.MethodEnd(THIS_METHOD, count);
      return count;
    }

    public object GetValue(int rowIndex, string columnName)
    {      
      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      return this.RootFolder.GetValue(rowIndex, columnName);
    }

    public object GetValueByDisplayName(int rowIndex, string displayName)
    {
      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      return this.RootFolder.GetValueByDisplayName(rowIndex, displayName);
    }

    /// <summary>
    /// Returns the root folder's result. columnName is set by the root folder's lookup.
    /// </summary>
    public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
    {
      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      return this.RootFolder.TryGetColumnNameByDisplayName(displayName, out columnName);
    }

    public IPowerControlsObject GetItem(int rowIndex)
    {
      const string THIS_METHOD = "SharePointList::GetItem";
      Logger.MethodStart(THIS_METHOD, new object[] { rowIndex });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      IPowerControlsObject item = this.RootFolder.GetItem(rowIndex);

      Logger.MethodEnd(THIS_METHOD);
      return item;
    }

    /// <summary>
    /// The id is passed straight to the root folder, which sets childObject and reports whether it
    /// was found.
    /// </summary>
    public bool GetItemById(int id, out IPowerControlsObject childObject)
    {
      const string THIS_METHOD = "SharePointList::GetItem";
      Logger.MethodStart(THIS_METHOD, new object[] { id });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      Logger.MethodEnd(THIS_METHOD);
      return this.RootFolder.GetItemById(id, out childObject);
    }

    public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
    {
      const string THIS_METHOD = "SharePointList::GetItems";
      Logger.MethodStart(THIS_METHOD, new object[] { rowIndexes });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      ReadOnlyCollection<IPowerControlsObject> items =
          this.RootFolder.GetItems(rowIndexes);

      Logger.MethodEnd(THIS_METHOD);
      return items;
    }

    /// <summary>
    /// Sorting changes the root folder's row order. SortDirection and SortColumn then report that
    /// state, and row indexes refer to the new order.
    /// </summary>
    public void Sort(string columnName, SortDirection direction)
    {
      const string THIS_METHOD = "SharePointList::Sort";
      Logger.MethodStart(THIS_METHOD, new object[] { columnName, direction });

      if (this.disposed)
      {
        Logger.Write("this.disposed", TraceLevel.Error);
        throw new ObjectDisposedException("SharePointList");
      }

      this.RootFolder.Sort(columnName, direction);

      Logger.MethodEnd(THIS_METHOD);
    }

    public SortDirection SortDirection
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.RootFolder.SortDirection;
      }
    }

    /// <summary>
    /// Always false: this list never reports its data as limited.
    /// </summary>
    public bool IsDataLimited
    {
      get 
      {
        return false;
      }
    }

    public string SortColumn
    {
      get
      {
        if (disposed)
        {
          Logger.Write("this.disposed", TraceLevel.Error);
          throw new ObjectDisposedException("SharePointList");
        }

        return this.RootFolder.SortColumn;
      }
    }

    /// <summary>
    /// Opens an item cursor on the root folder. Follow it with GetNextItem and finish with
    /// CloseItemGet. Disposal is checked by the RootFolder property.
    /// </summary>
    public bool GetFirstItem(out IPowerControlsObject childObject,
      bool includeDiscussionFolderAsItem)
    {
      return this.RootFolder.GetFirstItem(out childObject,
        includeDiscussionFolderAsItem);
    }

    public bool GetNextItem(out IPowerControlsObject childObject)
    {
      return this.RootFolder.GetNextItem(out childObject);
    }

    /// <summary>
    /// Opens the search enumeration on the root folder. Continue with GetNextItemForSearch.
    /// </summary>
    public bool GetFirstItemForSearch(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
    {
      return this.RootFolder.GetFirstItemForSearch(out childObject);
    }

    public bool GetNextItemForSearch(out IPowerControlsObject childObject)
    {
      return this.RootFolder.GetNextItemForSearch(out childObject);
    }

    /// <summary>
    /// Ends an enumeration opened by GetFirstItem. GetPowerControlsObjectCounts calls it in a
    /// finally block for that reason.
    /// </summary>
    public void CloseItemGet()
    {
      this.RootFolder.CloseItemGet();
    }

    #endregion

    #region IPowerControlsSharePointCopy Members

    /// <summary>
    /// Has no disposed check. The data provider is not released by Dispose, so this still works
    /// afterwards.
    /// </summary>
    public ISharePointCopyDataProvider GetCopyProvider()
    {
      return dataProvider.GetSharePointCopyDataProvider();
    }

    #endregion

    #region IPowerControlsSharePointPaste Members

    /// <summary>
    /// Works the same way as GetCopyProvider, using the paste provider from the same data provider.
    /// </summary>
    public ISharePointPasteDataProvider GetPasteProvider()
    {
      return dataProvider.GetSharePointPasteDataProvider();
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Suppresses finalization so that the finalizer does not run Dispose(false) again later.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region IListServerTemplate Members
        
    /// <summary>
    /// Subclasses report the product version they represent.
    /// </summary>
    public abstract SharePointVersion SharePointVersion { get; }

    #endregion

    #region ISupportAsyncOperationInfo Members

    /// <summary>
    /// Forwards to the data provider in both directions. The provider must also implement
    /// ISupportAsyncOperationInfo; otherwise the direct cast throws InvalidCastException.
    /// </summary>
    AsyncOperationInfo ISupportAsyncOperationInfo.AsyncOperationInfo
    {
      get
      {
        return ((ISupportAsyncOperationInfo)this.dataProvider).AsyncOperationInfo;
      }
      set
      {
        ((ISupportAsyncOperationInfo)this.dataProvider).AsyncOperationInfo = value;
      }
    }

    #endregion
  }
}
