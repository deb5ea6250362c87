namespace Valnenix.PowerControls.Types.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Xml.Linq;
    using Valnenix.Diagnostics;
    using Valnenix.PowerControls.Types;
    using Valnenix.PowerControls.Types.Enumerations;
    using Valnenix.PowerControls.Types.SharePoint.Enumerations;
    using Valnenix.Data.SharePoint;
    using Valnenix.Data;

    /// <summary>
    /// MOSS implementation of <see cref="IPowerControlsObject"/> and <see cref="IPowerControlsSharePointPaste"/> representing a 
    /// SQL database of SharePoint content in a farm..
    /// </summary>
    public partial class SharePointContentDatabase : IPowerControlsObject,IPowerControlsSharePointPaste
    {
        #region Private data members

        private string displayName;
        private string displayPath;
        private string key;
        private ISharePointContentDatabaseDataProvider dataProvider;
        private Guid applicationId;
        private Guid databaseId;
        #endregion

        #region Construction and initialization

        /// <summary>
        /// Initializes a new instance of the SharePointContentDatabase class
        /// </summary>
        /// <param name="displayName">A <see cref="T:String"/> value that is the name of this instance of the Content Database.</param>
        /// <param name="displayPath">A <see cref="T:String"/> value that is the server\database used to display information about this database.</param>
        /// <param name="key">A <see cref="T:String"/> value that is the unique key returned by the Valnenix.8.Core.HierarchyBase.Key property.</param>
        /// <param name="applicationId">The ID of the web application.</param>
        /// <param name="databaseId">The ID of the database.</param>
        /// <param name="dataProvider">A object implementing ISharePointContentDatabaseDataProvider that can create ISharePointListDataProvider objects.</param>
        public SharePointContentDatabase(string displayName,string displayPath,string key,Guid applicationId,Guid databaseId,ISharePointContentDatabaseDataProvider dataProvider)
        {
            this.key = key;
            this.displayName = displayName;
            this.displayPath = displayPath;
            this.applicationId = applicationId;
            this.dataProvider = dataProvider;
            this.databaseId = databaseId;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Creates an instance of SharePointSite based on this content database.
        /// </summary>
        /// <param name="displayName">Title of the new site.</param>
        /// <param name="sitePath">The 8.3 site name path not including the server name.</param>
        /// <param name="siteId">The ID of the site.</param>
        /// <param name="webId">The ID of the web site.</param>
        /// <param name="webTemplate">The KB uniquely identifying the site definition of the site.</param>
        /// <param name="key">A unique key identifying this instance in the balance of the hierarchy.</param>
        /// <param name="parentWebId">The ID of the parent web.</param>
        /// <param name="languageId">The language ID if the site.</param>
        /// <param name="provisionConfig">The provision config field of the site.</param>
        public SharePointSite CreateSite(string displayName,string sitePath,Guid siteId,Guid webId,SharePointSiteWebTemplate webTemplate,string key,Guid? parentWebId,int languageId,int provisionConfig,int productVersion)
        {
            string typePath = sitePath;
            if (string.IsNullOrEmpty(typePath))
                typePath = displayName;
            return new SharePointSite2007(displayName,sitePath,typePath,webId,siteId,webTemplate,dataProvider.GetSharePointSiteDataProvider(),key,parentWebId,languageId,provisionConfig,productVersion);
        }
        #endregion

        #region IPowerControlsObject members

        /// <summary>
        /// Returns the name of this database as a string value.
        /// </summary>
        /// <returns>The name of this database.</returns>
        public override string ToString()
        {
            return displayName;
        }

        public int GetSitesRemaining()
        {
            string methodName = "SharePointContentDatabase::GetSitesRemaining";
            Logger.MethodStart(methodName);

            int maxSiteCount;
            int remaining=0;
            int siteCount;

            if (!int.TryParse(GetConfigurationValues(new string[] { "m_nMaximumSiteCount" })["m_nMaximumSiteCount"], out maxSiteCount))
                throw new InvalidOperationException(string.Format("{0}: could not convert max site count.", methodName));

            siteCount = dataProvider.GetSiteCount();
            remaining = maxSiteCount - siteCount;

            Logger.MethodEnd(methodName, remaining);

            return remaining;
        }

        public IDictionary<string,string> GetConfigurationValues(IEnumerable<string> propertyNames)
        {
            Dictionary<string, string> returnValue = null;
            string config = null;

            using (IDataReader reader = dataProvider.GetConfigurationValues(databaseId))
            {
                while (reader.Read())
                {
                    // config is chunked into varchar(MAX) which ADO maps to string
                    config = DbConvert.To<string>(reader[0]);
                }
            }

            XDocument document = XDocument.Parse(config);

            IEnumerable<XElement> elements;

            if (propertyNames == null)
            {
                elements = document.Elements("object").Elements("sFld");
            }
            else
            {
                elements = document.Elements("object").Elements("sFld").Where(e => propertyNames.Contains(e.Attribute("name").Value));
            }

            foreach (XElement element in elements)
            {
                if (returnValue == null)
                    returnValue = new Dictionary<string, string>();
                returnValue.Add(element.Attribute("name").Value, element.Value.ToString());
            }

            return returnValue;
        }

        public bool ContainsMatchingLoginDomainNames(SharePointSite sourceSite, StringCollection userInfoServerFilters)
        {
            string methodName = "SharePointContentDatabase.ContainsMatchingLoginDomainNames";
            Logger.MethodStart(methodName);

            bool isMatch = false;

            HashSet<string> domains = new HashSet<string>();

            using (IDataReader reader = dataProvider.GetAllUserInfo())
            {
                while (reader.Read())
                {
                    string tp_login = DbConvert.To<string>(reader["tp_login"]);
                    if (!string.IsNullOrEmpty(tp_login))
                    {
                        string[] parts = tp_login.Split(new char[] { '\\' });
                        if (parts != null && parts.Length == 2)
                        {
                            if (!string.IsNullOrEmpty(parts[0]) && !userInfoServerFilters.Contains(parts[0]) && !domains.Contains(parts[0]))
                                domains.Add(parts[0]);
                        }
                    }
                }
            }


            foreach (var entry in sourceSite.GetUserLoginDomainNames(userInfoServerFilters))
            {
                if (domains.Contains(entry))
                {
                    isMatch = true;
                    break;
                }
            }

            Logger.MethodEnd(methodName);

            return isMatch;
        }

        public bool ContentDatabaseExists(Guid databaseId)
        {
            string methodName = "SharePointContentDatabase.ContentDatabaseExists";
            Logger.MethodStart(methodName);

            bool returnValue = false;

            using (IDataReader reader = dataProvider.GetObectByIdFromSiteMap(databaseId))
            {
                if (reader.Read())
                {
                    returnValue = true;
                }
            }

            Logger.MethodEnd(methodName);

            return returnValue;
        }
        #endregion

        #region Public properties

        public ISharePointContentDatabaseDataProvider DataProvider
        {
            get
            {
                return dataProvider;
            }
        }

        public Guid ApplicationId
        {
            get
            {
                return applicationId;
            }
        }

        public Guid DatabaseId
        {
            get
            {
                return databaseId;
            }
        }
        #endregion

        #region IPowerControlsObject Members`

        /// <summary>
        /// See <see cref="IPowerControlsObject.GetChildren(PowerControlsObjectTypes,DoWorkEventArgs)"/>.
        /// </summary>
        /// <param name="types">See <see cref="IPowerControlsObject.GetChildren(PowerControlsObjectTypes,DoWorkEventArgs)"/>.</param>
        /// <param name="args">This parameter must be null.</param>
        /// <returns>A collection.</returns>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types, System.ComponentModel.DoWorkEventArgs args)
        {
            string methodName = "SharePointDataStore::GetChildSites";
            Logger.MethodStart(methodName,args);

            List<IPowerControlsObject> resultTemp = new List<IPowerControlsObject>();

            try
            {
                using (IDataReader reader = dataProvider.GetSites())
                {
                    ISharePointSiteDataProvider spSiteDataProvider = dataProvider.GetSharePointSiteDataProvider();
                    while (reader.Read())
                    {
                        Guid id = DbConvert.To<Guid>(reader["Id"]);
                        Guid siteId = DbConvert.To<Guid>(reader["SiteId"]);
                        string title = DbConvert.To<string>(reader["Title"]);
                        string fullUrl = DbConvert.To<string>(reader["FullUrl"]);
                        int templateId = DbConvert.To<int>(reader["WebTemplate"]);
                        Guid? parentWebId = DbConvert.ToNullable<Guid>(reader["ParentWebId"]);
                        SharePointSiteWebTemplate sharePointSiteWebTemplate = (SharePointSiteWebTemplate)Enum.Parse(typeof(SharePointSiteWebTemplate), templateId.ToString());
                        int languageId = DbConvert.To<int>(reader["Language"]);
                        int provisionConfig = DbConvert.To<short>(reader["ProvisionConfig"]);
                        int productVersion = DbConvert.To<short>(reader["ProductVersion"]);
                       
                        //SPS 2010: there are duplicate entries in the Sites table with the same Id (GUID) but different URLs and one of them has a Parent URL.
                        //Verify if the site exists for given site url and application id
                        bool validSite = true;
                        SharePointContentDatabaseDataProvider sharePointContentDataProvider = dataProvider as SharePointContentDatabaseDataProvider;
                        if (sharePointContentDataProvider != null)
                        {
                            if (sharePointContentDataProvider.SharePointDataStoreType == DataStoreType.SharePoint2010SPS)
                            {
                                //SiteMap has site urls with a foward slash, fix otherwise the query will fail
                                string siteUrl = fullUrl;
                                if (!siteUrl.StartsWith("/"))
                                {
                                    siteUrl = "/" + siteUrl;                                    
                                }

                                using (IDataReader siteMapReader = dataProvider.GetSiteFromSiteMap(siteUrl, applicationId))
                                {
                                    if (!siteMapReader.Read())
                                    {
                                        validSite = false;
                                    }
                                }
                            }
                        }
                        if (validSite)
                        {
                            // The store builds the site with the classes of the database's version.
                            Store.AddSite(resultTemp, dataProvider, reader);
                        }
                        Logger.Write(string.Format("Added site '{0}'.  WebID: {1}", title, id.ToString("B")));
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                Logger.Write(string.Format("Caught {0} error from SQL.",sqlEx.Number));
                // If there is no table, SQL provider will throw a 208.
                if (208 == sqlEx.Number)
                {
                    Logger.Write(string.Format("Ignoring data provider because unable to read webs table."));
                    // Ignore the fact that the table doesn't exist.
                }
                else
                {
                    throw;
                }
            }

            if (resultTemp.Count == 0)
            {
                Logger.Write("No sites found.");
            }

            Logger.MethodEnd(methodName);
            return resultTemp.AsReadOnly();
        }

        /// <summary>
        /// <see cref="IPowerControlsObject.GetChildren(PowerControlsObjectTypes)"/> .
        /// </summary>
        /// <param name="types">See <see cref="IPowerControlsObject.GetChildren(PowerControlsObjectTypes)"/>.</param>
        /// <returns>See <see cref="IPowerControlsObject.GetChildren(PowerControlsObjectTypes)"/>.</returns>
        public ReadOnlyCollection<IPowerControlsObject> GetChildren(PowerControlsObjectTypes types)
        {
            return GetChildren(types, null);
        }

        /// <summary>
        /// Gets ths object's display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        /// <override></override>
        public IPowerControlsList List
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a Valnenix folder path for use by the balance of Valnenix.
        /// </summary>
        public string DisplayPath
        {
            get
            {
                return displayPath;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }
        #endregion

        #region IPowerControlsSharePointPaste Member

        public ISharePointPasteDataProvider GetPasteProvider()
        {
            return dataProvider.GetSharePointPasteDataProvider();
        }

        #endregion
    }
}
