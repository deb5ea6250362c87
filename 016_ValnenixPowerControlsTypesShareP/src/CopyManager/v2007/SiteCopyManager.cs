/*
 * Builds one deployment package for a single source site from rows read out of the source content
 * database, then copies that site's lists and subsites and folds their packages into it.
 * Construction loads every source table at once into a shared dictionary and keeps the site's Webs
 * row. CopySite runs a chain of checks that throw status exceptions, creates the package builder,
 * adds folders, files, fields, content types, security, properties, navigation and features in a
 * fixed order, and compiles. Child list and site managers share the builder's temporary folder and
 * hand their builders back for merging, and Dispose releases the loaded tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Valnenix.Data;
using Valnenix.Diagnostics;
using CTypes = Valnenix.PowerControls.Types;
using MyProviders = Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using PCSPService = Service.Types;
using SPDeployment = Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using SharePointEnumTypes = Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    /// <summary>
    /// Created only through the master manager and used once: construct it, call CopySite, let the
    /// parent read Builder and the status severity, then Dispose. The status, severity, message and
    /// insert fields belong to the base class. This class writes them only in CopySite's catch
    /// blocks, and CopySubSites shows how a parent uses them to merge, send or stop.
    /// </summary>
    internal class SiteCopyManager : BaseCopyManager, IDisposable
    {
        /// <summary>
        /// The site being copied; it supplies ids, names, template, version capabilities and the
        /// child lists and webs copied in the second phase.
        /// </summary>
        private SharePointSite sourceSite;
        /// <summary>
        /// Parent container on the target in which duplicate webs and calendar lists are searched.
        /// When null, the duplicate check is skipped and the recurring-meeting check derives the
        /// calendar path from source paths instead.
        /// </summary>
        private SharePointWSSite targetSite;
        /// <summary>
        /// Leaf name of the new site under targetDirName; null or empty marks a site collection
        /// copy (see IsSiteCollectionCopy).
        /// </summary>
        private String targetLeafName;
        /// <summary>
        /// Used as the message insert of the status exceptions thrown by the checks, and handed
        /// unchanged to every subsite manager.
        /// </summary>
        private String targetDisplayName = string.Empty;
        /// <summary>
        /// Source tables keyed by "Webs", "AllDocs", "NavNodes", "Features", "Perms", "Groups",
        /// "RoleAssignment", "UserInfo", "GroupMembership" and "Roles". They are filled once by the
        /// constructor, read by the Add methods through these exact keys, and disposed by
        /// Dispose(true).
        /// </summary>
        private Dictionary<String, DataTable> sourceDataTables;
        /// <summary>
        /// First row of the "Webs" table, kept for the life of the manager; nearly every site
        /// setting handed to the builder is read from its columns.
        /// </summary>
        private DataRow sourceWebRow;
        /// <summary>
        /// RoleDefWebId of the Perms row whose ScopeId matches the web's ScopeId. It is used to
        /// reload roles when this web has none and is passed with every role assignment, both times
        /// through .Value, so those paths need that Perms row to have been found.
        /// </summary>
        private Nullable<Guid> roleDefinitionsWebId;
        /// <summary>
        /// Computed by SiteFeaturesCheck from the web's features, plus the site collection's
        /// features for a collection copy. CopySite reads it afterwards to choose how master page
        /// URLs are remapped.
        /// </summary>
        private SharePointEnumTypes.FeaturesFlags featuresFlags;
        /// <summary>
        /// Null until CopySite creates it after the checks pass. It is reset to null when the final
        /// severity is Abort or InstanceAndDescendents, so readers of Builder must expect null.
        /// </summary>
        private SPDeployment.IExportSitePackageBuilder builder;
        /// <summary>
        /// Target site that already holds a web with the same leaf name, or the target itself when
        /// the whole site collection already existed. When set, it receives the lists and subsites,
        /// hidden lists are not copied, and Pages list id filtering is not switched on by default.
        /// </summary>
        private SharePointWSSite existingSite;
        /// <summary>
        /// Guards Dispose so the tables are released at most once.
        /// </summary>
        protected bool disposed;

        // internal to only allow the master admin to create this class
        internal SiteCopyManager(
            MasterCopyManager masterCopyManager, 
            SharePointSite sourceSite, 
            SharePointWSSite targetSite, 
            String targetDirName,
            String targetLeafName, 
            String targetDisplayName)
            : base(masterCopyManager, targetDirName, string.Empty, CTypes.Enumerations.PowerControlsObjectType.Site)
        {
            this.sourceSite = sourceSite;
            this.targetSite = targetSite;
            this.targetLeafName = targetLeafName;
            this.targetDisplayName = targetDisplayName;
            // Loads all source tables before any copy step can run. GetSourceSiteCopyData logs and
            // rethrows its failures, so construction itself fails when the Webs row or another
            // required table cannot be read.
            this.GetSourceSiteCopyData();
        }

        /// <summary>
        /// The finalizer passes false, which only marks the instance disposed; the DataTables are
        /// released only by an explicit Dispose.
        /// </summary>
        ~SiteCopyManager()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Source path of the site, dir plus leaf, used in log messages.
        /// </summary>
        internal string SourceDirLeafName
        {
            get
            {
                
                return CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(this.sourceSite.DirName, this.sourceSite.LeafName);
            }
        }

        /// <summary>
        /// Target path of the new site, built from the target dir and leaf. It is the base for
        /// rewriting scopes, content type scopes, file paths and list locations, and the parent dir
        /// given to every list and subsite manager.
        /// </summary>
        internal string NewDirLeafName
        {
            get
            {

                return CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(this.targetDirName, this.targetLeafName);
            }
        }

        /// <summary>
        /// True when no leaf name was given, so the copy creates the site collection root itself.
        /// This skips the duplicate-name search, adds site-collection features to the feature
        /// check, and marks the master's collection status Copied on success.
        /// </summary>
        internal bool IsSiteCollectionCopy
        {
            get
            {

                return string.IsNullOrEmpty(this.targetLeafName);
            }
        }

        /// <summary>
        /// Read by the parent after CopySite to merge or send this site's package; null when the
        /// copy ended with Abort or InstanceAndDescendents severity.
        /// </summary>
        internal SPDeployment.IExportSitePackageBuilder Builder
        {
            get
            {


                return this.builder;
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Folds feature rows into flags by comparing each FeatureId with known feature ids; rows
        /// with any other id add nothing, and an empty table yields None. Several ids set the same
        /// flag, so rows for both publishing ids still yield only PublishingInfrastructure, while a
        /// table holding a publishing id and the sites-list id yields PublishingInfrastructure |
        /// SitesList.
        /// </summary>
        protected SharePointEnumTypes.FeaturesFlags GetSiteFeatures(DataTable featuresTable)
        {
            string methodName = "SiteCopyManager.GetSiteFeatures";
            Logger.MethodStart(methodName);

            try
            {
                SharePointEnumTypes.FeaturesFlags features = SharePointEnumTypes.FeaturesFlags.None;
                foreach (DataRow featureRow in featuresTable.Rows)
                {
                    Guid featureId = DbConvert.To<Guid>(featureRow["FeatureId"]);

                    if (featureId.Equals(MyProviders.Tables.Features.ENTERPRISE_SITE_COLLECTION_FEATURE)
                        || featureId.Equals(MyProviders.Tables.Features.ENTERPRISE_SITE_FEATURE))
                    {
                        features |= SharePointEnumTypes.FeaturesFlags.EnterpriseSiteCollection;
                    }
                    else if (featureId.Equals(MyProviders.Tables.Features.PUBLISHING_INFRASTRUCTURE_FEATURE)
                                 || featureId.Equals(MyProviders.Tables.Features.PUBLISHING_FEATURE))
                    {
                        features |= SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure;
                    }
                    else if (featureId.Equals(Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.PERFORMANCEPOINT_SERVICES)
                                || featureId.Equals(Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.PUBLISHING_FEATURE_2010))
                    {
                        // The PerformancePoint and 2010 publishing ids count as publishing too, so
                        // they also trigger the publishing checks in SiteFeaturesCheck and the
                        // root-level master page mapping in CopySite.
                        features |= SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure;
                    }
                    else if (featureId.Equals(MyProviders.Tables.Features.REPORT_CENTER_CREATION_2K7))
                    {
                        features |= SharePointEnumTypes.FeaturesFlags.ReportCenterCreation;
                    }
                    else if (featureId.Equals(MyProviders.Tables.Features.SITES_LIST_2K7))
                    {
                        features |= SharePointEnumTypes.FeaturesFlags.SitesList;
                    }
                    else if (featureId.Equals(Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.PUBLISHING_RESOURCES_2010))
                    {
                        features |= SharePointEnumTypes.FeaturesFlags.PublishingResources;
                    }
                }

                return features;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// With disposing true, every table in sourceDataTables is disposed and the references are
        /// dropped; with false only the flag is set. The flag makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.sourceWebRow != null)
                    {
                        sourceWebRow = null;
                    }

                    foreach (KeyValuePair<string, DataTable> item in this.sourceDataTables)
                    {
                        item.Value.Dispose();
                    }

                    this.sourceDataTables = null;
                }
                disposed = true;
            }
        }
        #endregion

        #region Site Processing

        /// <summary>
        /// Runs in two phases. The first, inside the try, checks the site and builds and compiles
        /// its package; a ProcessStatusException becomes this manager's status and severity, and
        /// any other exception becomes GenericError with Abort. The second copies lists and then
        /// subsites, but only when the severity is neither Abort nor InstanceAndDescendents. A
        /// duplicate site (severity Instance) is therefore not rebuilt but still has its children
        /// copied into the existing target site.
        /// </summary>
        internal void CopySite()
        {
            string methodName = "SiteCopyManager.CopySite";
            Logger.MethodStart(methodName);

            try
            {
                // The begin event is sent before any check, so the status report in the finally
                // block always follows a begin event for this site.
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                    this.sourceSite.FullDirName, 
                    this.sourceSite.DisplayName,
                    this.sourceSite.WebId, 
                    CTypes.Enumerations.PowerControlsObjectType.Site, 
                    SharePointEnumTypes.SharePointProcessStatus.CopyBegin);
                // When the site collection was already present, the existing target becomes the
                // home for the lists and subsites, and the Instance severity keeps the second
                // phase running.
                if (this.IsSiteCollectionCopy
                    && this.masterCopyManager.SiteCollectionCopyStatus == MasterCopyManager.SiteCollectionCopyStatusEnum.AlreadyExisted)
                {
                    this.existingSite = this.targetSite;
                    throw new ProcessStatusException(SharePointEnumTypes.SharePointProcessStatus.DuplicateObject, ProcessStatusSeverity.Instance);
                }
                // The order matters. The duplicate check may end the site as Instance before
                // anything else is done. SiteFeaturesCheck must come before the master URL logic
                // below because it sets featuresFlags. The template, feature and provisioning
                // checks throw InstanceAndDescendents, which drops the whole subtree.
                // RecurrenceMeetingSiteCheck catches and reports its own failures instead of
                // throwing them.
                this.SiteExistsCheck();
                this.SiteFeaturesCheck();
                this.SupportedSitesCheck();
                this.SiteProvisionedCheck();
                this.RecurrenceMeetingSiteCheck();

                // ThemeCheck catches its own errors; its outputs come back null when the theme was
                // judged unavailable on the target.
                string themeComposite, themeCss;
                this.ThemeCheck(
                    DbConvert.To<string>(this.sourceWebRow["DefTheme"]),
                    out themeComposite, 
                    out themeCss);

                // check path lengths
                MasterCopyManager.CheckPathLength(this.targetDirName, this.NewDirLeafName);

                // Single quotes in the path are doubled so the value stays a valid
                // DataTable.Select string literal; the same escaping is applied to the leaf name
                // in the AllDocs filter below.
                DataRow[] permRows = this.sourceDataTables["Perms"].Select(string.Format("{0} = '{1}'", "ScopeUrl", this.sourceSite.FullDirName.Replace("'", "''")));
                if ((permRows != null) && (permRows.Length > 0))
                {
                    DbConvert.To<Guid>(permRows[0]["ScopeId"]);
                    DbConvert.To<Guid>(permRows[0]["RoleDefWebId"]);
                }
                // A missing Author falls back to the admin user id, so the builder and
                // AddGhostDocuments always receive a value.
                Nullable<int> author = DbConvert.ToNullable<int>(this.sourceWebRow["Author"]);
                if (!author.HasValue)
                {
                    author = SharePointConstants.ADMIN_USER_ID;
                }
                Nullable<Guid> parentWebId = DbConvert.ToNullable<Guid>(this.sourceWebRow["ParentWebId"]);
                Nullable<Guid> navParentWebId = DbConvert.ToNullable<Guid>(this.sourceWebRow["NavParentWebId"]);
                // Unique navigation is recorded here only when NavParentWebId is set and equals
                // ParentWebId. AddWebStructure derives its own flag from NavParentWebId alone.
                bool hasUniqueNavigation = false;
                if (navParentWebId.HasValue)
                {
                    if (navParentWebId == parentWebId)
                    {
                        hasUniqueNavigation = true;
                    }
                }
                Nullable<Guid> webId = DbConvert.ToNullable<Guid>(this.sourceWebRow["Id"]);
                Nullable<Guid> firstUniqueParentWebId = DbConvert.ToNullable<Guid>(this.sourceWebRow["FirstUniqueAncestorWebId"]);
                bool hasPermissions = false;
                bool hasUniqueRoleDefinitions = false;
                // Equal ids mean the web is its own first unique ancestor, so it carries its own
                // permissions and role definitions. Nullable equality also treats two nulls as
                // equal, which sets both flags as well.
                if (firstUniqueParentWebId == webId)
                {
                    hasPermissions = true;
                    hasUniqueRoleDefinitions = true;
                }

                int siteFlags = DbConvert.To<int>(this.sourceWebRow["Flags"]);
                byte calendarViewOptions = DbConvert.To<byte>(this.sourceWebRow["CalendarViewOptions"]);

                int cultureID = DbConvert.To<int>(this.sourceWebRow["Locale"]);
                CultureInfo cultureInfo = null;
                // An invalid or unsupported Locale leaves cultureInfo null. The calendar default
                // then uses Sunday, and the builder gets an empty culture name.
                try
                {
                    cultureInfo = new CultureInfo(cultureID);
                }
                catch (Exception)
                {
                }
                // Change bit value of 7 (111) to 0 or DayOfWeek as specified by target's or source's culture.
                if ((calendarViewOptions & 7) == 7)
                {
                    // Example: options 0x2F (47) have all three low bits set, and the mask gives
                    // 0x28. A culture whose first day is Monday (1) then makes it 0x29, while no
                    // culture gives Sunday (0) and leaves 0x28. Values whose low three bits are
                    // not all set pass through unchanged.
                    calendarViewOptions &= 0xF8;
                    int day1 = cultureInfo != null
                        ? (int)cultureInfo.DateTimeFormat.FirstDayOfWeek
                        : (int)DayOfWeek.Sunday;
                    calendarViewOptions |= (byte)day1;
                }

                // These defaults are kept unless the target is version 14 or later and the source
                // is a SharePointSite2010; in that case the branch below reads them from the
                // source.
                short msoSecurity = 0;
                bool allowMultipleLanguages = false;
                string alternateLanguages = null;
                bool overwriteLanguages = false;
                bool fullUrlNavigation = true;
                bool publishingLinksSitesEnabled = false;
                // The version starts as ProductVersion and is replaced by UIVersion when the
                // source table has that column. The forced value below overrides both.
                int siteVersion = DbConvert.To<Int16>(this.sourceWebRow["ProductVersion"]);
                if (this.sourceWebRow.Table.Columns.Contains("UIVersion"))
                {
                    siteVersion = DbConvert.To<byte>(this.sourceWebRow["UIVersion"]);
                }
                // Save UI version 4 to target when copying 2007 to
                // 2010 Exp Environment
                if (this.masterCopyManager.IsCopyFrom2007To2010Exp)
                {
                    siteVersion = 4;
                }
                // Handle additions on the target
                if ((int)this.masterCopyManager.TargetSharePointVersion >= 14
                    && this.sourceSite is SharePointSite2010)
                {
                    msoSecurity = DbConvert.To<Int16>(this.sourceWebRow["ClientTag"]);
                    allowMultipleLanguages = DbConvert.To<bool>(this.sourceWebRow["AllowMUI"]);
                    // An empty or missing row from this extra table leaves alternateLanguages null
                    // and overwriteLanguages false.
                    using (DataTable sourceSiteRows = this.masterCopyManager.SourceDataProvider.GetWebsPlusForSite(this.sourceSite.SiteId, this.sourceSite.WebId))
                    {
                        if (sourceSiteRows != null && sourceSiteRows.Rows.Count > 0)
                        {
                            alternateLanguages = DbConvert.To<string>(sourceSiteRows.Rows[0]["AlternateMUICultures"]);
                            overwriteLanguages = DbConvert.To<bool>(sourceSiteRows.Rows[0]["OverwriteMUICultures"]);
                        }
                    }
                    // Bit 0x8000 of Flags sets fullUrlNavigation and bit 0x80000 sets
                    // publishingLinksSitesEnabled. Outside this branch fullUrlNavigation stays
                    // true whatever the flags hold.
                    fullUrlNavigation = (siteFlags & 0x8000) > 0;
                    publishingLinksSitesEnabled = (siteFlags & 0x80000) > 0;
                }
                // Selects the AllDocs row of the site itself, matched by its leaf name and the Web
                // object type. The welcome page and root folder below read element [0], so the
                // site's own row has to be present in AllDocs.
                DataRow[] sourceSiteRootAllDocsRows = this.sourceDataTables["AllDocs"].Select(
                    string.Format(
                            "{0} = '{1}' AND {2} = {3}",
                            "LeafName",
                            this.sourceSite.LeafName.Replace("'", "''"),
                            "Type",
                            (int)Valnenix.PowerControls.Types.SharePoint.Enumerations.FileSystemObjectType.Web));

                // Alternate header, CSS and script URLs are moved from the original source site
                // path to the original new target path; null or empty values are passed on
                // unchanged.
                string headerUrl = DbConvert.To<string>(this.sourceWebRow["AlternateHeaderUrl"]);
                if (!string.IsNullOrEmpty(headerUrl))
                {
                    headerUrl = MasterCopyManager.ConvertSourcePathToTargetPath(
                        headerUrl,
                        this.masterCopyManager.OriginalSourceSitePath,
                        this.masterCopyManager.OriginalNewTargetSiteDirLeafName);
                }
                string cssUrl = DbConvert.To<string>(this.sourceWebRow["AlternateCSSUrl"]);
                if (!string.IsNullOrEmpty(cssUrl))
                {
                    cssUrl = MasterCopyManager.ConvertSourcePathToTargetPath(
                        cssUrl,
                        this.masterCopyManager.OriginalSourceSitePath,
                        this.masterCopyManager.OriginalNewTargetSiteDirLeafName);
                }
                string customJSUrl = DbConvert.To<string>(this.sourceWebRow["CustomJSUrl"]);
                if (!string.IsNullOrEmpty(customJSUrl))
                {
                    customJSUrl = MasterCopyManager.ConvertSourcePathToTargetPath(
                        customJSUrl,
                        this.masterCopyManager.OriginalSourceSitePath,
                        this.masterCopyManager.OriginalNewTargetSiteDirLeafName);
                }
                // The target site collection path and source root-level site path feed
                // GetNewMasterUrlPath. The current URLs are kept so the update event below can
                // tell whether anything changed.
                string targLocUrlPath = this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath;
                string sourceRootUrlPath = this.sourceSite.GetRootLevelSiteFullUrl(this.sourceSite.SiteId);
                string currMasterUrl = DbConvert.To<string>(this.sourceWebRow["MasterUrl"]);
                string currCustMasterUrl = DbConvert.To<string>(this.sourceWebRow["CustomMasterUrl"]);
                string newMasterUrl = currMasterUrl;
                string newCustMasterUrl = currCustMasterUrl;
                // Enterprise or publishing sites, meeting workspaces excepted, may point at master
                // pages in the root-level site. Both root paths are therefore passed, and such
                // URLs are remapped under the target site collection. Other sites pass null roots,
                // so their URLs are remapped relative to the new site only.
                if ((((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.EnterpriseSiteCollection) == SharePointEnumTypes.FeaturesFlags.EnterpriseSiteCollection)
                    || ((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure) == SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure))
                    && this.sourceSite.WebTemplate != SharePointEnumTypes.SharePointSiteWebTemplate.MeetingWorkspaceSite)
                {
                    newMasterUrl = GetNewMasterUrlPath(currMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath);

                    //SearchPageFilterMasterGet
                    if (this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.SearchCenter
                        || this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.SearchCenterLite)
                    {
                        if (this.masterCopyManager.IsCopyFrom2007To2010Exp)
                        {
                            // For a search center copied to the 2010 experience, the custom master
                            // is swapped for minimal.master in the same folder. For example,
                            // "/sub/_catalogs/masterpage/custom.master" becomes
                            // "/sub/_catalogs/masterpage/minimal.master", and a URL with no slash
                            // becomes just "minimal.master".
                            currCustMasterUrl = currCustMasterUrl.Substring(0, currCustMasterUrl.LastIndexOf("/") + 1) + "minimal.master";
                            newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath);
                        }
                        else
                        {
                            newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath);
                        }
                    }
                    else
                    {
                        newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath);
                    }
                }
                else
                {
                    newMasterUrl = GetNewMasterUrlPath(currMasterUrl, this.sourceSite.FullDirName, null, this.NewDirLeafName, null);
                    //SearchPageFilterMasterGet
                    if (this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.SearchCenter
                            || this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.SearchCenterLite)
                    {
                        if (this.masterCopyManager.IsCopyFrom2007To2010Exp)
                        {
                            currCustMasterUrl = currCustMasterUrl.Substring(0, currCustMasterUrl.LastIndexOf("/") + 1) + "minimal.master";
                            newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, null, this.NewDirLeafName, null);
                        }
                        else
                        {
                            newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, null, this.NewDirLeafName, null);
                        }
                    }
                    else
                    {
                        newCustMasterUrl = GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, null, this.NewDirLeafName, null);
                    }
                }
                // Raise Master Page Update Event only if there is an update
                if (this.masterCopyManager.IsCopyFrom2007To2010Exp
                    && CTypes.SharePoint.SharePointStaticFunctions.AllowAutoMasterPageUpdate)
                {
                    // The comparison is ordinal against the original URLs, so the event is raised
                    // only when GetNewMasterUrlPath actually altered a path, including a change of
                    // case.
                    if (!newMasterUrl.Equals(currMasterUrl)
                        || !newCustMasterUrl.Equals(currCustMasterUrl))
                    {
                        this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                            sourceSite.FullDirName,
                            sourceSite.DisplayName,
                            sourceSite.WebId,
                            CTypes.Enumerations.PowerControlsObjectType.Site,
                            SharePointEnumTypes.SharePointProcessStatus.MasterPagesUpdated);
                    }
                }
                // SiteLogo
                string siteLogoUrl = DbConvert.To<string>(this.sourceWebRow["SiteLogoUrl"]);
                if (!string.IsNullOrEmpty(siteLogoUrl))
                {
                    siteLogoUrl = MasterCopyManager.ConvertSourcePathToTargetPath(
                        siteLogoUrl,
                        this.masterCopyManager.OriginalSourceSitePath,
                        this.masterCopyManager.OriginalNewTargetSiteDirLeafName);
                }
                // The welcome page comes from the site's own AllDocs row and is remapped to the
                // target path like the other URLs.
                string rootFile = DbConvert.To<string>(sourceSiteRootAllDocsRows[0]["WelcomePageUrl"]);
                if (!string.IsNullOrEmpty(rootFile))
                {
                    rootFile = MasterCopyManager.ConvertSourcePathToTargetPath(
                        rootFile,
                        this.masterCopyManager.OriginalSourceSitePath,
                        this.masterCopyManager.OriginalNewTargetSiteDirLeafName);
                }
                int templateId = DbConvert.To<Int32>(this.sourceWebRow["WebTemplate"]);
                int language = DbConvert.To<Int32>(this.sourceWebRow["Language"]);
                string templateName = null;
                // A level of 0 means the source gave no version and the target is not 2013, so the
                // template is looked up by id and language only; otherwise the level is added to
                // the lookup. The same rule picks the field and content type lookups later.
                int compatibilityLevel = this.GetSourceSiteCompatibilityLevel();
                if (compatibilityLevel == 0)
                {
                    templateName = masterCopyManager.TargetDataProvider.GetTemplateNameById(templateId, language);
                }
                else
                {
                    templateName = masterCopyManager.TargetDataProvider.GetTemplateNameByIdAndVersion(templateId, language, compatibilityLevel);
                }

                // All settings are passed by position. From the calendar options, bit 32 gives a
                // flag; bit 8 gives 1, else bit 16 gives 2, else 0; the low three bits give the
                // first-day value. From Flags, bits 1, 32, 64, 512 and 0x100000 pass as set, bits
                // 8, 128 and 256 pass inverted, and bit 2048 gives "Always", else 4096 "Never",
                // else "Automatic". Example: Flags 0x1809 gives true for bit 1, false for inverted
                // bit 8, and "Always" because 2048 is tested first.
                this.builder = SPDeployment.ExportPackageBuilderFactory.GetExportSitePackageBuilder(
                     this.masterCopyManager.TargetInformation,
                     this.temporaryFolder,
                     this.sourceSite.WebId,
                     this.masterCopyManager.TargetSiteCollectionUrl,
                     this.targetDirName,
                     this.targetLeafName,
                     this.sourceSite.Title,
                     author,
                     DbConvert.To<Int32>(this.sourceWebRow["Language"]),
                     cultureInfo != null ? cultureInfo.EnglishName : string.Empty,
                     DbConvert.To<Int16>(this.sourceWebRow["TimeZone"]),
                     DbConvert.To<string>(this.sourceWebRow["MetaInfo"], Encoding.UTF8),
                     DbConvert.To<System.DateTime>(this.sourceWebRow["TimeCreated"]),
                     DbConvert.To<Int32>(this.sourceWebRow["Locale"]),
                     DbConvert.To<Int32>(this.sourceWebRow["Locale"]),
                     DbConvert.To<string>(this.sourceWebRow["RequestAccessEmail"]),
                     DbConvert.To<Int16>(this.sourceWebRow["TimeZone"]),
                     DbConvert.To<bool>(this.sourceWebRow["Time24"]),
                     DbConvert.To<Int16>(this.sourceWebRow["CalendarType"]),
                     DbConvert.To<Int16>(this.sourceWebRow["AdjustHijriDays"]),
                     DbConvert.To<Int16>(this.sourceWebRow["Collation"]),
                     DbConvert.To<byte>(this.sourceWebRow["AltCalendarType"]),
                     (calendarViewOptions & 32) > 0,
                    (calendarViewOptions & 8) > 0
                        ? (Int16)1
                        : (calendarViewOptions & 16) > 0
                            ? (Int16)2
                            : (Int16)0,
                     DbConvert.To<Int16>(this.sourceWebRow["WorkDays"]),
                     DbConvert.To<Int16>(this.sourceWebRow["WorkDayStartHour"]),
                     DbConvert.To<Int16>(this.sourceWebRow["WorkDayEndHour"]),
                    (calendarViewOptions & 7),
                     DbConvert.To<string>(this.sourceWebRow["Description"]),
                    headerUrl,
                     DbConvert.To<Int16>(this.sourceWebRow["ProvisionConfig"]),
                    hasPermissions,
                    hasUniqueRoleDefinitions,
                    themeComposite,
                    themeCss,
                    templateName,
                    "Disabled",
                    true,
                     rootFile,
                    cssUrl,
                    DbConvert.To<string>(this.sourceWebRow["CustomizedCss"]),
                     customJSUrl,
                    false,
                     DbConvert.To<string>(this.sourceWebRow["SecurityProvider"]),
                    newMasterUrl,
                    newCustMasterUrl,
                     siteLogoUrl,
                     DbConvert.To<string>(this.sourceWebRow["SiteLogoDescription"]),
                    hasUniqueNavigation,
                     siteVersion,
                    msoSecurity,
                    allowMultipleLanguages,
                    alternateLanguages,
                    overwriteLanguages,
                     false,
                     false,
                    (siteFlags & 1) > 0,
                    (siteFlags & 8) == 0,
                    (siteFlags & 32) > 0,
                    (siteFlags & 64) > 0,
                    (siteFlags & 128) == 0,
                    (siteFlags & 256) == 0,
                    (siteFlags & 512) > 0,
                    (siteFlags & 2048) > 0
                    ? "Always"
                    : (siteFlags & 4096) > 0 ? "Never" : "Automatic",
                    (siteFlags & 0x100000) > 0,
                     fullUrlNavigation,
                     publishingLinksSitesEnabled,
                     this.masterCopyManager.Cache);

                // When the builder reports that a master URL is not inherited, it is recalculated
                // with both root paths whichever branch ran above. Root-level references of
                // non-publishing sites are therefore also remapped under the target site
                // collection.
                if (!this.builder.InheritsCustomMasterUrl())
                {
                    // update base class custMasterUrl
                    this.builder.SetCustomMasterUrl(GetNewMasterUrlPath(currCustMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath));
                }
                if (!this.builder.InheritsMasterUrl())
                {
                    // update base class masterUrl
                    this.builder.SetMasterUrl(GetNewMasterUrlPath(currMasterUrl, this.sourceSite.FullDirName, sourceRootUrlPath, this.NewDirLeafName, targLocUrlPath));
                }

                // The site's root folder becomes the parent of the ghost folders and the default
                // parent of every ghost file.
                Guid rootFolderId = DbConvert.To<Guid>(sourceSiteRootAllDocsRows[0]["Id"]);
                this.builder.AddRootFolder(
                    rootFolderId,
                    DbConvert.To<string>(sourceSiteRootAllDocsRows[0]["MetaInfo"], Encoding.UTF8),
                    DbConvert.To<System.DateTime>(sourceSiteRootAllDocsRows[0]["TimeCreated"]),
                    DbConvert.To<System.DateTime>(sourceSiteRootAllDocsRows[0]["TimeLastModified"]));

                // Returns folder ids keyed by folder path relative to the site. AddGhostDocuments
                // looks up each file's folder with that key and falls back to the root folder when
                // there is no match.
                Dictionary<string, Guid> ghostFolderIds = this.AddGhostFolders(
                    this.builder,
                    this.sourceSite.FullDirName,
                    this.NewDirLeafName,
                    this.NewDirLeafName,
                    string.Empty,
                    rootFolderId,
                    this.sourceSite.WebId,
                    this.sourceDataTables["AllDocs"]);

                // Files need the folders just added, so this step follows AddGhostFolders.
                this.AddGhostDocuments(ghostFolderIds, rootFolderId, author);
                // Needs to be before ContentTypes.
                this.AddFieldTemplates(language);
                this.AddContentTypes();
                // Roles are added before the role assignments that reference their ids.
                this.AddRoles();
                this.AddRoleAssignments();

                // The call with true returns at once, so only web-scoped receivers from the source
                // are written.
                this.AddEventReceivers(true);
                this.AddEventReceivers(false);

                // In case this is the target is 2010 do resx.
                if ((int)this.masterCopyManager.TargetSharePointVersion >= 14)
                {
                    this.AddResources();
                }
                this.AddProperties();
                // Every user, group and membership row loaded for the source site collection is
                // added, whether or not this web references it.
                foreach (DataRow userInfoRow in this.sourceDataTables["UserInfo"].Rows)
                {
                    this.masterCopyManager.AddUserToPackage(
                        this.builder,
                        Convert.ToInt32(userInfoRow["tp_ID"]));
                }
                foreach (DataRow groupRow in this.sourceDataTables["Groups"].Rows)
                {
                    this.masterCopyManager.AddGroupToPackage(
                        this.builder,
                        groupRow);
                }
                foreach (DataRow groupMembershipRow in this.sourceDataTables["GroupMembership"].Rows)
                {
                    this.builder.AddMemberToGroup(
                        DbConvert.To<Int32>(groupMembershipRow["GroupId"]),
                        DbConvert.To<Int32>(groupMembershipRow["MemberId"]));
                }
                // Navigation and features come last. A feature missing on the target can still
                // make AddFeatures throw, which stops the package from being compiled.
                this.AddWebStructure();
                this.AddFeatures();

                // A cancel here throws with Abort severity, which skips recording, compiling and
                // the second phase. The site is recorded as copied only past this point, so a
                // failed or cancelled site is never recorded on the master.
                if (this.masterCopyManager.CheckForCancel(methodName))
                {
                    throw new ProcessStatusException(SharePointEnumTypes.SharePointProcessStatus.UserCancelledOperation, ProcessStatusSeverity.Abort, "User cancelled before site copy.");
                }

                // add the copied sites's information to the master
                this.masterCopyManager.RecordCopiedSite(new CopiedSiteInformation(this.sourceSite.WebId, this.NewDirLeafName, language));

                // add the site to the package 
                if (this.IsSiteCollectionCopy)
                {
                    // Marking the collection Copied lets subsites skip the target
                    // publishing-feature check in SiteFeaturesCheck.
                    this.masterCopyManager.SiteCollectionCopyStatus = MasterCopyManager.SiteCollectionCopyStatusEnum.Copied;
                }
                // Compiling is the last step of the first phase; the compiled builder is what the
                // parent later merges or sends.
                this.builder.CompilePackage();
            }
            catch (ProcessStatusException pse)
            {
                // Status exceptions are expected outcomes. They are logged at Verbose level, and
                // their status, severity, messages and inserts become this manager's result.
                Logger.Write(
                    string.Format(
                    "{0} - ProcessStatusException '{1}' creating site {2}. Message={3}",
                    methodName,
                    pse.Status,
                    this.SourceDirLeafName,
                    string.IsNullOrEmpty(pse.Message) ? "none" : pse.Message),
                    System.Diagnostics.TraceLevel.Verbose);

                this.processStatus = pse.Status;
                this.processStatusSeverity = pse.Severity;
                this.processErrorMessages = pse.AdditionalMessages;
                this.processErrorInserts = pse.MessageInserts;
            }
            catch (Exception ex)
            {
                // Any other failure aborts with GenericError and Abort severity, which skips lists
                // and subsites and tells the parent loop to stop.
                Logger.Fail(string.Format("{0} - Exception creating site {1}: {2}", methodName, this.SourceDirLeafName, ex), false);

                this.processStatus = SharePointEnumTypes.SharePointProcessStatus.GenericError;
                this.processStatusSeverity = ProcessStatusSeverity.Abort;
            }
            finally
            {
                // Reports the final status for every outcome, success included, with any inserts
                // and messages carried by the exception.
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                    this.sourceSite.FullDirName,
                    this.sourceSite.DisplayName,
                    this.sourceSite.WebId,
                    this.sourceSite.ObjectType,
                    this.processStatus,
                    this.processErrorInserts,
                    this.processErrorMessages);

                // A duplicate also gets a completion event saying the item itself was not copied.
                if (this.processStatus == SharePointEnumTypes.SharePointProcessStatus.DuplicateObject)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.FullDirName,
                        this.sourceSite.DisplayName,
                        this.sourceSite.WebId,
                        this.sourceSite.ObjectType,
                        SharePointEnumTypes.SharePointProcessStatus.CopyCompletedDuplicateItemNotCopied);
                }
                // If this copy process ran into a process status result that has descendents, then null the 
                // builder so it is not sent to the master
                if (this.processStatusSeverity == ProcessStatusSeverity.Abort
                    || this.processStatusSeverity == ProcessStatusSeverity.InstanceAndDescendents)
                {
                    this.builder = null;
                }
            }

            // Second phase: lists first, then subsites, with cancellation checks between them.
            try
            {
                if (this.processStatusSeverity != ProcessStatusSeverity.Abort
                    && this.processStatusSeverity != ProcessStatusSeverity.InstanceAndDescendents)
                {
                    if (this.masterCopyManager.CheckForCancel(methodName))
                    {
                        return;
                    }

                    // determine which new site to pass the descendents
                    SharePointWSSite newTargetSite = null;
                    // Only a site found to exist already is used as the container for lists and
                    // subsites; otherwise null is passed down.
                    if (this.existingSite != null)
                    {
                        newTargetSite = this.existingSite;
                    }

                    if (newTargetSite != null)
                    {
                        // Switching the master's target provider and recurring meeting data makes
                        // the children's lookups run against the existing site.
                        this.masterCopyManager.ResetTargetDataProvider(newTargetSite.TargetDataProvider);
                        this.masterCopyManager.ResetTargetRecurringMeetingWorkspaceData();
                    }

                    // copy the lists and any streams and webparts
                    if (this.CopyLists(newTargetSite) == ProcessStatusSeverity.Abort)
                    {
                        // Only Abort from the lists ends the copy here; any other result,
                        // AllInstances included, lets the subsites proceed.
                        return;
                    }

                    if (this.masterCopyManager.CheckForCancel(methodName))
                    {
                        return;
                    }

                    // copy the subsites of the this site
                    this.CopySubSites(newTargetSite);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns 15 when the source platform version text starts with "15", and 14 for any other
        /// non-empty text; "14.0.0", for example, gives 14. When the source gives no version, a
        /// 2013 target yields 14 or 15 according to the target's own compatibility level. Every
        /// other case gives 0, which callers treat as a lookup without version.
        /// </summary>
        private int GetSourceSiteCompatibilityLevel()
        {
            /*
             *  15 - SharePoint 2013/2013 Experience (Default for 2013) Target: 15 (UIVersion 15)
             *   2 - Target: 14
	         *  14 - SharePoint 2010 Default/2010 Experience (Default for 2010) Target: 14 (UIVersion 4)/15 (if site or web app has WebTemplateSettings entry)
	         *  12 - SharePoint 2007 (Default for 2007) Target: 14 (UIVersion 4)
             */
            string methodName = "SiteCopyManager.GetSourceSiteCompatibilityLevel";
            Logger.MethodStart(methodName);

            int compatibilityLevel = 0;
            string platformVersion = this.sourceSite.PlatformVersion;
            if (!string.IsNullOrEmpty(platformVersion))
            {
                if (platformVersion.StartsWith("15"))
                {
                    compatibilityLevel = 15;
                }
                else
                {
                    compatibilityLevel = 14;
                }
            }
            else if (this.masterCopyManager.TargetSharePointVersion == SPDeployment.SharePointVersion.v2013)
            {
                if (this.masterCopyManager.TargetInformation.CompatibilityLevel == 14)
                {
                    compatibilityLevel = 14;
                }
                else
                {
                    Logger.Write(
                       string.Format(
                        "{0} - Setting compatibilityLevel to SharePoint 2013/2013 experience level.",
                        methodName),
                        System.Diagnostics.TraceLevel.Error);
                    compatibilityLevel = 15;
                }
            }

            Logger.MethodEnd(methodName);

            return compatibilityLevel;
        }

        private void ThemeCheck(string originalTheme, out string themeComposite, out string themedCssFolderUrlField)
        {
            string methodName = "SiteCopyManager.ThemeCheck";
            Logger.MethodStart(methodName, new object[] { originalTheme });

            themeComposite = originalTheme;
            themedCssFolderUrlField = null;

            try
            {
                if (string.IsNullOrEmpty(originalTheme))
                {
                    return;
                }

                // Make the ASSUMPTION that the MagicStrings are all the same for 2007 and 2010 themes that have custom css
                bool clearValue = false;
                if (this.masterCopyManager.SourceSharePointVersion == SPDeployment.SharePointVersion.v2007)
                {
                    string themeFile = originalTheme;
                    if (themeFile.Contains(" "))
                    {
                        string[] items = themeFile.Split(' ');
                        if (items != null && items.Length > 0)
                        {
                            themeFile = items[0];
                        }
                    }
                }
                else if ((int)this.masterCopyManager.SourceSharePointVersion >= 14)
                {
                    int magicStringPosition = originalTheme.LastIndexOf('#');
                    if (magicStringPosition < 0)
                    {
                        Logger.Write(
                            string.Format(
                                "{0} - Missing magic theme string - {1}",
                                methodName,
                                originalTheme),
                            System.Diagnostics.TraceLevel.Warning);
                        clearValue = true;
                    }
                    else
                    {
                        string themeCatalogFileName = originalTheme.Substring(magicStringPosition + 1, originalTheme.Length - magicStringPosition - 1);
                        if (originalTheme.Contains("#G#"))
                        {
                            themedCssFolderUrlField = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
                                            this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath,
                                            "_catalogs/theme",
                                            themeCatalogFileName);
                        }
                        else if (originalTheme.Contains("#W#") && (int)this.masterCopyManager.SourceSharePointVersion >= 15)
                        {
                            themedCssFolderUrlField = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
                                            this.masterCopyManager.TargetSiteCollectionUrlAbsolutePath,
                                            "_themes",
                                            themeCatalogFileName);
                        }
                        else
                        {
                            Logger.Write(
                            string.Format(
                                "{0} - Unknown magic theme string - {1}",
                                methodName,
                                originalTheme),
                            System.Diagnostics.TraceLevel.Warning);
                            clearValue = true;
                        }
                    }
                }

                // The target path check runs for every source version and is combined with any
                // earlier marker failure, so either one clears the theme.
                clearValue |= !this.masterCopyManager.PathExistsOnTarget(themedCssFolderUrlField);

                if (clearValue)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.DirName,
                        this.sourceSite.DisplayName,
                        this.sourceSite.WebId,
                        CTypes.Enumerations.PowerControlsObjectType.Site,
                        SharePointEnumTypes.SharePointProcessStatus.SiteThemeNotFoundOnTarget);
                    themeComposite = null;
                    themedCssFolderUrlField = null;
                }
            }
            catch (Exception ex)
            {
                // An exception reports the same status as a missing theme but leaves the outputs
                // as they were when it happened, so the original theme value can still be
                // returned.
                Logger.Write(
                            string.Format(
                                "{0} - Failed to get or update theme - {1}",
                                methodName,
                                ex.Message),
                            System.Diagnostics.TraceLevel.Warning);
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                       this.sourceSite.DirName,
                       this.sourceSite.DisplayName,
                       this.sourceSite.WebId,
                       CTypes.Enumerations.PowerControlsObjectType.Site,
                       SharePointEnumTypes.SharePointProcessStatus.SiteThemeNotFoundOnTarget);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Looks for a child web of the target parent whose leaf name equals the source leaf name,
        /// ignoring case. A match stores that site and throws DuplicateObject with Instance
        /// severity, so CopySite builds nothing for this site but still copies its lists and
        /// subsites into the match. No search happens without a target parent or for a whole site
        /// collection copy.
        /// </summary>
        private void SiteExistsCheck()
        {
            string methodName = "SiteCopyManager.SiteExistsCheck";
            Logger.MethodStart(methodName);

            try
            {

                if (this.targetSite == null)
                {
                    return;
                }

                if (this.IsSiteCollectionCopy)
                {
                    return;
                }

                ReadOnlyCollection<CTypes.IPowerControlsObject> existingSites = this.targetSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.Web);
                foreach (CTypes.IPowerControlsObject item in existingSites)
                {
                    SharePointWSSite existingSite = item as SharePointWSSite;
                    if (existingSite != null)
                    {
                        if (string.Compare(existingSite.LeafName, this.sourceSite.LeafName, true) == 0)
                        {
                            this.existingSite = existingSite;
                            throw new ProcessStatusException(SharePointEnumTypes.SharePointProcessStatus.DuplicateObject, ProcessStatusSeverity.Instance);
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// An unprovisioned source site ends with SiteNotProvisioned and InstanceAndDescendents
        /// severity, so neither it nor anything under it is copied. The target display name is the
        /// message insert.
        /// </summary>
        private void SiteProvisionedCheck()
        {
            string methodName = "SiteCopyManager.SiteProvisionedCheck";
            Logger.MethodStart(methodName);

            try
            {
                if (!this.sourceSite.Provisioned)
                {
                    throw new ProcessStatusException(
                        SharePointEnumTypes.SharePointProcessStatus.SiteNotProvisioned,
                        ProcessStatusSeverity.InstanceAndDescendents,
                        null,
                        new string[] { this.targetDisplayName });
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Sites built from the web database template are refused with WebTemplateNotSupported,
        /// which drops the site and its descendants.
        /// </summary>
        private void SupportedSitesCheck()
        {
            string methodName = "SiteCopyManager.SupportedSitesCheck";
            Logger.MethodStart(methodName);

            try
            {
                if (this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.WebDatabaseSite)
                {
                    throw new ProcessStatusException(
                        SharePointEnumTypes.SharePointProcessStatus.WebTemplateNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents,
                        null,
                        new string[] { this.targetDisplayName });
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Determines if the sites features are supported
        /// </summary>
        private void SiteFeaturesCheck()
        {
            string methodName = "SiteCopyManager.SiteFeaturesCheck";
            Logger.MethodStart(methodName);

            try
            {
                // Flags come from the web's own features. For a site collection copy, features
                // activated at site collection scope, requested with an empty web id, are added
                // too.
                this.featuresFlags = GetSiteFeatures(this.sourceDataTables["Features"]);

                if (this.IsSiteCollectionCopy)
                {
                    using (DataTable sourceSiteCollectionFeatures = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, Guid.Empty))
                    {
                        if (sourceSiteCollectionFeatures != null)
                        {
                            this.featuresFlags |= GetSiteFeatures(sourceSiteCollectionFeatures);
                        }
                    }
                }

                if ((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure) == SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure)
                {
                    // A collection copy of a publishing site from 2007 to version 14 or later is
                    // refused, and the target site collection is deleted before the exception is
                    // thrown.
                    if (this.IsSiteCollectionCopy)
                    {
                        /* SharePoint Publishing Portals are similar to Team sites when it comes to Title, URLs, and Groups. The main difference is the Pages library that has been provided for the 
                         * management of pages that contain organized content. There are more lists and libraries in these sites that as well. For the process of extracting a Publishing Portal, 
                         * since the Portal is similar to a team site, there is that option that will have to be flipped from the base site to a Publisinh Portal. This process is similar for 2010 
                         * to 2010 as well as from 2007 to 2010. The exact same functionality will be achieved with this feature.
                         * 
                         * Publishing Site - Publishing Pages - SharePoint - 2007 to 2010 -  Not supportd  2007 Default or EnterpriseSite -> 2007 PublishingFeature -> 2010 PublishingInfrastructure
                         * Publishing Site - Publishing Pages - SharePoint - 2010 to 2010 - Supported - 2010 13 default -> 2010 PublishingInfrastructure
                         */
                        if (this.masterCopyManager.SourceSharePointVersion == SPDeployment.SharePointVersion.v2007
                                && (int)this.masterCopyManager.TargetSharePointVersion >= 14)
                        {
                            this.masterCopyManager.TargetDataProvider.DeleteSiteCollection(this.masterCopyManager.TargetSiteCollectionUrl);

                            throw new ProcessStatusException(
                                SharePointEnumTypes.SharePointProcessStatus.PublishingSiteCollectionCopyNotSupported,
                                ProcessStatusSeverity.InstanceAndDescendents,
                                null,
                                new string[] 
                                { 
                                    this.targetDisplayName,
                                    SharePointEnumTypes.EnumUtils<SPDeployment.SharePointVersion>.GetDescription(this.masterCopyManager.SourceSharePointVersion),
                                    SharePointEnumTypes.EnumUtils<SPDeployment.SharePointVersion>.GetDescription(this.masterCopyManager.TargetSharePointVersion)
                                });
                        }
                    }
                    else
                    {
                        // A subsite going into a collection copied during this run skips the
                        // target check; any other subsite needs the target to list the publishing
                        // infrastructure feature.
                        if (this.masterCopyManager.SiteCollectionCopyStatus == MasterCopyManager.SiteCollectionCopyStatusEnum.Copied)
                        {
                            return;
                        }

                        HashSet<string> targetDBAllFeatures;
                        HashSet<string> targetDBSiteFeatures;
                        this.masterCopyManager.TargetDataProvider.GetFeatures(out targetDBAllFeatures, out targetDBSiteFeatures);

                        SharePointEnumTypes.FeaturesFlags targetFeatures = SharePointEnumTypes.FeaturesFlags.None;
                        // Matching is an exact string comparison with Guid.ToString, which gives
                        // the lowercase hyphenated form, so the target's feature set must hold ids
                        // in that form.
                        string publishingFeatureString = MyProviders.Tables.Features.PUBLISHING_INFRASTRUCTURE_FEATURE.ToString();
                        foreach (var item in targetDBAllFeatures)
                        {
                            if (item == publishingFeatureString)
                            {
                                targetFeatures |= SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure;
                                break;
                            }
                        }
                        if ((targetFeatures & SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure) != SharePointEnumTypes.FeaturesFlags.PublishingInfrastructure)
                        {
                            // throw target site level publishing infrastructure not active error
                            throw new ProcessStatusException(
                                SharePointEnumTypes.SharePointProcessStatus.TargetSitePublishingFeatureNotActivated, 
                                ProcessStatusSeverity.InstanceAndDescendents,
                                null,
                                new string[] { this.targetDisplayName });
                        }
                    }
                }

                // This case and the two that follow only add a report for the user; the copy
                // continues.
                if ((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.SitesList) == SharePointEnumTypes.FeaturesFlags.SitesList)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.FullDirName,
                        this.sourceSite.DisplayName, 
                        this.sourceSite.WebId,
                        this.sourceSite.ObjectType,
                        SharePointEnumTypes.SharePointProcessStatus.AdditionalItemsMayExistInTargetSitesLists,
                        Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.SITES_LIST_2K7.ToString());
                }
                if ((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.ReportCenterCreation) == SharePointEnumTypes.FeaturesFlags.ReportCenterCreation)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.FullDirName,
                        this.sourceSite.DisplayName,
                        this.sourceSite.WebId,
                        this.sourceSite.ObjectType,
                        SharePointEnumTypes.SharePointProcessStatus.AdditionalItemsMayExistInTargetReportSubsiteLists,
                        Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.REPORT_CENTER_CREATION_2K7.ToString());
                }
                if ((this.featuresFlags & SharePointEnumTypes.FeaturesFlags.PublishingResources) == SharePointEnumTypes.FeaturesFlags.PublishingResources)
                {
                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.FullDirName,
                        this.sourceSite.DisplayName,
                        this.sourceSite.WebId,
                        this.sourceSite.ObjectType,
                        SharePointEnumTypes.SharePointProcessStatus.AdditionalItemsMayExistInTargetReusableContentLists,
                        Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007.Tables.Features.PUBLISHING_RESOURCES_2010.ToString());
                }
                // Records repository and document center sites copied to version 14 or later also
                // only add a report.
                if (this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.RecordsRepository
                        || this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.DocumentCenter)
                {
                    if ((int)this.masterCopyManager.TargetSharePointVersion >= 14)
                    {
                        this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                        this.sourceSite.FullDirName,
                        this.sourceSite.DisplayName,
                        this.sourceSite.WebId,
                        this.sourceSite.ObjectType,
                        SharePointEnumTypes.SharePointProcessStatus.AdditionalWebpartsMayExistOnTargetPage);
                    }
                }
                // A 2007 my-site host going to version 15 or later is refused; for a collection
                // copy, the target site collection is deleted first.
                if (this.sourceSite.WebTemplate == SharePointEnumTypes.SharePointSiteWebTemplate.MySiteHost
                    && this.masterCopyManager.SourceSharePointVersion == SPDeployment.SharePointVersion.v2007
                    && (int)this.masterCopyManager.TargetSharePointVersion >= 15)
                {
                   if (IsSiteCollectionCopy)
                    {
                        this.masterCopyManager.TargetDataProvider.DeleteSiteCollection(masterCopyManager.TargetSiteCollectionUrl);
                    }
                    throw new ProcessStatusException(
                        SharePointEnumTypes.SharePointProcessStatus.MySiteHostSiteCollectionCopyNotSupported,
                        ProcessStatusSeverity.InstanceAndDescendents,
                        null,
                        new string[] {
                            this.targetDisplayName,
                            SharePointEnumTypes.EnumUtils<SPDeployment.SharePointVersion>.GetDescription(this.masterCopyManager.SourceSharePointVersion),
                            SharePointEnumTypes.EnumUtils<SPDeployment.SharePointVersion>.GetDescription(this.masterCopyManager.TargetSharePointVersion)});
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }


        /// <summary>
        /// Runs only when the master reports that the source is a recurring meeting workspace. It
        /// locates the calendar item behind the meeting series, copies it into a target Events list
        /// that accepts its content type, and stores on the master a RecurringMeetingInfo mapping
        /// the source calendar reference to the target one. Every failure is logged and reported as
        /// a progress status here, so the site copy itself always continues.
        /// </summary>
        private void RecurrenceMeetingSiteCheck()
        {
            string methodName = "SiteCopyManager.RecurrenceMeetingSiteCheck";
            Logger.MethodStart(methodName);

            try
            {
                // This only needs to be checked if a recurring Meeting Workspace gets copied.
                if (this.masterCopyManager.SourceWorkspaceType == SharePointEnumTypes.MeetingWorkspaceType.MeetingWorkspaceWithRecurrence)
                {
                    Guid sourceCalendarListGuid;
                    int sourceCalendarItemId;
                    SharePointList sourceCalendarList;
                    string sourceListGuidString, sourceCalendarInfoGuidAndItemId;
                    GetRecurringMeetingSourceCalendarInfo(out sourceCalendarInfoGuidAndItemId, out sourceListGuidString, out sourceCalendarListGuid, out sourceCalendarItemId, out sourceCalendarList);
                    // Without a source calendar list nothing can be copied; the status thrown here
                    // is caught below and only reported.
                    if (sourceCalendarList == null)
                    {
                        throw new ProcessStatusException(
                            SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem,
                            ProcessStatusSeverity.None,
                            string.Format("{0} - Failed to find the source calendar List when creating a calendar Item for a Recurring Meeting Workspace.", methodName));
                    }

                    if (this.targetSite != null)
                    {
                        ReadOnlyCollection<CTypes.IPowerControlsObject> existingCalendarLists = this.targetSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.List);
                        SharePointWSList targetCalendarList = null;

                        CTypes.IPowerControlsObject sourceCalendarItemCpo;
                        // The item must load from the source list; the finally block disposes it
                        // whatever the outcome.
                        if (sourceCalendarList.GetItemById(sourceCalendarItemId, out sourceCalendarItemCpo))
                        {
                            try
                            {
                                // The item's content type id is parsed once and then tested
                                // against each candidate list below.
                                ContentTypeIdInfo sourceCalendarItemInfo = CTypes.SharePoint.SharePointStaticFunctions.GetContentTypeIdInfo(((SharePointItem)sourceCalendarItemCpo).ContentTypeId);

                                // The first Events list whose content types accept the item's
                                // content type is chosen. TargetListInfo is set to each candidate
                                // before ContentTypeAllowedInTarget is asked, and it stays set to
                                // the last candidate checked.
                                foreach (CTypes.IPowerControlsObject item in existingCalendarLists)
                                {
                                    SharePointWSList wsList = item as SharePointWSList;
                                    if (wsList != null && wsList.ListServerTemplate == CTypes.SharePoint.Enumerations.SharePointListServerTemplate.Events)
                                    {
                                        this.masterCopyManager.TargetListInfo = new TargetListInfo(wsList);

                                        if (this.masterCopyManager.ContentTypeAllowedInTarget(sourceCalendarItemInfo, false))
                                        {
                                            targetCalendarList = wsList;
                                            break;
                                        }
                                    }
                                }

                                if (targetCalendarList == null)
                                {
                                    throw new ProcessStatusException(
                                        SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteCopyNeedsCalendarList,
                                        ProcessStatusSeverity.None,
                                        string.Format("{0} - Failed to find the target calendar List when creating a calendar Item for a Recurring Meeting Workspace.", methodName));
                                }

                                this.AddRecurringMeetingCalendarItem(targetCalendarList, sourceCalendarItemId, sourceCalendarList, sourceCalendarItemCpo);
                            }
                            finally
                            {
                                IDisposable sourceCalendarItemDisposable = sourceCalendarItemCpo as IDisposable;
                                if (sourceCalendarItemDisposable != null)
                                {
                                    sourceCalendarItemDisposable.Dispose();
                                }
                                sourceCalendarItemCpo = null;
                            }
                        }
                        else
                        {
                            throw new ProcessStatusException(
                                SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem,
                                ProcessStatusSeverity.None,
                                string.Format("{0} - Failed to find the source calendar Item when creating a calendar Item for a Recurring Meeting Workspace.", methodName));
                        }

                        // Get the newly created calendar item's id in the target
                        string targetSiteUrl = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(targetCalendarList.WebFullUrl, this.targetLeafName);   // the new target's site path
                        // Looks for the new item by the expected path of the new site, built from
                        // the target list's web URL and the target leaf name.
                        Nullable<int> targetCalendarItemId = GetRecurringTargetCalendarItemId(targetCalendarList, targetSiteUrl);

                        if (targetCalendarItemId.HasValue)
                        {
                            // Rewrites the source reference for the target. Example:
                            // "A:B:{G1}:Item:5" with target list id G2 and new item 9 becomes
                            // "A:B:{G2}:Item:9". The braces stay because only the text inside them
                            // was kept as the source list id, and the target id is upper-cased
                            // before it is substituted.
                            string newListId = targetCalendarList.Id.ToString().ToUpper();
                            string compositeTargetCalendarInfoGuidAndItemId = sourceCalendarInfoGuidAndItemId.Replace(sourceListGuidString, newListId);
                            compositeTargetCalendarInfoGuidAndItemId = compositeTargetCalendarInfoGuidAndItemId.Replace("Item:" + sourceCalendarItemId.ToString(), "Item:" + targetCalendarItemId.ToString());
                            this.masterCopyManager.RecurringMeetingInfo =
                                new RecurringMeetingInfo(
                                    sourceCalendarInfoGuidAndItemId,
                                    CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(sourceCalendarList.FullDirName),
                                    sourceCalendarList.DisplayName,
                                    compositeTargetCalendarInfoGuidAndItemId,
                                    CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(targetCalendarList.AbsolutePath),
                                    targetCalendarList.DisplayName);
                        }
                        else
                        {
                            // When the new item is not found, the source reference is kept and
                            // only the target list path and name change.
                            Logger.Write(
                            string.Format(
                                "{0} - Failed to find newly created calendar itemId in {1}.  Continuing with recurring MWS copy and only updating the target's calendar list path.",
                                methodName,
                                targetCalendarList.WebFullUrl),
                            System.Diagnostics.TraceLevel.Verbose);
                            this.masterCopyManager.RecurringMeetingInfo =
                                new RecurringMeetingInfo(
                                    sourceCalendarInfoGuidAndItemId,
                                    CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(sourceCalendarList.FullDirName),
                                    sourceCalendarList.DisplayName,
                                    sourceCalendarInfoGuidAndItemId,
                                    CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(targetCalendarList.AbsolutePath),
                                    targetCalendarList.DisplayName);
                        }
                    }
                    else
                    {
                        // Without a target parent, the target list path is derived by moving the
                        // source list path from the source web to the parent path of the new site.
                        // Example: new site "sites/a/meet" gives target web path "/sites/a".
                        string targetUrl, sourceSiteUrl = CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(this.masterCopyManager.GetSourceWebUrl(sourceCalendarList.SiteId, sourceCalendarList.WebId)); // the source list's web path
                        int charPos = this.NewDirLeafName.LastIndexOf('/');
                        string targetWebPath = CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(this.NewDirLeafName.Substring(0, charPos)); // the new target's site path
                        targetUrl = MasterCopyManager.GetTargetSubFolderDirPath(CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(sourceCalendarList.FullDirName), sourceSiteUrl, targetWebPath);
                        this.masterCopyManager.RecurringMeetingInfo =
                            new RecurringMeetingInfo(
                                sourceCalendarInfoGuidAndItemId,
                                CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(sourceCalendarList.FullDirName),
                                sourceCalendarList.DisplayName,
                                sourceCalendarInfoGuidAndItemId,
                                targetUrl,
                                sourceCalendarList.DisplayName);
                    }
                }
            }
            catch (ProcessStatusException pse)
            {
                // Status exceptions of any severity are only logged and reported here; none of
                // them stops the site copy.
                Logger.Write(
                    string.Format(
                        "{0} - ProcessStatusException '{1}' creating recurring meeting {2}. Message={3}",
                        methodName,
                        pse.Status,
                        this.SourceDirLeafName,
                        string.IsNullOrEmpty(pse.Message) ? "none" : pse.Message),
                    System.Diagnostics.TraceLevel.Verbose);

                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                            this.sourceSite.FullDirName,
                                            this.sourceSite.DisplayName,
                                            this.sourceSite.WebId,
                                            this.sourceSite.ObjectType,
                                            pse.Status);
            }
            catch (Exception ex)
            {
                Logger.Write(
                    string.Format(
                        "{0} - Failed to create a calendar Item for a Recurring Meeting Workspace - {1}",
                        methodName,
                        ex.Message),
                    System.Diagnostics.TraceLevel.Warning);
                this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                        this.sourceSite.FullDirName,
                                        this.sourceSite.DisplayName,
                                        this.sourceSite.WebId,
                                        this.sourceSite.ObjectType,
                                        SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies the single calendar item straight to the target list. The master's target list
        /// info and source list are set first, before the master creates the item copy manager. Any
        /// severity other than None from the item copy throws. A successful item package is sent to
        /// the master directly, because this site's builder does not exist yet while the checks
        /// run.
        /// </summary>
        private void AddRecurringMeetingCalendarItem(SharePointWSList targetCalendarList, int sourceCalendarItemId, SharePointList sourceCalendarList, CTypes.IPowerControlsObject pcObject)
        {
            string methodName = "SiteCopyManager.AddRecurringMeetingCalendarItem";
            Logger.MethodStart(methodName);

            try
            {
                // Add the guid to the target's list information.
                this.masterCopyManager.TargetListInfo = new TargetListInfo(targetCalendarList);
                this.masterCopyManager.ResetSourceList(sourceCalendarList);

                using (ItemCopyManager cm = this.masterCopyManager.GetItemCopyManager(
                                                    (CTypes.SharePoint.SharePointItem)pcObject,
                                                     targetCalendarList.AbsolutePath,
                                                     targetCalendarList.RelativeFolderPath,
                                                     CTypes.Enumerations.PowerControlsObjectType.ListItem))
                {
                    cm.CopyItem(false);
                    if (cm.ProcessStatusSeverity != ProcessStatusSeverity.None)
                    {
                        throw new ProcessStatusException(
                                            SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem,
                                            ProcessStatusSeverity.InstanceAndDescendents,
                                            string.Format("{0} - Failed to find the sourceCalendarInfo for {1}/{2}.  Need this to update the target's meeting series information", methodName, this.sourceSite.DirName, this.sourceSite.LeafName));
                    }
                    this.masterCopyManager.SendPackage(cm.Builder);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        
        /// <summary>
        /// Finds the calendar reference stored in the source meeting series list, then the source
        /// calendar list and item id it points to. The reference is read from the first hidden list
        /// with the Meetings template; its third colon-separated part names the list and its fifth
        /// the item. When that list is not in this site, the stored URL finds the list through
        /// AllDocs, and its items are scanned for one matching this site. Outputs left at empty
        /// values mean nothing matched.
        /// </summary>
        private void GetRecurringMeetingSourceCalendarInfo(
            out string sourceCalendarInfoGuidAndItemId,
            out string sourceListGuidString,
            out Guid sourceCalendarListGuid,
            out int sourceCalendarItemId,
            out SharePointList sourceCalendarList)
        {
            string methodName = "SiteCopyManager.GetRecurringMeetingSourceCalendarInfo";
            Logger.MethodStart(methodName);

            try
            {
                SharePointList sourceMeetingSeriesList = null;
                string sourceCalendarInfoUrlForId = null;
                foreach (CTypes.IPowerControlsObject item in this.sourceSite.GetHiddenLists())
                {
                    SharePointList sourceList = item as SharePointList;

                    if (sourceList.ListServerTemplate == CTypes.SharePoint.Enumerations.SharePointListServerTemplate.Meetings)
                    {
                        sourceMeetingSeriesList = sourceList;
                        break;
                    }

                }
                if (sourceMeetingSeriesList == null)
                {
                    throw new ProcessStatusException(
                        SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem,
                        ProcessStatusSeverity.InstanceAndDescendents,
                        string.Format("{0} - Failed to find the sourceMeetingSeriesList for {1}.", methodName, this.SourceDirLeafName));
                }

                sourceCalendarInfoGuidAndItemId = null;
                sourceCalendarInfoUrlForId = null;
                {
                    sourceMeetingSeriesList.Load();
                    string allUserDataColumnNamesString = sourceMeetingSeriesList.GetAllUserDataColumnNamesString();
                    // Rows are numbered from 1, so the loop covers 1 through the count. A count of
                    // 3, for example, reads rows 1, 2 and 3, stopping at the first row that
                    // returns data.
                    int rowCount = sourceMeetingSeriesList.GetRowCount() + 1;   // Add one due to row 0 needs to be used and is empty
                    for (int row = 1; row < rowCount; ++row)
                    {
                        using (DataTable sourceRow = this.masterCopyManager.SourceDataProvider.GetAllUserDataForItem(
                                                        allUserDataColumnNamesString,
                                                        sourceMeetingSeriesList.SiteId,
                                                        sourceMeetingSeriesList.Id,
                                                        row))
                        {
                            if (sourceRow != null && sourceRow.Rows.Count > 0)
                            {
                                // nvarchar1 holds the composite reference and nvarchar4 the URL
                                // used for the fallback lookup; both must be non-empty to
                                // continue.
                                sourceCalendarInfoGuidAndItemId = DbConvert.To<string>(sourceRow.Rows[0]["nvarchar1"]);
                                sourceCalendarInfoUrlForId = DbConvert.To<string>(sourceRow.Rows[0]["nvarchar4"]);
                                break;
                            }
                        }
                    }
                    // Releases the loaded list data once the reference is read.
                    sourceMeetingSeriesList.Clear();
                }

                if (string.IsNullOrEmpty(sourceCalendarInfoGuidAndItemId)
                    || string.IsNullOrEmpty(sourceCalendarInfoUrlForId))
                {
                    throw new ProcessStatusException(
                        SharePointEnumTypes.SharePointProcessStatus.RecurringMeetingSiteFailedToCreateCalendarItem,
                        ProcessStatusSeverity.InstanceAndDescendents,
                        string.Format("{0} - Failed to find the sourceCalendarInfo for {1}.  Need this to update the target's meeting series information", methodName, this.SourceDirLeafName));
                }

                // Example: "A:B:{g}:Item:5", where g is a guid, splits into five parts; part [2]
                // trimmed of braces gives the list id text and part [4] gives "5". A reference
                // with fewer than five parts raises IndexOutOfRangeException, which the caller
                // reports as a failed calendar item.
                string[] parts = sourceCalendarInfoGuidAndItemId.Split(':');
                sourceListGuidString = parts[2];
                sourceListGuidString = sourceListGuidString.Trim(new char[] { '{', '}' });  // get rid of extra curly braces
                sourceCalendarListGuid = new Guid(sourceListGuidString);
                string targetItemIdString = parts[4];

                sourceCalendarList = this.sourceSite.GetListById(sourceCalendarListGuid);
                if (sourceCalendarList != null)
                {
                    // When the list is in this site, the item id from the reference is used as is.
                    sourceCalendarItemId = int.Parse(targetItemIdString);
                    return;
                }
                else
                {
                    string sourceCalendarItemLeafDir = string.Empty, sourceCalendarItemLeafName = string.Empty;

                    // get the source calendar item's Leaf Dir
                    int slashPosition = sourceCalendarInfoUrlForId.LastIndexOf('/');
                    // Splits the stored URL at its last slash, dropping a leading slash first.
                    // Example: "/sites/a/Lists/Cal/x" gives dir "sites/a/Lists/Cal" and leaf "x".
                    // With no slash, or only a leading one, the whole text becomes the leaf.
                    if (slashPosition <= 0)
                    {
                        sourceCalendarItemLeafDir = string.Empty;
                        sourceCalendarItemLeafName = sourceCalendarInfoUrlForId;
                    }
                    else if (slashPosition > 0)
                    {
                        if (sourceCalendarInfoUrlForId.StartsWith("/"))
                        {
                            slashPosition--;
                            sourceCalendarInfoUrlForId = sourceCalendarInfoUrlForId.Substring(1, sourceCalendarInfoUrlForId.Length - 1);
                        }
                        sourceCalendarItemLeafDir = sourceCalendarInfoUrlForId.Substring(0, slashPosition);
                        sourceCalendarItemLeafName = sourceCalendarInfoUrlForId.Substring(sourceCalendarItemLeafDir.Length + 1);
                    }

                    // get the sourceCalendarList by the dirName and leafName
                    sourceCalendarListGuid = Guid.Empty;
                    // Outputs are reset first, so a failed lookup returns an empty guid, an empty
                    // id string, a null list and item id 0, which the caller treats as missing.
                    sourceListGuidString = string.Empty;
                    sourceCalendarList = null;
                    sourceCalendarItemId = 0;
                    using (DataTable allDocs = this.masterCopyManager.SourceDataProvider.GetAllDocsForItem(this.sourceSite.SiteId, sourceCalendarItemLeafDir, sourceCalendarItemLeafName))
                    {
                        if (allDocs != null && allDocs.Rows.Count > 0)
                        {
                            Nullable<Guid> sourceCalendarListGuidTemp = DbConvert.ToNullable<Guid>(allDocs.Rows[0]["ListId"]);
                            if (sourceCalendarListGuidTemp != null && sourceCalendarListGuidTemp.HasValue)
                            {
                                sourceCalendarListGuid = sourceCalendarListGuidTemp.Value;
                                sourceListGuidString = sourceCalendarListGuidTemp.Value.ToString();
                                sourceCalendarList = this.sourceSite.GetListById(sourceCalendarListGuid);
                                if (sourceCalendarList != null)
                                {
                                    CTypes.IPowerControlsObject item;
                                    if (sourceCalendarList.GetFirstItem(out item, false))
                                    {
                                        // Only an Item result starts the scan; any other first
                                        // result is just disposed.
                                        if (item.ObjectType == CTypes.Enumerations.PowerControlsObjectType.Item)
                                        {
                                            do
                                            {
                                                try
                                                {
                                                    CTypes.SharePoint.SharePointItem sourceCalendarItem = item as CTypes.SharePoint.SharePointItem;
                                                    if (sourceCalendarItem != null)
                                                    {
                                                        // A calendar item belongs to this site when
                                                        // nvarchar4, without a leading slash, equals the
                                                        // site's full dir name and nvarchar5 equals its
                                                        // display name.
                                                        string calendarItemPath = DbConvert.To<string>(sourceCalendarItem.AllUserDataCurrentRow["nvarchar4"]);
                                                        string calendarItemName = DbConvert.To<string>(sourceCalendarItem.AllUserDataCurrentRow["nvarchar5"]);
                                                        if (!string.IsNullOrEmpty(calendarItemPath) && calendarItemPath.StartsWith("/"))
                                                        {
                                                            calendarItemPath = calendarItemPath.Substring(1, calendarItemPath.Length - 1);
                                                        }
                                                        if (this.sourceSite.FullDirName == calendarItemPath
                                                            && this.sourceSite.DisplayName == calendarItemName)
                                                        {
                                                            sourceCalendarItemId = sourceCalendarItem.Id;
                                                            break;
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    // Each visited item is disposed before moving on,
                                                    // the matching one included, since only its id is
                                                    // kept.
                                                    IDisposable itemDisposable = item as IDisposable;
                                                    if (itemDisposable != null)
                                                    {
                                                        itemDisposable.Dispose();
                                                    }
                                                    item = null;
                                                }
                                            }
                                            while (sourceCalendarList.GetNextItem(out item));
                                        }
                                        else
                                        {
                                            IDisposable itemDisposable = item as IDisposable;
                                            if (itemDisposable != null)
                                            {
                                                itemDisposable.Dispose();
                                            }
                                            item = null;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return;
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Target Helper Methods
        /// <summary>
        /// Scans the target calendar list for the row whose Workspace value points at the new site,
        /// and returns that row's ID. A value containing a comma is read as url then description:
        /// the url part loses any query string and must end with targetSiteUrl. A value without a
        /// comma must equal it exactly. Example: "/sites/a/meet?x=1,Meeting" matches
        /// "sites/a/meet". A matching row whose ID is not a string parseable as an int stops the
        /// scan with null. The list data is cleared in every case.
        /// </summary>
        private static Nullable<int> GetRecurringTargetCalendarItemId(SharePointWSList targetCalendarList, string targetSiteUrl)
        {
            string methodName = "SiteCopyManager::GetRecurringTargetCalendarItemId";
            Logger.MethodStart(methodName);

            try
            {
                Nullable<int> result = null;
                {
                    targetCalendarList.Load();
                    int rowCount = targetCalendarList.GetRowCount();

                    for (int row = 0; row < rowCount; ++row)
                    {
                        object relativePathObj = targetCalendarList.GetValue(row, "Workspace");
                        string relativePath = relativePathObj as string;
                        if (!string.IsNullOrEmpty(relativePath))
                        {
                            bool foundRelativePath = false;
                            if (relativePath.Contains(","))
                            {
                                // has siteUrl, description
                                string[] urlParts = relativePath.Split(',');
                                string newTargetSiteUrl = urlParts[0];
                                int idx = newTargetSiteUrl.IndexOf('?');
                                if (idx >= 0)
                                {
                                    newTargetSiteUrl = newTargetSiteUrl.Substring(0,idx);
                                }
                                if (newTargetSiteUrl.EndsWith(targetSiteUrl))
                                {
                                    foundRelativePath = true;
                                }
                            }
                            else if (relativePath == targetSiteUrl)
                            {
                                foundRelativePath = true;
                            }

                            if (foundRelativePath)
                            {
                                string itemIdString = targetCalendarList.GetValue(row, "ID") as string;
                                int itemId;
                                if (string.IsNullOrEmpty(itemIdString) || !int.TryParse(itemIdString, out itemId))
                                {
                                    break;
                                }
                                result = itemId;
                                break;
                            }
                        }
                    }

                    return result;
                }
            }
            finally
            {
                targetCalendarList.Clear();
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region Site Copy Setup

        /// <summary>
        /// Fills sourceDataTables for this site in one pass, checking each provider result and
        /// handing a missing table to LogAndThrow. Any exception is logged and rethrown, so the
        /// constructor fails with it. Besides loading, it adds two computed AllDocs columns,
        /// derives roleDefinitionsWebId from the Perms table, and falls back to another web's roles
        /// when this web has none.
        /// </summary>
        private void GetSourceSiteCopyData()
        {
            string methodName = "SiteCopyManager.GetSourceSiteCopyData";
            Logger.MethodStart(methodName);

            this.sourceDataTables = new Dictionary<string, DataTable>();
            try
            {
                // setup webs info
                DataTable sourceDataTable = this.masterCopyManager.SourceDataProvider.GetWebsForSite(this.sourceSite.SiteId, this.sourceSite.WebId);
                Nullable<Guid> nullableId = null;
                // The Webs row is required; an empty table is disposed before LogAndThrow is
                // called.
                if ((sourceDataTable == null) || (sourceDataTable.Rows.Count == 0))
                {
                    if (sourceDataTable != null)
                    {
                        sourceDataTable.Dispose();
                    }
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the Webs data for the passed in object.", false);
                }
                this.sourceWebRow = sourceDataTable.Rows[0];
                // The web's ScopeId is kept so its Perms row can be found once Perms is loaded.
                nullableId = DbConvert.ToNullable<Guid>(this.sourceWebRow["ScopeId"]);
                this.sourceDataTables.Add("Webs", sourceDataTable);

                // setup AllDocs info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetAllDocsForSite(this.sourceSite.WebId, this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the AllDocs data for the passed in object.", false);
                }
                // HasStream and UIVersionString are computed per row here so AddGhostDocuments can
                // read them as plain columns.
                sourceDataTable.Columns.Add("HasStream", typeof(Int32));
                sourceDataTable.Columns.Add("UIVersionString", typeof(string));
                foreach (DataRow allDocRow in sourceDataTable.Rows)
                {
                    allDocRow["HasStream"] = Tables.AllDocs.Compute_HasStream(allDocRow);
                    allDocRow["UIVersionString"] = Tables.AllDocs.Compute_UIVersionString(allDocRow);
                }
                this.sourceDataTables.Add("AllDocs", sourceDataTable);

                // setup NavNodes info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetNavNodesForSite(this.sourceSite.SiteId, this.sourceSite.WebId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the NavNodes data for the passed in object.", false);
                }
                this.sourceDataTables.Add("NavNodes", sourceDataTable);

                // setup Features info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, this.sourceSite.WebId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the Features data for the passed in object.", false);
                }
                this.sourceDataTables.Add("Features", sourceDataTable);

                // setup Perms info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetPermsForSite(this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the Perms data for the passed in object.", false);
                }
                this.sourceDataTables.Add("Perms", sourceDataTable);
                // The Perms row of the web's own scope names the web whose role definitions apply;
                // ConvertGuidToString formats the guid to fit the filter.
                if (nullableId.HasValue)
                {
                    DataRow[] filteredRows = sourceDataTable.Select(string.Format("{0} = '{1}'", "ScopeId", SharePointCopyManagerProvider.ConvertGuidToString(nullableId.Value)));
                    if ((filteredRows != null) && (filteredRows.Length > 0))
                    {
                        this.roleDefinitionsWebId = DbConvert.ToNullable<Guid>(filteredRows[0]["RoleDefWebId"]);
                    }
                }

                // setup Groups info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetGroupsForSite(this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the Groups data for the passed in object.", false);
                }
                this.sourceDataTables.Add("Groups", sourceDataTable);

                // setup RoleAssignment info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetRoleAssignmentsForSite(this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the RoleAssignment data for the passed in object.", false);
                }
                this.sourceDataTables.Add("RoleAssignment", sourceDataTable);

                // setup UserInfo
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetAllUserInfo(this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the UserInfo data for the passed in object.", false);
                }
                this.sourceDataTables.Add("UserInfo", sourceDataTable);

                // setup WebMembers info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetGroupMembershipForSite(this.sourceSite.SiteId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the WebMembers data for the passed in object.", false);
                }
                this.sourceDataTables.Add("GroupMembership", sourceDataTable);

                // setup Roles info
                sourceDataTable = this.masterCopyManager.SourceDataProvider.GetRolesForSite(this.sourceSite.SiteId, this.sourceSite.WebId);
                if (sourceDataTable == null)
                {
                    Valnenix.PowerControls.Types.SharePoint.SharePointStaticFunctions.LogAndThrow(methodName, "Couldn't get the Roles data for the passed in object.", false);
                }
                else if (sourceDataTable.Rows.Count <= 0)
                {
                    // A web with no roles of its own uses the roles of roleDefinitionsWebId. This
                    // reads its Value, so the Perms lookup above must have found a row.
                    sourceDataTable.Dispose();
                    sourceDataTable = this.masterCopyManager.SourceDataProvider.GetRolesForSite(this.sourceSite.SiteId, this.roleDefinitionsWebId.Value);
                }
                this.sourceDataTables.Add("Roles", sourceDataTable);

            }

            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - Failed to get the sourceSiteCopyData {1}", methodName, ex), false);
                throw;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds features in activation order. For a root web (no parent), site collection features
        /// come first, then the web's own, each sorted by TimeActivated ascending. Only features
        /// listed in the target's feature table are added, with the target version as a
        /// requirement. A missing feature is recorded once on the master and reported. On Continue
        /// it throws CopyCompletedWithErrors with InstanceAndDescendents, on Cancel
        /// UserCancelledOperation with Abort, and any other answer skips the feature. Either throw
        /// discards this site's package.
        /// </summary>
        private void AddFeatures()
        {
            string methodName = "SiteCopyManager.AddFeatures";
            Logger.MethodStart(methodName);

            try
            {
                // Top level lists their features first
                DataRow[] sourceFeaturesRows = null;
                if (this.sourceSite.ParentWebId == null)
                {
                    using (DataTable siteFeaturesTable = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, Guid.Empty))
                    {
                        if (siteFeaturesTable != null)
                        {
                            sourceFeaturesRows = siteFeaturesTable.Select(
                                    string.Empty,
                                    string.Format("{0} ASC", "TimeActivated"));
                        }
                    }
                }
                using (DataTable webFeaturesTable = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, this.sourceSite.WebId))
                {
                    DataRow[] webFeaturesRows = webFeaturesTable.Select(
                            string.Empty,
                            string.Format("{0} ASC", "TimeActivated"));

                    if (sourceFeaturesRows != null)
                    {
                        // attach this site features to the sitecollection features
                        int oldFeatureCount = sourceFeaturesRows.GetLength(0);
                        // Example: 3 collection rows and 2 web rows give a 5-element array with
                        // the web rows at positions 3 and 4.
                        Array.Resize<DataRow>(ref sourceFeaturesRows, oldFeatureCount + webFeaturesRows.GetLength(0));

                        Array.Copy(webFeaturesRows, 0, sourceFeaturesRows, oldFeatureCount, webFeaturesRows.GetLength(0));
                    }
                    else
                    {
                        sourceFeaturesRows = webFeaturesRows;
                    }
                }

                // Process the features for an export package
                string sitePath = this.sourceSite.GetRootLevelSiteFullUrl(this.sourceSite.SiteId);
                foreach (DataRow featureRow in sourceFeaturesRows)
                {
                    Guid featureId = DbConvert.To<Guid>(featureRow["FeatureId"]);
                    Guid featureWebId = DbConvert.To<Guid>(featureRow["WebId"]);
                    string featureVersion = null;

                    string featureTargetVersion;
                    // First check this.masterCopyManager.TargetInformation.Features with the featureId.  
                    // Only add it if it exists on the target to prevent unecessary activations.
                    if (this.masterCopyManager.TargetInformation.Features.ContainsKey(featureId))
                    {
                        featureTargetVersion = this.masterCopyManager.TargetInformation.Features[featureId];
                    }
                    else
                    {
                        if (!this.masterCopyManager.FeaturesNotFoundOnTarget.Contains(featureId))
                        {
                            this.masterCopyManager.FeaturesNotFoundOnTarget.Add(featureId);
                        }

                        // An empty WebId marks a collection-scoped feature, reported against the
                        // root-level site path; others are reported against this site's path.
                        string webIdUrl = featureWebId == Guid.Empty ? sitePath : CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
                            this.sourceSite.DirName,
                            this.sourceSite.LeafName);

                        SharePointEnumTypes.CopyErrorActions errorAction =
                            this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                this.sourceSite.DirName,
                                this.sourceSite.DisplayName,
                                this.sourceSite.WebId,
                                CTypes.Enumerations.PowerControlsObjectType.Site,
                                SharePointEnumTypes.SharePointProcessStatus.SiteFeatureNotFound,
                                featureId.ToString(),
                                CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(webIdUrl));

                        // determine error action
                        if (errorAction == SharePointEnumTypes.CopyErrorActions.Continue)
                        {
                            throw new ProcessStatusException(SharePointEnumTypes.SharePointProcessStatus.CopyCompletedWithErrors, ProcessStatusSeverity.InstanceAndDescendents);
                        }
                        else if (errorAction == SharePointEnumTypes.CopyErrorActions.Cancel)
                        {
                            throw new ProcessStatusException(SharePointEnumTypes.SharePointProcessStatus.UserCancelledOperation, ProcessStatusSeverity.Abort);
                        }

                        // don't add the feature since it is not really available
                        continue;
                    }

                    string featureProperties = DbConvert.To<string>(featureRow["Properties"]);

                    // The source version is attached only when the source schema carries feature
                    // versions; otherwise null is passed.
                    if (this.sourceSite.CanHaveFeatureVersion)
                    {
                        featureVersion = DbConvert.To<string>(featureRow["Version"]);
                    }
                    this.builder.AddFeature(featureId, featureWebId, featureTargetVersion, featureVersion, featureProperties, false, 1);
                    this.builder.AddRequirement(featureId, featureTargetVersion, featureVersion, SPDeployment.RequirementObjectType.FeatureDefinition);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds every row of the "Roles" table, which holds this web's roles or, when it had none,
        /// those of roleDefinitionsWebId.
        /// </summary>
        private void AddRoles()
        {

            foreach (DataRow roleRow in this.sourceDataTables["Roles"].Rows)
            {
                this.builder.AddRole(
                    DbConvert.To<int>(roleRow["RoleId"]),
                    DbConvert.To<string>(roleRow["Title"]),
                    DbConvert.To<string>(roleRow["Description"]),
                    DbConvert.To<long>(roleRow["PermMask"]),
                    DbConvert.To<bool>(roleRow["Hidden"]),
                    DbConvert.To<byte>(roleRow["Type"]),
                    DbConvert.To<Int32>(roleRow["RoleOrder"]));
            }
        }

        /// <summary>
        /// Decides the flag that AddProperties passes along with the site properties reader. By
        /// default it is set only for a 2013 root web copied as a subsite into a new target site.
        /// The FilterPagesListId setting Never clears it, SiteCopy2013 sets it for every 2013
        /// source regardless of the other conditions, and Default keeps the computed value.
        /// </summary>
        private void AddProperties()
        {
            string methodName = "SiteCopyManager.AddProperties";
            Logger.MethodStart(methodName);

            try
            {
                using (IDataReader rdr = this.sourceSite.GetSiteProperties())
                {
                    bool shouldFilterPagesListId =
                        (this.sourceSite.SharePointVersion == SPDeployment.SharePointVersion.v2013
                        && !this.IsSiteCollectionCopy
                        && !this.sourceSite.ParentWebId.HasValue
                        && this.existingSite == null);
                    switch (SharePointStaticFunctions.FilterPagesListId)
                    {
                        case SharePointEnumTypes.FilterPagesListId.Never:
                            shouldFilterPagesListId = false;
                            break;
                        case SharePointEnumTypes.FilterPagesListId.SiteCopy2013:
                            shouldFilterPagesListId = (this.sourceSite.SharePointVersion == SPDeployment.SharePointVersion.v2013);
                            break;
                        case SharePointEnumTypes.FilterPagesListId.Default:
                        default:
                            break;
                    }
                    this.builder.AddProperties(rdr, shouldFilterPagesListId);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Custom resources are copied only when the source site can have them; CopySite calls this
        /// only for targets of version 14 and later.
        /// </summary>
        private void AddResources()
        {
            string methodName = "SiteCopyManager.AddResources";
            Logger.MethodStart(methodName);

            try
            {
                // check whether the source site can do resources (2010->2010).
                if (this.sourceSite.CanHaveResources)
                {
                    using (IDataReader rdr = this.sourceSite.GetSiteResources())
                    {
                        this.builder.AddCustomResource(rdr);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Only the call with isSite false does work, adding each web event receiver from the
        /// source reader. The Synchronization column is probed once; if GetOrdinal throws
        /// ArgumentOutOfRangeException or IndexOutOfRangeException, the column is treated as absent
        /// and every receiver gets 0.
        /// RemoteUrl is read only when the source site supports it, and null is passed otherwise.
        /// </summary>
        private void AddEventReceivers(bool isSite)
        {
            string methodName = "SiteCopyManager.AddEventReceivers";
            Logger.MethodStart(methodName);

            try
            {
                if (isSite)
                {
                    return;
                }

                using (IDataReader rdr = this.sourceSite.GetEventReceivers())
                {
                    bool syncGetOrdinalSucceeded = false;
                    try
                    {
                        rdr.GetOrdinal("Synchronization");
                        syncGetOrdinalSucceeded = true;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        syncGetOrdinalSucceeded = false;
                    }
                    catch (IndexOutOfRangeException)
                    {
                        syncGetOrdinalSucceeded = false;
                    }

                    while (rdr.Read())
                    {
                        string remoteUrl = null;
                        if (this.sourceSite.CanHaveEventReceiverRemoteUrl)
                        {
                            remoteUrl = DbConvert.To<string>(rdr["RemoteUrl"]);
                        }

                        this.builder.AddEventReceiver(
                            DbConvert.To<Guid>(rdr["Id"]),
                            DbConvert.To<string>(rdr["Name"]),
                            DbConvert.To<Guid>(rdr["WebId"]),
                            DbConvert.To<Guid>(rdr["HostId"]),
                            DbConvert.To<int>(rdr["HostType"]),
                            syncGetOrdinalSucceeded ? DbConvert.To<int>(rdr["Synchronization"]) : 0,
                            DbConvert.To<int>(rdr["Type"]),
                            DbConvert.To<int>(rdr["SequenceNumber"]),
                            DbConvert.To<string>(rdr["Assembly"]),
                            DbConvert.To<string>(rdr["Class"]),
                            DbConvert.To<string>(rdr["Data"]),
                            DbConvert.To<string>(rdr["Filter"]),
                            DbConvert.To<Int32>(rdr["Credential"]),
                            isSite,
                            remoteUrl);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Writes one role assignment per Perms row of this site and web, resolving each scope URL
        /// through AllDocs to find its object. A file gives type 2 with the item id, and the web
        /// gives type 0 with the web id. A list root folder gives type 1 with the list id, and any
        /// other folder gives type 2 with its own id. A scope with no AllDocs row keeps the Folder
        /// default and no list id, so it becomes type 2 with an empty id.
        /// </summary>
        private void AddRoleAssignments()
        {
            string methodName = "SiteCopyManager.AddRoleAssignments";
            Logger.MethodStart(methodName);

            try
            {

                // string.Format writes the guids in their default hyphenated form inside the
                // filter.
                DataRow[] filteredByWeb = this.sourceDataTables["Perms"].Select(string.Format("{0} = '{1}' AND {2} = '{3}'", "SiteId", this.sourceSite.SiteId, "WebId", this.sourceSite.WebId));
                if ((filteredByWeb == null) || (filteredByWeb.Length == 0))
                {
                    return;
                }
                foreach (DataRow permRow in filteredByWeb)
                {
                    string scopeUrl = DbConvert.To<string>(permRow["ScopeUrl"]);
                    Guid scopeId = DbConvert.To<Guid>(permRow["ScopeId"]);
                    long anonymousPermMask = DbConvert.To<long>(permRow["AnonymousPermMask"]);
                    Nullable<Guid> sourceListId = null;
                    Guid targetObjectId = Guid.Empty;
                    Guid sourceListItemId = Guid.Empty;
                    int objectType = (int)SharePointEnumTypes.FileSystemObjectType.Folder;
                    int roleAssignmentType = 0;
                    var objLeafNameVar = string.Empty;
                    var objDirNameVar = string.Empty;
                    // Splits at the last slash. Example: "sites/a/Lists/Tasks" gives dir
                    // "sites/a/Lists" and leaf "Tasks"; a URL without a slash becomes the leaf
                    // with an empty dir.
                    int slashPosition = scopeUrl.LastIndexOf('/');
                    string[] nameParts = scopeUrl.Split('/');
                    if (nameParts.Length > 1)
                    {
                        objDirNameVar = scopeUrl.Substring(0, slashPosition);
                        objLeafNameVar = scopeUrl.Substring(objDirNameVar.Length + 1);
                    }
                    else if (nameParts.Length > 0)
                    {
                        objDirNameVar = string.Empty;
                        objLeafNameVar = nameParts[0];
                    }
                    DataRow[] filteredRows = this.sourceDataTables["RoleAssignment"].Select(string.Format("{0} = '{1}' AND {2} = '{3}'", "SiteId", this.sourceSite.SiteId, "ScopeId", scopeId));
                    List<int> roleIdList;
                    List<int> prinIdList;
                    using (DataTable objectRow = this.masterCopyManager.SourceDataProvider.GetAllDocsForItem(this.sourceSite.SiteId, objDirNameVar, objLeafNameVar))
                    {
                        if ((objectRow != null) && (objectRow.Rows.Count > 0))
                        {
                            objectType = Convert.ToInt32(objectRow.Rows[0]["Type"]);
                            sourceListItemId = DbConvert.To<Guid>(objectRow.Rows[0]["Id"]);
                            sourceListId = DbConvert.ToNullable<Guid>(objectRow.Rows[0]["ListId"]);
                        }
                    }
                    if (objectType == (int)SharePointEnumTypes.FileSystemObjectType.File)
                    {
                        roleAssignmentType = 2;
                        targetObjectId = sourceListItemId;
                    }
                    else if (objectType == (int)SharePointEnumTypes.FileSystemObjectType.Web)
                    {
                        roleAssignmentType = 0;
                        targetObjectId = sourceSite.WebId;
                    }
                    else if (objectType == (int)SharePointEnumTypes.FileSystemObjectType.Folder)
                    {
                        bool isRootfolder = false;
                        if (sourceListId.HasValue)
                        {
                            // If the permCheckListId and permCheckIten are the listId and root folder...
                            using (DataTable sourceListRow = this.masterCopyManager.SourceDataProvider.GetAllListsForList(this.sourceSite.SiteId, this.sourceSite.WebId, sourceListId.Value))
                            {
                                if ((sourceListRow != null) && (sourceListRow.Rows.Count > 0))
                                {
                                    Guid rootFolder = DbConvert.To<Guid>(sourceListRow.Rows[0]["tp_RootFolder"]);
                                    if (sourceListItemId == rootFolder)
                                    {
                                        isRootfolder = true;
                                    }
                                }
                            }
                        }
                        if (isRootfolder)
                        {
                            roleAssignmentType = 1;
                            targetObjectId = sourceListId.Value;
                        }
                        else
                        {
                            roleAssignmentType = 2;
                            targetObjectId = sourceListItemId;
                        }
                    }
                    roleIdList = new List<int>();
                    prinIdList = new List<int>();
                    // Role and principal ids of the scope fill two lists in the same order, so
                    // index i of each array describes one assignment.
                    foreach (DataRow filteredRow in filteredRows)
                    {
                        roleIdList.Add(DbConvert.To<Int32>(filteredRow["RoleId"]));
                        prinIdList.Add(DbConvert.To<Int32>(filteredRow["PrincipalId"]));
                    }
                    // The scope URL is moved from the source site path to the new site path before
                    // it is written.
                    scopeUrl = MasterCopyManager.GetTargetSubFolderDirPath(scopeUrl, this.sourceSite.FullDirName, this.NewDirLeafName);
                    this.builder.AddRoleAssignment(anonymousPermMask, scopeUrl, this.roleDefinitionsWebId.Value, this.NewDirLeafName, targetObjectId, roleAssignmentType, scopeId, roleIdList.ToArray(), prinIdList.ToArray());
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds field templates for the site. Rows from GetContentTypes(0) that have a Definition
        /// are added directly, taking Name, Group and Description from the root element;
        /// Description defaults to empty and the others to null. Rows without one contribute only
        /// their id. Those definitions are fetched from the target in batches and added when found,
        /// and ids the target lacks are logged and skipped.
        /// </summary>
        private void AddFieldTemplates(int language)
        {
            string methodName = "SiteCopyManager.AddFieldTemplates";
            Logger.MethodStart(methodName);

            try
            {
                using (DataTable contentTypesTable = this.sourceSite.GetContentTypes(0))
                {
                    List<Guid> sourceFieldIds = new List<Guid>();
                    foreach (DataRow row in contentTypesTable.Rows)
                    {
                        string typeDef = DbConvert.To<string>(row["Definition"]);

                        byte[] contentTypeIdBits = DbConvert.To<byte[]>(row["ContentTypeId"]);
                        if (string.IsNullOrEmpty(typeDef))
                        {
                            // The id bytes are read as a Guid, so they must be exactly 16 bytes
                            // long for the Guid constructor.
                            sourceFieldIds.Add(new Guid(contentTypeIdBits));
                        }
                        else
                        {
                            XmlDocument ctXML = new XmlDocument();
                            ctXML.LoadXml(typeDef);

                            XmlAttribute attr = ctXML.FirstChild.Attributes["Name"];
                            string fieldName = attr == null ? null : attr.Value;

                            attr = ctXML.FirstChild.Attributes["Group"];
                            string groupName = attr == null ? null : attr.Value;

                            attr = ctXML.FirstChild.Attributes["Description"];
                            string description = attr == null ? string.Empty : attr.Value;

                            this.builder.AddFieldTemplate(
                                new Guid(contentTypeIdBits),
                                description,
                                typeDef,
                                groupName,
                                fieldName,
                                this.sourceSite.WebId,
                                this.NewDirLeafName);
                        }
                    }

                    // Batch size for the target lookups comes from the shared settings.
                    int loadBatches = SharePointStaticFunctions.FieldBatchSize;

                    Uri siteCollectionUri = new Uri(this.masterCopyManager.TargetSiteCollectionUrl);

                    // Subsites ask the target for web-scoped definitions, and root webs for
                    // site-scoped ones.
                    PCSPService.ContentTypeFeatureFlags existersFilterFlags = this.sourceSite.ParentWebId.HasValue ?
                        PCSPService.ContentTypeFeatureFlags.Web :
                        PCSPService.ContentTypeFeatureFlags.Site;
                    List<Guid> sourceFeatureIDs = null;
                    // Source feature ids are gathered only when at least one definition has to
                    // come from the target.
                    if (sourceFieldIds.Count > 0)
                    {
                        sourceFeatureIDs = this.GetSourceFeatureIDs();
                    }

                    // Level 0 selects the lookup without version, as for the site template.
                    int compatibilityLevel = this.GetSourceSiteCompatibilityLevel();
                    for (int loadCount = 0; loadCount < sourceFieldIds.Count; loadCount += loadBatches)
                    {
                        // allow for non-multiple count
                        int numberToCopy = sourceFieldIds.Count - loadCount;
                        // Example: 45 ids with a batch size of 20 give ranges starting at 0, 20
                        // and 40 with sizes 20, 20 and 5.
                        int loadSize = loadBatches < numberToCopy ? loadBatches : numberToCopy;
                        List<Guid> processIDs = sourceFieldIds.GetRange(loadCount, loadSize);
                        Dictionary<Guid, PCSPService.PCSPFieldType> targetFieldTypes = null;
                        if (compatibilityLevel == 0)
                        {
                            targetFieldTypes = this.masterCopyManager.TargetDataProvider.GetFieldsByLanguage(processIDs, siteCollectionUri, language, sourceFeatureIDs, existersFilterFlags);
                        }
                        else
                        {
                            targetFieldTypes = this.masterCopyManager.TargetDataProvider.GetFieldsByLanguageAndVersion(processIDs, siteCollectionUri, language, compatibilityLevel, sourceFeatureIDs, existersFilterFlags);
                        }

                        foreach (KeyValuePair<Guid, PCSPService.PCSPFieldType> targetFieldTypeItem in targetFieldTypes)
                        {
                            Guid fieldId = targetFieldTypeItem.Key;
                            PCSPService.PCSPFieldType targetType = targetFieldTypeItem.Value;

                            if (targetType != null)
                            {
                                this.builder.AddFieldTemplate(
                                    fieldId,
                                    targetType.Description,
                                    targetType.FieldXML,
                                    targetType.GroupName,
                                    targetType.Name,
                                    this.sourceSite.WebId,
                                    this.NewDirLeafName);
                            }
                            else
                            {
                                Logger.Write(
                                    string.Format(
                                        "{0} - Skipping field not found on the target. ID={1}",
                                        methodName,
                                        fieldId.ToString()),
                                    System.Diagnostics.TraceLevel.Warning);
                            }
                        }
                    }

                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies the subsites of the source site to the target site
        /// </summary>
        /// <param name="newTargetSite">The target location</param>
        private CTypes.SharePoint.CopyManager.ProcessStatusSeverity CopySubSites(SharePointWSSite newTargetSite)
        {
            // Copies each child web in turn with its own SiteCopyManager. The child targets this
            // site's new path, keeps its source leaf name, and shares this builder's temporary
            // folder when there is one. Abort or AllInstances from a child stops the loop and is
            // returned. Otherwise the child's package is merged into this builder, or sent
            // straight to the master when this site has no builder, as when it was a duplicate and
            // its own package was never built. Cancellation is checked after every child.
            string methodName = "SiteCopyManager.CopySubSites";
            Logger.MethodStart(methodName);

            CTypes.SharePoint.CopyManager.ProcessStatusSeverity abortProcessStatusSeverity = CTypes.SharePoint.CopyManager.ProcessStatusSeverity.None;

            try
            {
                // process the existing sites
                ReadOnlyCollection<CTypes.IPowerControlsObject> subSites = this.sourceSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.Web);
                foreach (SharePointSite subSite in subSites)
                {
                    // reset the target specific objects back to use the Site containers attributes
                    this.masterCopyManager.ResetSourceSite(subSite);

                    // The using block disposes the child's tables as soon as its package has been
                    // merged or sent.
                    using (SiteCopyManager siteCM = this.masterCopyManager.GetSiteCopyManager(subSite, newTargetSite, this.NewDirLeafName, subSite.LeafName, this.targetDisplayName))
                    {
                        if (this.builder != null)
                        {
                            siteCM.SetTemporaryFolder(this.builder.GetTemporaryFolder());
                        }

                        siteCM.CopySite();
                        if (siteCM.ProcessStatusSeverity == CTypes.SharePoint.CopyManager.ProcessStatusSeverity.Abort
                            || siteCM.ProcessStatusSeverity == CTypes.SharePoint.CopyManager.ProcessStatusSeverity.AllInstances)
                        {
                            abortProcessStatusSeverity = siteCM.ProcessStatusSeverity;
                            break;
                        }

                        if (this.builder != null)
                        {
                            this.builder.MergePackage(siteCM.Builder);
                        }
                        else
                        {
                            if (!this.masterCopyManager.CheckForCancel(methodName))
                            {
                                this.masterCopyManager.SendPackage(siteCM.builder);
                            }
                        }
                    }
                    if (this.masterCopyManager.CheckForCancel(methodName))
                    {
                        break;
                    }
                }

                return abortProcessStatusSeverity;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Copies the lists of the source site to the target site
        /// </summary>
        /// <param name="newTargetSite">The target location</param>
        private CTypes.SharePoint.CopyManager.ProcessStatusSeverity CopyLists(SharePointWSSite newTargetSite)
        {
            // Copies hidden lists first, only when the site is new on the target, then the visible
            // lists unless the hidden ones ended with Abort or AllInstances. The returned severity
            // comes from whichever helper ran last.
            string methodName = "SiteCopyManager.CopyLists";
            Logger.MethodStart(methodName);

            CTypes.SharePoint.CopyManager.ProcessStatusSeverity abortProcessStatusSeverity = CTypes.SharePoint.CopyManager.ProcessStatusSeverity.None;

            try
            {

                // copy the hidden lists first when the site is new on the target
                if (this.existingSite == null)
                {
                    ReadOnlyCollection<CTypes.IPowerControlsObject> hiddenLists = this.sourceSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.HiddenList);

                    abortProcessStatusSeverity = this.CopyListsHelper(hiddenLists, newTargetSite);
                }

                if (abortProcessStatusSeverity != CTypes.SharePoint.CopyManager.ProcessStatusSeverity.Abort
                    && abortProcessStatusSeverity != CTypes.SharePoint.CopyManager.ProcessStatusSeverity.AllInstances)
                {

                    ReadOnlyCollection<CTypes.IPowerControlsObject> lists = this.sourceSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.List);

                    abortProcessStatusSeverity = this.CopyListsHelper(lists, newTargetSite);
                }

                return abortProcessStatusSeverity;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Follows the same pattern as CopySubSites. Each list manager targets the new site path
        /// and shares the temporary folder, and its package is merged into this builder or sent
        /// directly when there is none. Abort or AllInstances stops the loop and is returned, and
        /// cancellation is checked after each list.
        /// </summary>
        private CTypes.SharePoint.CopyManager.ProcessStatusSeverity CopyListsHelper(ReadOnlyCollection<CTypes.IPowerControlsObject> lists, SharePointWSSite newTargetSite)
        {
            string methodName = "SiteCopyManager.CopyListsHelper";
            Logger.MethodStart(methodName);

            CTypes.SharePoint.CopyManager.ProcessStatusSeverity abortProcessStatusSeverity = CTypes.SharePoint.CopyManager.ProcessStatusSeverity.None;

            try
            {
                foreach (SharePointList list in lists)
                {
                    // reset the source specific objects
                    this.masterCopyManager.ResetSourceList(list);

                    using (ListCopyManager listCM = this.masterCopyManager.GetListCopyManager(list, this.NewDirLeafName, string.Empty, newTargetSite))
                    {
                        if (this.builder != null)
                        {
                            listCM.SetTemporaryFolder(this.builder.GetTemporaryFolder());
                        }

                        listCM.CopyList();
                        if (listCM.ProcessStatusSeverity == CTypes.SharePoint.CopyManager.ProcessStatusSeverity.Abort
                            || listCM.ProcessStatusSeverity == CTypes.SharePoint.CopyManager.ProcessStatusSeverity.AllInstances)
                        {
                            abortProcessStatusSeverity = listCM.ProcessStatusSeverity;
                            break;
                        }
                        else
                        {
                            if (this.builder != null)
                            {
                                this.builder.MergePackage(listCM.Builder);
                            }
                            else
                            {
                                if (!this.masterCopyManager.CheckForCancel(methodName))
                                {
                                    this.masterCopyManager.SendPackage(listCM.Builder);
                                }
                            }
                        }
                        if (this.masterCopyManager.CheckForCancel(methodName))
                        {
                            break;
                        }
                    }
                }

                return abortProcessStatusSeverity;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Maps a master page URL from source to target. It finds the longest leading part of
        /// sourceSitePath, cut back one segment at a time, that the URL starts with, ignoring case.
        /// If that part equals the root-level site path and a target root is given, the URL moves
        /// under the target root; otherwise it moves under the new site path. Example: site
        /// "sites/a/b" and URL "sites/a/_catalogs/masterpage/x.master" stop at "sites/a". With no
        /// match, a master file name is joined to the target root or new site path.
        /// </summary>
        private string GetNewMasterUrlPath(string sourceMasterUrlPath, string sourceSitePath, string sourceRootLevelSitePath, string targetSitePath, string targetRootLevelSitePath)
        {
            string methodName = "SiteCopyManager.GetSourceRootUrl";
            Logger.MethodStart(methodName);

            // when the master url is different than the site's location, it most likely meant to be placed in the upper level site, so it needs to be copied to the new location
            string newMasterUrlPath = sourceMasterUrlPath;
            if (this.masterCopyManager.IsCopyFrom2007To2010Exp
                && CTypes.SharePoint.SharePointStaticFunctions.AllowAutoMasterPageUpdate)
            {
                // The renamed URL is the one matched and mapped below.
                sourceMasterUrlPath = this.masterCopyManager.UpdateMasterPageNameFor2010ExpCompatibility(
                    sourceMasterUrlPath,
                    "/");
            }
            bool foundSourceRootPath = false;
            string sourceRootPath = string.Empty;
            // An empty site path matches every URL, with an empty root.
            if (string.IsNullOrEmpty(sourceSitePath))
            {
                // The sourceRootPath is the root path since it's unknown.
                sourceRootPath = string.Empty;
                foundSourceRootPath = true;
            }
            else
            {
                // Determine the sourceRootPath by finding the closest match of the sourcepath to the masterUrl
                string tempSourcePath = sourceSitePath;
                while (!foundSourceRootPath)
                {
                    if (sourceMasterUrlPath.StartsWith(tempSourcePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        sourceRootPath = tempSourcePath;
                        foundSourceRootPath = true;
                    }
                    else
                    {
                        // The loop never tries an empty prefix: once the remaining path has no
                        // slash and still does not match, the search fails. A URL starting with
                        // "/" therefore never matches a site path written without one.
                        int lastDelim = tempSourcePath.LastIndexOf('/');
                        if (lastDelim < 0)
                        {
                            break;
                        }
                        tempSourcePath = tempSourcePath.Substring(0, lastDelim);
                    }
                }
            }
            if (foundSourceRootPath)
            {
                if (sourceRootPath.Equals(sourceRootLevelSitePath, StringComparison.InvariantCultureIgnoreCase)
                    && targetRootLevelSitePath != null)
                {
                    newMasterUrlPath = MasterCopyManager.GetTargetSubFolderDirPath(
                            sourceMasterUrlPath,
                            sourceRootPath,
                            targetRootLevelSitePath);
                }
                else
                {
                    newMasterUrlPath = MasterCopyManager.GetTargetSubFolderDirPath(
                            sourceMasterUrlPath,
                            sourceRootPath,
                            targetSitePath);
                }
            }
            else
            {
                Logger.Fail(
                    string.Format(
                        "{0} - Failed to find the '{1}' in '{2}'.  MasterUrl path is defaulting to hardcoded target location",
                        methodName,
                        sourceSitePath,
                        sourceMasterUrlPath),
                    false);

                // it was not a custom master page, but a reference to the site collection settings page
                int masterPageGalleryPosition = sourceMasterUrlPath.IndexOf("_catalogs/masterpage");
                string sourceMasterUrlLeafName;
                if (this.masterCopyManager.IsCopyFrom2007To2010Exp
                    && CTypes.SharePoint.SharePointStaticFunctions.AllowAutoMasterPageUpdate)
                {
                    sourceMasterUrlLeafName = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
                                "_catalogs/masterpage",
                                "v4.master");
                }
                else
                {
                    sourceMasterUrlLeafName = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(
                                "_catalogs/masterpage",
                                "default.master");
                }
                // When the URL contains the master page gallery folder, its tail from there
                // replaces the default name. Otherwise v4.master is assumed for 2010-experience
                // copies and default.master for the rest.
                if (masterPageGalleryPosition >= 0)
                {
                    sourceMasterUrlLeafName = sourceMasterUrlPath.Substring(masterPageGalleryPosition, sourceMasterUrlPath.Length - masterPageGalleryPosition);
                }
                // A null target root, as passed for non-publishing sites, places the fallback
                // under the new site path.
                if (targetRootLevelSitePath != null)
                {
                    newMasterUrlPath = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(targetRootLevelSitePath, sourceMasterUrlLeafName);
                }
                else
                {
                    newMasterUrlPath = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(targetSitePath, sourceMasterUrlLeafName);
                }
            }

            Logger.MethodEnd(methodName);

            return newMasterUrlPath;
        }


        #endregion

        #region Disposable Resource Methods
        /// <summary>
        /// Writes the site's navigation nodes in table order, skipping nodes with Eid zero or less.
        /// Each node passes its own parent, the parent of the previously written node, and its
        /// flags and metainfo as vti attributes. Its URL prefers the linked document's path and is
        /// moved to the target path. The unique-navigation flag here is true whenever
        /// NavParentWebId is set.
        /// </summary>
        private void AddWebStructure()
        {
            string methodName = "SiteCopyManager.AddWebStructure";
            Logger.MethodStart(methodName);

            try
            {
                bool hasUniqueNavigation = false;

                int currParentEid = 0;
                int currEidCount = 0;
                bool isLastEid = false;

                if (DbConvert.ToNullable<Guid>(this.sourceWebRow["NavParentWebId"]).HasValue)
                {
                    hasUniqueNavigation = true;
                }

                foreach (DataRow row in this.sourceDataTables["NavNodes"].Rows)
                {
                    // isLastEid is tied to the table's final row, so it reaches the builder only
                    // when that row has a positive Eid.
                    currEidCount++;
                    if (currEidCount == this.sourceDataTables["NavNodes"].Rows.Count)
                    {
                        isLastEid = true;
                    }

                    Dictionary<string, string> attributes = new Dictionary<string, string>();
                    int eid = Convert.ToInt32(row["Eid"]);

                    // this is used for ROOT nodes that can not be edited  
                    // httproot (-10000), DOCROOT (-9000), WEBROOT (-8000), and LISTROOT (-7000)
                    if (eid > 0)
                    {
                        int eidParent = DbConvert.To<Int32>(row["EidParent"]);
                        int numChildren = DbConvert.To<Int32>(row["NumChildren"]);
                        DateTime dateLastModified = DbConvert.To<DateTime>(row["DateLastModified"]);
                        Nullable<Guid> docId = DbConvert.ToNullable<Guid>(row["DocId"]);
                        byte elementType = DbConvert.To<byte>(row["ElementType"]);
                        string name = DbConvert.To<string>(row["Name"]);

                        string url = DbConvert.To<string>(row["Url"]);

                        // When the source table has a QueryString column, its value is appended to
                        // the URL.
                        if (this.sourceDataTables["NavNodes"].Columns.Contains("QueryString"))
                        {
                            string queryString = DbConvert.To<string>(row["QueryString"]);
                            if (queryString != null)
                            {
                                url += queryString;
                            }
                        }
                        string nameResource = null;
                        if (row.Table.Columns.Contains("NameResource"))
                        {
                            nameResource = DbConvert.To<string>(row["NameResource"]);
                        }

                        // Any attributes will be exported as vti attributes in the XMLDocument
                        if (Convert.ToInt32(row["EidParent"]) == 0)
                        {
                            attributes.Add("vti_globalpage", "BW|true");
                        }
                        if (Convert.ToBoolean(row["NonNavPage"]))
                        {
                            attributes.Add("vti_nonnavpage", "BW|true");
                        }
                        if (Convert.ToBoolean(row["NavSequence"]))
                        {
                            attributes.Add("vti_navsequence", "BW|true");
                        }
                        if (Convert.ToBoolean(row["ChildOfSequence"]))
                        {
                            attributes.Add("vti_navsequencechild", "BW|true");
                        }

                        string nodeMetainfo = DbConvert.To<string>(row["NodeMetainfo"], Encoding.UTF8);
                        if (nodeMetainfo != null)
                        {
                            // Metainfo lines are "key:value", split at the first colon. Example:
                            // "vti_x:SW|y" gives key "vti_x" and value "SW|y". Lines with no
                            // colon, or whose colon is first or last, are skipped, and
                            // vti_encoding is dropped. A key already present, including the flags
                            // added above, makes Dictionary.Add throw ArgumentException.
                            string[] metaInfoParts = nodeMetainfo.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                            for (int metaInfo = 0; metaInfo < metaInfoParts.Count(); metaInfo++)
                            {
                                var metaInfoPart = metaInfoParts[metaInfo];

                                int colonPosition = metaInfoPart.IndexOf(':');
                                if ((colonPosition > 0) && (colonPosition < (metaInfoPart.Length - 1)))
                                {
                                    string metaInfoKey = metaInfoPart.Substring(0, colonPosition);
                                    string metaInfoValue = metaInfoPart.Substring(colonPosition + 1);

                                    if (metaInfoKey != "vti_encoding")
                                    {
                                        attributes.Add(metaInfoKey, metaInfoValue);
                                    }
                                }
                            }
                        }

                        // A node linked to a document uses that document's current path, with a
                        // leading slash, instead of the stored URL.
                        if (docId.HasValue)
                        {
                            using (DataTable docRow = this.masterCopyManager.SourceDataProvider.GetAllDocsById(this.sourceSite.SiteId, docId.Value))
                            {
                                if ((docRow != null) && (docRow.Rows.Count > 0))
                                {
                                    string docDirName = DbConvert.To<string>(docRow.Rows[0]["DirName"]);
                                    string docLeafName = DbConvert.To<string>(docRow.Rows[0]["LeafName"]);

                                    url = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(docDirName, docLeafName);
                                    url = CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(url);
                                }
                            }
                        }
                        url = MasterCopyManager.ConvertSourcePathToTargetPath(
                            url,
                            this.masterCopyManager.OriginalSourceSitePath,
                            this.masterCopyManager.OriginalNewTargetSiteDirLeafName);

                        this.builder.AddWebStructureElement(
                            eidParent,
                            currParentEid,
                            eid,
                            dateLastModified,
                            elementType,
                            name,
                            nameResource,
                            url,
                            numChildren,
                            isLastEid,
                            attributes);

                        // Remembered so the next written node is sent with this node's parent.
                        currParentEid = eidParent;
                    }

                }
                this.builder.AddWebStructure(hasUniqueNavigation);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Add the urls as Ghostfiles within the package
        /// </summary>
        /// <param name="ghostFolderIds">Dictionary containing ghostfolders that include the id's</param>
        /// <param name="rootFolderId">ID listing for the root folder</param>
        /// <param name="authorID">Author id if needed</param>
        private void AddGhostDocuments(Dictionary<string, Guid> ghostFolderIds, Guid rootFolderId, Nullable<int> authorID)
        {
            // Adds site-level files that belong to no document library. Files with neither a setup
            // path nor a list id are added first, then files with a setup path, which also carry
            // their web parts. Each file goes into its ghost folder when one matches its folder
            // path relative to the site, or else into the root folder, and is written out through
            // the master after being added. Hidden lists are mapped to their new locations so web
            // parts bound to them point at the copied list.
            string methodName = "SiteCopyManager.AddGhostDocuments";
            Logger.MethodStart(methodName);

            try
            {

                Dictionary<Guid, string> listFolders = new Dictionary<Guid, string>();
                foreach (SharePointList item in this.sourceSite.GetChildren(CTypes.Enumerations.PowerControlsObjectTypes.AllHiddenLists))
                {
                    string folder = this.masterCopyManager.GetListsHiddenParentFolder(item);

                    // Put all the urls into the ghostfolderids dictionary, so that files that belong to these lists can be populated.
                    string target = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(this.NewDirLeafName, folder, item.LeafName);
                    // Maps each hidden list's id to its path under the new site; a repeated id
                    // would make Add throw.
                    listFolders.Add(item.Id, target);
                }

                //Get mounted SetupPath that does not belong to a listId
                string sectionQuery = string.Format("{0} is null AND {1} = {2} AND {3} is not null", "DoclibRowID", "Type", (int)SharePointEnumTypes.FileSystemObjectType.File, "SetupPath");
                // Files outside any document library that have a setup path; only these get their
                // web parts copied below.
                DataRow[] mountedFileRows = this.sourceDataTables["AllDocs"].Select(sectionQuery);

                //Process
                sectionQuery = string.Format("{0} is null AND {1} = {2} AND {3} is null AND {4} is null", "DoclibRowID", "Type", (int)SharePointEnumTypes.FileSystemObjectType.File, "SetupPath", "ListId");
                // Files outside any document library with neither a setup path nor a list id.
                foreach (DataRow docRow in this.sourceDataTables["AllDocs"].Select(sectionQuery))
                {
                    Guid parentFolderId = rootFolderId;
                    string parentFolderDirName = DbConvert.To<string>(docRow["DirName"]);
                    string docLeafName = DbConvert.To<string>(docRow["LeafName"]);
                    Guid docId = DbConvert.To<Guid>(docRow["Id"]);

                    // Folder path relative to the site, the key format of ghostFolderIds.
                    string parentFolderStructure = MasterCopyManager.GetTargetSubFolderDirPath(parentFolderDirName, this.sourceSite.FullDirName, string.Empty);
                    // For Master pages
                    if (ghostFolderIds.ContainsKey(parentFolderStructure))
                    {
                        parentFolderId = ghostFolderIds[parentFolderStructure];
                    }
                    parentFolderStructure = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(parentFolderStructure, docLeafName);

                    // SetupPathUser is resolved to a package user id, which may be null.
                    int? setupPathUser = this.masterCopyManager.AddUserToPackage(this.builder, DbConvert.To<string>(docRow["SetupPathUser"]));
                    // The file flag is passed from HasStream equal to 0, using the column computed
                    // in GetSourceSiteCopyData.
                    string docmentXml = this.builder.AddFile(
                        DbConvert.To<Guid>(docRow["Id"]),
                        parentFolderStructure,
                        DbConvert.To<string>(docRow["LeafName"]),
                        parentFolderId,
                        null,
                        DbConvert.To<string>(docRow["UIVersionString"]),
                        DbConvert.To<int>(docRow["HasStream"]) == 0,
                        DbConvert.To<string>(docRow["SetupPath"]),
                        setupPathUser,
                        DbConvert.To<byte>(docRow["SetupPathVersion"]),
                        DbConvert.To<string>(docRow["MetaInfo"], Encoding.UTF8),
                        this.sourceSite.WebId,
                        this.NewDirLeafName,
                        DbConvert.To<System.DateTime>(docRow["TimeCreated"]),
                        DbConvert.To<System.DateTime>(docRow["TimeLastModified"]));

                    masterCopyManager.WriteDocumentToFile(docRow, docmentXml);
                }

                foreach (DataRow docRow in mountedFileRows)
                {
                    Guid parentFolderId = rootFolderId;

                    string parentFolderDirName = DbConvert.To<string>(docRow["DirName"]);
                    string docLeafName = DbConvert.To<string>(docRow["LeafName"]);
                    Guid docId = DbConvert.To<Guid>(docRow["Id"]);

                    string parentFolderStructure = MasterCopyManager.GetTargetSubFolderDirPath(parentFolderDirName, this.sourceSite.FullDirName, string.Empty);
                    if (ghostFolderIds.ContainsKey(parentFolderStructure))
                    {
                        parentFolderId = ghostFolderIds[parentFolderStructure];
                    }
                    parentFolderStructure = CTypes.SharePoint.SharePointStaticFunctions.CombineSharePointPaths(parentFolderStructure, docLeafName);

                    int? setupPathUser = this.masterCopyManager.AddUserToPackage(this.builder, DbConvert.To<string>(docRow["SetupPathUser"]));
                    string docmentXml = this.builder.AddFile(
                        DbConvert.To<Guid>(docRow["Id"]),
                        parentFolderStructure,
                        DbConvert.To<string>(docRow["LeafName"]),
                        parentFolderId,
                        null,
                        DbConvert.To<string>(docRow["UIVersionString"]),
                        DbConvert.To<int>(docRow["HasStream"]) == 0,
                        DbConvert.To<string>(docRow["SetupPath"]),
                        setupPathUser,
                        DbConvert.To<byte>(docRow["SetupPathVersion"]),
                        DbConvert.To<string>(docRow["MetaInfo"], Encoding.UTF8),
                        this.sourceSite.WebId,
                        this.NewDirLeafName,
                        DbConvert.To<System.DateTime>(docRow["TimeCreated"]),
                        DbConvert.To<System.DateTime>(docRow["TimeLastModified"]));

                    // Save the file to the file system.
                    this.masterCopyManager.WriteDocumentToFile(docRow, docmentXml);

                    DataTable webParts = null;
                    // Web parts are fetched with the 2007 overload for 2007 sources and with the
                    // extra true argument for version 14 and later; any other version fetches
                    // none.
                    if (this.masterCopyManager.SourceSharePointVersion == SPDeployment.SharePointVersion.v2007)
                    {
                        webParts = this.masterCopyManager.SourceDataProvider.GetWebPartsForItem(this.sourceSite.SiteId, docId);
                    }
                    else if ((int)this.masterCopyManager.SourceSharePointVersion >= 14)
                    {
                        webParts = this.masterCopyManager.SourceDataProvider.GetWebPartsForItem(this.sourceSite.SiteId, true, docId);
                    }

                    if (webParts != null)
                    {
                        using (webParts)
                        {
                            if (webParts.Rows.Count > 0)
                            {
                                int docUiVersion = DbConvert.To<int>(docRow["UIVersion"]);

                                // The unsupported-web-part report is limited to one per document.
                                bool reportedOnNonSupportedWebPart = false;
                                foreach (DataRow webPartRow in webParts.Rows)
                                {
                                    // Rows that IsWebPart rejects are not added.
                                    if (MyProviders.Tables.WebParts.IsWebPart(webPartRow))
                                    {
                                        Guid webPartTypeId = DbConvert.To<Guid>(webPartRow["tp_WebPartTypeId"]);
                                        if (this.masterCopyManager.SupportedWebParts != null)
                                        {
                                            if (!this.masterCopyManager.SupportedWebParts.Contains(webPartTypeId))
                                            {
                                                // The list does not support this webpart, report that it's included in the copy.
                                                // verify this report is at the Item Level only for this site, but don't report it multiple times.
                                                if (!reportedOnNonSupportedWebPart)
                                                {
                                                    reportedOnNonSupportedWebPart = true;
                                                    Logger.Write(
                                                        string.Format(
                                                            "{0} - Item {1}/{2} - Copied a non-supported webPart.",
                                                            methodName,
                                                            parentFolderDirName,
                                                            docLeafName));
                                                    this.masterCopyManager.ProgressProvider.OnCopyUpdateProgress(
                                                        parentFolderDirName,
                                                        docLeafName,
                                                        docId,
                                                        CTypes.Enumerations.PowerControlsObjectType.WebPart,
                                                        SharePointEnumTypes.SharePointProcessStatus.NonSupportedWebPartCopied,
                                                        docUiVersion);
                                                }
                                            }
                                        }

                                        // the web part's list is resolved to the list's location in the new site when it is known
                                        Guid? baseListGuid = DbConvert.ToNullable<Guid>(webPartRow["tp_ListId"]);
                                        string parentFolderDirNameTemp = string.Empty;
                                        // A web part bound to a hidden list gets that list's new
                                        // path; other web parts get an empty folder path.
                                        if (baseListGuid != null && baseListGuid.HasValue && listFolders.ContainsKey(baseListGuid.Value))
                                        {
                                            parentFolderDirNameTemp = listFolders[baseListGuid.Value];
                                        }
                                        string webPartRowVersion, lastModifiedDate, zoneIndex, partOrder, webPartProperties;
                                        Guid? frameGuid;
                                        string viewGuidString;
                                        masterCopyManager.SetupCommonWebPartsVariables(webPartRow, 
                                                                                       out webPartRowVersion, 
                                                                                       out lastModifiedDate, 
                                                                                       out zoneIndex, 
                                                                                       out partOrder, 
                                                                                       out webPartProperties, 
                                                                                       out frameGuid, 
                                                                                       out viewGuidString);
                                                                                       
                                        builder.AddWebPart(
                                            docId,
                                            DbConvert.To<string>(webPartRow["tp_DisplayName"]),
                                            DbConvert.To<Guid>(webPartRow["tp_ID"]),
                                            DbConvert.ToNullable<Guid>(webPartRow["tp_WebPartTypeId"]),
                                            DbConvert.ToNullable<byte>(webPartRow["tp_Type"]),
                                            DbConvert.ToNullable<int>(webPartRow["tp_UserID"]),
                                            DbConvert.To<byte>(webPartRow["tp_FrameState"]),
                                            DbConvert.ToNullable<int>(webPartRow["tp_PartOrder"]),
                                            DbConvert.To<string>(webPartRow["tp_ZoneId"]),
                                            DbConvert.ToNullable<int>(webPartRow["tp_Flags"]),
                                            DbConvert.ToNullable<byte>(webPartRow["tp_BaseViewID"]),
                                            webPartRowVersion,
                                            viewGuidString,
                                            DbConvert.To<string>(webPartRow["tp_View"]),
                                            DbConvert.ToNullable<Guid>(webPartRow["tp_ListId"]),
                                            parentFolderDirNameTemp,
                                            partOrder,
                                            webPartProperties,
                                            frameGuid,
                                            lastModifiedDate,
                                            zoneIndex,
                                            DbConvert.To<string>(webPartRow["tp_Source"]),
                                            DbConvert.ToNullable<int>(webPartRow["tp_Version"]),
                                            DbConvert.To<byte>(webPartRow["tp_Level"]));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Adds content types. Rows from GetContentTypes(1) with a Definition are parsed, given the
        /// next version, cleared of NewDocumentControl, scoped to the new site path and added at
        /// once. Rows without one keep only their id, next version, next child byte and a Folder
        /// element. Their definitions are fetched from the target in batches, merged by
        /// CompileContentType, given back those kept values and added with the new site path as scope.
        /// Ids the target cannot supply are logged and skipped.
        /// </summary>
        private void AddContentTypes()
        {
            string methodName = "SiteCopyManager.AddContentTypes";
            Logger.MethodStart(methodName);

            try
            {
                using (DataTable contentTypesTable = this.sourceSite.GetContentTypes(1))
                {
                    Dictionary<string, PCSPService.ContentTypeInformation> sourceContentTypeIds = new Dictionary<string, PCSPService.ContentTypeInformation>();

                    foreach (DataRow contentTypesRow in contentTypesTable.Rows)
                    {
                        string typeDef = DbConvert.To<string>(contentTypesRow["Definition"]);

                        string contentTypeIdString = SharePointStaticFunctions.ConvertByteArrayToString(DbConvert.To<byte[]>(contentTypesRow["ContentTypeId"]));
                        if (string.IsNullOrEmpty(typeDef))
                        {
                            // EX: 0x01007a9ab2e29bec42e7b729e25171f682010044EE45410929EC4993C684504FB9F3BF
                            PCSPService.ContentTypeInformation contentTypeInfo = new PCSPService.ContentTypeInformation();
                            int version = DbConvert.To<int>(contentTypesRow["Version"]);
                            // The stored version is raised by one; 3, for example, becomes "4".
                            version++;
                            contentTypeInfo.Version = Convert.ToString(version);
                            byte nextByte = DbConvert.To<byte>(contentTypesRow["NextChildByte"]);
                            contentTypeInfo.NextChildByte = Convert.ToString(nextByte);
                            XElement folder = new XElement("Folder");
                            // Example: ResourceDir "abc" gives a Folder element with TargetName
                            // "_cts/abc".
                            folder.Add(new XAttribute("TargetName", string.Format("_cts/{0}", DbConvert.To<string>(contentTypesRow["ResourceDir"]))));
                            contentTypeInfo.Folder = folder.ToString();
                            // Keys are the string form from ConvertByteArrayToString; an id
                            // already in the dictionary would make Add throw.
                            sourceContentTypeIds.Add(contentTypeIdString, contentTypeInfo);
                        }
                        else
                        {
                            // EX: 0x0101002f37462635407a478991414e7dca07e500EE45410929EC4993C684504FB9F3BF
                            PCSPService.ContentTypeInformation contentTypeInfo = PCSPService.ContentTypeInformation.FromXml(typeDef);
                            int version = DbConvert.To<int>(contentTypesRow["Version"]);
                            version++;
                            contentTypeInfo.Version = Convert.ToString(version);
                            byte nextByte = DbConvert.To<byte>(contentTypesRow["NextChildByte"]);
                            contentTypeInfo.NextChildByte = Convert.ToString(nextByte);

                            // Null this out - not needed in the 2010 space, especially without NewFormLocation
                            contentTypeInfo.NewDocumentControl = string.Empty;

                            // Begin 2010 compatibility
                            string scope = DbConvert.To<string>(contentTypesRow["Scope"]);
                            scope = MasterCopyManager.GetTargetSubFolderDirPath(scope, this.sourceSite.FullDirName, this.NewDirLeafName);
                            scope = CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(scope);

                            builder.AddContentType(contentTypeIdString, contentTypeInfo.ToString(), this.sourceSite.WebId, null, scope);
                        }
                    }

                    // Each batch below is sent with the target site collection URL and the same
                    // scope filter as the field lookups.
                    Uri siteCollectionUri = new Uri(this.masterCopyManager.TargetSiteCollectionUrl);
                    int loadBatches = SharePointStaticFunctions.ContentTypeBatchSize;
                    PCSPService.ContentTypeFeatureFlags existersFilterFlags = this.sourceSite.ParentWebId.HasValue ?
                        PCSPService.ContentTypeFeatureFlags.Web :
                        PCSPService.ContentTypeFeatureFlags.Site;
                    List<Guid> sourceFeatureIDs = null;
                    if (sourceContentTypeIds.Count > 0)
                    {

                        sourceFeatureIDs = this.GetSourceFeatureIDs();
                    }

                    for (int loadCount = 0; loadCount < sourceContentTypeIds.Count; loadCount += loadBatches)
                    {
                        // allow for non-multiple count
                        int numberToCopy = sourceContentTypeIds.Count - loadCount;
                        int loadSize = loadBatches < numberToCopy ? loadBatches : numberToCopy;

                        List<string> contentTypeIds = sourceContentTypeIds.Keys.ToList().GetRange(loadCount, loadSize);

                        Dictionary<string, Dictionary<string, PCSPService.ContentTypeInformation>> targetTypesDics = null;
                        // Level 0 selects the lookup without version, as for templates and fields.
                        int compatibilityLevel = this.GetSourceSiteCompatibilityLevel();
                        if (compatibilityLevel == 0)
                        {
                            targetTypesDics = this.masterCopyManager.TargetDataProvider.GetContentTypesInformation(contentTypeIds, siteCollectionUri, sourceFeatureIDs, existersFilterFlags);
                        }
                        else
                        {
                            targetTypesDics = this.masterCopyManager.TargetDataProvider.GetContentTypesInformationWithVersion(contentTypeIds, siteCollectionUri, sourceFeatureIDs, existersFilterFlags, compatibilityLevel);
                        }

                        foreach (KeyValuePair<string, Dictionary<string, PCSPService.ContentTypeInformation>> targetTypesDictKvp in targetTypesDics)
                        {
                            string contentTypeIdString = targetTypesDictKvp.Key;
                            Dictionary<string, PCSPService.ContentTypeInformation> siteCollectionCTypesDic = targetTypesDictKvp.Value;

                            if (siteCollectionCTypesDic != null)
                            {
                                PCSPService.ContentTypeInformation targetType = this.CompileContentType(
                                                                                                        contentTypeIdString,
                                                                                                        siteCollectionCTypesDic);
                                // The merged definition carries the source's version, next child
                                // byte and folder, so those match what the source recorded.
                                if (targetType != null)
                                {
                                    // Copy over the version info that was saved
                                    targetType.Version = sourceContentTypeIds[contentTypeIdString].Version;
                                    targetType.NextChildByte = sourceContentTypeIds[contentTypeIdString].NextChildByte;
                                    targetType.Folder = sourceContentTypeIds[contentTypeIdString].Folder;
                                    builder.AddContentType(contentTypeIdString, targetType.ToString(), this.sourceSite.WebId, null, CTypes.SharePoint.SharePointStaticFunctions.PrependSlash(this.NewDirLeafName));
                                }
                                else
                                {
                                    Logger.Write(
                                            string.Format(
                                                "{0} - Skipping content type not found on the target. ID={1}",
                                                methodName,
                                                contentTypeIdString),
                                            System.Diagnostics.TraceLevel.Warning);
                                }
                            }
                            else
                            {
                                Logger.Write(
                                        string.Format(
                                            "{0} - Skipping content type not found on the target. ID={1}",
                                            methodName,
                                            contentTypeIdString),
                                        System.Diagnostics.TraceLevel.Warning);
                            }
                        }
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Returns the distinct feature ids active on the source, used to filter the target's field
        /// and content type lookups. For a root web, site collection features come first, then the
        /// web's own, each sorted by TimeActivated descending; a repeated id keeps its first
        /// position.
        /// </summary>
        private List<Guid> GetSourceFeatureIDs()
        {
            string methodName = "SiteCopyManager.GetSourceFeatureIDs";
            Logger.MethodStart(methodName);

            try
            {
                DataRow[] sourceFeaturesRows = null;

                if (this.sourceSite.ParentWebId == null)
                {
                    using (DataTable siteFeaturesTable = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, Guid.Empty))
                    {
                        if (siteFeaturesTable != null)
                        {
                            sourceFeaturesRows = siteFeaturesTable.Select(
                                    string.Empty,
                                    string.Format("{0} DESC", "TimeActivated"));
                        }
                    }
                }
                using (DataTable webFeaturesTable = this.masterCopyManager.SourceDataProvider.GetFeaturesForSite(this.sourceSite.SiteId, this.sourceSite.WebId))
                {
                    DataRow[] webFeaturesRows = webFeaturesTable.Select(
                            string.Empty,
                            string.Format("{0} DESC", "TimeActivated"));

                    if (sourceFeaturesRows != null)
                    {
                        // attach this site features to the sitecollection features
                        int oldFeatureCount = sourceFeaturesRows.GetLength(0);
                        Array.Resize<DataRow>(ref sourceFeaturesRows, oldFeatureCount + webFeaturesRows.GetLength(0));

                        Array.Copy(webFeaturesRows, 0, sourceFeaturesRows, oldFeatureCount, webFeaturesRows.GetLength(0));
                    }
                    else
                    {
                        sourceFeaturesRows = webFeaturesRows;
                    }
                }

                {
                    List<Guid> sourceFeatures = new List<Guid>();

                    foreach (DataRow featureRow in sourceFeaturesRows)
                    {
                        Guid featureId = DbConvert.To<Guid>(featureRow["FeatureId"]);

                        if (!(sourceFeatures.Contains(featureId)))
                        {
                            sourceFeatures.Add(featureId);
                        }
                    }

                    return sourceFeatures;
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Compiles a final ContentTypeInformation that will allow for overwrites in the package based on the IDs
        /// </summary>
        /// <param name="contentTypeId"></param>
        /// <param name="dictionary"></param>
        /// <returns></returns>
        private PCSPService.ContentTypeInformation CompileContentType(string contentTypeId, Dictionary<string, PCSPService.ContentTypeInformation> dictionary)
        {
            // Builds the content type to write from the target's definitions for one id. When the
            // lower-case id is among them, a new object keeping the id's given case merges every
            // entry: XML documents come from the source's own definition of that entry when it
            // exists, else from the target. Field refs and event receivers come from the target,
            // and each scalar property comes from every entry that sets it, later entries winning.
            // Otherwise the source's own definition is parsed, or null is returned when there is
            // none.
            if (string.IsNullOrEmpty(contentTypeId))
            {
                throw new ArgumentException("contentTypeId cannot be null or empty.");
            }
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            PCSPService.ContentTypeInformation rv = null;

            string contentTypeIdLower = contentTypeId.ToLower();
            if (dictionary.ContainsKey(contentTypeIdLower))
            {
                rv = new PCSPService.ContentTypeInformation();
                rv.ID = contentTypeId;
                rv.FeatureId = dictionary[contentTypeIdLower].FeatureId;

                foreach (KeyValuePair<string, PCSPService.ContentTypeInformation> item in dictionary)
                {
                    string sourceContentTypeDefinition = this.sourceSite.GetContentTypeDefinition(item.Value.ID.ToLower());
                    if (!string.IsNullOrEmpty(sourceContentTypeDefinition))
                    {
                        PCSPService.ContentTypeInformation sourceCTInfo = PCSPService.ContentTypeInformation.FromXml(sourceContentTypeDefinition);
                        rv.MergeXmlDocuments(sourceCTInfo.XmlDocuments);
                    }
                    else
                    {
                        rv.MergeXmlDocuments(item.Value.XmlDocuments);
                    }
                    rv.MergeFieldRefs(item.Value.FieldRefs);
                    rv.MergeEventRecievers(item.Value.EventReceivers);

                    // Update with preferred version
                    if (item.Value.DocumentTemplate != null)
                    {
                        rv.DocumentTemplate = item.Value.DocumentTemplate;
                    }
                    if (item.Value.Folder != null)
                    {
                        rv.Folder = item.Value.Folder;
                    }
                    if (item.Value.Name != null)
                    {
                        rv.Name = item.Value.Name;
                    }
                    if (item.Value.Group != null)
                    {
                        rv.Group = item.Value.Group;
                    }
                    if (item.Value.Description != null)
                    {
                        rv.Description = item.Value.Description;
                    }
                    else
                    {
                        // This is needed to clear the descriptions on content types
                        rv.Description = string.Empty;
                    }
                    if (item.Value.ReadOnly != null)
                    {
                        rv.ReadOnly = item.Value.ReadOnly;
                    }
                    if (item.Value.Sealed != null)
                    {
                        rv.Sealed = item.Value.Sealed;
                    }
                    if (item.Value.Overwrite != null)
                    {
                        rv.Overwrite = item.Value.Overwrite;
                    }
                    if (item.Value.FeatureId != null)
                    {
                        rv.FeatureId = item.Value.FeatureId;
                    }
                }
            }
            else
            {
                string sourceContentTypeDefinition = this.sourceSite.GetContentTypeDefinition(contentTypeIdLower);
                if (!string.IsNullOrEmpty(sourceContentTypeDefinition))
                {
                    rv = PCSPService.ContentTypeInformation.FromXml(sourceContentTypeDefinition);
                }
            }

            return rv;
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the source tables and suppresses the finalizer, since nothing is left for it to
        /// do.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

    }

}
