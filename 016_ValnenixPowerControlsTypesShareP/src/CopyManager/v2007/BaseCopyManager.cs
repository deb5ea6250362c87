/*
 * Common state and steps of the site, list, folder and item copy managers: the master manager, the
 * target location, the shared temporary folder and the copy result (status, severity, message inserts),
 * plus the steps more than one manager runs: ghost folders, custom permissions, the list feature check
 * and the document template paths in a list's content types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;

namespace Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007
{
    internal abstract class BaseCopyManager
    {
        protected MasterCopyManager masterCopyManager;
        protected string targetDirName;
        protected string targetWebRelativePath;
        protected PowerControlsObjectType targetObjectType;
        /// <summary>Null until a parent shares its package folder; a builder given null makes its own.</summary>
        protected string temporaryFolder;
        protected SharePointProcessStatus processStatus = SharePointProcessStatus.CopyCompletedSuccessfully;
        protected ProcessStatusSeverity processStatusSeverity = ProcessStatusSeverity.None;
        protected string[] processErrorMessages;
        protected string[] processErrorInserts;

        protected BaseCopyManager(MasterCopyManager masterCopyManager, string targetDirName, string targetWebRelativePath, PowerControlsObjectType targetObjectType)
        {
            this.masterCopyManager = masterCopyManager;
            this.targetDirName = targetDirName;
            this.targetWebRelativePath = targetWebRelativePath;
            this.targetObjectType = targetObjectType;
        }

        internal ProcessStatusSeverity ProcessStatusSeverity
        {
            get { return this.processStatusSeverity; }
        }

        /// <summary>Makes this manager write into its parent's package folder, so the packages can be merged.</summary>
        internal void SetTemporaryFolder(string folder)
        {
            this.temporaryFolder = folder;
        }

        /// <summary>
        /// Adds the folders of allDocs below srcFullDir that are no list items (DoclibRowID null), parents
        /// first. Returns their ids keyed by their path rebased from srcFullDir onto newWebRel, the key the
        /// ghost documents look their folder up with.
        /// </summary>
        protected Dictionary<string, Guid> AddGhostFolders(IExportPackageBuilder builder, string srcFullDir, string targetDir, string newDirLeaf,
            string newWebRel, Guid rootFolderId, Guid webId, DataTable allDocs)
        {
            string methodName = "BaseCopyManager.AddGhostFolders";
            Logger.MethodStart(methodName);
            try
            {
                Dictionary<string, Guid> folderIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
                string prefix = string.IsNullOrEmpty(srcFullDir) ? string.Empty : srcFullDir + "/";
                var rows = allDocs.Select(string.Format("Type = {0} AND DoclibRowID is null", (int)FileSystemObjectType.Folder))
                    .Select(row => new { Row = row, Path = SharePointStaticFunctions.CombineSharePointPaths(DbConvert.To<string>(row["DirName"]), DbConvert.To<string>(row["LeafName"])) })
                    .Where(f => f.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && DbConvert.To<Guid>(f.Row["Id"]) != rootFolderId)
                    .OrderBy(f => f.Path.Count(c => c == '/'));
                foreach (var folder in rows)
                {
                    string parentPath = MasterCopyManager.GetTargetSubFolderDirPath(DbConvert.To<string>(folder.Row["DirName"]), srcFullDir, newWebRel);
                    Guid parentId;
                    if (!folderIds.TryGetValue(parentPath, out parentId))
                    {
                        parentId = rootFolderId;
                    }
                    Guid id = DbConvert.To<Guid>(folder.Row["Id"]);
                    string leafName = DbConvert.To<string>(folder.Row["LeafName"]);
                    builder.AddFolder(id, parentPath, leafName, parentId, DbConvert.To<string>(folder.Row["MetaInfo"], System.Text.Encoding.UTF8),
                        null, null, DbConvert.To<DateTime>(folder.Row["TimeCreated"]), DbConvert.To<DateTime>(folder.Row["TimeLastModified"]),
                        null, null, webId, targetDir, null);
                    folderIds[SharePointStaticFunctions.CombineSharePointPaths(parentPath, leafName)] = id;
                }
                return folderIds;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Writes the role assignments of an object that breaks permission inheritance (a Perms row whose
        /// ScopeUrl is the object's dir/leaf) into the package, with the users and groups they name.
        /// An object without such a row inherits from the target and adds nothing.
        /// </summary>
        protected void AddCustomPermissions(IExportPackageBuilder builder, Guid siteId, Guid webId, Guid objectId, string dirName, string leafName,
            CustomPermsScopeType scopeType, string targetUrl)
        {
            string methodName = "BaseCopyManager.AddCustomPermissions";
            Logger.MethodStart(methodName);
            try
            {
                string scopeUrl = SharePointStaticFunctions.CombineSharePointPaths(dirName, leafName);
                using (DataTable perms = this.masterCopyManager.SourceDataProvider.GetPermsForSite(siteId))
                {
                    DataRow permRow = perms.Rows.Cast<DataRow>().FirstOrDefault(r =>
                        string.Equals(DbConvert.To<string>(r["ScopeUrl"]).Trim('/'), scopeUrl.Trim('/'), StringComparison.OrdinalIgnoreCase));
                    if (permRow == null)
                    {
                        return;
                    }
                    Guid scopeId = DbConvert.To<Guid>(permRow["ScopeId"]);
                    List<int> roleIds = new List<int>();
                    List<int> principalIds = new List<int>();
                    using (DataTable assignments = this.masterCopyManager.SourceDataProvider.GetRoleAssignmentsForSite(siteId))
                    {
                        foreach (DataRow row in assignments.Rows.Cast<DataRow>().Where(r => DbConvert.To<Guid>(r["ScopeId"]) == scopeId))
                        {
                            int principalId = DbConvert.To<int>(row["PrincipalId"]);
                            roleIds.Add(DbConvert.To<int>(row["RoleId"]));
                            principalIds.Add(principalId);
                            SharePointGroupInformation group;
                            if (this.masterCopyManager.SourceGroups.TryGetValue(principalId, out group))
                            {
                                this.masterCopyManager.AddGroupToPackage(builder, group.ID, group.Title, group.Description, group.Owner, group.OwnerIsUser, group.RequestEmail, group.Flags);
                            }
                            else
                            {
                                this.masterCopyManager.AddUserToPackage(builder, principalId);
                            }
                        }
                    }
                    Guid? roleDefWebId = DbConvert.ToNullable<Guid>(permRow["RoleDefWebId"]);
                    string roleDefWebUrl = scopeType == CustomPermsScopeType.ItemAndFolder ? this.masterCopyManager.TargetListInfo.ParentWebUrl : this.targetDirName;
                    // Object types as in the site package: 0 web, 1 list, 2 folder or item.
                    int objectType = scopeType == CustomPermsScopeType.Site ? 0 : scopeType == CustomPermsScopeType.List ? 1 : 2;
                    builder.AddRoleAssignment(DbConvert.To<long>(permRow["AnonymousPermMask"]), targetUrl, roleDefWebId ?? webId, roleDefWebUrl,
                        objectId, objectType, scopeId, roleIds.ToArray(), principalIds.ToArray());
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        /// <summary>Refuses a list whose defining feature (tp_FeatureId) the target farm does not have.</summary>
        protected void FeatureIdCheck()
        {
            Guid? featureId = this.masterCopyManager.SourceListInfo.FeatureId;
            if (featureId.HasValue && featureId.Value != Guid.Empty && !this.masterCopyManager.TargetInformation.Features.ContainsKey(featureId.Value))
            {
                if (!this.masterCopyManager.FeaturesNotFoundOnTarget.Contains(featureId.Value))
                {
                    this.masterCopyManager.FeaturesNotFoundOnTarget.Add(featureId.Value);
                }
                throw new ProcessStatusException(SharePointProcessStatus.TargetSiteDoesNotSupportSourceFeature, ProcessStatusSeverity.InstanceAndDescendents,
                    string.Format("Feature {0} of the list is not installed on the target.", featureId.Value), new string[] { featureId.Value.ToString() });
            }
        }

        /// <summary>Picture thumbnails (the _t and _w folders) are only carried to a target of the source's own version.</summary>
        protected bool ShouldThumbnailDataBeAdded()
        {
            return this.masterCopyManager.SourceSharePointVersion == this.masterCopyManager.TargetSharePointVersion;
        }

        /// <summary>
        /// Returns the list's content type XML (tp_ContentTypes) with every DocumentTemplate TargetName that
        /// points into the source list made relative to the list, so it holds wherever the list is copied.
        /// </summary>
        protected string FixDocumentTemplatePath(string dirName, string leafName, Guid id, PowerControlsObjectType objectType, string contentTypesXml)
        {
            string methodName = "BaseCopyManager.FixDocumentTemplatePath";
            Logger.MethodStart(methodName, new object[] { dirName, leafName, id, objectType });
            try
            {
                if (string.IsNullOrEmpty(contentTypesXml))
                {
                    return contentTypesXml;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml("<ContentTypes>" + contentTypesXml + "</ContentTypes>");
                string listPrefix = "/" + (this.masterCopyManager.SourceListInfo.DirName ?? string.Empty).Trim('/') + "/";
                foreach (XmlElement template in doc.GetElementsByTagName("DocumentTemplate"))
                {
                    string targetName = template.GetAttribute("TargetName");
                    if (SharePointStaticFunctions.PrependSlash(targetName).StartsWith(listPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        template.SetAttribute("TargetName", SharePointStaticFunctions.PrependSlash(targetName).Substring(listPrefix.Length));
                    }
                }
                return doc.DocumentElement.InnerXml;
            }
            catch (XmlException ex)
            {
                Logger.Write(string.Format("{0} - Content types of {1}/{2} kept as they are: {3}", methodName, dirName, leafName, ex.Message), System.Diagnostics.TraceLevel.Warning);
                return contentTypesXml;
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
    }
}
