/*
 * Wraps one folder of a remote list and answers questions about it by building CAML Query,
 * ViewFields and QueryOptions XML nodes and sending them through the injected data provider's
 * GetFolderCount call, then reading the z:row elements it returns. Existence checks, child counts
 * and child folder listings each send their own query, and each child folder becomes a new
 * instance of this class that shares the provider, the list identity and the key. Load pulls every
 * item of the folder page by page into a DataTable, renames and retypes its columns from the
 * list's field mappings, and caches the result in listData. The row, value, item and sort members
 * then work on that table's DefaultView, so Load must run before them. Clear drops the cached
 * table and the sort, ClearColumns drops the cached column definitions, and Dispose releases the
 * table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes ;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Xml;

using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using CopyManager = Valnenix.PowerControls.Types.SharePoint.CopyManager;

namespace Valnenix.PowerControls.Types.SharePoint
{
	public class SharePointWSFolder : IPowerControlsObject, IPowerControlsList, Valnenix.Controls.ISupportAsyncOperationInfo, IDisposable
	{
        /// <summary>
        /// Cached item table filled by Load and read through its DefaultView by GetRowCount,
        /// GetValue, GetItem and Sort; it is null until a Load completes and is set back to null by
        /// Clear and Dispose.
        /// </summary>
        DataTable listData = null;

		ISharePointWSDataProvider sharePointWSDataStoreDataProvider = null;

		Uri siteUrl          = null;
		Uri url              = null;
		bool disposed        = false;
		/// <summary>
		/// Column definitions built once by GetColumnDefinitions and kept until ClearColumns sets
		/// them back to null.
		/// </summary>
		List<ColumnInfo>				columnDefs		= null;
		List<FieldColumn>				fieldsColumns	= null;

		/// <summary>
		/// Current sort settings, recorded by Sort and reset to ascending with no column by both
		/// Clear and ClearColumns.
		/// </summary>
		SortDirection	sortDir		= SortDirection.Ascending;

		Guid			listId              = Guid.Empty;
		Guid			webId               = Guid.Empty;
		string			displayName         = null;
		string			displayPath         = null;
		/// <summary>
		/// Holds a numeric template code as a string; it is converted with Convert.ToInt32 and
		/// compared with the DiscussionBoard template to choose the item filter.
		/// </summary>
		string			serverTemplate		= null;

		string			webFullUrl			= null;
        string          siteCollectionUrl   = null;
        Guid            siteCollectionId    = Guid.Empty;
		string			key                 = null;
		/// <summary>
		/// Starts with a slash once the constructor has run, so the Substring(0, 1) checks in the
		/// query builders never see an empty string.
		/// </summary>
		string          folderUrl			= string.Empty ;
		// Sort folder
		string	sortColumn			= string.Empty;

		SharePointWSList        parentList      = null;
        string                  rootFolderUrl   = string.Empty;
        /// <summary>
        /// True only for the list's top folder; Exists and the display paths given to child folders
        /// depend on it.
        /// </summary>
        bool                    rootFolder      = false;

        /// <summary>
        /// Name of the loaded column that holds the file type, set by Load when a field named
        /// File_x0020_Type is mapped; it stays empty otherwise and is handed to every item that
        /// GetItem creates.
        /// </summary>
        string fileTypeColName = string.Empty;

        /// <summary>
        /// Passed to the field mapping helpers used by Load and GetColumnDefinitions, and on to
        /// every child folder and every item this folder creates.
        /// </summary>
        int lookupFieldThreshold = 8;

        /// <summary>
        /// Next DefaultView row for GetNextItem; GetFirstItem and CloseItemGet reset it to 0.
        /// </summary>
        int itemIterator = 0;

		/// <summary>
		/// Validates the required arguments, copies the site, list and web identity from the parent
		/// list, and builds the absolute folder address; displayPath and rootFolderUrl are stored
		/// without any check and may be null.
		/// </summary>
		public SharePointWSFolder(SharePointWSList parentList,
			string folderUrl,
			string displayName,
			string displayPath,
			ISharePointWSDataProvider sharePointWSDataStoreDataProvider,
			string key,
			string serverTemplate,
			bool rootFolder,
            string rootFolderUrl,
            int lookupFieldThreshold)
		{
			string method = "SharePointWSFolder.SharePointWSFolder";
			Logger.MethodStart(method, new Object[] {parentList, folderUrl, displayName, sharePointWSDataStoreDataProvider, key, serverTemplate});

			try
			{
				if (parentList == null)
				{
					Logger.Write("parentList == null", TraceLevel.Error);
					throw new ArgumentNullException("parentList is null.");
				}

				if (String.IsNullOrEmpty(folderUrl))
				{
					Logger.Write("folderUrl == null", TraceLevel.Error);
					throw new ArgumentNullException("folderUrl is null.");
				}

				if (String.IsNullOrEmpty(displayName))
				{
					Logger.Write("displayName == null", TraceLevel.Error);
					throw new ArgumentNullException("displayName is null.");
				}

				if (sharePointWSDataStoreDataProvider == null)
				{
					Logger.Write("sharePointWSDataStoreDataProvider == null", TraceLevel.Error);
					throw new ArgumentNullException("Data provider is null.");
				}

				if (String.IsNullOrEmpty(key))
				{
					Logger.Write("key == null", TraceLevel.Error);
					throw new ArgumentNullException("key is null.");
				}

				if (String.IsNullOrEmpty(serverTemplate))
				{
					Logger.Write("serverTemplate == null", TraceLevel.Error);
					throw new ArgumentNullException("serverTemplate is null.");
				}
				
                this.parentList       = parentList;

				// Site, list, web and site collection identity always come from the parent list,
				// so all folders of the same list share them.
				this.siteUrl          = this.parentList.SiteUrl;
				this.listId           = this.parentList.Id;
				this.webId            = this.parentList.WebId;

				this.webFullUrl       = this.parentList.WebFullUrl;
                this.siteCollectionUrl= this.parentList.SiteCollectionUrl;
                this.siteCollectionId = this.parentList.SiteCollectionId;

				// A leading slash makes the path relative to the host rather than to the site
				// address, so Uri resolution replaces the site's own path: with a site path of
				// /sites/a and folderUrl sites/a/Docs, the folder address ends in /sites/a/Docs.
				if(!folderUrl.StartsWith("/")) folderUrl = "/" + folderUrl ;

				this.url              = new Uri(siteUrl, folderUrl) ;

                this.rootFolderUrl              = rootFolderUrl;
				this.folderUrl        = folderUrl;
				this.displayName      = displayName;
				this.displayPath      = displayPath;
				this.sharePointWSDataStoreDataProvider    = sharePointWSDataStoreDataProvider;
				this.serverTemplate   = serverTemplate;
				this.key              = key;
				this.rootFolder       = rootFolder;
                this.lookupFieldThreshold = lookupFieldThreshold;
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// Runs only if Dispose was never called; it passes false so that listData, a managed
		/// object, is not touched during finalization.
		/// </summary>
		~SharePointWSFolder()
		{
			Dispose(false);
		}

		/// <summary>
		/// Asks the server whether an entry named leafName sits directly in the folder dirPath.
		/// Both FileDirRef and FileLeafRef are matched in one query, and the result is whether the
		/// returned ItemCount is above zero.
		/// </summary>
		public bool ListItemExists( string dirPath , string leafName )
		{
		    string method = "SharePointWSFolder.ListItemExists";
			Logger.MethodStart( method , new Object[] { dirPath , leafName } );

			try
			{
				// Slashes and spaces are trimmed from both ends, so ' /Shared Documents/Sub/ ' is
				// sent as 'Shared Documents/Sub'. HTML encoding escapes characters such as & and
				// <, so the value can be placed inside the query markup without breaking it.
				string encodedDirPath = System.Web.HttpUtility.HtmlEncode( dirPath.Trim( new char[]{ '/' , ' ' } ) );
				string encodedLeafName = System.Web.HttpUtility.HtmlEncode(leafName);
				
                XmlDocument xmlDoc = new XmlDocument() ;
				
                XmlNode query		= xmlDoc.CreateNode(XmlNodeType.Element, "Query" , string.Empty );
				XmlNode viewFields  = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields" , string.Empty );
				XmlNode queryOptions= xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions" , string.Empty );
                

				viewFields.InnerText += "<FieldRef Name='ID' />";
                query.InnerXml = string.Format(@"<Where><And><Eq><FieldRef Name=""FileDirRef"" /><Value Type=""Lookup"">{0}</Value></Eq><Eq><FieldRef Name=""FileLeafRef""/><Value Type=""Lookup"">{1}</Value></Eq></And></Where>", encodedDirPath, encodedLeafName);
				// RecursiveAll scope with the root folder included lets the query match entries at
				// any depth of the list, not only at its top level.
				queryOptions.InnerXml= @"<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />" ;

                // For lists whose flags satisfy NonSeriesList, an extra MeetingInstanceID option
                // is appended; every query this class builds repeats this step.
                if( Enumerations.ListFlags.NonSeriesList( this.parentList.Flags ) )
                {
                    queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                }

				// GetFolderCount is the provider call used for every item query in this class. Its
				// fifth argument is the row limit, as the paging in Load shows, and no limit
				// string is passed here.
				XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
				(
					this.listId.ToString(),
					null ,
					query , 
					viewFields ,
					null , 
					queryOptions,
					this.webId.ToString()
				) ;

				// The answer comes from the ItemCount attribute of the response's second child
				// node. A missing node or attribute throws instead of returning false, and
				// int.Parse throws on a value that is not numeric.
				return int.Parse( folders.ChildNodes[ 1 ].Attributes[ "ItemCount" ].Value ) > 0 ;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

		/// <summary>
		/// Checks for an entry whose full path (FileRef) equals dirPath after the same trimming and
		/// encoding as the two-argument overload; Exists uses this overload to test folders that
		/// are not the root.
		/// </summary>
		public bool ListItemExists( string dirPath )
		{
		    string method = "SharePointWSFolder.ListItemExists";
			Logger.MethodStart( method , new Object[] { dirPath } );

			try
			{
				string encodedDirPath = System.Web.HttpUtility.HtmlEncode( dirPath.Trim( new char[]{ '/' , ' ' } ) );
				
                XmlDocument xmlDoc		= new XmlDocument() ;
                XmlNode     query		= xmlDoc.CreateNode( XmlNodeType.Element , "Query" , string.Empty );
				XmlNode     viewFields  = xmlDoc.CreateNode( XmlNodeType.Element , "ViewFields" , string.Empty );
				XmlNode     queryOptions= xmlDoc.CreateNode( XmlNodeType.Element , "QueryOptions" , string.Empty );

				viewFields.InnerText += "<FieldRef Name='ID' />";

                query.InnerXml = string.Format( @"<Where><Eq><FieldRef Name='FileRef' /><Value Type='Lookup'>{0}</Value></Eq></Where>" , encodedDirPath ) ;

                queryOptions.InnerXml = @"<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />" ;

                if( Enumerations.ListFlags.NonSeriesList( this.parentList.Flags ) )
                {
                    queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                }

                XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
				(
					this.listId.ToString(),
					null ,
					query , 
					viewFields ,
					null , 
					queryOptions,
					this.webId.ToString()
				);

                return int.Parse( folders.ChildNodes[ 1 ].Attributes[ "ItemCount" ].Value ) > 0 ;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Looks an item up by its unique identifier anywhere in the list; the Guid is formatted
        /// with the B specifier, which wraps it in braces, to form the query value.
        /// </summary>
        public virtual bool ListItemExists(Guid itemId )
		{
		    string method = "SharePointWSFolder.ListItemExists";
			Logger.MethodStart( method , new Object[] { itemId } );

			try
			{
				XmlDocument xmlDoc		= new XmlDocument() ;
                XmlNode     query		= xmlDoc.CreateNode( XmlNodeType.Element , "Query" , string.Empty );
				XmlNode     viewFields  = xmlDoc.CreateNode( XmlNodeType.Element , "ViewFields" , string.Empty );
				XmlNode     queryOptions= xmlDoc.CreateNode( XmlNodeType.Element , "QueryOptions" , string.Empty );

				viewFields.InnerText += "<FieldRef Name='ID' />";

                query.InnerXml = string.Format
				(
					"<Where><Eq><FieldRef Name=\"UniqueId\"/><Value Type=\"Lookup\">{0}</Value></Eq></Where>" ,
					itemId.ToString( "B" )
				) ;

	            queryOptions.InnerXml= 
						"<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />" ;

                if( Enumerations.ListFlags.NonSeriesList( this.parentList.Flags ) )
                {
                    queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                }

                XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
				(
					this.listId.ToString(),
					null ,
					query , 
					viewFields ,
					null , 
					queryOptions,
					this.webId.ToString()
				) ;

                return int.Parse( folders.ChildNodes[ 1 ].Attributes[ "ItemCount" ].Value ) > 0 ;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
			
		}

		///<summary>
		///	Dispose
		///</summary>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing and makes every guarded member
			// throw ObjectDisposedException afterwards; listData is released only on the explicit
			// Dispose path.
			if(!this.disposed)
			{
				if(disposing)
				{
                    if (this.listData != null)
                    {
                        this.listData.Dispose();
                        this.listData = null;
                    }
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Returns the part of the ows_FileLeafRef attribute after the first '#', so '12;#Reports'
		/// gives 'Reports'. A value with no '#' is returned whole, because IndexOf gives -1 and the
		/// start index becomes 0. A row without that attribute throws a NullReferenceException.
		/// </summary>
		internal static string GetFolderDisplayName( XmlNode folder)
		{
			string method = "SharePointWSFolder.GetFolderDisplayName";
			Logger.MethodStart(method, new Object[] {folder});

			try
			{
                string inityName = (folder.Attributes["ows_FileLeafRef"].Value.Substring(folder.Attributes["ows_FileLeafRef"].Value.IndexOf("#") + 1, folder.Attributes["ows_FileLeafRef"].Value.Length - (folder.Attributes["ows_FileLeafRef"].Value.IndexOf("#") + 1)));
                return inityName;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Turns a list items response into a DataTable. DataSet.ReadXml infers a schema from the
        /// node's inner XML, and then the inferred rows are discarded and rebuilt directly from the
        /// z:row elements. When fewer than two tables are inferred, an empty table with no columns
        /// is returned.
        /// </summary>
        private DataTable GetXmlNodeAsDataTable(XmlNode listItems)
        {
            string method = "SharePointWSFolder.GetXmlNodeAsDataTable";
            Logger.MethodStart(method, listItems);
            try
            {
                System.IO.StringReader reader = new System.IO.StringReader(listItems.InnerXml);
                DataSet dsDoc = new DataSet();
                dsDoc.ReadXml(reader);
                reader = null;
                // Only the second inferred table is cleared, refilled and returned; any other
                // tables stay behind in the DataSet.
                if (dsDoc.Tables.Count > 1)
                {

                    //1st Table is schema, 2nd is Data Rows

                    dsDoc.Tables[1].Clear();

                    int i = 0;

                    // Rows are taken from the children of the response's second child node, and
                    // only elements named exactly z:row are copied, so whitespace and other nodes
                    // are skipped.
                    foreach (XmlNode nd in listItems.ChildNodes[1].ChildNodes)
                    {
                        if (nd.Name.Equals("z:row"))
                        {
                            DataRow dr = dsDoc.Tables[1].NewRow();


                            foreach (XmlAttribute att in nd.Attributes)
                            {
                                // Attribute names are decoded first, so an attribute named
                                // ows_Created_x0020_Date is written to the column named
                                // 'ows_Created Date'. A decoded name with no matching column makes
                                // the DataRow indexer throw an ArgumentException.
                                dr[XmlConvert.DecodeName(att.Name)] = att.Value;
                            }

                            dsDoc.Tables[1].Rows.Add(dr);
                            i++;
                        }
                    }


                    return dsDoc.Tables[1];
                }
                else
                {
                    // A single inferred table is removed and replaced with a fresh, empty, unnamed
                    // table; when no table was inferred, the new empty table is the only one.
                    if (dsDoc.Tables.Count == 1) dsDoc.Tables.Remove(dsDoc.Tables[0]);
                    dsDoc.Tables.Add();
                    return dsDoc.Tables[0];//empty table
                }
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }

        /// <summary>
        /// Counts folders by running the query from GetFoldersAsXmlNode page by page, passing back
        /// each returned paging position, and counting the z:row elements of every page.
        /// </summary>
        private int GetChildFolderCount(DoWorkEventArgs args, bool recursiveAll , bool isList )
		{
			string method = "SharePointWSFolder.GetChildFolderCount";
			Logger.MethodStart(method, new Object[] {args , recursiveAll , isList });

			try
			{
				int			count = 0;

                XmlNode positionNext = null;
                do
                {
                    XmlNode folders = GetFoldersAsXmlNode(recursiveAll, isList, positionNext, @"<FieldRef Name=""Created"" />");

                    positionNext = folders.SelectSingleNode("//@ListItemCollectionPositionNext");

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(folders.InnerXml);
                    foreach (XmlNode xRowItem in xDoc.GetElementsByTagName("z:row"))
                    {
                        count++;
                    }
                }
                while (positionNext != null);

				return count;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

		/// <summary>
		/// Counts the non-folder entries that Load would fetch for this folder, using the same
		/// filters. Discussion boards are filtered by path only, and all other lists by FSObjType 0
		/// and a FileDirRef equal to this folder.
		/// </summary>
		private int GetChildItemsCount( DoWorkEventArgs args )
		{
		    string method = "SharePointWSFolder.GetChildItemsCount";
			Logger.MethodStart(method, new Object[] {args });

			try
			{
				int count = 0;

                XmlNode list = this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString());

                // The leading slash is dropped so the query value carries none: '/Lists/Tasks/Sub'
                // is sent as 'Lists/Tasks/Sub'. Because folderUrl is never empty, Substring(0, 1)
                // always has a character to read.
                string encodedFolderUrl =
                    System.Web.HttpUtility.HtmlEncode(
                    folderUrl.Substring(0, 1) == "/" ? folderUrl.Substring(1, folderUrl.Length - 1) : folderUrl);

                XmlDocument xmlDoc      = new XmlDocument();
                XmlNode     query		= xmlDoc.CreateNode(XmlNodeType.Element, "Query", string.Empty);
                XmlNode     viewFields  = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", string.Empty);
                XmlNode     queryOptions= xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", string.Empty);

                string rootFolderPath = this.rootFolderUrl;

                // Convert.ToInt32 throws if serverTemplate is not a number. Discussion boards get
                // a path-based filter instead of the item filter used for every other template.
                if (Convert.ToInt32(this.serverTemplate) == Convert.ToInt32(Enumerations.SharePointListServerTemplate.DiscussionBoard))
                {
                    // Below the root, the filter matches entries directly inside this folder or
                    // the folder itself; at the root, it matches only the entry whose FileRef
                    // equals the path. The test is an exact, case-sensitive string comparison
                    // between folderUrl, which always starts with a slash, and rootFolderUrl as it
                    // was passed to the constructor.
                    if (this.folderUrl != rootFolderPath)
                    {
                        query.InnerXml = @"<Where><Or><Eq><FieldRef Name='FileDirRef' /><Value Type='Lookup'>"
                                + encodedFolderUrl + "</Value></Eq><Eq><FieldRef Name='FileRef' /><Value Type='Lookup'>"
                                + encodedFolderUrl + "</Value></Eq></Or></Where>";
                    }
                    else
                    {
                        query.InnerXml = @"<Where><Eq><FieldRef Name='FileRef' /><Value Type='Lookup'>"
                                + encodedFolderUrl + "</Value></Eq></Where>";
                    }
                }
                else
                {
                    // FSObjType 0 limits the match to non-folder entries, and the FileDirRef
                    // condition limits it to entries sitting directly in this folder.
                    query.InnerXml = @"<Where><And><Eq><FieldRef Name='FSObjType' /><Value Type='Lookup'>0</Value></Eq><Eq><FieldRef Name='FileDirRef' /><Value Type='Lookup'>"
                                + encodedFolderUrl + "</Value></Eq></And></Where>";
                }

                queryOptions.InnerXml = @"<IncludeMandatoryColumns>True</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />";

                if (Enumerations.ListFlags.NonSeriesList(this.parentList.Flags))
                {
                    queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                }

                viewFields.InnerXml += @"<FieldRef Name='ContentType' />";

                // No row limit or paging position is given, so the count covers whatever this
                // single response returns.
                XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
                (
                    this.listId.ToString(),
                    string.Empty,
                    query,
                    viewFields,
                    string.Empty,
                    queryOptions,
                    this.webId.ToString()
                );


                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(folders.InnerXml);
                foreach (XmlNode xRowItem in xDoc.GetElementsByTagName("z:row"))
                {
                    count++;
                }

                return count;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Lists subfolders page by page, and each row becomes a new SharePointWSFolder. Each new
        /// folder is never the root and shares this instance's parent list, provider, key,
        /// template, root folder path and threshold.
        /// </summary>
        private ReadOnlyCollection<IPowerControlsObject> GetChildFolders(DoWorkEventArgs args, PowerControlsObjectTypes types, bool recursiveAll , bool isList)
		{
		    string method = "SharePointWSFolder.GetChildFolders";
            Logger.MethodStart(method, new Object[] { args, types, isList });

			try
			{
				List<IPowerControlsObject> childFolders = new List<IPowerControlsObject>();               

                // A null position requests the first page; after that, the
                // ListItemCollectionPositionNext attribute of each response is passed back for the
                // next page, and the loop ends after the first response without that attribute.
                XmlNode positionNext = null;
                do
                {
                    XmlNode folders = GetFoldersAsXmlNode(recursiveAll, isList, positionNext, @"<FieldRef Name=""ServerUrl"" /><FieldRef Name=""FileLeafRef"" />");

                    //Get Positions based on Paging
                    positionNext = folders.SelectSingleNode("//@ListItemCollectionPositionNext");

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(folders.InnerXml);
                    foreach (XmlNode xRowItem in xDoc.GetElementsByTagName("z:row"))
                    {
                        string inityName = GetFolderDisplayName(xRowItem);
                        string dispPath = null;

                        // Children of the root folder take the root's display path unchanged, so
                        // the root's own name never appears in a path. Deeper folders append their
                        // parent's name with the platform separator: DisplayPath 'Site\Docs' with
                        // DisplayName 'A' gives 'Site\Docs\A'.
                        if (this.rootFolder)
                        {
                            dispPath = DisplayPath;
                        }
                        else
                        {
                            dispPath = DisplayPath + Path.DirectorySeparatorChar + DisplayName;
                        }
                        // The ServerUrl view field is requested for this value, and a row without
                        // ows_ServerUrl throws; the constructor adds a leading slash when the
                        // value lacks one.
                        SharePointWSFolder folder = new SharePointWSFolder(parentList,
                            xRowItem.Attributes["ows_ServerUrl"].Value, inityName,
                            dispPath, this.sharePointWSDataStoreDataProvider, key, serverTemplate, false
                            ,rootFolderUrl, this.lookupFieldThreshold);

                        childFolders.Add(folder);
                    }
                }
                while (positionNext != null);
              

				return childFolders.AsReadOnly();
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Builds and sends the folder query used for child counts and listings. With isList set,
        /// it matches folders anywhere in the list (FSObjType 1), recursively only if recursiveAll
        /// is also set. Otherwise it matches folders directly inside this folder and applies the
        /// NonSeriesList option. Both apply paging when a position is given. Each request is
        /// limited to 100 rows.
        /// </summary>
        private XmlNode GetFoldersAsXmlNode(bool recursiveAll, bool isList, XmlNode positionNext, string viewFields)
        {
            string method = "SharePointWSFolder.GetFoldersAsXmlNode";
            Logger.MethodStart(method, new Object[] { recursiveAll , isList});

            try
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlNode query = xmlDoc.CreateNode(XmlNodeType.Element, "Query", string.Empty);
                XmlNode viewFieldsNode = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", string.Empty);
                XmlNode queryOptions = xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", string.Empty);

                string encodedFolderUrl =
                    System.Web.HttpUtility.HtmlEncode(
                    folderUrl.Substring(0, 1) == "/" ? folderUrl.Substring(1, folderUrl.Length - 1) : folderUrl);

                // The caller's viewFields markup replaces the node's content as raw XML, so a
                // malformed string throws XmlException here.
                viewFieldsNode.InnerXml = viewFields; 
                if (isList)
                {
                    query.InnerXml = "<Where><Eq><FieldRef Name='FSObjType' /><Value Type='Lookup'>1</Value></Eq></Where>";
                    if (recursiveAll)
                        queryOptions.InnerXml = "<ViewAttributes Scope=\"RecursiveAll\" />";
                    if (positionNext != null)
                        queryOptions.InnerXml += @"<Paging ListItemCollectionPositionNext='" + positionNext.InnerXml + "' />";
                }
                else
                {
                    query.InnerXml = @"<Where><And><Eq><FieldRef Name='FSObjType' /><Value Type='Lookup'>1</Value></Eq><Eq><FieldRef Name='FileDirRef' /><Value Type='Lookup'>"
                                + encodedFolderUrl + "</Value></Eq></And></Where>";
                    if (positionNext != null)
                    {
                        // positionNext is the attribute node returned with the previous page, and
                        // its InnerXml carries the attribute's value into the Paging element.
                        queryOptions.InnerXml = @"<Paging ListItemCollectionPositionNext='" + positionNext.InnerXml +
                                               "' /><IncludeMandatoryColumns>TRUE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />";
                    }
                    else
                    {
                        queryOptions.InnerXml = @"<IncludeMandatoryColumns>TRUE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />";
                    }

                    if (Enumerations.ListFlags.NonSeriesList(this.parentList.Flags))
                    {
                        queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                    }
                }
				XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
				(
					this.listId.ToString(),
					string.Empty ,
                    query,
                    viewFieldsNode,
					"100" ,
					queryOptions,
					this.webId.ToString()
				);
                return folders;

            }
            finally
            {
                Logger.MethodEnd(method);
            }
            
        }

		#region IPowerControlsObject Members

		/// <summary>
		/// Gets the parent list
		/// </summary>
		public SharePointWSList ParentList
		{
			get
			{
				// Every public getter from here on repeats this check and throws
				// ObjectDisposedException once Dispose has run.
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.parentList;
			}
		}

        /// <summary>
        /// Gets PowerControlsMetadataObjects properties url
        /// </summary>
        public Uri Url
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                return this.url;
            }
        }

        public string SiteCollectionUrl
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                return this.siteCollectionUrl;
            }
        }

        public Guid SiteCollectionId
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                return this.siteCollectionId;
            }
        }

        public string WebFullUrl
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                return this.webFullUrl;
            }
        }

        public string AbsolutePath
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                // Returns the path of Url with percent escapes decoded, so '%20' becomes a space
                // again.
                return System.Web.HttpUtility.UrlDecode(this.Url.AbsolutePath);
            }
        }

        public string RelativeFolderPath
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                // Both addresses are lower-cased before comparing, so differences in letter case
                // do not stop a relative path from being found, and the result is always
                // lower-case.
                string source = this.siteUrl.ToString().ToLower();
                string target = this.Url.ToString().ToLower();

                // The trailing slash makes MakeRelativeUri treat the site as a directory. For a
                // site ending in /sites/a and a folder at /sites/a/Docs/Sub, the result is
                // docs/sub; without the slash the segment a would be kept and the result would be
                // a/docs/sub.
                if (!source.EndsWith("/"))
                {
                    source += "/";
                }

                Uri s = new Uri(source);
                Uri t = new Uri(target);

                return System.Web.HttpUtility.UrlDecode(s.MakeRelativeUri(t).ToString());
            }
        }
		/// <summary>
		/// Gets PowerControlsMetadataObjects properties webId
		/// </summary>
		public Guid WebId
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.webId;
			}
		}

		/// <summary>
		/// Gets ISharePointWSDataProvider object that the current SharePointWSFolder instance
		/// is associated with.
		/// </summary>
		public ISharePointWSDataProvider TargetDataProvider
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.sharePointWSDataStoreDataProvider;
			}
		}

		/// <summary>
		/// Gets all the children of the current SharePointWSFolder instance.
		/// </summary>
		/// <param name="types"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			string method = "SharePointWSFolder.GetChildren";
			Logger.MethodStart(method, new Object[] {types, args});
			try
			{
				List<IPowerControlsObject> children = new List<IPowerControlsObject>();

                // Only subfolders are returned, never items. The TypeChildTaskList flag switches
                // to all folders of the list, and any other flag combination lists the folders
                // directly inside this one; recursiveAll is false, so the list-wide query uses the
                // default scope.
                if ((types & PowerControlsObjectTypes.TypeChildTaskList) == PowerControlsObjectTypes.TypeChildTaskList)
                {
                    children.AddRange(this.GetChildFolders(args, types, false, true));
                }
                else
                {
                    children.AddRange(this.GetChildFolders(args, types, false, false));
                }

				return children.AsReadOnly();
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Gets all the children of the current SharePointWSFolder instance.
        /// </summary>
        /// <param name="types"></param>
        /// <returns>A collection of children.</returns>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren( PowerControlsObjectTypes types )
        {
            // args is null on this path; GetChildFolders only logs it.
            return this.GetChildren( types , null );
        }

		/// <summary>
		/// Gets the count of the all children of the current SharePointWSFolder instance.
		/// </summary>
		/// <param name="types"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public int GetChildCount(PowerControlsObjectTypes types, DoWorkEventArgs args)
		{
			string method = "SharePointWSFolder.GetChildCount";
			Logger.MethodStart(method, new Object[] {types, args});

			try
			{
				int count = 0;

                // The flags are tested in this order, so a value carrying both TypeChildTaskList
                // and TypeFile counts folders across the list rather than items.
                if ((types & PowerControlsObjectTypes.TypeChildTaskList) == PowerControlsObjectTypes.TypeChildTaskList)
                {
                    count += this.GetChildFolderCount(args, false , true );
                }
                else if ((types & PowerControlsObjectTypes.TypeFile) == PowerControlsObjectTypes.TypeFile)
                {
                    count += this.GetChildItemsCount(args);//Because e-mails and Survey and other lists  contain child files not child folders
                }
                else
                {
                    count += this.GetChildFolderCount(args, false, false);//Manually count the number of folders that we count in the current directory.

                }


				return count;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

        /// <summary>
        /// Gets the count of the all children of the current SharePointWSFolder instance.
        /// </summary>
        /// <param name="types"></param>
        /// <returns>The count.</returns>
        public virtual int GetChildCount( PowerControlsObjectTypes types )
		{
			return this.GetChildCount( types , null );
		}

        /// <summary>
        /// Read and Properties are granted whenever they are requested. Delete is granted for a
        /// single object of type TypeChildTaskList or TypeChildTaskFile, or for several objects
        /// only when every one of them is TypeChildTaskFile: two files pass, but a file together
        /// with a folder does not. An empty list never grants Delete.
        /// </summary>
        public Operations GetOperationsAllowed( Operations operations , IList<IPowerControlsObject> pcObjects )
        {
		    string method = "SharePointWSFolder.GetOperationsAllowed";
		    Logger.MethodStart( method, new Object[] { operations , pcObjects } );

		    try
		    {
				if ( disposed )
				{
					Logger.Write( "this.disposed", TraceLevel.Error );
					throw new ObjectDisposedException( "SharePointWSFolder" );
				}

                if (pcObjects == null)
				{
					Logger.Write( "pcObjects == null", TraceLevel.Error );
					throw new ArgumentNullException( "pcObjects" ) ;
				}
                
				Operations rops = (Operations) 0;

				// Each operation is tested with a bitwise AND, so any combination of requested
				// flags is handled in one call, and flags not listed here are never returned.
				if ( ( operations & Operations.OperationRead ) > 0 )
				{
                    rops |= Operations.OperationRead;
				}

				if ( ( operations & Operations.OperationDelete ) > 0 )
				{
                    if (pcObjects.Count == 1)
                    {
                        if (pcObjects[0].ObjectType == PowerControlsObjectType.TypeChildTaskList ||
                            pcObjects[0].ObjectType == PowerControlsObjectType.TypeChildTaskFile)
                        {
                            rops |= Operations.OperationDelete;
                        }
                    }
                    else if ( pcObjects.Count > 1 )
                    {
                        bool canDelete = true ;
                        foreach ( IPowerControlsObject pcObject in pcObjects )
                        {
                            if (pcObject.ObjectType != PowerControlsObjectType.TypeChildTaskFile)
                            {
                                canDelete = false;
                                break;
                            }
                        }

                        if (canDelete)
                        {
                            rops |= Operations.OperationDelete;
                        }
                    }

				}

				if ( ( operations & Operations.OperationProperties ) > 0 )
				{
                    rops |= Operations.OperationProperties;
				}

				Logger.MethodEnd( method , rops );

			    return rops;
		    }
		    finally
		    {
			    Logger.MethodEnd( method );
		    }
        }

		/// <summary>
		/// Wraps the single object in a one-element list, so the single-object Delete rule applies;
		/// when Delete is requested, a null object throws during the type check.
		/// </summary>
		public Operations GetOperationsAllowed(Operations operations, IPowerControlsObject pcObject)
		{
			return GetOperationsAllowed(operations, new List<IPowerControlsObject>(
				new IPowerControlsObject[] {pcObject}));
		}

		/// <summary>
		/// An empty list passes the null check but never grants Delete.
		/// </summary>
		public Operations GetOperationsAllowed( Operations operations )
		{
			return GetOperationsAllowed( operations , new List<IPowerControlsObject>() ) ;
		}

        /// <summary>
        /// Gets the PowerControlsObject target name
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                return this.displayName;
            }
        }

        public PowerControlsObjectType ObjectType
        {
            get
            {
                if (this.disposed)
                {
                    Logger.Write("this.disposed", TraceLevel.Error);
                    throw new ObjectDisposedException("SharePointWSFolder");
                }

                // Every folder reports this same type, which is one of the two types
                // GetOperationsAllowed accepts for deleting a single object.
                return PowerControlsObjectType.TypeChildTaskList;
            }
        }

        public IPowerControlsList List
        {
            get
            {
                // The folder acts as its own list, so callers reach Load, GetValue and the other
                // list members through the same instance; unlike most members, this getter has no
                // disposal check.
                return this;
            }
        }
        #endregion

		#region IPowerControlsMetadataObjectVersion
		/// <summary>
		/// PowerControlsMetadataObject properties display path
		/// </summary>
		public string DisplayPath
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.displayPath;
			}
		}

		/// <summary>
		/// Current index of the object
		/// </summary>
		public string Key
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.key;
			}
		}
		#endregion

        #region IPowerControlsList Members
        /// <summary>
        /// Builds the folder's item table once and caches it in listData; while listData is set,
        /// later calls return at once, so Clear must run before the data can be reloaded. The steps
        /// are: fetch the list schema and field mappings, build the query, page through all items,
        /// then rename, retype and clean the columns.
        /// </summary>
        public void Load()
        {
            string method = "SharePointWSFolder.Load";
            Logger.MethodStart(method);

            try
            {
                DataSet allData = null;
                string encodedFolderUrl =
                    System.Web.HttpUtility.HtmlEncode(
                    folderUrl.Substring(0, 1) == "/" ? folderUrl.Substring(1, folderUrl.Length - 1) : folderUrl);

                if (this.listData == null)
                {
                    XmlNode list = this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString());
                    // The resulting field mappings drive both the view fields requested below and
                    // the later renaming and retyping of columns.
                    List<WSFieldColumn> wsFields = SharePointStaticFunctions.removeDuplicates(SharePointStaticFunctions.GetFieldsColumnMappings(list, this.lookupFieldThreshold - 1));

                    XmlDocument xmlDoc      = new XmlDocument();
                    XmlNode     query		= xmlDoc.CreateNode(XmlNodeType.Element, "Query", string.Empty);
                    XmlNode     viewFields  = xmlDoc.CreateNode(XmlNodeType.Element, "ViewFields", string.Empty);
                    XmlNode     queryOptions= xmlDoc.CreateNode(XmlNodeType.Element, "QueryOptions", string.Empty);

                    // The root test here compares folderUrl with the RootFolder attribute of the
                    // freshly fetched schema, not with rootFolderUrl; a schema without that
                    // attribute throws.
                    string rootFolderPath = list.Attributes["RootFolder"].Value;

                    // The filters are the same as in GetChildItemsCount: discussion boards match
                    // by path, and other lists match non-folder entries directly in this folder.
                    if (Convert.ToInt32(this.serverTemplate) == Convert.ToInt32(Enumerations.SharePointListServerTemplate.DiscussionBoard))
                    {
                        if (this.folderUrl != rootFolderPath)
                        {
                            query.InnerXml = @"<Where><Or><Eq><FieldRef Name='FileDirRef' /><Value Type='Lookup'>"
                                    + encodedFolderUrl + "</Value></Eq><Eq><FieldRef Name='FileRef' /><Value Type='Lookup'>"
                                    + encodedFolderUrl + "</Value></Eq></Or></Where>";
                        }
                        else
                        {
                            query.InnerXml = @"<Where><Eq><FieldRef Name='FileRef' /><Value Type='Lookup'>"
                                    + encodedFolderUrl + "</Value></Eq></Where>";
                        }
                    }
                    else
                    {
                        query.InnerXml = @"<Where><And><Eq><FieldRef Name='FSObjType' /><Value Type='Lookup'>0</Value></Eq><Eq><FieldRef Name='FileDirRef' /><Value Type='Lookup'>"
                                    + encodedFolderUrl + "</Value></Eq></And></Where>";
                    }


                    queryOptions.InnerXml = @"<IncludeMandatoryColumns>True</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />";

                    if (Enumerations.ListFlags.NonSeriesList(this.parentList.Flags))
                    {
                        queryOptions.InnerXml += @"<MeetingInstanceID>-2</MeetingInstanceID>";
                    }

                    // These fixed fields supply the columns that are renamed to tp_DirName,
                    // tp_ContentType and tp_LeafName below; after them, each mapped field is
                    // requested by its internal name.
                    viewFields.InnerXml += @"<FieldRef Name='FileDirRef' />";
                    viewFields.InnerXml += @"<FieldRef Name='ContentType' />";
                    viewFields.InnerXml += @"<FieldRef Name='EncodedAbsUrl' />";
                    viewFields.InnerXml += @"<FieldRef Name='FileLeafRef' />";
                    viewFields.InnerXml += @"<FieldRef Name='Created_x0020_Date' />";



                    foreach (WSFieldColumn field in wsFields)
                    {

                        // field.Name is inserted into the markup exactly as it is, so it must
                        // already be an XML-encoded name such as File_x0020_Type.
                        viewFields.InnerXml += @"<FieldRef Name='" + field.Name + "' />";
                    }


                    XmlNode positionNext = null;
                    // allData holds exactly one table, which gathers the rows of every page
                    // through Merge; the first Merge also brings in the columns of the first page.
                    allData = new DataSet(); allData.Tables.Add();
                    
                    //loop would only occur when there are more than 2000 records and limit was set at 2000
                    while (true)
                    {
                        // Cancellation is checked before every request. On cancel the method
                        // returns without touching listData, which stays null, so GetRowCount
                        // reports 0 and a later Load starts over.
                        if (this.sharePointWSDataStoreDataProvider.AsyncOperationInfo != null)
                        {
                            if (this.sharePointWSDataStoreDataProvider.AsyncOperationInfo.Canceled)
                            {
                                Logger.Write(method + " - User cancelled.");
                                Logger.MethodEnd(method);
                                allData = null;
                                return;
                            }
                        }
                        // Each request asks for at most 2000 rows; when the response carries a
                        // ListItemCollectionPositionNext attribute, more pages remain.
                        XmlNode folders = this.sharePointWSDataStoreDataProvider.GetFolderCount
                        (
                            this.listId.ToString(),
                            string.Empty,
                            query,
                            viewFields,
                            "2000",
                            queryOptions,
                            this.webId.ToString()
                        );

                        //Get Positions based on Paging
                        positionNext = folders.SelectSingleNode("//@ListItemCollectionPositionNext");

                        //Only on the last item.
                        if (positionNext == null)
                        {
                            // Merge copies the rows into allData, so the page's own table can be
                            // disposed at the end of the using block.
                            using (DataTable loadedData = GetXmlNodeAsDataTable(folders))
                            {
                                if(loadedData != null)
                                    allData.Tables[0].Merge(loadedData);//this would load all records into memory
                                break;
                            }
                        }
                        else
                        {
                            // From the second request on, the query options are replaced entirely
                            // by a Paging element that carries the returned position plus the
                            // scope options, so only this string applies to later pages.
                            queryOptions.InnerXml = @"<Paging ListItemCollectionPositionNext='" + positionNext.InnerXml +
                                                  "' /><IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><ViewAttributes Scope='RecursiveAll' IncludeRootFolder='True' />";
                            using (DataTable loadedData = GetXmlNodeAsDataTable(folders))
                            {
                                if (loadedData != null)
                                    allData.Tables[0].Merge(loadedData);
                            }
                        }


                    }

                    if (allData.Tables.Count > 0)
                    {
                        DataTable loadedData = allData.Tables[0];

                        // With no rows, the parsed table has no item columns, so one string column
                        // per mapped field is added under its display name. With rows, the fixed
                        // fields are renamed to the tp_ names and ows_ID to ID.
                        if (loadedData.Rows.Count == 0)
                        {
                            foreach (WSFieldColumn field in wsFields)
                            {
                                if (!(loadedData.Columns.Contains(field.DisplayName)))
                                {
                                    loadedData.Columns.Add(field.DisplayName, typeof(System.String));
                                }
                            }
                        }
                        else
                        {
                            //Rename Column Name
                            RenameDataColumn(loadedData, "ows_FileLeafRef", "tp_LeafName");
                            RenameDataColumn(loadedData, "ows_FileDirRef", "tp_DirName");
                            RenameDataColumn(loadedData, "ows_ContentType", "tp_ContentType");
                            RenameDataColumn(loadedData, "ows_ID", "ID");
                        }

                        //Add New Column
                        AddDataColumn(loadedData, "tp_HasAttachment", 
                            (Object)Convert.ToBoolean(false));

                        // The tp_HasAttachment column added just above is a Boolean that defaults
                        // to false. It is set to true for rows whose ows_Attachments value is
                        // exactly '1', and then the source column is dropped, so only
                        // tp_HasAttachment remains.
                        if (loadedData.Columns.Contains("ows_Attachments"))
                        {
                            foreach (DataRow dtRow in loadedData.Rows)
                            {
                                if (dtRow["ows_Attachments"].ToString() == "1") dtRow["tp_HasAttachment"] = true;

                            }
                            loadedData.Columns.Remove("ows_Attachments");
                        }


                        //Process and Fixup Dynamic Columns
                        foreach (WSFieldColumn field in wsFields)
                        {
                           
                            // Each mapped field is looked up as 'ows_' plus its decoded name, so
                            // File_x0020_Type is found as 'ows_File Type' and then renamed to
                            // field.ColName.
                            string colName = "ows_" + XmlConvert.DecodeName(field.Name);//This is assuming that all dynamic are of the type ows_columnname

                            if (loadedData.Columns.Contains(colName) == true)
                            {
                                if (!loadedData.Columns[colName].ColumnName.StartsWith("tp_"))
                                {
                                    loadedData.Columns[colName].ColumnName = field.ColName;
                                }
                            }

                            // Records the column that holds the file type so GetItem can pass it
                            // to each item; the name is recorded even when the response had no
                            // such column.
                            if (field.Name.Equals("File_x0020_Type"))
                            {
                                fileTypeColName = field.ColName;
                            }
                        }

                        // Retyping runs after all the renames, because FixupDataValues finds
                        // columns by field.ColName.
                        foreach (WSFieldColumn field in wsFields)
                        {
                            if (loadedData.Columns.Contains(field.ColName))
                                FixupDataValues(field, loadedData);
                        }


                        //Trim values in DataTable


                        foreach (WSFieldColumn field in wsFields)
                        {
                            // allData.Tables[0] is the same table as loadedData; every mapped
                            // field ends up with a column, as an empty string column when the
                            // server returned none.
                            if (!(loadedData.Columns.Contains(field.ColName)))
                            {
                                allData.Tables[0].Columns.Add(field.ColName, typeof(System.String));
                            }
                        }





                        // Strips everything up to and including the first ';#' from every value:
                        // '3;#Smith' becomes 'Smith', and 'a;#b;#c' becomes 'b;#c'. Values that
                        // are empty or contain no marker are left as they are.
                        foreach (DataRow row in loadedData.Rows)
                        {
                            foreach (DataColumn column in loadedData.Columns)
                            {
                                string value = row[column.ColumnName].ToString();

                                if (!string.IsNullOrEmpty(value))
                                {
                                    int position = value.IndexOf(";#");
                                    if (position >= 0)
                                    {
                                        row[column.ColumnName] = value.Substring(position + 2);
                                    }
                                }
                            }
                        }


                        // AcceptChanges marks every row as unchanged, so the cached table starts
                        // with no pending edits.
                        loadedData.AcceptChanges();



                        // This is the only place listData is set, and it is reached only when
                        // every page has been read.
                        this.listData = loadedData;
                    }
                }
            }

            finally
            {
                Logger.MethodEnd(method);
            }

        }

        /// <summary>
        /// Converts a mapped field's column in place. DateTime fields have their non-empty values
        /// parsed with Convert.ToDateTime under the current culture, and fields whose ColName
        /// starts with 'bit' are replaced by a Boolean column. All other fields keep their string
        /// values.
        /// </summary>
        private void FixupDataValues(WSFieldColumn fieldColumn, DataTable loadedData)
        {
            if (fieldColumn.Type == "DateTime")
            {
                foreach (DataRow row in loadedData.Rows)
                {
                    if (!string.IsNullOrEmpty(row[fieldColumn.ColName].ToString()))//Dont convert empty strings becuase they will become 01/01/0001 00:00:00
                    {
                       
                        row[fieldColumn.ColName] = Convert.ToDateTime(row[fieldColumn.ColName]);
                    }
                }

                return;
            }

            if (fieldColumn.ColName.StartsWith("bit"))
            {

                // A column's data type cannot be changed once the table holds rows. So a new
                // Boolean column is added under a unique temporary name, filled, and then given
                // the original name, which moves the column to the end of the column order.
                string newColumn = string.Format("pcspbit_{0}_{1}", fieldColumn.ColName, Guid.NewGuid().ToString());

                DataColumn col = new DataColumn(newColumn, typeof(System.Boolean));
                col.DefaultValue = false;
                loadedData.Columns.Add(col);

                foreach (DataRow row in loadedData.Rows)
                {
                    // Only the exact string '1' becomes true; '0', an empty value and any other
                    // text become false.
                    if (row[fieldColumn.ColName].ToString() == "1")
                    {
                        row[newColumn] = true;
                    }
                    else
                    {
                        row[newColumn] = false;
                    }


                }

                loadedData.Columns.Remove(fieldColumn.ColName);
                loadedData.Columns[newColumn].ColumnName = fieldColumn.ColName;
                return;

            }
        }


        /// <summary>
        /// Rename DataColumn Name for given DataTable
        /// </summary>
        /// <param name="loadedData">DataTable</param>
        /// <param name="orgColumnName">Old Name</param>
        /// <param name="newColumnName">New Name</param>
        private void RenameDataColumn(DataTable loadedData, string orgColumnName, string newColumnName)
        {
            // A missing column is ignored rather than raising an error, so callers need not check
            // which fields the response carried.
            if (loadedData.Columns.Contains(orgColumnName) == true)
            {
                loadedData.Columns[orgColumnName].ColumnName = newColumnName;
            }
        }

        /// <summary>
        /// Add New Column in to Datatable
        /// </summary>
        /// <param name="loadedData">DataTable</param>
        /// <param name="columnName">Column Name</param>
        /// <param name="defaultValue">Default Value</param>
        private void AddDataColumn(DataTable loadedData, string columnName, Object defaultValue)
        {
            // The column's type is taken from the default value, so a boxed false creates a
            // Boolean column; an existing column with that name is left as it is.
            if (loadedData.Columns.Contains(columnName) == false)
            {
                DataColumn dtColumn = new DataColumn(columnName, defaultValue.GetType());
                dtColumn.DefaultValue = defaultValue;
                loadedData.Columns.Add(dtColumn);
            }
        }
		/// <summary>
		/// Clears the contents of the folder.
		/// </summary>
		public void Clear()
		{
			// Drops the cached table and the sort so the next Load fetches fresh data. The column
			// definitions cached by GetColumnDefinitions are kept; ClearColumns resets those.
			string method = "SharePointWSFolder.Clear";
			Logger.MethodStart( method );
        
			if ( this.disposed )
			{
				Logger.Write( "this.disposed" , TraceLevel.Error ) ;
				throw new ObjectDisposedException( "SharePointWSFolder" ) ;
			}


			try
			{
				if ( listData != null )
				{
					this.listData.Clear() ;
					this.listData.Dispose() ;
					this.listData = null ;
				}

				sortColumn = string.Empty ;
				sortDir    = SortDirection.Ascending ;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

		/// <summary>
		/// Gets the column definitions for the current SharePointWSFolder instance.
		/// </summary>
		public ReadOnlyCollection<ColumnInfo> GetColumnDefinitions()
		{
			// Computed once and then cached. If listData is null at the first call, an empty list
			// is cached and returned until ClearColumns runs, even after a later Load. Otherwise
			// the list schema is fetched again, and its field mappings are combined with the
			// loaded table by GetWSColumnDefinitions.
			string method = "SharePointWSFolder.GetColumnDefinitions";
			Logger.MethodStart(method);
			try
			{
				
                if (this.columnDefs == null)
				{
					if (listData != null)
					{
                        XmlNode list = this.sharePointWSDataStoreDataProvider.GetList(this.listId.ToString());
						this.columnDefs = SharePointStaticFunctions.GetWSColumnDefinitions(this.listData, 
							SharePointStaticFunctions.removeDuplicates( SharePointStaticFunctions.GetFieldsColumnMappings(list, this.lookupFieldThreshold)));
					}
					else
					{
                        this.columnDefs = new List<ColumnInfo>(0) ;
					}
                    
				}

                return columnDefs.AsReadOnly();
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}


		/// <summary>
		/// Clears the column definitions of the folder.
		/// </summary>
		public void ClearColumns()
		{
			// Resets the cached column definitions, the field columns and the sort so the next
			// GetColumnDefinitions call rebuilds them; the loaded table itself is kept.
			string method = "SharePointWSFolder.ClearColumns";
			Logger.MethodStart(method);

			if (disposed)
			{
				Logger.Write( "this.disposed" , TraceLevel.Error ) ;
				throw new ObjectDisposedException( "SharePointWSFolder" ) ;
			}

			try
			{
				// Clean the fields.
				if (fieldsColumns != null)
				{
					fieldsColumns = null;
				}

				// Clean the columns.
				if (columnDefs != null)
				{
					columnDefs = null;
				}

				// Set the sort to default values
				sortColumn = string.Empty;
				sortDir = SortDirection.Ascending;
			}
			finally
			{
				Logger.MethodEnd(method);
			}
		}

		/// <summary>
		/// Gets Number of Rows.
		/// </summary>
		/// <returns></returns>
		public int GetRowCount()
		{
		    // Counts the rows of the DefaultView rather than the table, so the result matches the
		    // indexes that GetValue and GetItem accept; before Load, or after Clear, it is 0.
		    string method = "SharePointWSFolder.GetRowCount";
			Logger.MethodStart( method );

			if ( this.disposed )
			{
				Logger.Write( "this.disposed" , TraceLevel.Error ) ;
				throw new ObjectDisposedException( "SharePointWSFolder" ) ;
			}

			try
			{
				int count = 0 ;
				if ( this.listData != null )
				{
					count = this.listData.DefaultView.Count ;
				}

				return count ;
			}
			finally
			{
				Logger.MethodEnd( method );
			}
		}

		/// <summary>
		/// rowIndex addresses the sorted view, so after Sort the same index can return a different
		/// row; a table that is not loaded is reported as an index out of range.
		/// </summary>
		public object GetValue( int rowIndex , string columnName )
		{
			if ( this.disposed )
			{
				Logger.Write( "this.disposed" , TraceLevel.Error ) ;
				throw new ObjectDisposedException( "SharePointWSFolder" ) ;
			}

			if ( this.listData == null )
			{
				Logger.Write( "this.listData == null" , TraceLevel.Error ) ;
				string message = string.Format( "Index {0} is either negative or above rows count." , rowIndex.ToString() );
				throw new ArgumentOutOfRangeException( "rowIndex" , message ) ;
			}

			if ( rowIndex < 0 || rowIndex >= this.listData.DefaultView.Count )
			{
				Logger.Write( "rowIndex < 0 || rowIndex >= this.listData.DefaultView.Count" , TraceLevel.Error ) ;
				string message = string.Format( "Index {0} is either negative or above rows count." , rowIndex.ToString() );
				throw new ArgumentOutOfRangeException( "rowIndex" , message ) ;
			}

			if ( ! this.listData.Columns.Contains( columnName ) )
			{
				Logger.Write( "this.listData.Columns.Contains(columnName) == false" , TraceLevel.Error ) ;
				throw new ArgumentException( string.Format( "Column '{0}' does not exist." , columnName ) , "columnName" ) ;
			}

            return this.listData.DefaultView[rowIndex][columnName];
		}

        /// <summary>
        /// Copies every column of the view row at rowIndex into a dictionary keyed by column name.
        /// It builds a SharePointWSItem from that dictionary together with this folder's identity,
        /// the file type column name and the column definitions. An invalid index is reported by
        /// the DataView indexer itself.
        /// </summary>
        public IPowerControlsObject GetItem(int rowIndex)
        {
            string method = "SharePointWSFolder.GetItem";
            Logger.MethodStart(method, new object[] { rowIndex });

            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointWSFolder");
            }
            
            if (this.listData == null)
            {
                Logger.Write("this.listData == null", TraceLevel.Error);
                string message = string.Format("Index {0} is either negative or above rows count.", rowIndex.ToString());
                throw new ArgumentOutOfRangeException("rowIndex", message);
            }

            try
            {
                Dictionary<string, object> values = new Dictionary<string, object>();

                DataRowView dataRow = this.listData.DefaultView[rowIndex];
                foreach (DataColumn column in this.listData.Columns)
                {
                    values.Add(column.ColumnName, dataRow[column.ColumnName]);
                }

                // GetColumnDefinitions runs here, so if it has not been called before, this is
                // where the column definitions are first computed and cached.
                SharePointWSItem child = new SharePointWSItem(this.parentList,
                    this.listId, values, this.folderUrl, fileTypeColName,
                    this.sharePointWSDataStoreDataProvider,
                    this.key, this.siteCollectionUrl, this.siteCollectionId, this.webId,
                    this.GetColumnDefinitions(), this.lookupFieldThreshold);

                return child;
            }
            finally
            {
                Logger.MethodEnd(method);
            }
        }
        /// <summary>
        /// Returns the internal name of the first column definition whose display name matches
        /// exactly, or null when none matches. It reads columnDefs directly, so
        /// GetColumnDefinitions must have run first.
        /// </summary>
        protected string GetColumnNameByDisplayName( string displayName )
        {
            string columnName = null;
            
            foreach ( ColumnInfo colInfo in this.columnDefs )
            {
                if ( colInfo.displayName == displayName )
                {
                    columnName = colInfo.name;
                    break;
                }
            }

            return columnName;
        }

        /// <summary>
        /// Resolves the display name through the column definitions, then reads the view row like
        /// GetValue.
        /// </summary>
        public object GetValueByDisplayName(int rowIndex, string displayName)
        {
            string columnName;
            if (!TryGetColumnNameByDisplayName(displayName, out columnName))
            {
                Logger.Write("columnName == null", TraceLevel.Error);
                throw new ArgumentException(string.Format("Column '{0}' does not exist.", displayName), "displayName");
            }

            return GetValue(rowIndex, columnName);
        }

        public bool TryGetColumnNameByDisplayName(string displayName, out string columnName)
        {
            if (this.disposed)
            {
                Logger.Write("this.disposed", TraceLevel.Error);
                throw new ObjectDisposedException("SharePointWSFolder");
            }

            // GetColumnNameByDisplayName reads the cached definitions, so they are built first.
            GetColumnDefinitions();
            columnName = GetColumnNameByDisplayName(displayName);
            return columnName != null;
        }

        /// <summary>
        /// Keeps the order of rowIndexes; the first invalid index throws.
        /// </summary>
        public ReadOnlyCollection<IPowerControlsObject> GetItems(int[] rowIndexes)
        {
            List<IPowerControlsObject> items = new List<IPowerControlsObject>();
            foreach (int rowIndex in rowIndexes)
            {
                items.Add(GetItem(rowIndex));
            }

            return items.AsReadOnly();
        }

        /// <summary>
        /// Walks the rows that Load fetched, one item per row. Load already returns a discussion
        /// thread's own folder row, so includeDiscussionFolderAsItem changes nothing here.
        /// </summary>
        public bool GetFirstItem(out IPowerControlsObject childObject, bool includeDiscussionFolderAsItem)
        {
            this.itemIterator = 0;
            Load();
            return GetNextItem(out childObject);
        }

        public bool GetNextItem(out IPowerControlsObject childObject)
        {
            childObject = this.itemIterator < GetRowCount() ? GetItem(this.itemIterator++) : null;
            return childObject != null;
        }

        public void CloseItemGet()
        {
            this.itemIterator = 0;
        }

        /// <summary>
        /// Adds this folder's items, then its subfolders and what they hold, down to maxLevel (null:
        /// no limit), as the content-database folder does; in a hidden list they count as hidden.
        /// </summary>
        public void GetPowerControlsObjectCounts(int? maxLevel, int currentLevel, PowerControlsObjectTypes types, bool includeDiscussionFolderAsItem, ref PowerControlsObjectCounts counts)
        {
            bool hidden = this.parentList.Hidden;
            if (maxLevel != null && currentLevel >= maxLevel)
            {
                return;
            }

            if ((types & (hidden ? PowerControlsObjectTypes.ItemInHiddenList : PowerControlsObjectTypes.Item)) != 0)
            {
                Load();
                if (hidden) counts.NumberOfHiddenItems += GetRowCount(); else counts.NumberOfItems += GetRowCount();
            }

            currentLevel++;
            if ((maxLevel == null || currentLevel < maxLevel) &&
                (types & (hidden ? PowerControlsObjectTypes.FolderInHiddenList : PowerControlsObjectTypes.Folder)) != 0)
            {
                ReadOnlyCollection<IPowerControlsObject> children = GetChildren(PowerControlsObjectTypes.Folder);
                if (hidden) counts.NumberOfHiddenFolders += children.Count; else counts.NumberOfFolders += children.Count;
                foreach (IPowerControlsObject child in children)
                {
                    child.GetPowerControlsObjectCounts(maxLevel, currentLevel, types, includeDiscussionFolderAsItem, ref counts);
                }
            }
        }

        /// <summary>
        /// Opening the entry id builds the folder again on the same list and provider.
        /// </summary>
        public IEntryId<IPowerControlsObject> GetEntryId()
        {
            return new SharePointWSEntryId(() => new SharePointWSFolder(this.parentList, this.folderUrl, this.displayName, this.displayPath,
                this.sharePointWSDataStoreDataProvider, this.key, this.serverTemplate, this.rootFolder, this.rootFolderUrl, this.lookupFieldThreshold));
        }

		/// <summary>
		/// Applies an ASC or DESC sort expression to the DefaultView of the loaded table and
		/// records the column and direction. The table must be loaded and must contain the column;
		/// otherwise an ArgumentException is thrown.
		/// </summary>
		public void Sort(string columnName, SortDirection direction)
		{
		    string method = "SharePointWSFolder.Sort";
			Logger.MethodStart(method, new object[] {columnName, direction});

			if (this.disposed)
			{
				Logger.Write("this.disposed", TraceLevel.Error);
				throw new ObjectDisposedException("SharePointWSFolder");
			}

			if (this.listData == null)
			{
				Logger.Write("this.listData == null", TraceLevel.Error);
				throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
			}
			if (!this.listData.Columns.Contains(columnName))
			{
				Logger.Write("this.listData.Columns.Contains(columnName) == false", TraceLevel.Error);
				throw new ArgumentException(string.Format("Column '{0}' does not exist.", columnName), "columnName");
			}

            string tempColumnName = string.Empty;
            // Commas separate sort keys in a DataView sort expression. So a column name containing
            // one is renamed without commas while the expression is applied, for example 'Cost,
            // Total' becomes 'Cost Total', and then gets its original name back.
            if (columnName.Contains(","))
            {
                tempColumnName = columnName.Replace(",", string.Empty).Trim();
                this.listData.Columns[columnName].ColumnName = tempColumnName;
            }

            string lDirection = "ASC";
			if (direction == SortDirection.Descending)
			{
				lDirection = "DESC";
			}

            //Why InvariantCulture - because you can have different date and currency formats.
			string lSort = "";
            if (tempColumnName == string.Empty)
            {
                lSort = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", columnName, lDirection);
            }
            else
            {
                lSort = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", tempColumnName, lDirection);
            }

            this.listData.DefaultView.Sort = lSort;

            if (tempColumnName != string.Empty)
            {
                this.listData.Columns[tempColumnName].ColumnName = columnName;
            }

			// SortColumn keeps the original name, commas included.
			sortColumn = columnName;
			sortDir    = direction ;

			Logger.MethodEnd( method );
		}

		public string SortColumn
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return sortColumn;
			}
		}

		public SortDirection SortDirection
		{
			get
			{
				if (this.disposed)
				{
					Logger.Write("this.disposed", TraceLevel.Error);
					throw new ObjectDisposedException("SharePointWSFolder");
				}

				return this.sortDir;
			}
		}

		/// <summary>
		/// Load follows every page until the server returns no position, so the table holds all
		/// matching items and this is always false.
		/// </summary>
		public bool IsDataLimited
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The root folder counts as existing when the list schema can be fetched, and any other
		/// folder when an entry with its FileRef is found. Any exception is logged and reported as
		/// false, and unlike most members there is no disposal check.
		/// </summary>
		public virtual bool Exists
		{
            get
            {
                bool flag = false;

                try
                {
                    if (this.rootFolder == true)
                    {
                        // The returned schema is discarded; only whether the call completes
                        // without an exception matters.
                        this.TargetDataProvider.GetList(this.listId.ToString());
                        flag = true;
                    }
                    else
                    {
                        flag = ListItemExists(this.folderUrl);
                    }
                }
                catch (Exception ex)
                {

                    Logger.Write("SharePointWSFolder.Exists" + " - " + "Unable to get site: " + ex.Message, TraceLevel.Error);
                }

                return flag;
            }

		}
		#endregion

        #region ISupportAsyncOperationInfo Members
        /// <summary>
        /// The operation info lives on the provider, so a value set here is what Load's
        /// cancellation check reads, and all folders sharing that provider share it too.
        /// </summary>
        Valnenix.Controls.AsyncOperationInfo Valnenix.Controls.ISupportAsyncOperationInfo.AsyncOperationInfo
        {
            get
            {
                return this.sharePointWSDataStoreDataProvider.AsyncOperationInfo;
            }
            set
            {
                this.sharePointWSDataStoreDataProvider.AsyncOperationInfo = value;
            }
        }

        #endregion

        #region SharePoint
        /// <summary>
        /// Maps each content type id returned for the list to its parsed info, skipping repeated
        /// ids and the '0x' entry; GetContentTypeIdInfo still runs for the skipped entries.
        /// </summary>
        public Dictionary<string, CopyManager.ContentTypeIdInfo> GetContentTypes()
        {
            Dictionary<string, CopyManager.ContentTypeIdInfo> contentTypes =
                new Dictionary<string, CopyManager.ContentTypeIdInfo>();

            string[] ctypes = this.sharePointWSDataStoreDataProvider.GetContentTypes(this.listId.ToString());

            foreach (string ctype in ctypes)
            {
                CopyManager.ContentTypeIdInfo info = SharePointStaticFunctions.GetContentTypeIdInfo(ctype);

                if (!contentTypes.ContainsKey(ctype) && ctype != "0x")
                {
                    contentTypes.Add(ctype, info);
                }
            }

            return contentTypes;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize after disposing keeps the finalizer from running later, because
            // Dispose has already done the cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
