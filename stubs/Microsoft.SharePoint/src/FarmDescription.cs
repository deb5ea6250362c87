// Stand-in for the SharePoint farm's configuration and content databases: fills the in-memory farm at start from the
// farm's hive (installed feature definitions, site templates) and from a farm description file (XML) that the host
// program's appSettings key "FarmDescription" names. Format (all attributes optional except the URLs):
//   <Farm BuildVersion="16.0.4351.1000">
//     <WebApplication Name="" Url="http://host" Claims="true" Administration="false">
//       <AlternateUrl Zone="Internet" Url="http://other-host" />
//       <Zone Zone="Internet" Authentication="Forms" MembershipProvider="name" />
//       <Prefix Name="sites" Type="WildcardInclusion" />
//       <ContentDatabase Name="" MaximumSiteCount="5000" Version="16" />
//       <Site Url="sites/a" CompatibilityLevel="15" ContentDatabase="" ReadOnly="false" ReadLocked="false" WriteLocked="false"
//             Title="" Template="1" Language="1033">       (the root web's attributes; <Web Name=""> nests sub-webs alike)
//         <Feature Id="guid" />  <Property Key="" Value="" />  <List Title=""><Item Field="value" /></List>
//         <Recycled Id="guid" Stage="1|2" Type="ListItem" DirName="" LeafName="" />
//         <User Id="1" Login="" Name="" Email="" Sid="" DomainGroup="false" />  <Group Id="" Name="" Description="" Owner="user id" />  (site collection)
//   A list: <List Title="" Template="100|101|..." Url="below the web" Hidden="false">, default Url "Lists/<Title>" (101: "<Title>"), holding
//     <Field Name="internal name" Type="Text|DateTime|Boolean|Number" DisplayName="" />  (besides the fields every list has)
//     <View Name="" Default="true" Fields="name,name" />
//     <Item Field="value"><Attachment Name="">content</Attachment></Item>  <Document Name="" Field="value">content</Document>
//     <Folder Name="" Field="value"> (items, documents and folders) </Folder>
//   Content is text (UTF-8). IDs (items from 1, GUIDs of sites, webs, lists and views) are given at load.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Configuration;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    internal static class FarmDescription
    {
        private const int TemplateNotFound = -2130575266;

        /// <summary>The hive ("web server extensions/16") under Program Files, which is "" under Mono: then relative to the working directory.</summary>
        internal static string Hive(params string[] parts)
        {
            return Path.Combine(new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Common Files", "Microsoft Shared",
                "web server extensions", typeof(SPFarm).Assembly.GetName().Version.Major.ToString() }.Concat(parts).ToArray());
        }

        /// <summary>The compatibility level of the installed features: 15 for hive 16, else the hive's version.</summary>
        private static readonly int level = Math.Min(typeof(SPFarm).Assembly.GetName().Version.Major, 15);

        internal static void Load(SPFarm farm)
        {
            string features = Hive("TEMPLATE", "FEATURES");
            if (Directory.Exists(features))
                foreach (var dir in Directory.GetDirectories(features).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Where(d => File.Exists(Path.Combine(d, "feature.xml"))))
                {
                    var doc = new XmlDocument();
                    doc.Load(Path.Combine(dir, "feature.xml"));
                    farm.FeatureDefinitions.Add(new SPFeatureDefinition(new Guid(doc.DocumentElement.GetAttribute("Id")), dir, level)
                        { DefaultResourceFile = A(doc.DocumentElement, "DefaultResourceFile", null) });
                }
            string file = ConfigurationManager.AppSettings["FarmDescription"];
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return;
            var farmXml = new XmlDocument();
            farmXml.Load(file);
            farm.BuildVersion = new Version(A(farmXml.DocumentElement, "BuildVersion", farm.BuildVersion.ToString()));
            var service = farm.Services.OfType<SPWebService>().First();
            foreach (XmlElement a in farmXml.DocumentElement.SelectNodes("WebApplication"))
            {
                var app = new SPWebApplication(A(a, "Name", ""), new Uri(a.GetAttribute("Url")))
                    { UseClaimsAuthentication = A(a, "Claims", "false") == "true", IsAdministrationWebApplication = A(a, "Administration", "false") == "true" };
                foreach (XmlElement e in a.SelectNodes("AlternateUrl"))
                    app.AlternateUrls.Add(new SPAlternateUrl(new Uri(e.GetAttribute("Url")).GetLeftPart(UriPartial.Authority), Zone(e)));
                foreach (XmlElement e in a.SelectNodes("Zone"))
                {
                    string provider = A(e, "MembershipProvider", null);
                    app.IisSettings[Zone(e)] = new SPIisSettings { AuthenticationMode = (AuthenticationMode)Enum.Parse(typeof(AuthenticationMode), A(e, "Authentication", "Windows")),
                        MembershipProvider = provider, FormsClaimsAuthenticationProvider = provider == null ? null : new SPFormsAuthenticationProvider { MembershipProvider = provider } };
                }
                foreach (XmlElement e in a.SelectNodes("Prefix"))
                    app.Prefixes.Add(new SPPrefix(e.GetAttribute("Name"), (SPPrefixType)Enum.Parse(typeof(SPPrefixType), A(e, "Type", "ExplicitInclusion"))));
                foreach (XmlElement e in a.SelectNodes("ContentDatabase"))
                    app.ContentDatabases.Add(new SPContentDatabase { Name = A(e, "Name", ""), MaximumSiteCount = int.Parse(A(e, "MaximumSiteCount", "5000")), Version = long.Parse(A(e, "Version", "16")) });
                foreach (XmlElement e in a.SelectNodes("Site"))
                {
                    var db = app.ContentDatabases.FirstOrDefault(d => d.Name == A(e, "ContentDatabase", d.Name));
                    var site = new SPSite(app, db, new Uri(app.GetResponseUri(SPUrlZone.Default), e.GetAttribute("Url")).AbsoluteUri, Web(e, farm, null),
                        int.Parse(A(e, "CompatibilityLevel", level.ToString())))
                        { ReadOnly = A(e, "ReadOnly", "false") == "true", ReadLocked = A(e, "ReadLocked", "false") == "true", WriteLocked = A(e, "WriteLocked", "false") == "true" };
                    foreach (XmlElement f in e.SelectNodes("Feature")) site.Features.Add(Definition(farm, f));
                    foreach (XmlElement u in e.SelectNodes("User"))
                        site.RootWeb.SiteUsers.Add(new SPUser { ID = int.Parse(u.GetAttribute("Id")), LoginName = u.GetAttribute("Login"), Name = A(u, "Name", ""),
                            Email = A(u, "Email", ""), Sid = A(u, "Sid", ""), IsDomainGroup = A(u, "DomainGroup", "false") == "true" });
                    foreach (XmlElement g in e.SelectNodes("Group"))
                        site.RootWeb.SiteGroups.Add(new SPGroup { ID = int.Parse(g.GetAttribute("Id")), Name = g.GetAttribute("Name"), Description = A(g, "Description", ""),
                            OwnerID = int.Parse(A(g, "Owner", "0")) });
                    foreach (XmlElement r in e.SelectNodes("Recycled"))
                        site.RecycleBin.Add(new SPRecycleBinItem { ID = new Guid(r.GetAttribute("Id")), DirName = r.GetAttribute("DirName"), LeafName = r.GetAttribute("LeafName"),
                            ItemState = A(r, "Stage", "1") == "2" ? SPRecycleBinItemState.SecondStageRecycleBin : SPRecycleBinItemState.FirstStageRecycleBin,
                            ItemType = (SPRecycleBinItemType)Enum.Parse(typeof(SPRecycleBinItemType), A(r, "Type", "ListItem")) });
                    db.CurrentSiteCount++;
                    app.Sites.Add(site);
                }
                service.WebApplications.Add(app);
            }
        }

        private static SPWeb Web(XmlElement e, SPFarm farm, SPWeb parent)
        {
            var web = new SPWeb(A(e, "Title", ""), int.Parse(A(e, "Template", "1")), uint.Parse(A(e, "Language", "1033"))) { Name = A(e, "Name", ""), ParentWeb = parent };
            foreach (XmlElement f in e.SelectNodes("Feature")) web.Features.Add(Definition(farm, f));
            foreach (XmlElement p in e.SelectNodes("Property")) web.Properties[p.GetAttribute("Key")] = p.GetAttribute("Value");
            foreach (XmlElement l in e.SelectNodes("List"))
            {
                string title = l.GetAttribute("Title");
                var list = new SPList(title) { BaseTemplate = int.Parse(A(l, "Template", "100")), Hidden = A(l, "Hidden", "false") == "true" };
                list.Url = A(l, "Url", list.BaseTemplate == 101 ? title : "Lists/" + title);
                foreach (XmlElement f in l.SelectNodes("Field"))
                    list.AddField(f.GetAttribute("Name"), A(f, "Type", "Text"), A(f, "DisplayName", f.GetAttribute("Name")), null, 0);
                foreach (XmlElement v in l.SelectNodes("View"))
                    list.Views.Add(new SPView(v.GetAttribute("Name"), A(v, "Default", "false") == "true", A(v, "Fields", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)));
                AddItems(list, l, list.Url);
                web.Lists.Add(list);
            }
            foreach (XmlElement w in e.SelectNodes("Web")) web.Webs.Add(Web(w, farm, web));
            return web;
        }

        /// <summary>Adds the items, documents and folders of a list or folder element (folder URL <paramref name="dir"/>) as rows, with the fields SharePoint keeps for each.</summary>
        private static void AddItems(SPList list, XmlElement parent, string dir)
        {
            foreach (XmlElement i in parent.ChildNodes.OfType<XmlElement>().Where(x => x.Name == "Item" || x.Name == "Document" || x.Name == "Folder"))
            {
                string id = (list.Items.Count + 1).ToString(), leaf = i.Name == "Item" ? id + "_.000" : i.GetAttribute("Name");
                var row = i.Attributes.Cast<XmlAttribute>().Where(x => x.Name != "Name").ToDictionary(x => x.Name, x => x.Value);
                var attachments = i.SelectNodes("Attachment").Cast<XmlElement>().ToList();
                row["ID"] = id; row["FileLeafRef"] = leaf; row["FileDirRef"] = dir; row["FSObjType"] = i.Name == "Folder" ? "1" : "0";
                row["UniqueId"] = Guid.NewGuid().ToString("B").ToUpperInvariant(); row["Attachments"] = attachments.Count > 0 ? "1" : "0";
                row["ContentType"] = i.Name == "Item" ? "Item" : i.Name;
                if (i.Name == "Document")
                {
                    row["File_x0020_Type"] = Path.GetExtension(leaf).TrimStart('.');
                    list.Files[dir + "/" + leaf] = System.Text.Encoding.UTF8.GetBytes(i.InnerText);
                }
                foreach (XmlElement a in attachments)
                    list.Files[list.Url + "/Attachments/" + id + "/" + a.GetAttribute("Name")] = System.Text.Encoding.UTF8.GetBytes(a.InnerText);
                list.Items.Add(row);
                if (i.Name == "Folder") AddItems(list, i, dir + "/" + leaf);
            }
        }

        private static SPFeatureDefinition Definition(SPFarm farm, XmlElement e)
        {
            var id = new Guid(e.GetAttribute("Id"));
            return farm.FeatureDefinitions.FirstOrDefault(d => d.Id == id) ?? new SPFeatureDefinition(id, null, level);
        }

        /// <summary>The ID of the site template "NAME#configuration" in the hive's webtemp*.xml for the language; SPException if it is not installed.</summary>
        internal static int TemplateId(string webTemplate, uint lcid)
        {
            string name = (webTemplate ?? "").Split('#')[0], dir = Hive("TEMPLATE", lcid.ToString(), "XML");
            var ids = !Directory.Exists(dir) ? Enumerable.Empty<string>() : Directory.GetFiles(dir, "webtemp*.xml").SelectMany(f =>
            {
                var doc = new XmlDocument();
                doc.Load(f);
                return doc.DocumentElement.SelectNodes("Template").Cast<XmlElement>().Where(t => string.Equals(t.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase)).Select(t => t.GetAttribute("ID"));
            });
            string id = ids.FirstOrDefault();
            if (id == null) throw new SPException("The template " + webTemplate + " is not installed for language " + lcid + ".", TemplateNotFound);
            return int.Parse(id);
        }

        private static SPUrlZone Zone(XmlElement e) { return (SPUrlZone)Enum.Parse(typeof(SPUrlZone), A(e, "Zone", "Default")); }
        private static string A(XmlElement e, string name, string otherwise) { return e.HasAttribute(name) ? e.GetAttribute(name) : otherwise; }
    }
}
