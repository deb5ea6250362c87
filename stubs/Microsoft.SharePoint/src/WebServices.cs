// Stand-in for the farm's web front end (namespace Microsoft.SharePoint.SoapServer): the SOAP web services under a web's
// "_vti_bin" that the project's web-service client calls, the download of documents and attachments by URL, and StoragePoint's
// blob proxy page, answered from the in-memory farm. It listens (HttpListener) on the address that the host program's appSettings
// key "FarmWebServicesUrl" names (e.g. http://127.0.0.1:8737/) while the farm runs. A request's host reaches the web application
// that has it as an alternate URL (zone), and the URLs in the answers are that zone's. Operations:
//   Webs.asmx     GetWeb, GetWebCollection, GetAllSubWebCollection, GetActivatedFeatures (site collection's ids, tab, web's ids)
//   Lists.asmx    GetListCollection, GetList, GetListContentTypes, GetListItems (CAML Where with Eq/And/Or, scope, paging), GetAttachmentCollection
//   Views.asmx    GetViewCollection, GetView          UserGroup.asmx  GetUserCollectionFromSite, GetGroupCollectionFromSite
//   SiteData.asmx GetSiteUrl, GetURLSegments
//   GET <web>/    a page; GET <web>/<file URL> the document or attachment; GET .../_layouts/StoragePoint/proxy.ashx?op=getstream&ref=<Base64 blob id>
//                 the file named by the blob id in hex (upper case) in the folder of the appSettings key "StoragePointBlobFolder".
// A URL that is not a web gives 404, a missing list or view the farm's SOAP fault (errorcode 0x82000006 / 0x82000001).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Microsoft.SharePoint.SoapServer
{
    public class SoapServerException : Exception
    {
        public SoapServerException(string message, string errorCode) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; private set; }
    }

    internal static class FarmWebServices
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Ns = "http://schemas.microsoft.com/sharepoint/soap/",
            Directory = "http://schemas.microsoft.com/sharepoint/soap/directory/", Rs = "urn:schemas-microsoft-com:rowset", Z = "#RowsetSchema";
        private static HttpListener listener;

        /// <summary>Starts listening on the configured address; nothing is started without one.</summary>
        internal static void Start()
        {
            string prefix = ConfigurationManager.AppSettings["FarmWebServicesUrl"];
            if (string.IsNullOrEmpty(prefix)) return;
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    try { Answer(context); }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("Farm web services: " + ex);
                        context.Response.StatusCode = 500;
                    }
                    finally { context.Response.Close(); }
                }
            }) { IsBackground = true, Name = "Farm web services" }.Start();
        }

        private static void Answer(HttpListenerContext context)
        {
            Uri url = context.Request.Url, zone = new Uri(url.GetLeftPart(UriPartial.Authority));
            string path = Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/'), rest;
            int vti = path.IndexOf("/_vti_bin/", StringComparison.OrdinalIgnoreCase), layouts = path.IndexOf("/_layouts/", StringComparison.OrdinalIgnoreCase);
            SPWeb web = Web(url, vti >= 0 ? path.Substring(0, vti) : layouts >= 0 ? path.Substring(0, layouts) : path, out rest);
            if (web == null || (vti >= 0 || layouts >= 0) && rest.Length > 0)
                Send(context, 404, "text/plain", Encoding.UTF8.GetBytes("404 NOT FOUND"));
            else if (vti >= 0)
                Answer(context, zone, web);
            else if (layouts >= 0)
            {
                string file = !path.EndsWith("/_layouts/StoragePoint/proxy.ashx", StringComparison.OrdinalIgnoreCase) || context.Request.QueryString["op"] != "getstream" ? ""
                    : Path.Combine(ConfigurationManager.AppSettings["StoragePointBlobFolder"] ?? "", BitConverter.ToString(Convert.FromBase64String(context.Request.QueryString["ref"] ?? "")).Replace("-", ""));
                Send(context, File.Exists(file) ? 200 : 404, "application/octet-stream", File.Exists(file) ? File.ReadAllBytes(file) : new byte[0]);
            }
            else if (rest.Length == 0)
                Send(context, 200, "text/html", Encoding.UTF8.GetBytes("<html><head><title>" + System.Security.SecurityElement.Escape(web.Title) + "</title></head><body></body></html>"));
            else
            {
                byte[] content = web.Lists.Select(l => l.Files.TryGetValue(rest, out var c) ? c : null).FirstOrDefault(c => c != null);
                Send(context, content == null ? 404 : 200, "application/octet-stream", content ?? new byte[0]);
            }
        }

        /// <summary>The deepest web of the farm whose URL starts <paramref name="path"/>, with the rest of the path below it; null if no site collection holds the URL.</summary>
        private static SPWeb Web(Uri url, string path, out string rest)
        {
            rest = "";
            var site = SPSite.Find(new Uri(url, path + "/"));
            if (site == null) return null;
            var names = path.Trim('/').Substring(site.Path.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            SPWeb web = site.RootWeb;
            int n = 0;
            for (SPWeb sub; n < names.Length && (sub = web.Webs.FirstOrDefault(w => string.Equals(w.Name, names[n], StringComparison.OrdinalIgnoreCase))) != null; n++) web = sub;
            rest = string.Join("/", names.Skip(n));
            return web;
        }

        private static void Send(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static void Answer(HttpListenerContext context, Uri zone, SPWeb web)
        {
            XElement op = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            XNamespace ns = op.Name.Namespace;
            XElement response;
            try
            {
                var answer = Operation(op.Name.LocalName, zone, web, name => op.Elements().FirstOrDefault(e => e.Name.LocalName == name), ns);
                response = new XElement(ns + (op.Name.LocalName + "Response"), new XElement(ns + (op.Name.LocalName + "Result"), answer[0]), answer.Skip(1));
                Send(context, 200, "text/xml; charset=utf-8", Envelope(response));
            }
            catch (Exception ex)
            {
                var error = ex as SoapServerException ?? new SoapServerException(ex.Message, "0x80004005");
                response = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "Exception of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown."),
                    new XElement("detail", new XElement(Ns + "errorstring", error.Message), new XElement(Ns + "errorcode", error.ErrorCode)));
                Send(context, 500, "text/xml; charset=utf-8", Envelope(response));
            }
        }

        private static byte[] Envelope(XElement body)
        {
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body));
            return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>The result of an operation, then its out parameters (elements in the response's namespace <paramref name="ns"/>).</summary>
        private static object[] Operation(string name, Uri zone, SPWeb web, Func<string, XElement> parameter, XNamespace ns)
        {
            Func<string, SPList> list = n => FindList(web, parameter(n)?.Value);
            switch (name)
            {
                case "GetWeb":
                    string rest;
                    var webUrl = new Uri(parameter("webUrl").Value);
                    var target = Web(webUrl, Uri.UnescapeDataString(webUrl.AbsolutePath).TrimEnd('/'), out rest);
                    if (target == null || rest.Length > 0) throw new SoapServerException("The web " + webUrl + " does not exist.", "0x81070504");
                    return new object[] { WebNode(zone, target, true) };
                case "GetWebCollection":
                    return new object[] { new XElement(Ns + "Webs", web.Webs.Select(w => WebNode(zone, w, false))) };
                case "GetAllSubWebCollection":
                    return new object[] { new XElement(Ns + "Webs", AllWebs(web.Site.RootWeb).Select(w => WebNode(zone, w, false))) };
                case "GetActivatedFeatures":
                    return new object[] { string.Concat(web.Site.Features.Select(f => f.DefinitionId + ",")) + "\t" + string.Concat(web.Features.Select(f => f.DefinitionId + ",")) };
                case "GetListCollection":
                    return new object[] { new XElement(Ns + "Lists", web.Lists.Select(l => ListNode(web, l))) };
                case "GetList":
                    var schema = ListNode(web, list("listName"));
                    schema.Add(new XElement(Ns + "Fields", list("listName").Fields.Select(f => new XElement(Ns + "Field", new XAttribute("Name", f.InternalName),
                        new XAttribute("Type", f.TypeAsString), new XAttribute("DisplayName", f.Title), new XAttribute("ColName", f.ColName), new XAttribute("RowOrdinal", f.RowOrdinal)))));
                    return new object[] { schema };
                case "GetListContentTypes":
                    // The content types are fixed, chosen only by whether the list's template is
                    // 101: Document or Item, plus Folder. SharePoint's Lists.asmx instead returns
                    // the content types the list actually holds.
                    var types = list("listName").BaseTemplate == 101 ? new[] { "Document 0x0101", "Folder 0x0120" } : new[] { "Item 0x01", "Folder 0x0120" };
                    return new object[] { new XElement(Ns + "ContentTypes", types.Select(t => new XElement(Ns + "ContentType", new XAttribute("Name", t.Split(' ')[0]), new XAttribute("ID", t.Split(' ')[1])))) };
                case "GetListItems":
                    return new object[] { ListItems(zone, web, list("listName"), parameter) };
                case "GetAttachmentCollection":
                    var items = list("listName");
                    string folder = items.Url + "/Attachments/" + parameter("listItemID").Value + "/";
                    if (!items.Items.Any(i => i["ID"] == parameter("listItemID").Value)) throw new SoapServerException("Item does not exist.", "0x81020016");
                    return new object[] { new XElement(Ns + "Attachments", items.Files.Keys.Where(k => k.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                        .Select(k => new XElement(Ns + "Attachment", new Uri(zone, Server(web, k)).AbsoluteUri))) };
                case "GetViewCollection":
                    var lv = list("listName");
                    return new object[] { new XElement(Ns + "Views", lv.Views.Select(v => ViewNode(web, lv, v))) };
                case "GetView":
                    var lw = list("listName");
                    var view = lw.Views.FirstOrDefault(v => parameter("viewName") == null || parameter("viewName").Value.Length == 0 ? v.DefaultView : Guid.TryParse(parameter("viewName").Value, out var id) && v.ID == id)
                        ?? throw new SoapServerException("The specified view is invalid.", "0x82000001");
                    var viewNode = ViewNode(web, lw, view);
                    // The Query element is always empty and RowLimit is always a paged 30,
                    // whatever the view holds. SharePoint's Views.asmx GetView returns the view's
                    // own query and row limit.
                    viewNode.Add(new XElement(Ns + "Query"), new XElement(Ns + "ViewFields", view.ViewFields.Select(f => new XElement(Ns + "FieldRef", new XAttribute("Name", f)))),
                        new XElement(Ns + "RowLimit", new XAttribute("Paged", "TRUE"), "30"));
                    return new object[] { viewNode };
                case "GetUserCollectionFromSite":
                    return new object[] { new XElement(Directory + "GetUserCollectionFromSite", new XElement(Directory + "Users", web.SiteUsers.Select(u => new XElement(Directory + "User",
                        new XAttribute("ID", u.ID), new XAttribute("Sid", u.Sid ?? ""), new XAttribute("Name", u.Name ?? ""), new XAttribute("LoginName", u.LoginName),
                        new XAttribute("Email", u.Email ?? ""), new XAttribute("Notes", ""), new XAttribute("IsSiteAdmin", "False"), new XAttribute("IsDomainGroup", u.IsDomainGroup ? "True" : "False"), new XAttribute("Flags", 0))))) };
                case "GetGroupCollectionFromSite":
                    return new object[] { new XElement(Directory + "GetGroupCollectionFromSite", new XElement(Directory + "Groups", web.SiteGroups.Select(g => new XElement(Directory + "Group",
                        new XAttribute("ID", g.ID), new XAttribute("Name", g.Name), new XAttribute("Description", g.Description ?? ""), new XAttribute("OwnerID", g.OwnerID),
                        new XAttribute("OwnerIsUser", g.OwnerIsUser ? "True" : "False"))))) };
                case "GetSiteUrl":
                    var site = SPSite.Find(new Uri(parameter("Url").Value));
                    return new object[] { site == null ? 1 : 0, new XElement(ns + "siteUrl", site == null ? "" : new Uri(zone, "/" + site.Path).AbsoluteUri.TrimEnd('/')),
                        new XElement(ns + "siteId", site == null ? "" : site.ID.ToString("B").ToUpperInvariant()) };
                case "GetURLSegments":
                    return UrlSegments(new Uri(parameter("strURL").Value), ns);
                default:
                    // Any other operation raises a fault here. SharePoint's services also serve
                    // further operations, such as UpdateListItems of Lists.asmx.
                    throw new SoapServerException("The operation " + name + " is not served by this stand-in.", "0x80004001");
            }
        }

        private static IEnumerable<SPWeb> AllWebs(SPWeb web) { return new[] { web }.Concat(web.Webs.SelectMany(AllWebs)); }

        /// <summary>A list by title, id or URL (below the web or server-relative); the farm's fault if there is none.</summary>
        private static SPList FindList(SPWeb web, string name)
        {
            name = (name ?? "").Trim('/');
            Guid id;
            return web.Lists.FirstOrDefault(l => string.Equals(l.Title, name, StringComparison.OrdinalIgnoreCase) || Guid.TryParse(name, out id) && l.ID == id
                    || string.Equals(l.Url, name, StringComparison.OrdinalIgnoreCase) || string.Equals(Server(web, l.Url).TrimStart('/'), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new SoapServerException("List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.", "0x82000006");
        }

        /// <summary>The server-relative URL ("/sites/a/Lists/Tasks") of a URL below the web.</summary>
        private static string Server(SPWeb web, string below) { return web.ServerRelativeUrl.TrimEnd('/') + "/" + below; }

        private static XElement WebNode(Uri zone, SPWeb web, bool details)
        {
            var node = new XElement(Ns + "Web", new XAttribute("Title", web.Title), new XAttribute("Url", new Uri(zone, web.ServerRelativeUrl).AbsoluteUri.TrimEnd('/')));
            // Description is always empty in this stub, whereas SharePoint gives the web's own
            // description.
            if (details) node.Add(new XAttribute("Description", ""), new XAttribute("Language", web.Language), new XAttribute("Id", web.ID.ToString("B").ToUpperInvariant()));
            return node;
        }

        private static XElement ListNode(SPWeb web, SPList list)
        {
            // FeatureId is always empty, and Flags and both version limits are always 0, whatever
            // the list's settings. SharePoint reports the list's own values for these.
            return new XElement(Ns + "List", new XAttribute("ID", list.ID.ToString("B").ToUpperInvariant()), new XAttribute("Title", list.Title),
                new XAttribute("ServerTemplate", list.BaseTemplate), new XAttribute("BaseType", list.BaseType), new XAttribute("FeatureId", ""), new XAttribute("Flags", 0),
                new XAttribute("RootFolder", Server(web, list.Url)), new XAttribute("WebFullUrl", web.ServerRelativeUrl), new XAttribute("WebId", web.ID.ToString("B").ToUpperInvariant()),
                new XAttribute("ItemCount", list.Items.Count), new XAttribute("MajorVersionLimit", 0), new XAttribute("MajorWithMinorVersionsLimit", 0),
                new XAttribute("Hidden", list.Hidden ? "True" : "False"));
        }

        private static XElement ViewNode(SPWeb web, SPList list, SPView view)
        {
            return new XElement(Ns + "View", new XAttribute("Name", view.ID.ToString("B").ToUpperInvariant()), new XAttribute("DefaultView", view.DefaultView ? "TRUE" : "FALSE"),
                new XAttribute("DisplayName", view.Title), new XAttribute("Url", Server(web, list.Url) + "/" + view.Title.Replace(" ", "") + ".aspx"));
        }

        /// <summary>A field's value in a row as the list web service gives it; the URL fields are made server-relative (FileDirRef, FileRef) or absolute.</summary>
        private static string Value(Uri zone, SPWeb web, Dictionary<string, string> row, string field)
        {
            string dir = Server(web, row["FileDirRef"]).TrimStart('/'), fileRef = dir + "/" + row["FileLeafRef"];
            switch (field)
            {
                case "FileDirRef": return row["ID"] + ";#" + dir;
                case "FileRef": return row["ID"] + ";#" + fileRef;
                case "FileLeafRef": return row["ID"] + ";#" + row["FileLeafRef"];
                case "ServerUrl": return "/" + fileRef;
                case "EncodedAbsUrl": return new Uri(zone, "/" + fileRef).AbsoluteUri;
                default: return row.TryGetValue(field, out var value) ? value : null;
            }
        }

        /// <summary>
        /// The rows of a CAML query: the Where clause (Eq, And, Or on field values), the scope (the list's root folder, or with
        /// Scope="RecursiveAll" every row, "Recursive" every item), in ID order, a page of RowLimit rows after the Paging position.
        /// </summary>
        private static XElement ListItems(Uri zone, SPWeb web, SPList list, Func<string, XElement> parameter)
        {
            Func<XElement, string, XElement> first = (e, name) => e?.Descendants().FirstOrDefault(d => d.Name.LocalName == name);
            XElement where = first(parameter("query"), "Where"), options = parameter("queryOptions"), paging = first(options, "Paging");
            string scope = (string)first(options, "ViewAttributes")?.Attribute("Scope");
            var fields = parameter("viewFields")?.Descendants().Where(d => d.Name.LocalName == "FieldRef").Select(f => (string)f.Attribute("Name")).ToList();
            int after = paging == null ? 0 : int.Parse(((string)paging.Attribute("ListItemCollectionPositionNext")).Split('=').Last());
            // A missing, unparsable or non-positive rowLimit returns every matching row in one
            // page. SharePoint falls back to the default view's row limit instead.
            int limit = int.TryParse(parameter("rowLimit")?.Value, out var n) && n > 0 ? n : int.MaxValue;
            Func<XElement, Dictionary<string, string>, bool> match = null;
            // Only And, Or and Eq are evaluated. Eq compares the text after any "ID;#" prefix,
            // ignoring case, whatever the field type. Any other element, such as Neq, Contains or
            // Lt, raises a fault here, while SharePoint's CAML evaluates them.
            match = (c, row) => c.Name.LocalName == "And" ? c.Elements().All(x => match(x, row)) : c.Name.LocalName == "Or" ? c.Elements().Any(x => match(x, row))
                : c.Name.LocalName == "Eq" ? string.Equals((Value(zone, web, row, (string)first(c, "FieldRef").Attribute("Name")) ?? "").Split(new[] { ";#" }, 2, StringSplitOptions.None).Last(),
                    first(c, "Value").Value, StringComparison.OrdinalIgnoreCase)
                : throw new SoapServerException("The query element " + c.Name.LocalName + " is not served by this stand-in.", "0x80070057");
            var rows = list.Items.Where(r => scope == "RecursiveAll" || scope == "Recursive" ? scope == "RecursiveAll" || r["FSObjType"] == "0" : r["FileDirRef"] == list.Url)
                .Where(r => where == null || match(where.Elements().First(), r)).Where(r => int.Parse(r["ID"]) > after).ToList();
            var page = rows.Take(limit).ToList();
            var names = fields != null && fields.Count > 0 ? fields.Concat(new[] { "ID" }).Distinct() : null;
            return new XElement(Ns + "listitems", new XAttribute(XNamespace.Xmlns + "s", "uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882"),
                new XAttribute(XNamespace.Xmlns + "dt", "uuid:C2F41010-65B3-11d1-A29F-00AA00C14882"), new XAttribute(XNamespace.Xmlns + "rs", Rs), new XAttribute(XNamespace.Xmlns + "z", Z), "\n",
                new XElement(Rs + "data", new XAttribute("ItemCount", page.Count),
                    rows.Count > limit ? new XAttribute("ListItemCollectionPositionNext", "Paged=TRUE&p_ID=" + page.Last()["ID"]) : null,
                    page.Select(r => new object[] { "\n", new XElement(Z + "row", (names ?? r.Keys.Concat(new[] { "FileRef", "ServerUrl", "EncodedAbsUrl" }))
                        .Select(f => new { f, v = Value(zone, web, r, f) }).Where(x => x.v != null).Select(x => new XAttribute("ows_" + x.f, x.v))) }), "\n"), "\n");
        }

        /// <summary>Whether the URL is a web, a list or an item (folder, document) of the farm, and their ids.</summary>
        private static object[] UrlSegments(Uri url, XNamespace ns)
        {
            string rest;
            var web = Web(url, Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/'), out rest);
            var list = web?.Lists.FirstOrDefault(l => (rest + "/").StartsWith(l.Url + "/", StringComparison.OrdinalIgnoreCase));
            var item = list?.Items.FirstOrDefault(r => string.Equals(r["FileDirRef"] + "/" + r["FileLeafRef"], rest, StringComparison.OrdinalIgnoreCase));
            bool found = web != null && (rest.Length == 0 || list != null && (rest.Length == list.Url.Length || item != null));
            return new object[] { found ? "true" : "false", new XElement(ns + "strWebID", found ? web.ID.ToString("B") : ""), new XElement(ns + "strBucketWebID", found ? web.ID.ToString("B") : ""),
                new XElement(ns + "strListID", found && list != null ? list.ID.ToString("B") : ""), new XElement(ns + "strItemID", found && item != null ? item["ID"] : "") };
        }
    }
}
