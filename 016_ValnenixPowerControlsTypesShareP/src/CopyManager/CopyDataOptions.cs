/*
 * Holds the inputs for one copy run as plain settable properties, with no logic of its own: names,
 * counts, folder and batch settings, version and upgrade switches, and the page, web-part and
 * master-page filters that callers fill in before the run starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;

namespace Valnenix.PowerControls.Types
{
    /// <summary>
    /// What a copy (SharePointCopyManagerProvider.ProcessData) is started with: the target name, the counts
    /// for progress, the settings ProcessData copies into SharePointStaticFunctions (defaults are theirs)
    /// and what the master copy manager reads.
    /// </summary>
    public class CopyDataOptions : ProcessDataOptions
    {
        public string DirName { get; set; }
        public string LeafName { get; set; }
        public PowerControlsObjectCounts Counts { get; set; }
        public string TemporaryRootFolder { get; set; }
        /// <summary>
        /// Each initializer reads the static value when an instance is built, so the options
        /// capture SharePointStaticFunctions at that moment; changing a static setting later does
        /// not reach an options object that already exists, and changing a property here does not
        /// alter the static.
        /// </summary>
        public bool DeleteTemporaryFolders { get; set; } = SharePointStaticFunctions.DeleteTemporaryFolders;
        public int ChunkSizeInBytes { get; set; } = SharePointStaticFunctions.ChunkSizeInBytes;
        public int ManifestObjectsPerFile { get; set; } = SharePointStaticFunctions.ManifestObjectsPerFile;
        public int ContentTypeBatchSize { get; set; } = SharePointStaticFunctions.ContentTypeBatchSize;
        public int FieldBatchSize { get; set; } = SharePointStaticFunctions.FieldBatchSize;
        public bool ShowWarningsInCopyProgress { get; set; } = SharePointStaticFunctions.ShowWarningsInCopyProgress;
        public FilterPagesListId FilterPagesListId { get; set; } = SharePointStaticFunctions.FilterPagesListId;
        public bool DisableExperienceDowngradeCopy { get; set; } = SharePointStaticFunctions.DisableExperienceDowngradeCopy;
        public bool DisableUnsupportedUpgradeCopy { get; set; } = SharePointStaticFunctions.DisableUnsupportedUpgradeCopy;
        public bool AllowAutoMasterPageUpdate { get; set; } = SharePointStaticFunctions.AllowAutoMasterPageUpdate;
        public Version MinVersionMixedModeAuthenticationCopy { get; set; } = SharePointStaticFunctions.MinVersionMixedModeAuthenticationCopy;
        /// <summary>
        /// Starts as an empty read-only collection rather than null, so readers can enumerate it
        /// without a null check; to supply patterns the whole property must be replaced, because
        /// the collection cannot be added to.
        /// </summary>
        public ReadOnlyCollection<string> PagesRegexLookups { get; set; } = new ReadOnlyCollection<string>(new string[0]);
        /// <summary>
        /// Empty, non-null sets by default; being HashSets, adding the same id or name twice keeps
        /// one entry.
        /// </summary>
        public HashSet<Guid> SupportedWebParts { get; set; } = new HashSet<Guid>();
        public HashSet<string> SupportedMasterPages { get; set; } = new HashSet<string>();
        /// <summary>
        /// A fresh CopyOptions per instance, so two option objects never share one settings object
        /// unless a caller assigns the same one to both.
        /// </summary>
        public Service.Types.CopyOptions CopyOptions { get; set; } = new Service.Types.CopyOptions();
        /// <summary>
        /// No default: it stays null until a caller sets it.
        /// </summary>
        public string TargetSiteCollectionUrl { get; set; }
        public bool ExistingTargetSiteCollection { get; set; }
    }
}
