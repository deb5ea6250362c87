using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint;
using System.ServiceModel;
using Valnenix.PowerControls.SharePoint.Service;
using Service.Types;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using System.Xml.XPath;
using System.IO;
using System.Resources;
using Valnenix.Diagnostics;
using System.Threading;
using System.DirectoryServices.AccountManagement;
using System.Web;
using System.Text.RegularExpressions;
using System.Configuration;
using System.Reflection;
using System.Web.Configuration;
using System.Security;


namespace Service
{
    /// <summary>
    /// Service class which implements the ITargetService contract.  Service functions
    /// are implemented within this class.  Note:  The use of InstanceContextMode.Single so that the 
    /// Context Cache will be shared by all instances of this class.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class TargetService : ITargetService
    {
        private Version version;

        /// <summary>
        /// Gets the string name of a site template for the specified id. 
        /// </summary>
        /// <param name="token">The Valnenix token.</param>
        /// <param name="id">The ID of the template.</param>
        /// <param name="LCID">The language id.</param>
        /// <returns>The string name of the site template for the specified id or empty if not found.</returns>
        public string GetTemplateNameById(AuthenticationToken token, int id, int LCID)
        {
            return GetTemplateNameByIdAndVersion(token, id, LCID, DefaultCompatibilityLevel());
        }

        public string GetTemplateNameByIdAndVersion(AuthenticationToken token, int id, int LCID, int compatibilityLevel)
        {
            const string methodName = "TargetService.GetTemplateNameByIdAndVersion";
            Logger.MethodStart(methodName, id, LCID);

            try
            {
                string templateName = null;

                // Validate the token.
                ValidateToken(token);

                lock (sharePointTemplateManagerLock)
                {
                    // Get the XML manager for the version of SharePoint which applies
                    SharePointXmlManager xmlManager = GetSharePointXmlManager(compatibilityLevel);
                    if (xmlManager != null)
                    {
                        templateName = xmlManager.GetTemplateNameById(LCID, id);
                    }
                }

                return templateName;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failed: {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns the service version range and whether the supplied token is valid.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <returns>A HeartbeatResponse object</returns>
        public HeartbeatResponse Heartbeat(AuthenticationToken token)
        {
            const string methodName = "TargetService.Heartbeat";
            Logger.MethodStart(methodName);
            int threadId = Thread.CurrentThread.ManagedThreadId;

            try
            {
                
                // Get the app setting version dynamically rather than hard-coding it.
                string CurrentVersion = ConfigurationManager.AppSettings["Version"];
                Logger.Write(string.Format("{0} -  Appsettings Version retrieved successfully." , methodName), System.Diagnostics.TraceLevel.Verbose);
                string MinVersion = "";
                
                MinVersion = ConfigurationManager.AppSettings["MaxVersion"];
                Logger.Write(string.Format("{0} -  Appsettings MaxVersion retrieved successfully."  , methodName), System.Diagnostics.TraceLevel.Verbose);

                TokenStatus status = AuthenticationTokenValidator.ValidateToken(token) ? TokenStatus.Valid : TokenStatus.Invalid;
                Logger.Write(string.Format("{0} -  validate token called successfully." , methodName), System.Diagnostics.TraceLevel.Verbose);
                return new HeartbeatResponse(int.Parse(CurrentVersion), int.Parse(MinVersion), status);
                
            }
            
            catch(Exception e)
            {
                Logger.Write(string.Format("{0} -  Failed in Heartbeat {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Performs a query against a specific web site and returns information about that web site.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The URL of the SharePoint web site for which information has been requested.</param>
        /// <returns>A TargetInformation object containing information about the web site requested.</returns>
        public TargetInformation GetTargetInformation(AuthenticationToken token, Uri url)
        {
            const string methodName = "TargetService.GetTargetInformation";
            Logger.MethodStart(methodName);
            

            try
            {
                ValidateToken(token);

                Version sharePointVersion = GetSharePointVersion();
                Logger.Write(string.Format("{0} -  Sharepoint dll version retrieved successfully", methodName), System.Diagnostics.TraceLevel.Verbose);

                // The CreateEmptySite flag says whether the site returns Access Denied when an attempt is made to get the TemplateId.
                // The value will be set to true if the access is denied
                bool createEmptySite = false;

                // Site collection lock variables
                bool siteReadOnly = false;
                bool readersLocked = false;
                bool writersLocked = false;

                //Boolean for filter hidden feature (this will be overriden if we see custom information)
                bool hideFilterWebPart = true;

                CBAState fbaState = CBAState.NotEnabled;

                // SharePoint compatibility level
                int sharePointCompatibilityLevel = 0;

                Version sharePointBuildVersion;
                long sharePointContentDatabaseVersion;
                int sharePointWebTemplateId = -1;
                Dictionary<Guid, string> SPFeatures = new Dictionary<Guid, string>();
                WebApplicationInformation webAppInfo = null;
                List<WebApplicationInformation> webAppInformation;

                using (SPSite site = new SPSite(url.ToString()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        try
                        {
                            sharePointWebTemplateId = web.WebTemplateId;
                        }
                        catch (SPException ex)
                        {
                            // Unable to access web.  We will mark this site as an empty site, and Accessdenied
                            if (ex.ErrorCode == AccessDeniedErrorCode)
                            {
                                createEmptySite = true;
                                Logger.Write(string.Format("{0} - Exception was thrown attempting to get WebTemplateId. {1}", methodName, ex.Message), System.Diagnostics.TraceLevel.Error);

                            }
                            else
                            {
                                throw ex;
                            }
                        }
                    }


                    // Cache the information about the binaries that have been installed on SharePoint
                    // Enumerating the features on the site returns only the installed binaries.
                    lock (featuresManagerLock)
                    {
                        // Get the XML manager for the version of SharePoint which applies
                        SharePointFeaturesManager featuresManager = GetSharePointFeaturesManager(site.CompatibilityLevel);
                        if (featuresManager != null)
                        {
                            SPFeatures = new Dictionary<Guid, string>(featuresManager.GetFeatures());
                        }
                    }

                    // Get the target information states whether the filter webpart is hiding or not
                    try
                    {
                        using (SPWeb rootWeb = site.RootWeb)
                        {
                            if (rootWeb.Properties != null)
                            {
                                foreach (DictionaryEntry de in ((System.Collections.Specialized.StringDictionary)rootWeb.Properties))
                                {
                                    string key = de.Key as string;
                                    if (!string.IsNullOrEmpty(key) && (key == "ecm_siterecordrestrictions"))
                                    {
                                        string value = de.Value as string;
                                        if (!string.IsNullOrEmpty(value) && value.Contains("BlockEdit"))
                                        {
                                            hideFilterWebPart = true;
                                        }
                                        else
                                        {
                                            hideFilterWebPart = false;
                                        }
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    catch (SPException ex)
                    {
                        // Unable to access web.  We will mark this site as an empty site, and Accessdenied
                        if (ex.ErrorCode == AccessDeniedErrorCode)
                        {
                            createEmptySite = true;
                            Logger.Write(string.Format("{0} - Exception was thrown attempting to get RootWeb. {1}", methodName, ex.Message), System.Diagnostics.TraceLevel.Error);

                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    // If the site was listed as an the one that had access denied, the set the readonly flags to true
                    if (createEmptySite)
                    {
                        siteReadOnly = true;
                        readersLocked = true;
                        writersLocked = true;
                       
                    }
                    else
                    {
                        siteReadOnly = site.ReadOnly;
                        readersLocked = site.ReadLocked;
                        writersLocked = site.WriteLocked;
                        Logger.Write(string.Format("{0} -  Sharepoint site collection lock retrieved successfully", methodName), System.Diagnostics.TraceLevel.Verbose);
                    }

                    sharePointBuildVersion = SPFarm.Local.BuildVersion;
                    Logger.Write(string.Format("{0} -  Sharepoint build version retrieved successfully", methodName), System.Diagnostics.TraceLevel.Verbose);

                    sharePointContentDatabaseVersion = site.ContentDatabase.Version;
                    Logger.Write(string.Format("{0} -  Sharepoint database version retrieved successfully", methodName), System.Diagnostics.TraceLevel.Verbose);
                    // SharePoint compatibility level of the site collection
                    sharePointCompatibilityLevel = site.CompatibilityLevel;

                    fbaState = CBAAuthenticator.WebAppSupportsFormsOrClaimsAuthentication(GetSharePointVersion(), site.WebApplication);
                    string webAppUrl = site.WebApplication.GetResponseUri(SPUrlZone.Default).AbsoluteUri;
                    List<ManagedPathInformation> managedPaths = GetUrlPrefixes(site.WebApplication, webAppUrl);

                    webAppInfo = new WebApplicationInformation(site.WebApplication.Name, webAppUrl, managedPaths, fbaState);
                }

                Logger.Write(string.Format("{0} -  Sharepoint web template id retrieved successfully", methodName), System.Diagnostics.TraceLevel.Verbose);

                webAppInformation = GetWebApplicationInformation();

                return new TargetInformation(sharePointVersion,
                                             sharePointBuildVersion,
                                             sharePointContentDatabaseVersion,
                                             sharePointWebTemplateId,
                                             siteReadOnly,
                                             readersLocked,
                                             writersLocked,
                                             webAppInformation,
                                             SPFeatures,
                                             hideFilterWebPart,
                                             fbaState,
                                             webAppInfo,
                                             sharePointCompatibilityLevel);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} -  Failed in GetTargetInformation {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a compressed byte sequence which is a list of fields for a content type feature or list of fields for a base list type of a specific language and webTemplateId for the SharePoint version.  A featureId of
        /// null indicates the content type feature should not be used, so a base list type will be returned.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lcid">The language identifier for the target web.</param>
        /// <param name="webTemplate">The web template ID for the target web.</param>
        /// <param name="featureId">The identifier of the feature which is of interest, null will cause the base list type identified by listTemplateId and type to be returned.</param>
        /// <param name="type">If featureId has a value, this is optional and will be ignored, however if featureId is null, this is the list type of the base list type.</param>
        /// <returns>A compressed byte sequence of the field information.</returns>
        public CompressedString GetListFeatureFieldsByLanguageAndVersion(AuthenticationToken token,
                                                                     int lcid,
                                                                     int webTemplate,
                                                                     Nullable<Guid> featureId,
                                                                     int type,
                                                                     int sharePointExperience)
        {
            const string methodName = "TargetService.GetListFeatureFieldsByLanguageAndVersion";
            Logger.MethodStart(methodName);

            try
            {
                ValidateToken(token);

                CompressedString compressedString = new CompressedString();


                if (featureId.HasValue)
                {
                    // We are dealing with a list content type feature
                    string defaultResourceFile = null;
                    string rootPath = null;

                    string xml = GetListFieldsForFeature(featureId.Value, type, sharePointExperience, out defaultResourceFile, out rootPath);

                    if (xml != null)
                    {
                        if (sharePointExperience == 12)
                        {
                            xml = ProcessResourceTokens(xml,
                                                        rootPath,
                                                        defaultResourceFile,
                                                        new System.Globalization.CultureInfo(lcid));
                        }

                        // Compress the fields into the compressedString
                        compressedString.Compress(xml);
                    }
                    else
                    {
                        // If feature is null, post message
                        Logger.Write(string.Format("{0} - Unable to find feature {1}", methodName, featureId.ToString()), System.Diagnostics.TraceLevel.Error);
                    }
                }
                else
                {
                    // We are dealing with a base list type
                    string xml = LookupSiteTemplate(webTemplate, type, lcid, sharePointExperience);

                    if (sharePointExperience >= 14)
                    {
                        xml = AddDefaultResourceFileToToken(xml,
                                                            string.Empty);
                    }

                    if (xml != null)
                    {
                        if (sharePointExperience == 12)
                        {
                            xml = ProcessResourceTokens(xml,
                                                        new System.Globalization.CultureInfo(lcid));
                        }
                        compressedString.Compress(xml);
                    }
                    else
                    {
                        // If nothing returned, post message
                        Logger.Write(string.Format("{0} - Unable to find {1}-{2}", methodName, webTemplate, type), System.Diagnostics.TraceLevel.Error);
                    }
                }

                return compressedString;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a compressed byte sequence which is a list of fields for a content type feature or
        /// list of fields for a base list type of a specific language and webTemplateId.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lcid">The language identifier for the target web.</param>
        /// <param name="webTemplate">The web template ID for the target web.</param>
        /// <param name="featureId">The identifier of the feature which is of interest, null will cause the base list type identified by listTemplateId and type to be returned.</param>
        /// <param name="type">If featureId has a value, this is optional and will be ignored, however if featureId is null, this is the list type of the base list type.</param>
        /// <returns>A compressed byte sequence of the field information.</returns>
        public CompressedString GetListFeatureFieldsByLanguage(AuthenticationToken token,
                                                               int lcid,
                                                               int webTemplate,
                                                               Nullable<Guid> featureId,
                                                               int type)
        {
            const string methodName = "TargetService.GetListFeatureFieldsByLanguage";
            Logger.MethodStart(methodName);

            try
            {
                return GetListFeatureFieldsByLanguageAndVersion(token, lcid, webTemplate, featureId, type, DefaultCompatibilityLevel());
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public CompressedString GetListFeatureFieldsByVersion(AuthenticationToken token,
                                                              Uri url,
                                                              int webTemplate,
                                                              Nullable<Guid> featureId,
                                                              int type,
                                                              int sharePointExperience)
        {
            const string methodName = "TargetService.GetListFeatureFieldsByVersion";
            Logger.MethodStart(methodName);

            try
            {
                int lcid = GetLanguageFromUrl(url);

                return GetListFeatureFieldsByLanguageAndVersion(token, lcid, webTemplate, featureId, type, sharePointExperience);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a compressed byte sequence which is a list of fields for a content type feature or list of fields for a base list type.  A featureId of
        /// null indicates the content type feature should not be used, so a base list type will be returned.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The URL of the target site.</param>
        /// <param name="webTemplate">The web template ID for the target web.</param>
        /// <param name="featureId">The identifier of the feature which is of interest, null will cause the base list type identified by listTemplateId and type to be returned.</param>
        /// <param name="type">If featureId has a value, this is optional and will be ignored, however if featureId is null, this is the list type of the base list type.</param>
        /// <returns>A compressed byte sequence of the field information.</returns>
        public CompressedString GetListFeatureFields(AuthenticationToken token, Uri url, int webTemplate, Nullable<Guid> featureId, int type)
        {
            const string methodName = "TargetService.GetListFeatureFields";
            Logger.MethodStart(methodName);

            try
            {
                int lcid = GetLanguageFromUrl(url);

                return GetListFeatureFieldsByLanguage(token, lcid, webTemplate, featureId, type);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns base type fields for the specified language id, type, and version
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lcid">The language identifier for the target web.</param>
        /// <param name="type">The list type of the base list type.</param>
        /// <param name="sharePointExperience">A flag which says what version of SharePoint.</param>
        /// <returns>CompressedString</returns>
        public CompressedString GetListBaseTypeFieldsByLanguageAndVersion(AuthenticationToken token,
                                                                      int lcid,
                                                                      int type,
                                                                      int sharePointExperience)
        {
            const string methodName = "TargetService.GetListBaseTypeFieldsByLanguageAndVersion";
            Logger.MethodStart(methodName);

            try
            {
                // Validate the token.
                ValidateToken(token);

                CompressedString compressedString = new CompressedString();
                string xml = LookupListBaseTypeFields(type, lcid, sharePointExperience);

                if (sharePointExperience >= 14)
                {
                    xml = AddDefaultResourceFileToToken(xml,
                                                        string.Empty);
                }

                if (xml != null)
                {
                    if (sharePointExperience == 12)
                    {
                        xml = ProcessResourceTokens(xml, new System.Globalization.CultureInfo(lcid));
                    }
                    compressedString.Compress(xml);
                }
                else
                {
                    // If nothing returned, post message
                    Logger.Write(string.Format("{0} - Unable to find {1}", methodName, type), System.Diagnostics.TraceLevel.Error);
                }

                return compressedString;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns base type fields for the specified language id and type
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lcid">The language identifier for the target web.</param>
        /// <param name="type">The list type of the base list type.</param>
        /// <returns>CompressedString</returns>
        public CompressedString GetListBaseTypeFieldsByLanguage(AuthenticationToken token,
                                                                int lcid,
                                                                int type)
        {
            const string methodName = "TargetService.GetListBaseTypeFieldsByLanguage";
            Logger.MethodStart(methodName);

            try
            {
                return GetListBaseTypeFieldsByLanguageAndVersion(token, lcid, type, DefaultCompatibilityLevel());
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public CompressedString GetListBaseTypeFieldsByVersion(AuthenticationToken token,
                                                               Uri url,
                                                               int type,
                                                               int sharePointExperience)
        {
            const string methodName = "TargetService.GetListBaseTypeFieldsByVersion";
            Logger.MethodStart(methodName);

            try
            {
                int lcid = GetLanguageFromUrl(url);

                return GetListBaseTypeFieldsByLanguageAndVersion(token, lcid, type, sharePointExperience);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a compressed byte sequence which is a list of fields for a base list type.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The URL of the target site.</param>
        /// <param name="type">The list type of the base list type.</param>
        /// <returns>A compressed byte sequence of the field information.</returns>
        public CompressedString GetListBaseTypeFields(AuthenticationToken token, Uri url, int type)
        {
            const string methodName = "TargetService.GetListBaseTypeFields";
            Logger.MethodStart(methodName);

            try
            {
                int lcid = GetLanguageFromUrl(url);

                return GetListBaseTypeFieldsByLanguage(token, lcid, type);
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns a list of integers where each element in the returned list represents the instance id of a Meeting Series list
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The URL of the target site.</param>
        /// <returns>A list of integers.</returns>
        public System.Collections.Generic.List<int> GetInstanceIDs(AuthenticationToken token,
                                                                   Uri url)
        {
            const string methodName = "TargetService.GetInstanceIDs";
            Logger.MethodStart(methodName);

            List<int> data = new List<int>();

            try
            {
                // Validate the token.
                ValidateToken(token);

                using (SPSite site = new SPSite(url.ToString()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList meetingSeriesList = web.Lists["Meeting Series"];
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(meetingSeriesList.Items.Xml);

                        foreach (XmlElement row in doc.GetElementsByTagName("z:row"))
                        {
                            //Grab today's recurrence id
                            XmlNode dataField = row.Attributes.GetNamedItem("ows_RecurrenceID");
                            if (dataField != null)
                            {
                                DateTime dt = Convert.ToDateTime(dataField.Value);

                                data.Add(Convert.ToInt32(dt.ToString("yyyyMMdd")));
                            }
                        }
                    }
                }

                return data;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} -  Failed in GetInstanceIDs {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Creates a site collection with the specified parameters.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="webApplicationUri">The URL of the web application.</param>
        /// <param name="relativeUrl">The relative URL for the site collection to be created.</param>
        /// <param name="title">The title of the site to contain the meeting workspace.</param>
        /// <param name="description">The description of the site collection to be created.</param>
        /// <param name="lcid">The language of the web to be created from SharePoint.Locale.</param>
        /// <param name="webTemplate">The name of the site template to use for the meeting workspace.</param>
        /// <param name="ownerLogin">The login name for a site collection owner.</param>
        /// <param name="ownerPassword">The password of the login name of the site collection owner</param>
        /// <returns>CreateSiteCollectionResponse</returns>
        public CreateSiteCollectionResponse CreateSiteCollection(AuthenticationToken token, Uri webApplicationUri, string relativeUrl, string title, string description, uint lcid, string webTemplate, string ownerLogin, string ownerPassword)
        {
            return CreateSiteCollectionWithAuthentication(token,
                                                          webApplicationUri,
                                                          relativeUrl,
                                                          title,
                                                          description,
                                                          lcid,
                                                          webTemplate,
                                                          ownerLogin,
                                                          ownerPassword,
                                                          CreateSiteAuthenticationType.Windows);
        }

        public CreateSiteCollectionResponse CreateSiteCollectionWithAuthentication(AuthenticationToken token,
                                                                                   Uri webApplicationUri,
                                                                                   string relativeUrl,
                                                                                   string title,
                                                                                   string description,
                                                                                   uint lcid,
                                                                                   string webTemplate,
                                                                                   string ownerLogin,
                                                                                   string ownerPassword,
                                                                                   CreateSiteAuthenticationType authenticationType)
        {
            return CreateSiteCollectionWithAuthenticationAndVersion(token,
                                                                    webApplicationUri,
                                                                    relativeUrl,
                                                                    title,
                                                                    description,
                                                                    lcid,
                                                                    DefaultCompatibilityLevel(),
                                                                    webTemplate,
                                                                    ownerLogin,
                                                                    ownerPassword,
                                                                    authenticationType);
        }

        public CreateSiteCollectionResponse CreateSiteCollectionWithAuthenticationAndVersion(AuthenticationToken token,
                                                                                             Uri webApplicationUri,
                                                                                             string relativeUrl,
                                                                                             string title,
                                                                                             string description,
                                                                                             uint lcid,
                                                                                             int compatibilityLevel,
                                                                                             string webTemplate,
                                                                                             string ownerLogin,
                                                                                             string ownerPassword,
                                                                                             CreateSiteAuthenticationType authenticationType)
        {
            const string methodName = "TargetService.CreateSiteCollectionWithAuthentication";
            Logger.MethodStart(methodName);

            try
            {
                ValidateToken(token);

                SPWebApplication webApp = SPWebApplication.Lookup(webApplicationUri);
                if (null != webApp)
                {
                    // First check that the site doesn't already exist.  We have discovered that if the site already
                    // exists, the call to CreateSite below actally creates the site a second time.  Hence after this
                    // call you see two sites with the same URL.   Not very usefull.

                    Uri newSiteUri = new Uri(webApplicationUri, relativeUrl);

                    if (SiteExists(newSiteUri))
                    {
                        string formsAuthenticationProvider;
                        string alternateUrl;
                        CBAValidationResult result = ValidateUser(webApp, ownerLogin, ownerPassword, authenticationType, out formsAuthenticationProvider, out alternateUrl);
                        switch (result)
                        {
                            case CBAValidationResult.Passed:
                                Logger.Write(string.Format("User {0} is valid using {1} provider.  Alternate url is {2}.", ownerLogin, formsAuthenticationProvider, alternateUrl), System.Diagnostics.TraceLevel.Info);
                                CreateSiteCollectionResponse createSiteResponse = new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.SiteExists };

                                if ((authenticationType == CreateSiteAuthenticationType.FBA) && !string.IsNullOrEmpty(alternateUrl))
                                {
                                    createSiteResponse.SiteCollectionUrl = string.Format("{0}/{1}", alternateUrl, relativeUrl);
                                }
                                else
                                {
                                    createSiteResponse.SiteCollectionUrl = newSiteUri.AbsoluteUri;
                                }
                                return createSiteResponse;
                            case CBAValidationResult.Failed:
                                Logger.Write(string.Format("User {0} is not valid.", ownerLogin), System.Diagnostics.TraceLevel.Info);
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.BadOwnerLogin };
                            case CBAValidationResult.Timeout:
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.ConnectionProblem };
                            default:
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.OtherError };
                        }
                    }

                    // Now look for a content database with space for at least one more site
                    SPContentDatabaseCollection contentDBs = webApp.ContentDatabases;

                    bool foundContentDB = false;
                    foreach (SPContentDatabase contentDB in contentDBs)
                    {
                        if (contentDB.CurrentSiteCount < contentDB.MaximumSiteCount)
                        {
                            foundContentDB = true;
                            break;
                        }
                    }

                    if (foundContentDB)
                    {
                        string formsAuthenticationProvider;
                        string alternateUrl;
                        CBAValidationResult result = ValidateUser(webApp, ownerLogin, ownerPassword, authenticationType, out formsAuthenticationProvider, out alternateUrl);
                        switch (result)
                        {
                            case CBAValidationResult.Passed:
                                Version spVersion = GetSharePointVersion();
                                string userLogin = CBAAuthenticator.CreateUserLoginString(ownerLogin, webApp, authenticationType, spVersion, formsAuthenticationProvider);
                                string ownerName = CBAAuthenticator.CreateOwnerNameString(ownerLogin, webApp, authenticationType, spVersion);
                                Logger.Write(string.Format("User {0} is valid using {1} provider.  Alternate url is {2}  Creating site collection...", ownerLogin, formsAuthenticationProvider, alternateUrl), System.Diagnostics.TraceLevel.Info);
                                SPSite site = webApp.Sites.Add(relativeUrl, title, description, lcid, compatibilityLevel, webTemplate, userLogin, ownerName, null, null, null, null);
                                if (null != site)
                                {
                                    CreateSiteCollectionResponse createSiteResponse = new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.Success };

                                    if ((authenticationType == CreateSiteAuthenticationType.FBA) && !string.IsNullOrEmpty(alternateUrl))
                                    {
                                        createSiteResponse.SiteCollectionUrl = string.Format("{0}/{1}", alternateUrl, relativeUrl);
                                    }
                                    else
                                    {
                                        createSiteResponse.SiteCollectionUrl = site.Url;
                                    }

                                    site.Dispose();

                                    return createSiteResponse;
                                }
                                else
                                {
                                    Logger.Write(string.Format("{0} - Unable to add the site.", methodName), System.Diagnostics.TraceLevel.Error);
                                    throw new System.ServiceModel.FaultException<CreateSiteCollectionFaultContract>(new CreateSiteCollectionFaultContract(CreateSiteCollectionError.OtherError));
                                }
                            case CBAValidationResult.Failed:
                                Logger.Write(string.Format("User {0} is not valid.", ownerLogin), System.Diagnostics.TraceLevel.Info);
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.BadOwnerLogin };
                            case CBAValidationResult.Timeout:
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.ConnectionProblem };
                            default:
                                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.OtherError };
                        }
                    }
                    else
                    {
                        Logger.Write(string.Format("{0} - Unable to add the site.  The content database is full.", methodName), System.Diagnostics.TraceLevel.Error);
                        return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.NoContentDatabase };
                    }
                }
                else
                {
                    Logger.Write(string.Format("{0} - Unable to add the site.  Web application '{1}' was not found on the server.", methodName, webApplicationUri.AbsoluteUri), System.Diagnostics.TraceLevel.Error);
                    return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.WebAppNotFound };
                }
            }
            catch (SPException e)
            {
                string errType = e.GetType().ToString();
                Logger.Write(string.Format("{0} - Exception type '{1}' had error code '{2}': {3}", methodName, errType, e.ErrorCode, e.Message), System.Diagnostics.TraceLevel.Error);
                if (e.ErrorCode == SiteCreationAccessDeniedErrorCode)
                {
                    return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.AccessDenied };
                }
                else if (e.ErrorCode == SiteTemplateNotFoundErrorCode)
                {
                    return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.SiteTemplateNotInstalled };
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                string errType = e.GetType().ToString();
                Logger.Write(string.Format("{0} - {1}: {2}", methodName, errType, e.Message), System.Diagnostics.TraceLevel.Error);
                return new CreateSiteCollectionResponse() { Result = CreateSiteCollectionError.OtherError };
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Checks whether a site collection really exists by opening it and confirming its usage.
        /// </summary>
        /// <param name="newSiteUri"></param>
        /// <returns></returns>
        private bool SiteExists(Uri newSiteUri)
        {
            bool result = false;

            if (SPSite.Exists(newSiteUri))
            {
                try
                {
                    using (SPSite fishingSite = new SPSite(newSiteUri.AbsoluteUri))
                    {
                        fishingSite.ConfirmUsage();
                        result = true;
                    }
                }
                catch (SPException spEx)
                {
                    // Received access denied, return success for site exists
                    if (spEx.ErrorCode == AccessDeniedErrorCode)
                    {
                        result = true;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    result = true;
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("SiteExists - ConfirmUsage threw an exception: {0}", ex.Message), System.Diagnostics.TraceLevel.Error);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the site collection.
        /// </summary>
        /// <param name="siteCollectionUrl">Site collection URL.</param>
        /// <returns>True, if it succeeds, and so forth.</returns>
        public bool DeleteSiteCollection(AuthenticationToken token, string siteCollectionUrl)
        {
            const string methodName = "TargetService.DeleteSiteCollection";
            Logger.MethodStart(methodName);

            bool result = false;

            if (string.IsNullOrEmpty(siteCollectionUrl))
            {
                Logger.Write(string.Format("{0} - Parameter 'siteCollectionUrl' cannot be null or empty.", methodName), System.Diagnostics.TraceLevel.Error);
                return false;
            }

            try
            {
                // Validate the token.
                ValidateToken(token);

                using (SPSite site = new SPSite(siteCollectionUrl))
                {
                    site.Delete();
                    result = true;
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - An exception was caught:  {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
            }
            Logger.MethodEnd(methodName);

            return result;
        }

        /// <summary>
        /// Return a Dictionary<out, PCSPFieldType> of fields given a language identifier.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lookupFieldIds">The specific fields of interest to us.</param>
        /// <param name="language">The language identifier.</param>
        /// <returns>PCSPFieldType collection reflecting the specific language.</returns>
        public Dictionary<Guid, PCSPFieldType> GetFieldsByLanguage(AuthenticationToken token,
                                                                   List<System.Guid> lookupFieldIds,
                                                                   int language)
        {
            return GetFieldsByLanguageWithFeatures(token, lookupFieldIds, null, language, null, ContentTypeFeatureFlags.None);
        }

        /// <summary>
        /// Return a Dictionary<out, PCSPFieldType> of fields given a language identifier and
        /// a target site Url and a list of specified features, using the installed SharePoint version.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The target site Url</param>
        /// <param name="lookupFieldIds">The specific feature fields of interest to us</param>
        /// <param name="language">The resource language identifier</param>
        /// <param name="features">The features of interest</param>
        /// <returns>The collection of fields and field types matching coniditions supplied.</returns>
        public Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageWithFeatures(AuthenticationToken token,
                                                                               List<Guid> lookupFieldIds,
                                                                               Uri url,
                                                                               int language,
                                                                               List<Guid> features,
                                                                               ContentTypeFeatureFlags featureFlags)
        {
            return GetFieldsByLanguageWithFeaturesAndVersion(token,
                                                             lookupFieldIds,
                                                             url,
                                                             language,
                                                             DefaultCompatibilityLevel(),
                                                             features,
                                                             featureFlags);
        }

        /// <summary>
        /// Return a Dictionary<out, PCSPFieldType> of fields given a language identifier,
        /// a target site Url, a compatibility level and a list of specified features.  The Url is optional, but if not specified, 
        /// reflects settings on the target that were present at the time of the Connect. If 
        /// no features are specified, it examines all installed features to look for the fields
        /// of interest.  If features are specified, we look only for installed features that
        /// match the specified features.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="lookupFieldIds">The specific feature fields of interest to us</param>
        /// <param name="url">The target site Url</param>
        /// <param name="language">The resource language identifier</param>
        /// <param name="compatibilityLevel">The SharePoint compatibility level whose features are searched</param>
        /// <param name="features">The features of interest</param>
        /// <returns>The collection of fields and field types matching coniditions supplied.</returns>
        public Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageWithFeaturesAndVersion(AuthenticationToken token,
                                                                                         List<Guid> lookupFieldIds,
                                                                                         Uri url,
                                                                                         int language,
                                                                                         int compatibilityLevel,
                                                                                         List<Guid> features,
                                                                                         ContentTypeFeatureFlags featureFlags)
        {
            const string methodName = "TargetService.GetFieldsByLanguageWithFeaturesAndVersion";
            Logger.MethodStart(methodName);

            try
            {
                ValidateToken(token);

                AddTargetFeatures(url, ref features, featureFlags);

                Dictionary<Guid, PCSPFieldType> fieldData = new Dictionary<Guid, PCSPFieldType>();

                // Since we are using a shared cache, only one thread can get the SharePointFeatureManager at a time.
                lock (featuresManagerLock)
                {
                    // Get the XML manager for the version of SharePoint which applies
                    SharePointFeaturesManager featuresManager = GetSharePointFeaturesManager(compatibilityLevel);
                    if (featuresManager != null)
                    {
                        fieldData = featuresManager.GetFields(lookupFieldIds, features);
                    }
                }

                CultureInfo ci = new CultureInfo(language);

                foreach (PCSPFieldType field in fieldData.Values)
                {
                    if (field != null)
                    {
                        Logger.Write(string.Format("{0} - Processing {1}", methodName, field.Name), System.Diagnostics.TraceLevel.Info);
                        // Default resource file from the feature must be $Resources:FILENAME,Token syntax
                        field.Name = ProcessResourceTokens(FixupResourceAttributeValue(field.Name), field.FeatureRootDirectory, field.FeatureDefaultResourceFile, ci);
                        field.GroupName = ProcessResourceTokens(FixupResourceAttributeValue(field.GroupName), field.FeatureRootDirectory, field.FeatureDefaultResourceFile, ci);
                        field.Description = ProcessResourceTokens(FixupResourceAttributeValue(field.Description), field.FeatureRootDirectory, field.FeatureDefaultResourceFile, ci);

                        // Now handle the sharepoint version translations
                        int sharePointVersion = GetSharePointVersion().Major;
                        if (sharePointVersion == 12)
                        {
                            // Process the field XML for custom columns that contain $Resource tokens
                            field.FieldXML = ProcessResourceTokens(field.FieldXML, field.FeatureRootDirectory, field.FeatureDefaultResourceFile, ci);
                        }
                        else if ((sharePointVersion == 15) || (sharePointVersion == 16))
                        {
                            if (!string.IsNullOrEmpty(field.FeatureDefaultResourceFile))
                            {
                                if (field.FeatureDefaultResourceFile.StartsWith("_FeatureId"))
                                {
                                    field.FieldXML = AddDefaultResourceFileToToken(field.FieldXML,
                                                                                   field.FeatureDefaultResourceFile);
                                }
                            }
                        }
                    }
                }

                return fieldData;
            }
            catch (Exception e)
            {
                string errType = e.GetType().ToString();
                Logger.Write(string.Format("{0} - {1}: {2}", methodName, errType, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }



        /// <summary>
        /// Return a Dictionary<out, PCSPFieldType> of fields given a target site Url.  The Url is optional, but if not
        /// specified, reflects settings on the target that were present at the time of the Connect.  Determine the
        /// language from the Url.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The site url which reflects specific settings.</param>
        /// <param name="lookupFieldIds">The specific fields of interest to us.</param>
        /// <returns>PCSPFieldType collection reflecting the current language</returns>
        public Dictionary<Guid, PCSPFieldType> GetFields(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url)
        {
            return GetFieldsWithFeatures(token, lookupFieldIds, url, null, ContentTypeFeatureFlags.None);
        }

        /// <summary>
        /// Return a Dictionary<out, PCSPFieldType> of fields given
        /// a target site Url.  The Url is optional, but if not specified, 
        /// reflects settings on the target that were present at the time of the Connect.
        /// Explicitly get the language identifier from the Url.
        /// </summary>
        /// <param name="token">The Valnenix authentication token.</param>
        /// <param name="url">The target site url</param>
        /// <param name="lookupFieldIds">The specific fields of interest to us</param>
        /// <returns>The collection of fields and field types matching coniditions supplied.</returns>        
        public Dictionary<Guid, PCSPFieldType> GetFieldsWithFeatures(AuthenticationToken token, List<Guid> lookupFieldIds, Uri url, List<Guid> features, ContentTypeFeatureFlags featureFlags)
        {
            const string methodName = "TargetService.GetFieldsWithFeatures";
            Logger.MethodStart(methodName);

            try
            {
                int lcid = GetLanguageFromUrl(url);

                return GetFieldsByLanguageWithFeatures(token, lookupFieldIds, url, lcid, features, featureFlags);
            }
            catch (Exception e)
            {
                string errType = e.GetType().ToString();
                Logger.Write(string.Format("{0} - {1}: {2}", methodName, errType, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        public Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformation(AuthenticationToken token,
                                                                                                               List<string> contentTypeIds,
                                                                                                               Uri url)
        {
			return GetContentTypesInformationWithFeatures(token, contentTypeIds, url, null, ContentTypeFeatureFlags.None);
		}

        public Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformationWithFeatures(AuthenticationToken token,
                                                                                                                              List<string> contentTypeIds,
                                                                                                                              Uri url,
                                                                                                                              List<Guid> features,
                                                                                                                              ContentTypeFeatureFlags featureFlags)
        {
            return GetContentTypesInformationWithFeaturesAndVersion(token,
                                                                    contentTypeIds,
                                                                    url,
                                                                    features,
                                                                    featureFlags,
                                                                    DefaultCompatibilityLevel());
        }

        public Dictionary<string, SortedDictionary<string, ContentTypeInformation>> GetContentTypesInformationWithFeaturesAndVersion(AuthenticationToken token,
                                                                                                                                      List<string> contentTypeIds,
                                                                                                                                      Uri url,
                                                                                                                                      List<Guid> features,
                                                                                                                                      ContentTypeFeatureFlags featureFlags,
                                                                                                                                      int sharePointExperience)
        {
            const string methodName = "TargetService.GetContentTypesInformationWithFeaturesAndVersion";
            Logger.MethodStart(methodName);

            try
            {
                ValidateToken(token);

                AddTargetFeatures(url, ref features, featureFlags);

                Dictionary<string, SortedDictionary<string, ContentTypeInformation>> results = null;
                lock (featuresManagerLock)
                {
                    // Get the XML manager for the version of SharePoint which applies
                    SharePointFeaturesManager featuresManager = GetSharePointFeaturesManager(sharePointExperience);
                    if (featuresManager != null)
                    {
                        results = featuresManager.GetContentTypesInformation(contentTypeIds, features);
                    }
                }

                // Do SharePoint specific processing
                if (results != null)
                {
                    foreach (SortedDictionary<string, ContentTypeInformation> ctDictionary in results.Values)
                    {
                        foreach (KeyValuePair<string, ContentTypeInformation> kvp in ctDictionary)
                        {
                            kvp.Value.Name = AddDefaultResourceFileToToken(FixupResourceAttributeValue(kvp.Value.Name), kvp.Value.DefaultResourceFile);
                            kvp.Value.Description = AddDefaultResourceFileToToken(FixupResourceAttributeValue(kvp.Value.Description), kvp.Value.DefaultResourceFile);
                            kvp.Value.Group = AddDefaultResourceFileToToken(FixupResourceAttributeValue(kvp.Value.Group), kvp.Value.DefaultResourceFile);
                        }
                    }
                }

                return results;

            }
            catch (Exception e)
            {
                string errType = e.GetType().ToString();
                Logger.Write(string.Format("{0} - {1}: {2}", methodName, errType, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Determines what target features data we need to query in addition to the defaults
        /// </summary>
        /// <param name="siteUrl">The site url which reflects specific settings</param>
        /// <param name="features">The existing feature list which should live beyond the scope of this method</param>
        protected void AddTargetFeatures(Uri siteUrl,
                                         ref List<Guid> features,
                                         ContentTypeFeatureFlags featureFlags)
        {
            const string methodName = "TargetService.AddTargetFeatures";
            Logger.MethodStart(methodName);
            try
            {
                // if no siteUrl was keyed, no additional querying done
                if (siteUrl == null)
                {
                    Logger.Write(string.Format("{0} - No SiteUrl was passed, so no target features added.", methodName), System.Diagnostics.TraceLevel.Info);
                    return;
                }

                List<Guid> targetFeatures = new List<Guid>();
                if (featureFlags != ContentTypeFeatureFlags.None)
                {
                    if ((featureFlags & ContentTypeFeatureFlags.TargetSiteCollectionFeatures) == ContentTypeFeatureFlags.TargetSiteCollectionFeatures)
                    {
                        using (SPSite site = new SPSite(siteUrl.ToString()))
                        {
                            foreach (SPFeature feature in site.Features)
                            {
                                if (!targetFeatures.Contains(feature.DefinitionId))
                                {
                                    targetFeatures.Add(feature.DefinitionId);
                                    Logger.Write(string.Format("{0} - Found target site collection feature {1}", methodName, feature.DefinitionId.ToString()), System.Diagnostics.TraceLevel.Info);
                                }
                            }
                        }
                    }

                    // once we have the features we are looking for, go ahead and append them to the tail of
                    // the provided feature list
                    if (features != null)
                    {
                        foreach (Guid id in targetFeatures)
                        {
                            if (!features.Contains(id))
                            {
                                features.Add(id);
                                Logger.Write(string.Format("{0} - Added target site collection feature {1} to list", methodName, id.ToString()), System.Diagnostics.TraceLevel.Info);
                            }
                        }
                    }
                    else  // if no features were passed in, just use the requested ones
                    {
                        features = targetFeatures;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Checks to see if the specified item is in either stage of the site collection's recycle bin.
        /// </summary>
        /// <param name="token">Valnenix authentication token</param>
        /// <param name="url">The URL of the site collection</param>
        /// <param name="dirName"></param>
        /// <param name="leafName"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public RecycleBinItem CheckRecycleBinForItem(AuthenticationToken token, Uri url, string dirName, string leafName, SPXSPRecycleBinItemType itemType)
        {
            const string methodName = "TargetService.CheckRecycleBinForItem";
            Logger.MethodStart(methodName);

            try
            {
                ValidateToken(token);
                return RecycleBinCheck(url, dirName, leafName, itemType.ConvertToSPRecycleBinItemType());

            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} -  Failed: {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Deletes the item with the specified id from the recycle bin.
        /// </summary>
        /// <param name="token">Valnenix authentication token</param>
        /// <param name="url">The URL of the site collection</param>
        /// <param name="id">The Guid of the item to be deleted</param>
        /// <returns></returns>
        public bool DeleteRecycleBinItem(AuthenticationToken token, Uri url, Guid id)
        {
            const string methodName = "TargetService.DeleteRecycleBinItem";
            Logger.MethodStart(methodName);
            try
            {
                // Validate the token.
                ValidateToken(token);
                bool result = false;

                using (SPSite site = new SPSite(url.ToString()))
                {
                    try
                    {
                        site.RecycleBin.Delete(new Guid[1] { id });
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Write(string.Format("{0} -  Failed to delete item: {1}", methodName, ex.Message), System.Diagnostics.TraceLevel.Error);
                        result = false;
                    }
                }
                return result;

            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} -  Failed: {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #region Private Methods

        /// <summary>
        /// Appends a missing trailing ';' to a resource/token pair.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FixupResourceAttributeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Fixup any string missing a trailing ';' in a resource/token pair
            if (value.StartsWith("$Resources:") && (!value.EndsWith(";")))
            {
                value += ";";
            }
            return value;

        }

        /// <summary>
        /// Returns the CultureInfo for the SPWeb for the web at the Url supplied.
        /// </summary>
        /// <param name="url">The URL for the web upon which the culture will reflect</param>
        /// <returns>This will reflect CultureInfo bound to the language specified in the SPWeb</returns>
        private CultureInfo GetCultureInfoForUrl(Uri url)
        {

            CultureInfo ci = null;
            using (SPSite site = new SPSite(url.ToString()))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    ci = new CultureInfo((int)web.Language);
                }
            }
            return ci;
        }

        /// <summary>
        /// This function checks if the site feature identified in featuredId is installed at the level of the site or whether it is
        /// installed within the scope of an SPWeb on this site.  This will search recursively up the hierarchy to see where the 
        /// feature was installed.
        /// </summary>
        /// <param name="featureId">The identifier of the feature of interest</param>
        /// <param name="site">The site for the URL of interest</param>
        /// <returns>The SPFeature which identifies where the feature was installed. null if no match</returns>
        private static SPFeature CheckSiteForFeature(Guid featureId, SPSite site)
        {
            const string methodName = "CheckSiteForFeature";
            Logger.MethodStart(methodName);

            try
            {
                SPFeature feature = null;
                if (null != site)
                {
                    feature = site.Features[featureId];
                    if (null == feature)
                    {
                        using (SPWeb web = site.OpenWeb())
                        {
                            feature = CheckWebForFeature(featureId, web);
                        }
                    }
                }
                return feature;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// This function checks if the web scoped feature identified in featuredId is installed at the level of the web or whether it is
        /// installed within the scope of a parent SPWeb.  This will search recursively up the hierarchy to see where the 
        /// feature was installed.
        /// </summary>
        /// <param name="featureId">The identifier of the feature of interest</param>
        /// <param name="web">The web for the URL of interest</param>
        /// <returns>The SPFeature which identifies where the feature was installed. null if no match</returns>
        private static SPFeature CheckWebForFeature(Guid featureId, SPWeb web)
        {

            const string methodName = "CheckWebForFeature";
            Logger.MethodStart(methodName);
            try
            {
                SPFeature feature = null;
                if (null != web)
                {
                    feature = web.Features[featureId];
                    if (null == feature)
                    {
                        feature = CheckWebForFeature(featureId, web.ParentWeb);
                    }
                }
                return feature;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        private string GetListFieldsForFeature(Guid featureId, int type, int sharePointExp, out string defaultResourceFile, out string rootPath)
        {
            const string methodName = "Service.TargetService.GetListFieldsForFeature";
            Logger.MethodStart(methodName);

            ListTemplateInformation templateInformation = null;
            string xmlfields = null;
            defaultResourceFile = null;
            rootPath = null;

            // Since we are using a shared cache, only one thread can get the SharePointFeatureManager at a time.
            lock (featuresManagerLock)
            {
                // Get the XML manager for the version of SharePoint which applies
                SharePointFeaturesManager featuresManager = GetSharePointFeaturesManager(sharePointExp);
                if (featuresManager != null)
                {
                    templateInformation = featuresManager.GetListFeatureSchemaFile(featureId, type);
                }
            }

            if (null != templateInformation)
            {
                if (string.IsNullOrEmpty(templateInformation.DefaultResourceFile))
                {
                    xmlfields = XmlFieldParser.ExtractFieldsFromFile(templateInformation.SchemaPath);
                }
                else
                {
                    xmlfields = AddDefaultResourceFileToToken(XmlFieldParser.ExtractFieldsFromFile(templateInformation.SchemaPath), templateInformation.DefaultResourceFile);
                }

                defaultResourceFile = templateInformation.DefaultResourceFile;
                rootPath = templateInformation.FeatureRootDirectory;
            }

            Logger.MethodEnd(methodName);
            return xmlfields;
        }

        private string AddDefaultResourceFileToToken(string s, string defaultResourceFile)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            MatchCollection matches = regexMatchResources.Matches(s);

            // Make sure the resource token has not already been updated to support the multi-file feature...
            HashSet<string> done = new HashSet<string>();

            foreach (Match m in matches)
            {
                if (!done.Contains(m.Captures[0].Value))
                {
                    if (!m.Captures[0].Value.Contains(","))
                    {
                        string[] results = m.Captures[0].Value.Split(':');

                        // This will add the default resource file to the token
                        string tok = string.Format("{0}:{1},{2}", results[0], defaultResourceFile, results[1]);
                        s = s.Replace(m.Captures[0].Value, tok);
                    }
                    done.Add(m.Captures[0].Value);
                }
            }

            MatchCollection secondMatches = regexMatchResourcesNoEncode.Matches(s);
            foreach (Match m in secondMatches)
            {
                if (!done.Contains(m.Captures[0].Value))
                {
                    if (!m.Captures[0].Value.Contains(","))
                    {
                        string[] results = m.Captures[0].Value.Split(':');

                        // This will add the default resource file to the token
                        string tok = string.Format("{0}:{1},{2}", results[0], defaultResourceFile, results[1]);
                        s = s.Replace(m.Captures[0].Value, tok);
                    }
                    done.Add(m.Captures[0].Value);
                }
            }

            return s;
        }

        private string LookupSiteTemplate(int webTemplate, int listType, int LCID, int sharePointExperience)
        {
            const string methodName = "TargetService.LookupSiteTemplate";
            try
            {
                Logger.MethodStart(methodName);

                string xmlPath = null;

                lock (sharePointTemplateManagerLock)
                {
                    // Get the XML manager for the version of SharePoint which applies
                    SharePointXmlManager xmlManager = GetSharePointXmlManager(sharePointExperience);
                    if (xmlManager != null)
                    {
                        xmlPath = xmlManager.LookupSiteTemplate(webTemplate, listType, LCID);
                    }
                }

                return xmlPath;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        private string LookupListBaseTypeFields(int listType, int lcid, int sharePointExp)
        {
            const string methodName = "TargetService.LookupListBaseTypeFields";
            try
            {
                Logger.MethodStart(methodName);

                string xml = null;

                lock (sharePointTemplateManagerLock)
                {
                    // Get the XML manager for the version of SharePoint which applies
                    SharePointXmlManager xmlManager = GetSharePointXmlManager(sharePointExp);
                    if (xmlManager != null)
                    {
                        xml = xmlManager.LookupListBaseTypeFields(listType, lcid);
                    }
                }

                return xml;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Performs common header validation, ensuring that the token is valid and current.
        /// </summary>
        private static void ValidateToken(AuthenticationToken token)
        {
            if (!AuthenticationTokenValidator.ValidateToken(token))
            {
                throw new System.ServiceModel.FaultException<InvalidTokenFaultContract>(new InvalidTokenFaultContract());
            }
        }

        /// <summary>
        /// This version of the ProcessResourceTokens defaults to a media root of "core" and should not be 
        /// used to render resource tokens directly contained within a field since the default feature resource
        /// file declared in the Elements.xml file could have been "$Resources:custom" for instance.  Use the
        /// method below that take only the site and feature.
        /// </summary>
        /// <param name="s">A string which contains resource string tokens</param>
        /// <param name="ci">The culture which will determine the resource language id</param>
        /// <returns>The string with tokens replaced with the appropriate resource</returns>
        private string ProcessResourceTokens(string s, CultureInfo ci)
        {
            // Tokens in field definitions should use the Feature.Definition.DefaultResourceFile
            // if available.  This implies the this version of the method which takes culture information be used to process
            // the list type data, whereas the version here with the feature specific information should be used to process the
            // field definition strings.

            return ProcessResourceTokens(s, null, null, ci);
        }

        /// <summary>
        /// This version of the ProcessResourceTokens uses the root directory and default resource file
        /// of the feature, if one is supplied.
        /// </summary>
        private string ProcessResourceTokens(string s, SPFeature feature, CultureInfo ci)
        {
            if (null != feature)
            {
                return ProcessResourceTokens(s,
                                             feature.Definition.RootDirectory,
                                             feature.Definition.DefaultResourceFile,
                                             ci);
            }
            return ProcessResourceTokens(s,
                                         null,
                                         null,
                                         ci);
        }


        /// <summary>
        /// Performs the process of replacing tokens within supplied string.  Now handles multiple resource files
        /// Note: Does not create a SPWeb or SPSite; thus, there is no need to dispose of any of them.
        /// </summary>
        private string ProcessResourceTokens(string s, string featureRootDirectory, string featureDefaultResourceFile, CultureInfo ci)
        {
            const string methodName = "TargetService.ProcessResourceTokens";
            Logger.MethodStart(methodName, new object[] { s, featureRootDirectory, featureDefaultResourceFile });

            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            Logger.Write(string.Format("{0} - featureRootDirectory = {1}, featureDefaultResourceFile = {2}", methodName, featureRootDirectory, featureDefaultResourceFile), System.Diagnostics.TraceLevel.Info);
            // We are unsure as to why we are defaulting to Core, other than this was the previous behaviour 
            string defaultResourcePath = "core";
            string rootPath = StaticFunctions.GetCommonResourcesRootPath(GetSharePointVersion());


            string lastResourceRootPath = null;
            if (!string.IsNullOrEmpty(featureRootDirectory))
            {
                if (string.IsNullOrEmpty(featureDefaultResourceFile) || string.Compare(featureDefaultResourceFile, "_Res", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    lastResourceRootPath = Path.Combine(featureRootDirectory, "Resources\\");
                    defaultResourcePath = "Resources";
                }
                else
                {
                    defaultResourcePath = featureDefaultResourceFile;
                }
            }

            // This is one token type that has a filename
            HashSet<string> doneSoFar = new HashSet<string>();
            foreach (Match m in regexMatchResourcesWithFilename.Matches(s))
            {
                Logger.Write(string.Format("{0} - regexMatchResourceWithFilename found {1}", methodName, m.Value), System.Diagnostics.TraceLevel.Info);
                if (!doneSoFar.Contains(m.Captures[0].Value))
                {
                    // Example token text: http://site/$Resources:core,language;
                    string replacementText = LookupStringResource(m.Groups["resource"].Value, m.Groups["token"].Value, rootPath, ci);

                    // Perform an XML escape on any that should HTML encode but not html decode
                    replacementText = System.Security.SecurityElement.Escape(replacementText);

                    // Strip off any trailing characters such as a quote or others
                    string matchText = m.Captures[0].Value;
                    if (matchText.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase) ||
                        matchText.EndsWith("<", StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchText = matchText.Remove(matchText.Length - 1);
                    }

                    // Replace our token with the localized string			
                    s = s.Replace(matchText, replacementText);
                    doneSoFar.Add(m.Captures[0].Value);
                }
            }

            // Second token type that does not have a filename
            foreach (Match m in regexMatchResources.Matches(s))
            {
                Logger.Write(string.Format("{0} - regexMatchResources found {1}", methodName, m.Value), System.Diagnostics.TraceLevel.Info);
                if (!doneSoFar.Contains(m.Captures[0].Value))
                {
                    string lastMatch = rootPath;
                    if (!string.IsNullOrEmpty(lastResourceRootPath))
                    {
                        lastMatch = lastResourceRootPath;
                    }

                    // Example token text: http://site/$Resources:showandtell;
                    string replacementText = LookupStringResource(defaultResourcePath, m.Groups["token"].Value, lastMatch, ci);

                    // Perform an XML escape on any that should HTML encode but not html decode
                    replacementText = System.Security.SecurityElement.Escape(replacementText);

                    // Strip off any trailing characters such as a quote or others
                    string matchText = m.Captures[0].Value;
                    if (matchText.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase) ||
                        matchText.EndsWith("<", StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchText = matchText.Remove(matchText.Length - 1);
                    }

                    // Replace our token with the localized string			
                    s = s.Replace(matchText, replacementText);
                    doneSoFar.Add(m.Captures[0].Value);
                }
            }

            // Now do a search for $ResourcesNoEncode:
            foreach (Match m in regexMatchResourcesNoEncodeWithFilename.Matches(s))
            {
                Logger.Write(string.Format("{0} - regexMatchResourcesNoEncodeWithFilename found {1}", methodName, m.Value), System.Diagnostics.TraceLevel.Info);
                if (!doneSoFar.Contains(m.Captures[0].Value))
                {
                    // Example token text: http://site/$Resources:core,language;
                    string replacementText = LookupStringResource(m.Groups["resource"].Value, m.Groups["token"].Value, rootPath, ci);

                    // Strip off any trailing characters such as a quote or others
                    string matchText = m.Captures[0].Value;
                    if (matchText.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase) ||
                        matchText.EndsWith("<", StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchText = matchText.Remove(matchText.Length - 1);
                    }

                    // Replace our token with the localized string			
                    s = s.Replace(matchText, replacementText);
                    doneSoFar.Add(m.Captures[0].Value);
                }
            }

            // Now do a search for $ResourcesNoEncode: no file tag
            foreach (Match m in regexMatchResourcesNoEncode.Matches(s))
            {
                Logger.Write(string.Format("{0} - regexMatchResourcesNoEncode found {1}", methodName, m.Value), System.Diagnostics.TraceLevel.Info);
                if (!doneSoFar.Contains(m.Captures[0].Value))
                {
                    string lastMatch = rootPath;
                    if (!string.IsNullOrEmpty(lastResourceRootPath))
                    {
                        lastMatch = lastResourceRootPath;
                    }

                    // Example token text: http://site/$Resources:core,language;
                    string replacementText = LookupStringResource(defaultResourcePath, m.Groups["token"].Value, lastMatch, ci);

                    // Strip off any trailing characters such as double-quote \" character
                    string matchText = m.Captures[0].Value;
                    if (matchText.EndsWith("\"", StringComparison.InvariantCultureIgnoreCase) ||
                        matchText.EndsWith("<", StringComparison.InvariantCultureIgnoreCase))
                    {
                        matchText = matchText.Remove(matchText.Length - 1);
                    }

                    // Replace our token with the localized string			
                    s = s.Replace(matchText, replacementText);
                    doneSoFar.Add(m.Captures[0].Value);
                }
            }

            // Process tokens we encounter with our locale.
            s = s.Replace("[%=System.Threading.Thread.CurrentThread.CurrentUICulture.LCID%]", ci.LCID.ToString());
            s = s.Replace("[%=Web.Language%]", ci.LCID.ToString());

            Logger.MethodEnd(methodName);
            return s;


        }

        /// <summary>
        /// Returns a string resource from a SharePoint resource XML file given a resource file name, 
        /// the specific token of interest, the directory of the file, and the locale.
        /// Along with the old resource path based on "core", SP2010 is using "Resources" as the default media root.
        /// </summary>
        /// <param name="resourceFile"></param>
        /// <param name="identifier"></param>
        /// <param name="directory"></param>
        /// <param name="ci"></param>
        /// <returns></returns>
        private string LookupStringResource(string resourceFile, string identifier, string directory, CultureInfo ci)
        {
            const string methodName = "TargetService.LookupStringResource";
            Logger.MethodStart(methodName, new object[] { resourceFile, identifier, directory });

            try
            {
                string resourcePath;
                bool resourceFileValid = false;

                // The decision about where to check for the resx file is made by the caller
                // Now create the path of the resource file	
                if (null != ci && !ci.Equals(CultureInfo.InvariantCulture))
                {
                    resourcePath = Path.Combine(directory, string.Format("{0}.{1}.resx", resourceFile, ci.Name));
                    if (!File.Exists(resourcePath))
                    {
                        resourcePath = Path.Combine(directory, string.Format("{0}.resx", resourceFile));
                        if (!File.Exists(resourcePath))
                        {
                            resourceFileValid = true;
                        }
                    }
                }
                else
                {
                    resourcePath = Path.Combine(directory, string.Format("{0}.resx", resourceFile));
                    if (!File.Exists(resourcePath))
                    {
                        resourceFileValid = true;
                    }
                }

                if (resourceFileValid)
                {
                    // If we can't find the resource, we need to look in one common location
                    // WARNING: the next line of code will hard-code an assignment for core resource path
                    resourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Common Files\\Microsoft Shared\\web server extensions");
                    resourcePath = Path.Combine(resourcePath, string.Format("{0}", GetSharePointVersion().Major));
                    resourcePath = Path.Combine(resourcePath, "Resources\\core.resx");
                }

                Dictionary<string, string> parsedFileData = null;
                string cstr;
                if (!resXFileNameValue.TryGetValue(resourcePath, out parsedFileData))
                {
                    // This file has never been parsed before, so parse it once and add it to the lookup
                    Logger.Write(string.Format("{0} - Processing {1}", methodName, resourcePath), System.Diagnostics.TraceLevel.Info);

                    parsedFileData = new Dictionary<string, string>();

                    // Load the resource file in to our document and start extracting the textual resources.
                    XDocument doc = XDocument.Load(resourcePath);

                    var t0 = from data in doc.Root.Descendants("data")
                             select new
                             {
                                 ResxName = data.FirstAttribute.Value.Trim(),
                                 ResxValue = data.Value
                             };

                    foreach (var x in t0)
                    {
                        parsedFileData.Add(x.ResxName, x.ResxValue);
                    }

                    Logger.Write(string.Format("{0} - Finished processing data elements", methodName), System.Diagnostics.TraceLevel.Info);

                    var t1 = from data in doc.Root.Descendants("Data")
                             select new
                             {
                                 ResxName = data.FirstAttribute.Value.Trim(),
                                 ResxValue = data.Value
                             };

                    foreach (var x in t1)
                    {
                        parsedFileData.Add(x.ResxName, x.ResxValue);
                    }

                    Logger.Write(string.Format("{0} - Finished processing Data elements", methodName), System.Diagnostics.TraceLevel.Info);

                    // Add this parsed file to our lookup
                    resXFileNameValue.Add(resourcePath, parsedFileData);
                }

                cstr = identifier.Trim().Replace(" ", string.Empty);
                string result;
                if (!parsedFileData.TryGetValue(cstr, out result))
                {
                    Logger.Write(string.Format("{0} - Value not found - {1}, {2}", methodName, resourcePath, cstr), System.Diagnostics.TraceLevel.Error);
                    Logger.Write(string.Format("Original identifier - '{0}', trimmed string '{1}'", identifier, cstr), System.Diagnostics.TraceLevel.Error);
                    return string.Empty;
                }
                else
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Return a list of WebApplicationInformation (within a list of ManagedPathInformation) 
        /// that provide all the URLs for a site collection.
        /// </summary>
        /// <returns> Return a list of WebApplicationInformation</returns>
        private List<WebApplicationInformation> GetWebApplicationInformation()
        {
            const string methodName = "TargetService.GetWebApplicationInformation";
            Logger.MethodStart(methodName);

            List<WebApplicationInformation> webApplications = new List<WebApplicationInformation>();

            try
            {
                //Since this code is not intended to handle multiple farms, just get services and web apps
                //via SPFarm.Local.

                foreach (SPService service in SPFarm.Local.Services)
                {
                    SPWebService webService = service as SPWebService;

                    if (null != webService)
                    {
                        foreach (SPWebApplication webApp in webService.WebApplications)
                        {
                            if (!webApp.IsAdministrationWebApplication)
                            {
                                string webAppUrl = webApp.GetResponseUri(SPUrlZone.Default).AbsoluteUri;
                                List<ManagedPathInformation> managedPaths = GetUrlPrefixes(webApp, webAppUrl);
                                CBAState fbaState = CBAAuthenticator.WebAppSupportsFormsOrClaimsAuthentication(GetSharePointVersion(), webApp);

                                webApplications.Add(new WebApplicationInformation(webApp.Name, webAppUrl, managedPaths, fbaState));
                            }
                        }
                    }
                }

                return webApplications;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Return a list of ManagedPathInformation that presents the managed prefixes
        /// for the specified SPWebApplication modified by the Url parameter.
        /// </summary>
        /// <param name="webApp">The current SPWebApplication</param>
        /// <param name="webApplicationUrl">The Url in the SPWebApplication that is being used</param>
        /// <returns>Managed Path Information</returns>
        private List<ManagedPathInformation> GetUrlPrefixes(SPWebApplication webApp, string webApplicationUrl)
        {
            const string methodName = "TargetService.GetUrlPrefixes";
            Logger.MethodStart(methodName);

            List<ManagedPathInformation> managedPathInformations = new List<ManagedPathInformation>();

            try
            {
                foreach (SPPrefix prefix in webApp.Prefixes)
                {
                    if (prefix.PrefixType == SPPrefixType.WildcardInclusion)
                    {
                        managedPathInformations.Add(new ManagedPathInformation(prefix.Name, ManagedPathType.Wildcard));
                    }
                    else if (prefix.PrefixType == SPPrefixType.ExplicitInclusion)
                    {
                        string inclusionText = "/" + prefix.Name;
                        if (!SPSite.Exists(new Uri(webApplicationUrl + inclusionText)))
                        {
                            managedPathInformations.Add(new ManagedPathInformation(prefix.Name, ManagedPathType.Explicit));
                        }
                    }
                }

                return managedPathInformations;
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - Failure {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Return the version of SharePoint we are using.
        /// </summary>
        /// <returns>Returns Version indicating the installed SharePoint version.</returns>
        private Version GetSharePointVersion()
        {
            const string methodName = "TargetService.GetSharePointVersion";
            Logger.MethodStart(methodName);

            lock (lockObject)
            {
                // The version has been determined some time in the past so a second pass is not necessary.
                if (null != version)
                {
                    Logger.MethodEnd(methodName);
                    return version;
                }
                int major = 0;
                int minor = 0;

                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.FullName.Contains("Microsoft.SharePoint"))
                    {
                        major = assembly.GetName().Version.Major;
                        minor = assembly.GetName().Version.Minor;
                    }
                }

                version = new Version(major, minor);
                Logger.MethodEnd(methodName);
                return version;
            }
        }

        /// <summary>
        /// The compatibility level for calls that give none: the installed major version, but 15 on SharePoint 16,
        /// whose XML and features managers are kept under 15 (see InitializeXmlManagers).
        /// </summary>
        private int DefaultCompatibilityLevel()
        {
            int major = GetSharePointVersion().Major;
            return major == 16 ? 15 : major;
        }

        /// <summary>
        /// Validates the owner login, either against the forms based authentication providers
        /// or against the Windows domain.
        /// </summary>
        /// <param name="webApp">The SPWebApplication which we are testing against</param>
        /// <param name="login">The user name to check</param>
        /// <param name="password">The user's password</param>
        /// <returns>The result of the validation</returns>
        /// 
        private CBAValidationResult ValidateUser(SPWebApplication webApp, string login, string password, CreateSiteAuthenticationType authenticationType, out string formsAuthenticationProvider, out string alternateUrl)
        {
            const string methodName = "TargetService.ValidateUser";
            Logger.MethodStart(methodName, new object[] { webApp, login, authenticationType });

            formsAuthenticationProvider = string.Empty;
            alternateUrl = string.Empty;

            try
            {
                // If authentication type is FBA ignore domain
                if (authenticationType == CreateSiteAuthenticationType.FBA)
                {
                    return CBAAuthenticator.ValidateFBAUser(GetSharePointVersion(), webApp, login, password, out formsAuthenticationProvider, out alternateUrl);
                }

                string[] loginSplit = login.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);    
                if (2 == loginSplit.Length)
                {
                    // Windows or NTLM
                    string domain = loginSplit[0];
                    string userName = loginSplit[1];
                    Logger.Write(string.Format("{0} - Domain: {1} UserName: {2}", methodName, domain, userName), System.Diagnostics.TraceLevel.Info);
                    if (ValidateDomainCredentials(methodName, domain, userName, password))
                    {
                        return CBAValidationResult.Passed;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write(string.Format("{0} - An exeption was caught: {1}", methodName, e.Message), System.Diagnostics.TraceLevel.Error);
            }

            Logger.MethodEnd(methodName);
            return CBAValidationResult.Failed;
        }

        /// <summary>
        /// Checks a Windows login against its domain (plain, then Negotiate). A method of its own so that ValidateUser
        /// still runs where System.DirectoryServices.AccountManagement is absent (Mono): there this call fails and is caught.
        /// </summary>
        private static bool ValidateDomainCredentials(string methodName, string domain, string userName, string password)
        {
                    try
                    {
                        using (PrincipalContext domainAccountStore = new PrincipalContext(ContextType.Domain, domain))
                        {
                            if (domainAccountStore.ValidateCredentials(userName, password))
                            {
                                Logger.Write("PrincipalContext was successful", System.Diagnostics.TraceLevel.Info);
                                return true;
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Logger.Write(string.Format("{0} - An exeption was caught calling ValidateCredentials: {1}", methodName, e2.Message), System.Diagnostics.TraceLevel.Error);
                    }

                    try
                    {
                        // NetBios name check
                        using (PrincipalContext domainAccountStore = new PrincipalContext(ContextType.Domain, domain))
                        {
                            if (domainAccountStore.ValidateCredentials(userName, password, ContextOptions.Negotiate))
                            {
                                Logger.Write("PrincipalContext with Negotiate was successful", System.Diagnostics.TraceLevel.Info);
                                return true;
                            }
                        }
                    }
                    catch (Exception e2)
                    {
                        Logger.Write(string.Format("{0} - An exeption was caught calling ValidateCredentials with Negotiate: {1}", methodName, e2.Message), System.Diagnostics.TraceLevel.Error);
                    }
            return false;
        }



        #region Helper Methods for GetTargetInformation

        /// <summary>
        /// Helper method which returns the language ID of the web at the URL as an int value
        /// </summary>
        private int GetLanguageFromUrl(Uri url)
        {
            using (SPSite site = new SPSite(url.ToString()))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    return (int)web.Language;
                }
            }
        }

        #endregion

        #region Recycle Bin Methods


        /// <summary>
        /// Constructs an SPRecycleBinQuery per the supplied parameters.
        /// </summary>
        /// <param name="position">Supplied as null when rquesting the first page, supplied as result of a previous call during paging.</param>
        /// <param name="rowLimit">The maximum number of records fetched in this query call.</param>
        /// <param name="itemState">Determines the stage of the recycle bin.</param>
        /// <returns></returns>
        private SPRecycleBinQuery CreateQuery(SPRecycleBinItemCollectionPosition position, int rowLimit, SPRecycleBinItemState itemState)
        {
            SPRecycleBinQuery query = new SPRecycleBinQuery();
            query.RowLimit = rowLimit;
            query.ItemState = itemState;
            if (position == null)
            {
                query.ItemCollectionPosition = SPRecycleBinItemCollectionPosition.FirstPage;
            }
            else
            {
                query.ItemCollectionPosition = position;
            }

            return query;

        }


        /// <summary>
        /// Searches for a recycle bin item in a site collection given some search parameters
        /// </summary>
        /// <param name="url">The URL of the site collection containing the recycle bin.</param>
        /// <param name="dirName"></param>
        /// <param name="leafName"></param>
        /// <param name="itemType"></param>
        /// <returns>A RecycleBinItem containing the recycle bin item data.</returns>
        private RecycleBinItem RecycleBinCheck(Uri url, string dirName, string leafName, SPRecycleBinItemType itemType)
        {
            const string methodName = "TargetService.RecycleBinCheck";
            RecycleBinItem item = null;
            try
            {
                Logger.MethodStart(methodName, new object[] { url, dirName, leafName });

                using (SPSite siteCollection = new SPSite(url.ToString()))
                {

                    // Check stage 1
                    item = CheckRecycleBinStage(dirName, leafName, siteCollection, SPRecycleBinItemState.FirstStageRecycleBin, itemType);

                    // If not found in stage 1, check stage 2
                    if (item == null)
                    {
                        item = CheckRecycleBinStage(dirName, leafName, siteCollection, SPRecycleBinItemState.SecondStageRecycleBin, itemType);

                    }

                }

                return item;
            }
            finally
            {
                Logger.MethodEnd(methodName, item);
            }

        }


        /// <summary>
        /// Checks the specified stage of the recycle bin in search of the specified item.
        /// </summary>
        /// <param name="dirName"></param>
        /// <param name="leafName"></param>
        /// <param name="siteCollection">The site collection within which the recycle bin is contained.</param>
        /// <param name="state">The stage of the recycle bin in which to search.</param>
        /// <param name="itemType">The type of entity for which to search.</param>
        /// <returns>A RecycleBinItem containing the recycle bin item data.</returns>
        private RecycleBinItem CheckRecycleBinStage(string dirName,
                                                    string leafName,
                                                    SPSite siteCollection,
                                                    SPRecycleBinItemState state,
                                                    SPRecycleBinItemType itemType)
        {
            const string methodName = "TargetService.CheckRecycleBinStage";

            RecycleBinItem item = null;
            Logger.MethodStart(methodName);

            try
            {
                SPRecycleBinItemCollectionPosition position = null;
                do
                {
                    SPRecycleBinQuery query = CreateQuery(position, 1000, state);
                    SPRecycleBinItemCollection items = siteCollection.GetRecycleBinItems(query);
                    position = items.ItemCollectionPosition;

                    SPRecycleBinItem matchedItem = null;
                    switch (itemType)
                    {
                        case SPRecycleBinItemType.Folder:
                            matchedItem = items.OfType<SPRecycleBinItem>().FirstOrDefault(i => i.ItemType == SPRecycleBinItemType.Folder && dirName.StartsWith(string.Format("{0}/{1}", i.DirName, i.LeafName), StringComparison.InvariantCulture));
                            break;
                        case SPRecycleBinItemType.ListItem:
                            matchedItem = items.OfType<SPRecycleBinItem>().FirstOrDefault(i => i.ItemType == SPRecycleBinItemType.ListItem && i.DirName == dirName && i.LeafName == leafName);
                            break;
                        case SPRecycleBinItemType.File:
                            break;
                        case SPRecycleBinItemType.FileVersion:
                            break;
                        case SPRecycleBinItemType.FolderWithLists:
                            break;
                        case SPRecycleBinItemType.Attachment:
                            break;
                        default:
                            break;
                    }

                    if (matchedItem != null)
                    {
                        Logger.Write(string.Format("{0} - Found item {1} {2} in site recycle bin stage {3}.",
                                                    methodName,
                                                    matchedItem.DirName,
                                                    matchedItem.LeafName,
                                                    (int)state),
                                                    System.Diagnostics.TraceLevel.Info);

                        item = new RecycleBinItem(matchedItem.DirName, matchedItem.LeafName, matchedItem.ID, matchedItem.ItemType.ConvertToSPXSPRecycleBinItemType());
                        break;
                    }
                }
                while (position != null);

                return item;
            }
            finally
            {
                Logger.MethodEnd(methodName, item);
            }


        }
        #endregion

        private const int AccessDeniedErrorCode = -2130575247;
        private const int SiteCreationAccessDeniedErrorCode = -2146232832;
        private const int SiteTemplateNotFoundErrorCode = -2130575266;

        private Dictionary<string, Dictionary<string, string>> resXFileNameValue = new Dictionary<string, Dictionary<string, string>>();

        private Regex regexMatchResources = new Regex(string.Format("{0}Resources:(?<token>[\\w\\s-]+?)[^\\w\\s-]", Regex.Escape("$")), RegexOptions.Singleline);
        private Regex regexMatchResourcesWithFilename = new Regex(string.Format("{0}Resources:(?<resource>[\\w-]+?),(?<token>[\\w\\s-]+?)[^\\w\\s-]", Regex.Escape("$")), RegexOptions.Singleline);
        private Regex regexMatchResourcesNoEncode = new Regex(string.Format("{0}ResourcesNoEncode:(?<token>[\\w\\s-]+?)[^\\w\\s-]", Regex.Escape("$")), RegexOptions.Singleline);
        private Regex regexMatchResourcesNoEncodeWithFilename = new Regex(string.Format("{0}ResourcesNoEncode:(?<resource>[\\w-]+?),(?<token>[\\w\\s-]+?)[^\\w\\s-]", Regex.Escape("$")), RegexOptions.Singleline);

        private object lockObject = new object();
        private object sharePointTemplateManagerLock = new object();
        private Dictionary<int, SharePointXmlManager> xmlManagers = new Dictionary<int, SharePointXmlManager>();
        private object featuresManagerLock = new object();
        private Dictionary<int, SharePointFeaturesManager> featuresManagers = new Dictionary<int, SharePointFeaturesManager>();
        #endregion
        /// <summary>
        /// Initializa the SharePointFeaturesManagers.  For SharePoint 15 there is one for 15 and one for 14;
        /// for SharePoint 16 there is one keyed as 15.
        /// </summary>
        private void InitializeFeaturesManagers()
        {
            if (featuresManagers.Count == 0)
            {
                // Allocate the features manager
                int version = GetSharePointVersion().Major;
                if (version > 16)
                {
                    throw new InvalidOperationException(string.Format("InitializeFeaturesManagers - Invalid SharePoint version {0}", version));
                }
                else if (version == 16)
                {
                    featuresManagers.Add(version - 1, new SharePointFeaturesManager(version - 1, version));
                }
                else if (version == 15)
                {
                    featuresManagers.Add(version, new SharePointFeaturesManager(version, version));
                    featuresManagers.Add(version - 1, new SharePointFeaturesManager(version - 1, version));
                }
                else
                {
                    featuresManagers.Add(version, new SharePointFeaturesManager(version, version));
                }
            }
        }

        /// <summary>
        /// Gets the cached information about the binaries installed on SharePoint.  The current version of SharePoint might not be
        /// the version at the compatibility level of where the feature was installed.
        /// </summary>
        /// <param name="sharePointVersion"></param>
        /// <returns></returns>
        private SharePointFeaturesManager GetSharePointFeaturesManager(int sharePointVersion)
        {
            InitializeFeaturesManagers();
            if (featuresManagers.ContainsKey(sharePointVersion))
            {
                return featuresManagers[sharePointVersion];
            }

            Logger.Write(string.Format("GetSharePointFeaturesManager - ERROR: Could not get feature manager.  No information was cached for version {0}", sharePointVersion), System.Diagnostics.TraceLevel.Error);
            return null;
        }

        /// <summary>
        /// Initializa the SharePointXmlManagers.  For SharePoint 15 there is one for 15 and one for 14;
        /// for SharePoint 16 there is one keyed as 15.
        /// </summary>
        private void InitializeXmlManagers()
        {
            if (xmlManagers.Count == 0)
            {
                // Allocate the xml manager
                int version = GetSharePointVersion().Major;
                if (version > 16)
                {
                    throw new InvalidOperationException(string.Format("InitializeXmlManagers - Invalid SharePoint version {0}", version));
                }
                else if (version == 16)
                {
                    xmlManagers.Add(version - 1, new SharePointXmlManager(version));
                }
                else if (version == 15)
                {
                    xmlManagers.Add(version, new SharePointXmlManager(version));
                    xmlManagers.Add(version - 1, new SharePointXmlManager(version - 1));
                }
                else
                {
                    xmlManagers.Add(version, new SharePointXmlManager(version));
                }
            }
        }

        /// <summary>
        /// Gets the cached information about the binaries installed on SharePoint.  The current version of SharePoint might not be
        /// the version at the compatibility level of where the feature was installed.
        /// </summary>
        /// <param name="sharePointVersion"></param>
        /// <returns></returns>
        private SharePointXmlManager GetSharePointXmlManager(int sharePointVersion)
        {
            InitializeXmlManagers();
            if (xmlManagers.ContainsKey(sharePointVersion))
            {
                return xmlManagers[sharePointVersion];
            }

            Logger.Write(string.Format("GetSharePointXmlManager - ERROR: Could not get XML manager.  No information was cached for version {0}", sharePointVersion), System.Diagnostics.TraceLevel.Error);
            return null;
        }
    }
}
