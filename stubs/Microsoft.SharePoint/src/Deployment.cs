// Stand-in for the SharePoint content deployment API (namespace Microsoft.SharePoint.Deployment): import settings,
// the import run with its events (writing a package's objects into the in-memory farm), and the enums the transfer service maps onto its own contract enums.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Deployment
{
    public enum SPDeploymentStatus { Unknown, Started, InProgress, Compressing, Uncompressing, Completed, Canceled }
    public enum SPDeploymentErrorType { FatalError, Error, Warning, Information }
    public enum SPDeploymentObjectType { Site, Web, Folder, List, ListItem, File, Invalid }
    public enum SPIncludeSecurity { None, WssOnly, All }
    public enum SPUpdateVersions { Append = 1, Overwrite = 2, Ignore = 3 }
    public enum SPImportUserInfoDateTimeOption { None = 0, Replace = 1, ImportAll = 2 }

    public class SPImportSettings
    {
        public SPIncludeSecurity IncludeSecurity { get; set; }
        public SPUpdateVersions UpdateVersions { get; set; } = SPUpdateVersions.Append;
        public bool IgnoreWebParts { get; set; }
        public SPImportUserInfoDateTimeOption UserInfoDateTime { get; set; }
        public string FileLocation { get; set; }
        public bool FileCompression { get; set; }
        public string BaseFileName { get; set; }
        public string SiteUrl { get; set; }
    }

    public class SPDeploymentEventArgs : EventArgs
    {
        public SPDeploymentEventArgs(SPDeploymentStatus status, int processed, int total) { Status = status; ObjectsProcessed = processed; ObjectsTotal = total; }
        public SPDeploymentStatus Status { get; private set; }
        public int ObjectsProcessed { get; private set; }
        public int ObjectsTotal { get; private set; }
    }

    public class SPDeploymentObject
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public SPDeploymentObjectType Type { get; set; }
    }

    public class SPDeploymentErrorEventArgs : EventArgs
    {
        public SPDeploymentErrorEventArgs(SPDeploymentErrorType type, string message, string recommendation, SPDeploymentObject obj)
        { ErrorType = type; ErrorMessage = message; Recommendation = recommendation; DeploymentObject = obj; }
        public SPDeploymentErrorType ErrorType { get; private set; }
        public string ErrorMessage { get; private set; }
        public string Recommendation { get; private set; }
        public SPDeploymentObject DeploymentObject { get; private set; }
    }

    public class SPObjectImportedEventArgs : EventArgs { }

    /// <summary>
    /// Runs an import of a content-migration package folder (FileLocation) into the site collection of SiteUrl in the in-memory farm:
    /// the users of UserGroup.xml and the webs, lists, folders and list items of Manifest*.xml, placed by their server-relative URLs
    /// (webs first, then lists, folders parents first, then list items). A list item whose DocId is the id of a package file is a
    /// document: the file's versions give its content (the current one at its URL, earlier ones under "_vti_history/&lt;UI version&gt;/").
    /// Objects of other kinds (roles, content types, features, field templates, navigation, web-level folders and files) are passed
    /// over. An object whose web, list or parent folder is not there is reported as an Error and left out.
    /// </summary>
    public class SPImport : IDisposable
    {
        public SPImport(SPImportSettings settings) { Settings = settings; }
        public SPImportSettings Settings { get; private set; }

        public event EventHandler<SPDeploymentEventArgs> Started, Completed, Canceled, ProgressUpdated, Uncompressing;
        public event EventHandler<SPDeploymentErrorEventArgs> Error;
        public event EventHandler<SPObjectImportedEventArgs> ObjectImported;

        /// <summary>The row keys the import itself sets; fields of these names in the package are not written over them.</summary>
        private static readonly string[] Keys = { "ID", "FileLeafRef", "FileDirRef", "FSObjType", "UniqueId", "Attachments", "ContentType", "File_x0020_Type" };
        private readonly Dictionary<string, SPUser> users = new Dictionary<string, SPUser>();
        private ILookup<string, XElement> files;
        private SPSite site;
        private XElement current;
        private int processed, total;

        /// <summary>
        /// A package without Manifest.xml, or a SiteUrl that is no web of the farm, ends the run Canceled with a fatal error.
        /// Otherwise each object raises ObjectImported and ProgressUpdated, or Error, and the run ends Completed.
        /// </summary>
        public void Run()
        {
            Started?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.Started, 0, 0));
            string location = Settings.FileLocation ?? "";
            var url = new Uri(Settings.SiteUrl);
            site = SPSite.Find(url);
            string problem = !File.Exists(Path.Combine(location, "Manifest.xml")) ? "The package has no Manifest.xml."
                : site == null || Web(url.AbsolutePath) == null ? "The site " + Settings.SiteUrl + " does not exist." : null;
            if (problem != null)
            {
                Error?.Invoke(this, new SPDeploymentErrorEventArgs(SPDeploymentErrorType.FatalError, problem, null, null));
                Canceled?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.Canceled, 0, 0));
                return;
            }
            ImportUsers(Path.Combine(location, "UserGroup.xml"));
            var objects = Directory.GetFiles(location, "Manifest*.xml").SelectMany(f => XDocument.Load(f).Root.Elements().Where(e => e.Name.LocalName == "SPObject")).ToList();
            total = objects.Count;
            files = objects.Where(o => Type(o) == "SPFile").ToLookup(o => ((string)o.Attribute("Id") ?? "").ToLowerInvariant(), o => o.Elements().First());
            string[] order = { "SPWeb", "SPList", "SPDocumentLibrary", "SPPictureLibrary", "SPFolder", "SPListItem" };
            foreach (var o in objects.OrderBy(o => Array.IndexOf(order, Type(o)) < 0 ? order.Length : Array.IndexOf(order, Type(o))).ThenBy(o => ((string)o.Attribute("Url") ?? "").Length))
            {
                current = o;
                var e = o.Elements().FirstOrDefault();
                SPWeb web = Web((string)o.Attribute("ParentWebUrl"));
                problem = e == null ? null : Type(o) == "SPWeb" ? ImportWeb(e)
                    : order.Contains(Type(o)) && web == null ? "The web " + (string)o.Attribute("ParentWebUrl") + " does not exist."
                    : Type(o) == "SPFolder" ? ImportFolder(web, Below(web, (string)o.Attribute("Url")))
                    : Type(o) == "SPListItem" ? ImportListItem(web, e, location)
                    : order.Contains(Type(o)) ? ImportList(web, e) : null;
                if (problem != null)
                {
                    Report(SPDeploymentErrorType.Error, problem);
                    continue;
                }
                processed++;
                ObjectImported?.Invoke(this, new SPObjectImportedEventArgs());
                ProgressUpdated?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.InProgress, processed, total));
            }
            Completed?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.Completed, processed, total));
        }

        private void Report(SPDeploymentErrorType type, string message)
        {
            Guid id, parent;
            Guid.TryParse((string)current.Attribute("Id"), out id);
            Guid.TryParse((string)current.Attribute("ParentId"), out parent);
            string t = Type(current);
            var kind = t == "SPWeb" ? SPDeploymentObjectType.Web : t == "SPFolder" ? SPDeploymentObjectType.Folder : t == "SPListItem" ? SPDeploymentObjectType.ListItem
                : t.EndsWith("List") || t.EndsWith("Library") ? SPDeploymentObjectType.List : SPDeploymentObjectType.Invalid;
            Error?.Invoke(this, new SPDeploymentErrorEventArgs(type, message, null, new SPDeploymentObject { Id = id, ParentId = parent, Type = kind }));
        }

        /// <summary>Finds each package user in the site collection by login, or adds it with the next free id.</summary>
        private void ImportUsers(string file)
        {
            if (!File.Exists(file)) return;
            var siteUsers = site.RootWeb.SiteUsers;
            foreach (var u in XDocument.Load(file).Root.Elements().Where(e => e.Name.LocalName == "Users").Elements())
            {
                var user = siteUsers.FirstOrDefault(x => Same(x.LoginName, (string)u.Attribute("Login")));
                if (user == null)
                    siteUsers.Add(user = new SPUser { ID = siteUsers.Select(x => x.ID).Concat(site.RootWeb.SiteGroups.Select(g => g.ID)).DefaultIfEmpty(0).Max() + 1,
                        LoginName = (string)u.Attribute("Login"), Name = (string)u.Attribute("Name"), Email = (string)u.Attribute("Email"), IsDomainGroup = (string)u.Attribute("IsDomainGroup") == "true" });
                users[(string)u.Attribute("Id")] = user;
            }
        }

        private string ImportWeb(XElement e)
        {
            string url = Trim((string)e.Attribute("ServerRelativeUrl"));
            if (Web(url) != null) return null;
            int cut = url.LastIndexOf('/');
            SPWeb parent = Web(cut < 0 ? "" : url.Substring(0, cut));
            if (parent == null || cut < 0 && site.Path.Length > 0) return "The parent web of /" + url + " does not exist.";
            uint language = uint.Parse((string)e.Attribute("Language") ?? "1033");
            int template;
            try { template = FarmDescription.TemplateId((string)e.Attribute("WebTemplate"), language); }
            catch (SPException ex) { return ex.Message; }
            parent.Webs.Add(new SPWeb((string)e.Attribute("Title") ?? "", template, language) { Name = url.Substring(cut + 1), ParentWeb = parent });
            return null;
        }

        /// <summary>Adds the list at its root folder URL, or takes the list already there, and adds the package's fields it lacks.</summary>
        private string ImportList(SPWeb web, XElement e)
        {
            string url = Below(web, (string)e.Attribute("RootFolderUrl"));
            if (string.IsNullOrEmpty(url)) return "The list " + (string)e.Attribute("RootFolderUrl") + " is not below its web " + web.ServerRelativeUrl + ".";
            var list = web.Lists.FirstOrDefault(l => Same(l.Url, url));
            if (list == null)
                web.Lists.Add(list = new SPList((string)e.Attribute("Title")) { BaseTemplate = int.Parse((string)e.Attribute("BaseTemplate") ?? "100"), Hidden = (string)e.Attribute("Hidden") == "true", Url = url });
            foreach (var f in Children(e, "Fields", "Field").Where(f => !list.Fields.Any(x => x.InternalName == (string)f.Attribute("Name"))))
                list.AddField((string)f.Attribute("Name"), (string)f.Attribute("Type") ?? "Text", (string)f.Attribute("DisplayName") ?? (string)f.Attribute("Name"), (string)f.Attribute("ColName"), (int?)f.Attribute("RowOrdinal") ?? 0);
            return null;
        }

        /// <summary>Adds a folder row below its parent folder; a list's root folder and folders of a web outside its lists are passed over.</summary>
        private string ImportFolder(SPWeb web, string url)
        {
            SPList list = List(web, url);
            if (list == null || Same(url, list.Url) || Folder(list, url) != null) return null;
            int cut = url.LastIndexOf('/');
            string dir = Folder(list, url.Substring(0, cut));
            if (dir == null) return "The parent folder of " + Server(web, url) + " does not exist.";
            NewRow(list, (string)current.Attribute("Id"), dir, "1", "Folder")["FileLeafRef"] = url.Substring(cut + 1);
            return null;
        }

        /// <summary>
        /// Writes a list item, a document or a folder's fields into the list row at DirName/Name: an item gets the next ID and the
        /// leaf name "ID_.000", a document its name and the content of its file versions; attachments go under "Attachments/ID/".
        /// An item of the same UniqueId (a document of the same URL) already there is left as it is when UpdateVersions is Ignore,
        /// else its values and content are replaced.
        /// </summary>
        private string ImportListItem(SPWeb web, XElement e, string location)
        {
            string dirUrl = (string)e.Attribute("DirName"), name = (string)e.Attribute("Name"), docId = ((string)e.Attribute("DocId") ?? (string)e.Attribute("Id")).ToLowerInvariant();
            string version = (string)e.Attribute("Version") ?? "1.0", uniqueId = new Guid(docId).ToString("B").ToUpperInvariant();
            SPList list = List(web, Below(web, dirUrl));
            if (list == null) return "The list of " + dirUrl + "/" + name + " does not exist.";
            string dir = Folder(list, Below(web, dirUrl));
            if (dir == null) return "The folder " + dirUrl + " does not exist.";
            var fields = Children(e, "Fields", "Field").Concat(Children(e, "Versions", "ListItem").Where(v => (string)v.Attribute("Version") == version).SelectMany(v => Children(v, "Fields", "Field")));
            Func<string, Dictionary<string, string>> at = leaf => list.Items.FirstOrDefault(r => Same(r["FileDirRef"], dir) && Same(r["FileLeafRef"], leaf));
            if ((string)e.Attribute("DocType") == "Folder")
            {
                if (at(name) != null) SetFields(at(name), list, fields);
                return null;
            }
            XElement file = files[docId].FirstOrDefault();
            var versions = file == null ? new List<XElement>() : Children(file, "Versions", "File").DefaultIfEmpty(file).ToList();
            var attachments = Children(e, "Attachments", "Attachment").ToList();
            Func<XElement, string> content = f => Path.Combine(location, (string)f.Attribute("FileValue") ?? "");
            var missing = versions.Concat(attachments).FirstOrDefault(f => !File.Exists(content(f)));
            if (missing != null) return "The content of " + (string)missing.Attribute("Url") + " (" + (string)missing.Attribute("FileValue") + ") is not in the package.";

            var row = file != null ? at(name) : list.Items.FirstOrDefault(r => r["UniqueId"] == uniqueId);
            if (row != null && Settings.UpdateVersions == SPUpdateVersions.Ignore)
            {
                Report(SPDeploymentErrorType.Warning, "The item " + dir + "/" + row["FileLeafRef"] + " already exists and was not imported.");
                return null;
            }
            row = row ?? NewRow(list, docId, dir, "0", file != null ? "Document" : "Item");
            row["FileLeafRef"] = file != null ? name : row["ID"] + "_.000";
            row["_UIVersionString"] = version;
            row["_UIVersion"] = UIVersion(version).ToString();
            foreach (var who in new[] { "Author Author", "ModifiedBy Editor" }.Select(k => k.Split(' ')))
                if (users.TryGetValue((string)e.Attribute(who[0]) ?? "", out var user)) row[who[1]] = user.ID + ";#" + user.Name;
            SetFields(row, list, fields);
            foreach (var a in attachments)
            {
                list.Files[list.Url + "/Attachments/" + row["ID"] + "/" + (string)a.Attribute("Name")] = File.ReadAllBytes(content(a));
                row["Attachments"] = "1";
            }
            if (file == null) return null;
            row["File_x0020_Type"] = Path.GetExtension(name).TrimStart('.');
            var now = versions.FirstOrDefault(v => ((string)v.Attribute("Version") ?? "1.0") == version) ?? versions.Last();
            foreach (var v in versions)
                list.Files[(v == now ? "" : "_vti_history/" + UIVersion((string)v.Attribute("Version") ?? "1.0") + "/") + dir + "/" + name] = File.ReadAllBytes(content(v));
            return null;
        }

        /// <summary>
        /// Sets the values of the fields the list has (a field without a value is cleared) in the form the list web service gives them:
        /// user ids as "id;#name" of the imported users, Booleans as 1 or 0, dates as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        private void SetFields(Dictionary<string, string> row, SPList list, IEnumerable<XElement> fields)
        {
            foreach (var f in fields)
            {
                string name = (string)f.Attribute("Name"), value = (string)f.Attribute("Value");
                var field = list.Fields.FirstOrDefault(x => x.InternalName == name);
                if (field == null || Keys.Contains(name)) continue;
                DateTime when;
                if (value != null && field.TypeAsString.StartsWith("User"))
                    value = string.Join(";#", Regex.Matches(value, @"(\d+);").Cast<Match>().Select(m => users.TryGetValue(m.Groups[1].Value, out var u) ? u.ID + ";#" + u.Name : null).Where(v => v != null));
                else if (value != null && field.TypeAsString == "Boolean")
                    value = value == "1" || Same(value, "true") ? "1" : "0";
                else if (value != null && field.TypeAsString == "DateTime" && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out when))
                    value = when.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(value)) row.Remove(name);
                else row[name] = value;
            }
        }

        private static Dictionary<string, string> NewRow(SPList list, string uniqueId, string dir, string fsObjType, string contentType)
        {
            var row = new Dictionary<string, string> { { "ID", (list.Items.Select(r => int.Parse(r["ID"])).DefaultIfEmpty(0).Max() + 1).ToString() }, { "FileDirRef", dir },
                { "FSObjType", fsObjType }, { "UniqueId", new Guid(uniqueId).ToString("B").ToUpperInvariant() }, { "Attachments", "0" }, { "ContentType", contentType } };
            list.Items.Add(row);
            return row;
        }

        /// <summary>The web of the site collection at a server-relative URL; null if there is none.</summary>
        private SPWeb Web(string url)
        {
            string path = Trim(url);
            if (site.Path.Length > 0 && !(path + "/").StartsWith(site.Path + "/", StringComparison.OrdinalIgnoreCase)) return null;
            SPWeb web = site.RootWeb;
            foreach (var name in path.Substring(site.Path.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                if ((web = web.Webs.FirstOrDefault(w => Same(w.Name, name))) == null) return null;
            return web;
        }

        /// <summary>A server-relative URL as the URL below the web ("Lists/Tasks/a"); null if it is not below the web.</summary>
        private static string Below(SPWeb web, string url)
        {
            string path = Trim(url), own = Trim(web.ServerRelativeUrl);
            return own.Length == 0 ? path : (path + "/").StartsWith(own + "/", StringComparison.OrdinalIgnoreCase) ? path.Substring(own.Length).TrimStart('/') : null;
        }

        private static SPList List(SPWeb web, string url)
        {
            return url == null ? null : web.Lists.FirstOrDefault(l => Same(l.Url, url) || url.StartsWith(l.Url + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The list's own spelling of a folder URL below the web (its root or a folder row); null if there is no such folder.</summary>
        private static string Folder(SPList list, string url)
        {
            if (Same(url, list.Url)) return list.Url;
            var row = list.Items.FirstOrDefault(r => r["FSObjType"] == "1" && Same(r["FileDirRef"] + "/" + r["FileLeafRef"], url));
            return row == null ? null : row["FileDirRef"] + "/" + row["FileLeafRef"];
        }

        private static IEnumerable<XElement> Children(XElement e, string collection, string name)
        {
            return e.Elements().Where(c => c.Name.LocalName == collection).Elements().Where(c => c.Name.LocalName == name);
        }

        /// <summary>"2.1" as the UI version number 2 * 512 + 1.</summary>
        private static int UIVersion(string version)
        {
            var parts = version.Split('.');
            return int.Parse(parts[0]) * 512 + (parts.Length > 1 ? int.Parse(parts[1]) : 0);
        }

        private static string Server(SPWeb web, string below) { return web.ServerRelativeUrl.TrimEnd('/') + "/" + below; }
        private static string Type(XElement o) { return (string)o.Attribute("ObjectType") ?? ""; }
        private static string Trim(string url) { return (url ?? "").Trim('/'); }
        private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        public void Dispose() { }
    }
}
