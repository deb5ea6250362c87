// Stand-in for the SharePoint farm administration object model (namespace Microsoft.SharePoint.Administration):
// the local farm in memory, with its web service, web applications, content databases and feature definitions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        /// <summary>
        /// SPFarm.Local always gives this one in-memory farm, built when the class is first used;
        /// in SharePoint it is null on a server that has not joined a farm.
        /// </summary>
        private static readonly SPFarm local = new SPFarm();
        public static SPFarm Local { get { return local; } }

        /// <summary>The farm comes up: its content is loaded and its web front end answers (see FarmWebServices).</summary>
        private SPFarm() { Services.Add(new SPWebService()); FarmDescription.Load(this); SoapServer.FarmWebServices.Start(); }

        /// <summary>The farm's build: the farm description's, else the version of this assembly.</summary>
        public Version BuildVersion { get; internal set; } = typeof(SPFarm).Assembly.GetName().Version;
        public List<SPService> Services { get; } = new List<SPService>();
        public List<SPFeatureDefinition> FeatureDefinitions { get; } = new List<SPFeatureDefinition>();

        public List<SPFeatureDefinition> GetFeatureDefinitionsByVersion(int compatibilityLevel)
        {
            return FeatureDefinitions.Where(d => d.CompatibilityLevel == compatibilityLevel).ToList();
        }
    }

    public class SPFeatureDefinition
    {
        public SPFeatureDefinition(Guid id, string rootDirectory, int compatibilityLevel) { Id = id; RootDirectory = rootDirectory; CompatibilityLevel = compatibilityLevel; }
        public Guid Id { get; private set; }
        /// <summary>The feature's folder (holding feature.xml) in the hive's FEATURES folder.</summary>
        public string RootDirectory { get; private set; }
        public string DefaultResourceFile { get; set; }
        public int CompatibilityLevel { get; private set; }
    }

    public class SPService { public string Name { get; set; } }

    public class SPWebService : SPService
    {
        public List<SPWebApplication> WebApplications { get; } = new List<SPWebApplication>();
    }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }
    public enum SPPrefixType { WildcardInclusion, ExplicitInclusion }

    public class SPPrefix
    {
        public SPPrefix(string name, SPPrefixType type) { Name = name; PrefixType = type; }
        public string Name { get; private set; }
        public SPPrefixType PrefixType { get; private set; }
    }

    public class SPAlternateUrl
    {
        public SPAlternateUrl(string incomingUrl, SPUrlZone zone) { IncomingUrl = incomingUrl; UrlZone = zone; }
        public string IncomingUrl { get; private set; }
        public SPUrlZone UrlZone { get; private set; }
    }

    public class SPFormsAuthenticationProvider { public string MembershipProvider { get; set; } }
    public class SPWindowsAuthenticationProvider { public string ClaimProviderName { get; set; } }

    public class SPIisSettings
    {
        public AuthenticationMode AuthenticationMode { get; set; } = AuthenticationMode.Windows;
        public string MembershipProvider { get; set; }
        public SPFormsAuthenticationProvider FormsClaimsAuthenticationProvider { get; set; }
        public SPWindowsAuthenticationProvider WindowsClaimsAuthenticationProvider { get; set; }
    }

    public class SPContentDatabase
    {
        public string Name { get; set; }
        public int CurrentSiteCount { get; internal set; }
        public int MaximumSiteCount { get; set; } = 5000;
        public long Version { get; set; } = 16;
    }

    public class SPContentDatabaseCollection : List<SPContentDatabase> { }

    public class SPWebApplication
    {
        public SPWebApplication(string name, Uri url)
        {
            Name = name;
            AlternateUrls.Add(new SPAlternateUrl(url.GetLeftPart(UriPartial.Authority), SPUrlZone.Default));
            Sites = new SPSiteCollection(this);
        }

        public string Name { get; set; }
        public bool IsAdministrationWebApplication { get; set; }
        public bool UseClaimsAuthentication { get; set; }
        public List<SPPrefix> Prefixes { get; } = new List<SPPrefix>();
        public List<SPAlternateUrl> AlternateUrls { get; } = new List<SPAlternateUrl>();
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; } = new Dictionary<SPUrlZone, SPIisSettings>();
        public SPContentDatabaseCollection ContentDatabases { get; } = new SPContentDatabaseCollection();
        public SPSiteCollection Sites { get; private set; }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            var alt = AlternateUrls.FirstOrDefault(a => a.UrlZone == zone) ?? AlternateUrls.First();
            return new Uri(alt.IncomingUrl);
        }

        /// <summary>The web application one of whose alternate URLs has the authority of <paramref name="url"/>; null if none.</summary>
        public static SPWebApplication Lookup(Uri url)
        {
            return SPFarm.Local.Services.OfType<SPWebService>().SelectMany(w => w.WebApplications)
                .FirstOrDefault(a => a.AlternateUrls.Any(u => Uri.Compare(new Uri(u.IncomingUrl), url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0));
        }

        /// <summary>
        /// The server-relative path (no slashes at the ends) of the site collection that holds <paramref name="url"/>: the longest
        /// explicit managed path it lies in, or a wildcard managed path and the next segment, else the root.
        /// </summary>
        internal string SitePath(Uri url)
        {
            string path = Uri.UnescapeDataString(url.AbsolutePath).Trim('/'), best = "";
            foreach (var p in Prefixes)
            {
                string n = p.Name.Trim('/');
                if (n.Length == 0 || !(path + "/").StartsWith(n + "/", StringComparison.OrdinalIgnoreCase)) continue;
                string next = path.Substring(n.Length).TrimStart('/').Split('/')[0];
                string site = p.PrefixType == SPPrefixType.ExplicitInclusion ? path.Substring(0, n.Length) : next.Length == 0 ? null : path.Substring(0, n.Length + 1 + next.Length);
                if (site != null && site.Length > best.Length) best = site;
            }
            return best;
        }
    }

    public class SPSiteCollection : List<SPSite>
    {
        private readonly SPWebApplication webApp;
        internal SPSiteCollection(SPWebApplication webApp) { this.webApp = webApp; }

        /// <summary>Creates a site collection at the server-relative url in the first content database with room.</summary>
        public SPSite Add(string siteUrl, string title, string description, uint nLCID, int compatibilityLevel, string webTemplate,
            string ownerLogin, string ownerName, string ownerEmail, string secondaryContactLogin, string secondaryContactName, string secondaryContactEmail)
        {
            var url = new Uri(webApp.GetResponseUri(SPUrlZone.Default), siteUrl);
            if (SPSite.Exists(url))
                throw new SPException("Another site already exists at " + url);
            // SharePoint by default picks the database with the most room left below its maximum
            // site count. Here the order of the list decides instead, and databases at or over
            // their maximum are passed over.
            var db = webApp.ContentDatabases.FirstOrDefault(d => d.CurrentSiteCount < d.MaximumSiteCount);
            if (db == null) throw new SPException("No content database with room for another site.");
            int template = FarmDescription.TemplateId(webTemplate, nLCID);
            var root = new SPWeb(title, template, nLCID);
            var site = new SPSite(webApp, db, url.AbsoluteUri, root, compatibilityLevel);
            db.CurrentSiteCount++;
            Add(site);
            return site;
        }
    }
}
