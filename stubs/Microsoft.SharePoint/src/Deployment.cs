// Stand-in for the SharePoint content deployment API (namespace Microsoft.SharePoint.Deployment): import settings,
// the import run with its events, and the enums the transfer service maps onto its own contract enums.
using System;
using System.IO;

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

    /// <summary>Runs an import of a content-migration package folder into a site of the in-memory farm.</summary>
    public class SPImport : IDisposable
    {
        public SPImport(SPImportSettings settings) { Settings = settings; }
        public SPImportSettings Settings { get; private set; }

        public event EventHandler<SPDeploymentEventArgs> Started, Completed, Canceled, ProgressUpdated, Uncompressing;
        public event EventHandler<SPDeploymentErrorEventArgs> Error;
        public event EventHandler<SPObjectImportedEventArgs> ObjectImported;

        /// <summary>
        /// Checks the package (Manifest.xml in FileLocation) and the target site. Writing the package's objects into
        /// the in-memory site is not part of this stand-in yet: such a run ends Canceled with a fatal error.
        /// </summary>
        public void Run()
        {
            Started?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.Started, 0, 0));
            string problem = !File.Exists(Path.Combine(Settings.FileLocation ?? "", "Manifest.xml")) ? "The package has no Manifest.xml."
                : !SPSite.Exists(new Uri(Settings.SiteUrl)) ? "The site " + Settings.SiteUrl + " does not exist."
                : "Importing package objects is not supported by this stand-in.";
            Error?.Invoke(this, new SPDeploymentErrorEventArgs(SPDeploymentErrorType.FatalError, problem, null, null));
            Canceled?.Invoke(this, new SPDeploymentEventArgs(SPDeploymentStatus.Canceled, 0, 0));
        }

        public void Dispose() { }
    }
}
