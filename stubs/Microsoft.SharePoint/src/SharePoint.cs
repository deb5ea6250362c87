// Stand-in for the SharePoint server object model (namespace Microsoft.SharePoint): an in-memory
// farm of site collections, webs, lists, features and recycle bins with the members the transfer service calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : ExternalException
    {
        public SPException(string message) : base(message) { }
        public SPException(string message, int errorCode) : base(message, errorCode) { }
    }

    public class SPSite : IDisposable
    {
        private readonly SPSite data;
        private readonly Uri requested;
        /// <summary>Opens the site collection that holds <paramref name="url"/>, found through its web application's managed paths.</summary>
        public SPSite(string url)
        {
            requested = new Uri(url);
            data = Find(requested);
            if (data == null)
                throw new System.IO.FileNotFoundException("The site " + url + " could not be found in the Web application.");
            // Each SPSite opened by URL reuses the loaded site's RootWeb, feature collection and
            // recycle bin rather than copying them. A change made through one instance therefore
            // shows at once through every other instance on the same site collection. SharePoint
            // gives each SPSite its own SPWeb objects.
            ID = data.ID; Url = data.Url; RootWeb = data.RootWeb; CompatibilityLevel = data.CompatibilityLevel; WebApplication = data.WebApplication;
            ContentDatabase = data.ContentDatabase; Features = data.Features; RecycleBin = data.RecycleBin;
            ReadOnly = data.ReadOnly; ReadLocked = data.ReadLocked; WriteLocked = data.WriteLocked; AccessDenied = data.AccessDenied;
        }
        internal SPSite(SPWebApplication webApp, SPContentDatabase db, string url, SPWeb rootWeb, int compatibilityLevel)
        {
            data = this;
            WebApplication = webApp; ContentDatabase = db; Url = url.TrimEnd('/');
            CompatibilityLevel = compatibilityLevel;
            RootWeb = rootWeb; rootWeb.Site = this;
        }
        internal string Path { get { return new Uri(Url).AbsolutePath.Trim('/'); } }
        internal static SPSite Find(Uri u)
        {
            var app = SPWebApplication.Lookup(u);
            string path = app == null ? null : app.SitePath(u);
            return app == null ? null : app.Sites.FirstOrDefault(s => string.Equals(s.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        public static bool Exists(Uri url) { return Find(url) != null; }

        public Guid ID { get; private set; } = Guid.NewGuid();
        public string Url { get; private set; }
        public SPWeb RootWeb { get; private set; }
        public int CompatibilityLevel { get; private set; }
        public SPWebApplication WebApplication { get; private set; }
        public SPContentDatabase ContentDatabase { get; private set; }
        public bool ReadOnly { get; set; }
        public bool ReadLocked { get; set; }
        public bool WriteLocked { get; set; }
        public bool AccessDenied { get; set; }
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();
        public SPRecycleBinItemCollection RecycleBin { get; } = new SPRecycleBinItemCollection();

        /// <summary>The deepest web whose URL holds the URL this site was opened with.</summary>
        public SPWeb OpenWeb()
        {
            var web = RootWeb;
            foreach (var name in requested.AbsolutePath.Trim('/').Substring(data.Path.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var sub = web.Webs.FirstOrDefault(w => string.Equals(w.Name, Uri.UnescapeDataString(name), StringComparison.OrdinalIgnoreCase));
                if (sub == null) break;
                web = sub;
            }
            return web;
        }

        public void ConfirmUsage()
        {
            if (AccessDenied) throw new UnauthorizedAccessException("Access denied.");
        }

        public void Delete()
        {
            if (WriteLocked || ReadOnly) throw new SPException("The site collection is locked.");
            if (WebApplication.Sites.Remove(data)) ContentDatabase.CurrentSiteCount--;
        }

        public SPRecycleBinItemCollection GetRecycleBinItems(SPRecycleBinQuery query)
        {
            int start = query.ItemCollectionPosition == null ? 0 : query.ItemCollectionPosition.Index;
            var all = RecycleBin.Where(i => i.ItemState == query.ItemState).ToList();
            var page = new SPRecycleBinItemCollection(RecycleBin.bin, all.Skip(start).Take(query.RowLimit));
            if (start + query.RowLimit < all.Count) page.ItemCollectionPosition = new SPRecycleBinItemCollectionPosition(start + query.RowLimit);
            return page;
        }

        /// <summary>
        /// Dispose does nothing in this stub, because the farm lives in memory. SharePoint's
        /// SPSite.Dispose closes the site and frees what it holds.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        public SPWeb(string title, int webTemplateId, uint language) { Title = title; WebTemplateId = webTemplateId; Language = language; }
        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        /// <summary>The web's URL segment below its parent ("" for a root web).</summary>
        public string Name { get; set; } = "";
        public int WebTemplateId { get; private set; }
        public uint Language { get; private set; }
        public SPSite Site { get { return ParentWeb == null ? site : ParentWeb.Site; } internal set { site = value; } }
        private SPSite site;
        public SPWeb ParentWeb { get; set; }
        /// <summary>"/sites/a/sub" ("/" for the root web of the root site collection).</summary>
        public string ServerRelativeUrl { get { return ParentWeb == null ? "/" + Site.Path : ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + Name; } }
        /// <summary>The site collection's users and groups (kept by the root web).</summary>
        public List<SPUser> SiteUsers { get { return ParentWeb == null ? users : ParentWeb.SiteUsers; } }
        public List<SPGroup> SiteGroups { get { return ParentWeb == null ? groups : ParentWeb.SiteGroups; } }
        private readonly List<SPUser> users = new List<SPUser>();
        private readonly List<SPGroup> groups = new List<SPGroup>();
        public List<SPWeb> Webs { get; } = new List<SPWeb>();
        public SPPropertyBag Properties { get; } = new SPPropertyBag();
        public SPListCollection Lists { get; } = new SPListCollection();
        public SPFeatureCollection Features { get; } = new SPFeatureCollection();
        /// <summary>
        /// Dispose does nothing in this stub. SharePoint's SPWeb.Dispose closes the web and frees
        /// its resources.
        /// </summary>
        public void Dispose() { }
    }

    public class SPPropertyBag : StringDictionary { }

    public class SPListCollection : List<SPList>
    {
        public SPList this[string title]
        {
            get { return this.FirstOrDefault(l => l.Title == title) ?? throw new ArgumentException("List '" + title + "' does not exist."); }
        }
    }

    public class SPUser
    {
        public int ID { get; set; }
        public string LoginName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Sid { get; set; }
        public bool IsDomainGroup { get; set; }
    }

    public class SPGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int OwnerID { get; set; }
        public bool OwnerIsUser { get; set; } = true;
    }

    /// <summary>A list field: internal name, type, display name and the content-database column and row (ordinal) that hold it.</summary>
    public class SPField
    {
        public SPField(string internalName, string type, string title, string colName, int rowOrdinal = 0) { InternalName = internalName; TypeAsString = type; Title = title; ColName = colName; RowOrdinal = rowOrdinal; }
        public string InternalName { get; private set; }
        public string TypeAsString { get; private set; }
        public string Title { get; private set; }
        public string ColName { get; private set; }
        public int RowOrdinal { get; private set; }
    }

    public class SPView
    {
        public SPView(string title, bool defaultView, IEnumerable<string> viewFields) { Title = title; DefaultView = defaultView; ViewFields = viewFields.ToList(); }
        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; private set; }
        public bool DefaultView { get; private set; }
        public List<string> ViewFields { get; private set; }
    }

    public class SPList
    {
        public SPList(string title)
        {
            Title = title;
            foreach (var f in new[] { "ID Counter ID tp_ID", "Title Text Title nvarchar1", "ContentType Text Content_Type tp_ContentType", "FileLeafRef File Name tp_LeafName",
                "FileDirRef Lookup Path tp_DirName", "Created DateTime Created tp_Created", "Modified DateTime Modified tp_Modified",
                "Attachments Attachments Attachments tp_HasAttachment", "File_x0020_Type Text File_Type nvarchar2" }.Select(f => f.Split(' ')))
                Fields.Add(new SPField(f[0], f[1], f[2].Replace('_', ' '), f[3]));
        }
        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        /// <summary>The list template (100 generic list, 101 document library, ...).</summary>
        public int BaseTemplate { get; set; } = 100;
        public int BaseType { get { return BaseTemplate == 101 ? 1 : 0; } }
        public bool Hidden { get; set; }
        /// <summary>The root folder's URL below the web ("Shared Documents", "Lists/Tasks").</summary>
        public string Url { get; set; }
        public List<SPField> Fields { get; } = new List<SPField>();
        public List<SPView> Views { get; } = new List<SPView>();
        /// <summary>Items, folders and documents; FileDirRef is the folder's URL below the web.</summary>
        public SPListItemCollection Items { get; } = new SPListItemCollection();
        /// <summary>The content of documents and attachments ("Lists/Tasks/Attachments/1/a.txt"), by URL below the web.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds a field in the storage column and row asked for when no field of the list holds them; else, or when none is
        /// asked for, in the first free column of row 0 of that column's kind (for none asked, of the field type's:
        /// Text nvarchar, DateTime datetime, Boolean bit, Number float), as a farm does when a field is added.
        /// </summary>
        public void AddField(string internalName, string type, string title, string colName, int rowOrdinal)
        {
            Func<string, int, bool> free = (c, r) => !Fields.Any(x => x.ColName == c && x.RowOrdinal == r);
            if (string.IsNullOrEmpty(colName) || !free(colName, rowOrdinal))
            {
                string kind = string.IsNullOrEmpty(colName) ? new[] { "nvarchar", "datetime", "bit", "float" }[Math.Max(0, Array.IndexOf(new[] { "Text", "DateTime", "Boolean", "Number" }, type))]
                    : colName.TrimEnd("0123456789".ToCharArray());
                int n = 1;
                while (!free(kind + n, 0)) n++;
                colName = kind + n;
                rowOrdinal = 0;
            }
            Fields.Add(new SPField(internalName, type, title, colName, rowOrdinal));
        }
    }

    /// <summary>Items as field-name/value rows; Xml gives them as the rowset the list web service returns.</summary>
    public class SPListItemCollection : List<Dictionary<string, string>>
    {
        public string Xml
        {
            get
            {
                var x = new System.Text.StringBuilder("<xml xmlns:s='uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882' xmlns:dt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882' xmlns:rs='urn:schemas-microsoft-com:rowset' xmlns:z='#RowsetSchema'>");
                x.AppendFormat("<rs:data ItemCount='{0}'>", Count);
                foreach (var row in this)
                    x.Append("<z:row").Append(string.Concat(row.Select(f => " ows_" + f.Key + "='" + SecurityElement.Escape(f.Value) + "'"))).Append(" />");
                return x.Append("</rs:data></xml>").ToString();
            }
        }
    }

    public class SPFeature
    {
        public SPFeature(SPFeatureDefinition definition) { Definition = definition; }
        public Guid DefinitionId { get { return Definition.Id; } }
        public SPFeatureDefinition Definition { get; private set; }
    }

    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> features = new List<SPFeature>();
        public SPFeature this[Guid id] { get { return features.FirstOrDefault(f => f.DefinitionId == id); } }
        /// <summary>
        /// Add here takes a definition rather than a feature ID and does no check. Adding the same
        /// definition twice gives two entries, and the indexer then returns the first one.
        /// SharePoint refuses to activate a feature that is already active unless the call forces
        /// it.
        /// </summary>
        public SPFeature Add(SPFeatureDefinition definition) { var f = new SPFeature(definition); features.Add(f); return f; }
        public IEnumerator<SPFeature> GetEnumerator() { return features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Content type id: a hex string where a child appends two hex digits, or "00" and a GUID, to its parent.</summary>
    public struct SPContentTypeId
    {
        private readonly string id;
        public SPContentTypeId(string id) { this.id = id.ToUpperInvariant().Replace("0X", "0x"); }
        public SPContentTypeId Parent
        {
            get
            {
                if (id.Length <= 2) return this;
                int cut = id.Length >= 36 && id.Substring(id.Length - 34, 2) == "00" ? 34 : 2;
                return new SPContentTypeId(id.Substring(0, id.Length - cut));
            }
        }
        public override string ToString() { return id; }
        public override bool Equals(object o) { return o is SPContentTypeId && ((SPContentTypeId)o).id == id; }
        public override int GetHashCode() { return id.GetHashCode(); }
        public static bool operator ==(SPContentTypeId a, SPContentTypeId b) { return a.id == b.id; }
        public static bool operator !=(SPContentTypeId a, SPContentTypeId b) { return a.id != b.id; }
    }

    public enum SPRecycleBinItemState { FirstStageRecycleBin = 1, SecondStageRecycleBin = 2 }
    public enum SPRecycleBinItemType { File = 1, FileVersion, ListItem, List, Folder, FolderWithLists, Attachment }

    public class SPRecycleBinItem
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public SPRecycleBinItemType ItemType { get; set; }
        public SPRecycleBinItemState ItemState { get; set; } = SPRecycleBinItemState.FirstStageRecycleBin;
        public string DirName { get; set; }
        public string LeafName { get; set; }
    }

    public class SPRecycleBinItemCollectionPosition
    {
        internal SPRecycleBinItemCollectionPosition(int index) { Index = index; }
        internal int Index { get; private set; }
        public static SPRecycleBinItemCollectionPosition FirstPage { get { return new SPRecycleBinItemCollectionPosition(0); } }
    }

    public class SPRecycleBinQuery
    {
        public int RowLimit { get; set; } = 50;
        public SPRecycleBinItemState ItemState { get; set; } = SPRecycleBinItemState.FirstStageRecycleBin;
        public SPRecycleBinItemCollectionPosition ItemCollectionPosition { get; set; }
    }

    /// <summary>A page of a site's recycle bin (or the whole bin); Delete removes items from the bin itself.</summary>
    public class SPRecycleBinItemCollection : IEnumerable<SPRecycleBinItem>
    {
        internal readonly List<SPRecycleBinItem> bin, items;
        public SPRecycleBinItemCollection() { bin = items = new List<SPRecycleBinItem>(); }
        internal SPRecycleBinItemCollection(List<SPRecycleBinItem> bin, IEnumerable<SPRecycleBinItem> page) { this.bin = bin; items = page.ToList(); }
        public SPRecycleBinItemCollectionPosition ItemCollectionPosition { get; internal set; }
        public int Count { get { return items.Count; } }
        public void Add(SPRecycleBinItem item) { items.Add(item); }
        public void Delete(Guid[] ids)
        {
            var missing = ids.FirstOrDefault(id => !bin.Any(i => i.ID == id));
            if (missing != Guid.Empty) throw new ArgumentException("Item " + missing + " is not in the recycle bin.");
            bin.RemoveAll(i => ids.Contains(i.ID)); if (items != bin) items.RemoveAll(i => ids.Contains(i.ID));
        }
        public IEnumerator<SPRecycleBinItem> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
