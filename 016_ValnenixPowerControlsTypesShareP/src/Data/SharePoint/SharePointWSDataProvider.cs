/*
 * Reaches one web of a collaboration server through three channels. Lists, webs, views, users and
 * groups go by hand-built SOAP POSTs to the web's "_vti_bin" services. Files come by HTTP GET.
 * Feature, template, field and recycle-bin questions, plus package imports, go to two WCF services
 * whose net.tcp addresses and token material come from the appSettings read when the instance is
 * built. Every SOAP call goes through Call, which also turns HTTP 500 faults into SoapException.
 * Every WCF call builds its own channel factory through Wcf and sends a fresh token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Service.Types;
using Valnenix.Controls;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.FixedDiskCache;

namespace Valnenix.Data.SharePoint
{
    /// <summary>
    /// One web of a collaboration server: webs, lists, items, views, users and groups by SOAP to the web services under the
    /// web's "_vti_bin", files by HTTP GET (with the current user's credentials), and what a copy asks of the target farm
    /// through the transfer service (WCF, contracts of Service.Types). The calling program's appSettings name the transfer
    /// service ("ContentTransferServiceAddress", "TargetServiceAddress": net.tcp addresses) and make its token: the OEM
    /// identifier ("OEMIdentifier") AES-encrypted with the deployment's key and IV ("AuthenticationTokenKey",
    /// "AuthenticationTokenIV", Base64; the names the service reads). They are read from the program's configuration file as
    /// ConfigurationHelper reads it (Mono's System.Web, once used, hides ConfigurationManager.AppSettings in other AppDomains).
    /// </summary>
    public class SharePointWSDataProvider : ISharePointWSDataProvider
    {
        /// <summary>
        /// Soap is the namespace of most services and of every element looked up in their replies.
        /// Directory is the one the UserGroup service answers in.
        /// </summary>
        private const string Soap = "http://schemas.microsoft.com/sharepoint/soap/", Directory = Soap + "directory/";
        private readonly SharePointWSConnectionStringBuilder connectionStringBuilder;
        private readonly Uri webUrl;
        /// <summary>
        /// Read once per instance from the executable's configuration file. A key missing there
        /// makes Setting return null.
        /// </summary>
        private readonly KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;

        public SharePointWSDataProvider(SharePointWSConnectionStringBuilder connectionStringBuilder)
        {
            // A null builder and an empty Url both throw ArgumentNullException naming the builder.
            if (connectionStringBuilder == null || string.IsNullOrEmpty(connectionStringBuilder.Url))
                throw new ArgumentNullException("connectionStringBuilder");
            this.connectionStringBuilder = connectionStringBuilder;
            // The trailing slash is trimmed so the paths appended later get exactly one separator.
            this.webUrl = new Uri(connectionStringBuilder.Url.TrimEnd('/'));
        }

        public AsyncOperationInfo AsyncOperationInfo { get; set; }

        /// <summary>Nothing to release: each call has a request or channel of its own.</summary>
        public void Dispose()
        {
        }

        #region SOAP

        /// <summary>
        /// Calls operation of the web service (e.g. "Lists") of the web at url with name/value pairs (a value is text or an
        /// XmlNode) and returns the response element. A SOAP fault is thrown as SoapException (its Detail holds the farm's
        /// errorstring and errorcode); other HTTP errors (404: not a web) stay WebExceptions.
        /// </summary>
        private static XmlElement Call(Uri url, string service, string ns, string operation, params object[] parameters)
        {
            const string METHOD = "SharePointWSDataProvider.Call";
            Logger.MethodStart(METHOD, new object[] { url, service, operation });
            try
            {
                var body = new StringBuilder();
                // Parameters come in name/value pairs. A value that is null leaves its element
                // out, and an unpaired last name is ignored. For
                // ("listName","Tasks","rowLimit",null) the body is "<listName>Tasks</listName>".
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                {
                    object value = parameters[i + 1];
                    if (value != null)
                        body.AppendFormat("<{0}>{1}</{0}>", parameters[i], value is XmlNode ? ((XmlNode)value).OuterXml : SecurityElement.Escape(value.ToString()));
                }
                // The endpoint is the web's URL plus "/_vti_bin/" plus the service name and
                // ".asmx", for example ".../_vti_bin/Lists.asmx".
                var request = (HttpWebRequest)WebRequest.Create(url.AbsoluteUri.TrimEnd('/') + "/_vti_bin/" + service + ".asmx");
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                // SOAPAction is the namespace followed by the operation name, the same pair used
                // in the envelope.
                request.Headers.Add("SOAPAction", ns + operation);
                // Runs as the process's own user; no other credentials are used.
                request.Credentials = CredentialCache.DefaultCredentials;
                byte[] bytes = Encoding.UTF8.GetBytes(string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                    + "<soap:Body><{0} xmlns=\"{1}\">{2}</{0}></soap:Body></soap:Envelope>", operation, ns, body));
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                try
                {
                    using (WebResponse response = request.GetResponse())
                        return (XmlElement)Body(response).GetElementsByTagName(operation + "Response", ns)[0];
                }
                catch (WebException ex)
                {
                    var response = ex.Response as HttpWebResponse;
                    // Only HTTP 500 is read as a SOAP fault. Any other status, or no response at
                    // all, is rethrown unchanged.
                    if (response == null || response.StatusCode != HttpStatusCode.InternalServerError)
                        throw;
                    XmlDocument fault = Body(response);
                    XmlNode detail = fault.SelectSingleNode("//detail");
                    Logger.Write(string.Format("{0} - {1} failed: {2}", METHOD, operation, detail == null ? ex.Message : detail.InnerText), System.Diagnostics.TraceLevel.Error);
                    // The fault's detail node goes into the SoapException so callers can read the
                    // farm's error string and code.
                    throw new SoapException(fault.SelectSingleNode("//faultstring").InnerText, SoapException.ServerFaultCode, url.ToString(), detail, ex);
                }
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
        }

        /// <summary>The response read with its white space, which the list items' rowset keeps between its nodes.</summary>
        private static XmlDocument Body(WebResponse response)
        {
            // Whitespace is kept so the rowset of list items is read with the spacing between its
            // nodes.
            var document = new XmlDocument { PreserveWhitespace = true };
            using (Stream stream = response.GetResponseStream())
                document.Load(stream);
            return document;
        }

        /// <summary>The XML that an operation of this web returns (the first element of its result).</summary>
        private XmlNode Result(string service, string operation, params object[] parameters)
        {
            // Goes from the response element to its operation-plus-"Result" child, then to that
            // child's first element. For example, GetListCollection yields the Lists element. With
            // no child elements the result is null.
            return Call(this.webUrl, service, Soap, operation, parameters)[operation + "Result", Soap].ChildNodes.OfType<XmlElement>().FirstOrDefault();
        }

        #endregion

        #region Webs, lists and files

        public XmlNode GetSite()
        {
            return Result("Webs", "GetWeb", "webUrl", this.webUrl);
        }

        public XmlNode GetRootLevelSite()
        {
            string siteUrl;
            Guid siteCollectionId;
            // Resolves the site collection's root URL first, then asks GetWeb at that URL rather
            // than at this web.
            GetSiteUrl(this.webUrl.ToString(), out siteUrl, out siteCollectionId);
            return Call(new Uri(siteUrl), "Webs", Soap, "GetWeb", "webUrl", siteUrl)["GetWebResult", Soap].ChildNodes.OfType<XmlElement>().First();
        }

        public XmlNodeList GetSites()
        {
            return Result("Webs", "GetWebCollection").ChildNodes;
        }

        /// <summary>The site collection's webs (Webs.GetAllSubWebCollection) that lie below this one.</summary>
        public XmlNode GetSiteCount()
        {
            XmlNode webs = Result("Webs", "GetAllSubWebCollection");
            // The children are copied to a list first, because removing nodes while enumerating
            // the live ChildNodes would skip some. For a web at ".../a", ".../a/b" stays, while
            // ".../ab" and ".../a" itself are removed.
            foreach (XmlNode web in webs.ChildNodes.OfType<XmlElement>().ToList())
            {
                if (!web.Attributes["Url"].Value.StartsWith(this.webUrl.AbsoluteUri.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                    webs.RemoveChild(web);
            }
            return webs;
        }

        public XmlNode GetLists()
        {
            return Result("Lists", "GetListCollection");
        }

        /// <summary>The lists that are not hidden, as SharePointWSSite shows them.</summary>
        public int GetListCount()
        {
            // A list counts unless its Hidden attribute is exactly "True", so a missing attribute
            // counts.
            return GetLists().ChildNodes.OfType<XmlElement>().Count(list => list.GetAttribute("Hidden") != "True");
        }

        public XmlNode GetList(string listName)
        {
            return Result("Lists", "GetList", "listName", listName);
        }

        public string[] GetContentTypes(string listName)
        {
            // The empty contentTypeId is sent as an empty element, unlike a null, which would be
            // left out. The result is each content type's ID attribute.
            return Result("Lists", "GetListContentTypes", "listName", listName, "contentTypeId", "").ChildNodes.OfType<XmlElement>().Select(type => type.GetAttribute("ID")).ToArray();
        }

        public XmlNode GetFolderCount(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webId)
        {
            // Any of query, viewFields, rowLimit, queryOptions or webId left null is left out of
            // the request.
            return Result("Lists", "GetListItems", "listName", listName, "viewName", viewName, "query", query, "viewFields", viewFields, "rowLimit", rowLimit,
                "queryOptions", queryOptions, "webID", webId);
        }

        public XmlNode GetAttachments(string listName, string listItemId)
        {
            return Result("Lists", "GetAttachmentCollection", "listName", listName, "listItemID", listItemId);
        }

        public void DownloadFile(string url, string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Credentials = CredentialCache.DefaultCredentials;
            // FileMode.Create replaces a file already at path.
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
                stream.CopyTo(file);
        }

        /// <summary>Asks the web at url itself (SiteData.GetSiteUrl), so a URL that is no web of the farm gives a 404 WebException.</summary>
        public void GetSiteUrl(string url, out string siteUrl, out Guid siteCollectionId)
        {
            // Sent to the given URL itself, not to this web, so the farm answers for whichever web
            // holds that URL.
            XmlElement response = Call(new Uri(url.TrimEnd('/')), "SiteData", Soap, "GetSiteUrl", "Url", url);
            siteUrl = response["siteUrl", Soap].InnerText;
            // An empty siteId reads as Guid.Empty.
            siteCollectionId = response["siteId", Soap].InnerText.Length == 0 ? Guid.Empty : new Guid(response["siteId", Soap].InnerText);
        }

        public ISharePointWSDataProvider GetSiteDataProvider(Uri siteUrl)
        {
            // Copies every setting of this connection, such as LookupThreshold, and replaces only
            // Url. The new provider shares AsyncOperationInfo.
            return new SharePointWSDataProvider(new SharePointWSConnectionStringBuilder { ConnectionString = this.connectionStringBuilder.ConnectionString, Url = siteUrl.ToString() })
                { AsyncOperationInfo = this.AsyncOperationInfo };
        }

        #endregion

        #region Principals, views and paths

        public List<SharePointWSUser> GetSiteUsers()
        {
            XmlNode users = Call(this.webUrl, "UserGroup", Directory, "GetUserCollectionFromSite")["GetUserCollectionFromSiteResult", Directory];
            return users.SelectNodes("*/*/*").OfType<XmlElement>().Select(user => new SharePointWSUser { ID = int.Parse(user.GetAttribute("ID")), Sid = user.GetAttribute("Sid"),
                Name = user.GetAttribute("Name"), LoginName = user.GetAttribute("LoginName"), Email = user.GetAttribute("Email"),
                Flags = int.Parse("0" + user.GetAttribute("Flags")), IsDomainGroup = user.GetAttribute("IsDomainGroup") == "True" }).ToList();
        }

        public List<SharePointWSGroup> GetSiteGroups()
        {
            XmlNode groups = Call(this.webUrl, "UserGroup", Directory, "GetGroupCollectionFromSite")["GetGroupCollectionFromSiteResult", Directory];
            // OwnerID is parsed without a fallback, so a missing attribute throws.
            return groups.SelectNodes("*/*/*").OfType<XmlElement>().Select(group => new SharePointWSGroup { ID = int.Parse(group.GetAttribute("ID")), Name = group.GetAttribute("Name"),
                Description = group.GetAttribute("Description"), OwnerID = int.Parse(group.GetAttribute("OwnerID")), OwnerIsUser = group.GetAttribute("OwnerIsUser") == "True" }).ToList();
        }

        /// <summary>The id of the list's view with that display name; Guid.Empty if there is none.</summary>
        public Guid GetViewName(string listUrl, string viewName)
        {
            // The display name must match exactly, case included, and the first match wins. A
            // view's Name attribute holds its id.
            XmlElement view = Result("Views", "GetViewCollection", "listName", listUrl).ChildNodes.OfType<XmlElement>().FirstOrDefault(v => v.GetAttribute("DisplayName") == viewName);
            return view == null ? Guid.Empty : new Guid(view.GetAttribute("Name"));
        }

        public XmlNode GetViewSchema(Guid listId, Guid viewId)
        {
            // Both ids are sent in braced "B" form.
            return Result("Views", "GetView", "listName", listId.ToString("B"), "viewName", viewId.ToString("B"));
        }

        /// <summary>Whether the server-relative path dirName/leafName is a web, list, folder or item (SiteData.GetURLSegments); id: the item's.</summary>
        public bool DirNameLeafNamePathExists(string dirName, string leafName, out int? id)
        {
            // Builds a server-relative path. dirName "/sites/a/Lists/" and leafName "T" give
            // "sites/a/Lists/T", which is resolved against the web's host as "/sites/a/Lists/T".
            string path = (dirName.Trim('/') + "/" + leafName).TrimStart('/');
            XmlElement response = Call(this.webUrl, "SiteData", Soap, "GetURLSegments", "strURL", new Uri(this.webUrl, "/" + path));
            string item = response["strItemID", Soap].InnerText;
            // An empty item id means the path is not an item, so id is null.
            id = item.Length == 0 ? (int?)null : int.Parse(item);
            // The result text is "true" or "false"; bool.Parse accepts either case.
            return bool.Parse(response["GetURLSegmentsResult", Soap].InnerText);
        }

        /// <summary>The features of the farm (TargetInformation) and those activated on the site collection (Webs.GetActivatedFeatures: the site collection's, a tab, the web's).</summary>
        public void GetFeatures(out HashSet<string> allFeatures, out HashSet<string> siteFeatures)
        {
            // Makes a WCF call to the target service before the SOAP call below. Ids are kept as
            // Guid strings so both sets compare alike.
            allFeatures = new HashSet<string>(TargetInformation().Features.Keys.Select(id => id.ToString()));
            string activated = Call(this.webUrl, "Webs", Soap, "GetActivatedFeatures")["GetActivatedFeaturesResult", Soap].InnerText;
            // Only the text before the first tab, the site collection's features, is used. Each
            // comma-separated id goes through Guid and back, so its form matches allFeatures.
            siteFeatures = new HashSet<string>(activated.Split('\t')[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => new Guid(id).ToString()));
        }

        #endregion

        #region Transfer service

        /// <summary>The token the transfer service checks: the OEM identifier, AES-encrypted (PKCS7) with the configured key and IV.</summary>
        private AuthenticationToken Token()
        {
            // The OEM identifier is sent both encrypted and in plain text. The service checks one
            // against the other.
            string oem = Setting("OEMIdentifier");
            using (Aes aes = Aes.Create())
            {
                aes.Padding = PaddingMode.PKCS7;
                byte[] bytes = Encoding.ASCII.GetBytes(oem);
                ICryptoTransform encryptor = aes.CreateEncryptor(Convert.FromBase64String(Setting("AuthenticationTokenKey")), Convert.FromBase64String(Setting("AuthenticationTokenIV")));
                // Aes.Create's default mode, CBC, applies, with the key and IV decoded from
                // Base64.
                return new AuthenticationToken(encryptor.TransformFinalBlock(bytes, 0, bytes.Length), oem);
            }
        }

        /// <summary>Calls the service at the configured address (key) on a channel of its own, with the service's bindings (net.tcp, no security).</summary>
        private string Setting(string key)
        {
            KeyValueConfigurationElement setting = this.settings[key];
            // Null when the key is absent from appSettings.
            return setting == null ? null : setting.Value;
        }

        private T Wcf<TChannel, T>(string key, bool streamed, Func<TChannel, AuthenticationToken, T> call)
        {
            // Streamed transfer is only used for package chunks. Replies may be of any size, and a
            // send may take up to an hour.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, TransferMode = streamed ? TransferMode.Streamed : TransferMode.Buffered,
                SendTimeout = TimeSpan.FromHours(1), ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max };
            // Mono's NetTcpBinding always has transaction flow, whose channel factory leaves a completed TransactionScope
            // as the thread's ambient one (a database connection opened later on the thread then fails); no transaction flows here.
            var elements = binding.CreateBindingElements().Where(e => !(e is TransactionFlowBindingElement)).ToArray();
            // Each call gets its own factory, so no channel state carries over between calls.
            var factory = new ChannelFactory<TChannel>(new CustomBinding(elements) { SendTimeout = binding.SendTimeout }, new EndpointAddress(Setting(key)));
            try
            {
                // A new token is made for every call.
                T result = call(factory.CreateChannel(), Token());
                factory.Close();
                return result;
            }
            catch
            {
                // A factory whose call failed is aborted rather than closed, and the original
                // exception is rethrown.
                factory.Abort();
                throw;
            }
        }

        private T Target<T>(Func<ITargetService, AuthenticationToken, T> call)
        {
            // Target-service calls are buffered.
            return Wcf("TargetServiceAddress", false, call);
        }

        public TargetInformation TargetInformation()
        {
            // One WCF call per invocation; nothing is cached, and GetFeatures calls this too.
            return Target((service, token) => service.GetTargetInformation(token, this.webUrl));
        }

        public ReadOnlyCollection<int> GetMeetingInstances()
        {
            return Target((service, token) => service.GetInstanceIDs(token, this.webUrl)).AsReadOnly();
        }

        public string GetTemplateNameById(int id, int lcid)
        {
            return Target((service, token) => service.GetTemplateNameById(token, id, lcid));
        }

        public string GetTemplateNameByIdAndVersion(int id, int lcid, int compatibilityLevel)
        {
            return Target((service, token) => service.GetTemplateNameByIdAndVersion(token, id, lcid, compatibilityLevel));
        }

        public bool DeleteSiteCollection(string siteCollectionUrl)
        {
            return Target((service, token) => service.DeleteSiteCollection(token, siteCollectionUrl));
        }

        public Dictionary<Guid, PCSPFieldType> GetFieldsByLanguage(List<Guid> fieldIds, Uri siteCollectionUrl, int lcid, List<Guid> featureIds, ContentTypeFeatureFlags flags)
        {
            return Target((service, token) => service.GetFieldsByLanguageWithFeatures(token, fieldIds, siteCollectionUrl, lcid, featureIds, flags));
        }

        public Dictionary<Guid, PCSPFieldType> GetFieldsByLanguageAndVersion(List<Guid> fieldIds, Uri siteCollectionUrl, int lcid, int compatibilityLevel, List<Guid> featureIds, ContentTypeFeatureFlags flags)
        {
            return Target((service, token) => service.GetFieldsByLanguageWithFeaturesAndVersion(token, fieldIds, siteCollectionUrl, lcid, compatibilityLevel, featureIds, flags));
        }

        public Dictionary<string, Dictionary<string, ContentTypeInformation>> GetContentTypesInformation(List<string> contentTypeIds, Uri siteCollectionUrl, List<Guid> featureIds, ContentTypeFeatureFlags flags)
        {
            // Each inner dictionary is copied into a new Dictionary. A null inner value stays
            // null.
            return Target((service, token) => service.GetContentTypesInformationWithFeatures(token, contentTypeIds, siteCollectionUrl, featureIds, flags))
                .ToDictionary(type => type.Key, type => type.Value == null ? null : new Dictionary<string, ContentTypeInformation>(type.Value));
        }

        public Dictionary<string, Dictionary<string, ContentTypeInformation>> GetContentTypesInformationWithVersion(List<string> contentTypeIds, Uri siteCollectionUrl, List<Guid> featureIds, ContentTypeFeatureFlags flags, int compatibilityLevel)
        {
            return Target((service, token) => service.GetContentTypesInformationWithFeaturesAndVersion(token, contentTypeIds, siteCollectionUrl, featureIds, flags, compatibilityLevel))
                .ToDictionary(type => type.Key, type => type.Value == null ? null : new Dictionary<string, ContentTypeInformation>(type.Value));
        }

        public string GetListFeatureFieldsForTarget(int webTemplate, Guid? featureId, int listTemplate)
        {
            // The service's reply goes through Decompress before it is returned as text.
            return Target((service, token) => service.GetListFeatureFields(token, this.webUrl, webTemplate, featureId, listTemplate)).Decompress();
        }

        public string GetListFeatureFieldsByLanguage(int webTemplate, Guid? featureId, int listTemplate, int lcid)
        {
            // The by-language variants identify the target by lcid and send no web URL; the other
            // variants send this web's URL.
            return Target((service, token) => service.GetListFeatureFieldsByLanguage(token, lcid, webTemplate, featureId, listTemplate)).Decompress();
        }

        public string GetListFeatureFieldsByVersion(int webTemplate, Guid? featureId, int listTemplate, int compatibilityLevel)
        {
            return Target((service, token) => service.GetListFeatureFieldsByVersion(token, this.webUrl, webTemplate, featureId, listTemplate, compatibilityLevel)).Decompress();
        }

        public string GetListFeatureFieldsByLanguageAndVersion(int webTemplate, Guid? featureId, int listTemplate, int lcid, int compatibilityLevel)
        {
            return Target((service, token) => service.GetListFeatureFieldsByLanguageAndVersion(token, lcid, webTemplate, featureId, listTemplate, compatibilityLevel)).Decompress();
        }

        public string GetListBaseTypeFieldsForTarget(int baseType)
        {
            return Target((service, token) => service.GetListBaseTypeFields(token, this.webUrl, baseType)).Decompress();
        }

        public string GetListBaseTypeFieldsByLanguage(int baseType, int lcid)
        {
            return Target((service, token) => service.GetListBaseTypeFieldsByLanguage(token, lcid, baseType)).Decompress();
        }

        public string GetListBaseTypeFieldsByVersion(int baseType, int compatibilityLevel)
        {
            return Target((service, token) => service.GetListBaseTypeFieldsByVersion(token, this.webUrl, baseType, compatibilityLevel)).Decompress();
        }

        public string GetListBaseTypeFieldsByLanguageAndVersion(int baseType, int lcid, int compatibilityLevel)
        {
            return Target((service, token) => service.GetListBaseTypeFieldsByLanguageAndVersion(token, lcid, baseType, compatibilityLevel)).Decompress();
        }

        public RecycleBinItem CheckRecycleBinForItem(string dirName, string leafName, SPXSPRecycleBinItemType itemType)
        {
            return Target((service, token) => service.CheckRecycleBinForItem(token, this.webUrl, dirName, leafName, itemType));
        }

        public bool DeleteRecycleBinItem(Guid id)
        {
            return Target((service, token) => service.DeleteRecycleBinItem(token, this.webUrl, id));
        }

        /// <summary>
        /// Sends the package in chunks of chunkSize bytes to ContentTransferService (the job id of the first answer goes with
        /// the others); the answer to the last chunk is the import's result. If sending fails, the service is asked to remove
        /// what it received (Cleanup) and the error is thrown.
        /// </summary>
        public ImportResult Import(string packagePath, CopyOptions copyOptions, int chunkSize)
        {
            const string METHOD = "SharePointWSDataProvider.Import";
            Logger.MethodStart(METHOD, new object[] { packagePath, chunkSize });
            Guid? jobId = null;
            try
            {
                using (var package = new FileStream(packagePath, FileMode.Open, FileAccess.Read))
                {
                    ImportResult result = null;
                    // The loop runs at least once, so an empty package still sends one zero-length
                    // chunk. With Length 10 and chunkSize 4, it sends chunks at offsets 0, 4 and 8
                    // with lengths 4, 4 and 2.
                    for (long offset = 0; result == null || offset < package.Length; )
                    {
                        // The last chunk is shorter; the minimum fits in int because chunkSize
                        // does.
                        int length = (int)Math.Min(chunkSize, package.Length - offset);
                        // Every chunk travels on a fresh streamed channel, with its offset, its
                        // length and the package's total length.
                        result = Wcf<IContentTransferService, ImportResponse>("ContentTransferServiceAddress", true, (service, token) => service.Import(
                            new ImportRequest(token, this.webUrl.ToString(), copyOptions, new StreamWrapper(package, length), jobId, offset, length, package.Length))).ImportResult;
                        // The first request goes without a job id. Each later one carries the id
                        // of the answer before it.
                        jobId = result.ImportJobId;
                        offset += length;
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("{0} - Import of {1} failed: {2}", METHOD, packagePath, ex.Message), System.Diagnostics.TraceLevel.Error);
                // Cleanup is only asked for once some chunk has returned a job id. If Cleanup
                // itself throws, its exception propagates instead of the first one.
                if (jobId.HasValue)
                    Wcf<IContentTransferService, CleanupResponse>("ContentTransferServiceAddress", true, (service, token) => service.Cleanup(new CleanupRequest(token, jobId.Value)));
                throw;
            }
            finally
            {
                Logger.MethodEnd(METHOD);
            }
        }

        #endregion
    }
}
