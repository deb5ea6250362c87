/*
 * Copies SharePoint sites, lists, folders or batches of items to a target through
 * MasterCopyManager, and turns each copy into BeginEvent, UpdateEvent and CompletedEvent
 * notifications. ProcessData is the entry point. It checks the source and the options, writes the
 * options into static settings on SharePointStaticFunctions, clears the target's paste caches when
 * it has them, and then dispatches by source type to one of four Process methods. Each Process
 * method computes or reuses object counts, raises the begin event, runs the copy, reports a cancel
 * that happened before anything was copied, and calls OnCopyCompleted with the exception or null.
 * Static helpers decide whether a copy is allowed for the target's version, compatibility level
 * and authentication mode; look up existing sites and paths at the target; pick rows by UI
 * version; and format GUIDs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using Valnenix.Controls;
using Valnenix.Data;
using Valnenix.Data.SharePoint;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.CopyManager;
using Valnenix.PowerControls.Types.SharePoint.CopyManager.v2007;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.SPDeployment;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <remarks>
    /// Implements the copy functionality for SharePoint objects. This class is the main
    /// interface between our code, and the MasterCopyManager.
    /// </remarks>
    public class SharePointCopyManagerProvider : IProcessProvider, CopyManager.ICopyManagerProviderProgress,
        ISupportAsyncOperationInfo
    {
        #region Fields

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new SharePointCopyManagerProvider
        /// </summary>
        public SharePointCopyManagerProvider()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Checks whether the given site exists at the target.
        /// </summary>
        /// <param name="sourceSite">The site to search for at the target.</param>
        /// <param name="targetObject">The target (either site or site database)</param>
        /// <param name="copyTargetDirName">The target dirname (for a top level site the dirname is the subsite).</param>
        /// <param name="copyTargetLeafName">The target leafname (for a top level site this site is the leafname).</param>
        /// <returns>True if the site already exists, false otherwise.</returns>
        public static bool SiteExists(SharePointSite sourceSite, IPowerControlsObject targetObject, string copyTargetDirName, string copyTargetLeafName)
        {
            // True exactly when GetExistingSharePointSite finds a match, so it throws the same
            // ArgumentException for a target that is neither a site database nor a site.
            return GetExistingSharePointSite(sourceSite, targetObject, copyTargetDirName, copyTargetLeafName) != null;
        }

        /// <summary>
        /// Searches the target's direct child sites for one that matches the copy target and
        /// returns it, or null. The match rule depends on the kind of target. Under a
        /// SharePointWSDataStore, both the option leaf name and the option dir name must match,
        /// case-insensitively. Under a SharePointWSSite, only the source site's leaf name is
        /// compared. Any other target, including null, is logged and rejected with
        /// ArgumentException. The try/finally makes sure MethodEnd is logged even when it throws.
        /// </summary>
        public static SharePointWSSite GetExistingSharePointSite(SharePointSite sourceSite, IPowerControlsObject targetObject, string copyTargetDirName, string copyTargetLeafName)
        {
            string methodName = "SharePointCopyManagerProvider::GetExistingSharePointSite";
            Logger.MethodStart(methodName);
            SharePointWSSite existingSite = null;

            try
            {
                SharePointWSDataStore siteDatabase = targetObject as SharePointWSDataStore;
                SharePointWSSite site = targetObject as SharePointWSSite;

                if (siteDatabase != null)
                {
                    // Only Site children are fetched, so a list or folder with the same name never
                    // counts as a match.
                    ReadOnlyCollection<IPowerControlsObject> subSites = siteDatabase.GetChildren(PowerControlsObjectTypes.Site);

                    // Sanity Check in case the CopyDataOptions were not set correctly leafname can't be null or String.Empty
                    if (String.IsNullOrEmpty(copyTargetLeafName))
                    {
                        Logger.Fail(String.Format("{0} - CopyDataOptions.LeafName is null or empty.", methodName), false);
                        // Normalising to empty lets the comparisons below run instead of failing
                        // on a null leaf name; only a child whose LeafName is also empty can then
                        // match.
                        copyTargetLeafName = String.Empty;
                    }

                    foreach (IPowerControlsObject subSite in subSites)
                    {
                        SharePointWSSite targetSite = subSite as SharePointWSSite;
                        // Both names must match under invariant-culture, case-insensitive
                        // comparison, so leaf "Team" under dir "sites" matches "TEAM" under
                        // "SITES". The first hit ends the loop.
                        if (targetSite != null && targetSite.LeafName.Equals(copyTargetLeafName, StringComparison.InvariantCultureIgnoreCase) &&
                            targetSite.DirName.Equals(copyTargetDirName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            existingSite = targetSite;
                            break;
                        }
                    }
                }

                else if (site != null)
                {
                    var subSites = site.GetChildren(PowerControlsObjectTypes.Site);
                    foreach (IPowerControlsObject subSite in subSites)
                    {
                        SharePointWSSite targetSite = subSite as SharePointWSSite;
                        // Under a site target the option dir and leaf names are ignored, and the
                        // source site's own leaf name is the key.
                        if (targetSite != null && targetSite.LeafName.Equals(sourceSite.LeafName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            existingSite = targetSite;
                            break;
                        }
                    }
                }

                else
                {
                    // A null target also lands here, because both casts above yield null.
                    string message = String.Format("{0} - Only SharePointContentDatabases or SharePointSites are allowed.", methodName);
                    Logger.Fail(message, false);

                    throw new ArgumentException(message);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return existingSite;
        }

        /// <summary>
        /// Decides whether a single object, or a List of objects, may be copied to the target
        /// version. Each object is judged by IsCopyAllowedForGivenVersion. A Downgrade or
        /// UnsupportedUpgrade refusal is then overridden to allowed, with reason None, unless the
        /// matching disable flag is set. Any other source type returns false with reason Downgrade.
        /// </summary>
        public static bool AllowCopyVersionCheck(object source, bool disableExperienceDowngradeCopy, bool disableUnsupportedUpgradeCopy, Service.Types.TargetInformation targetInformation, bool isNewSiteCollectionCopy, out CopyDeniedReason copyDeniedReason)
        {
            bool allowCopy = false;
            // Downgrade is the reason reported when the source is neither accepted kind, or when
            // the list is empty.
            copyDeniedReason = CopyDeniedReason.Downgrade;
            VersionResolver versionResolver = new VersionResolver();
            // The target's build number is mapped to a version once and cast to int, because the
            // checks compare versions and compatibility levels as plain integers.
            var targetVersion = versionResolver.GetSPVersionForBuild(targetInformation.SharePointBuildVersion);

            if (source is IPowerControlsObject)
            {
                IPowerControlsObject singleSourceObject = source as IPowerControlsObject;

                Guid? sourceParentWebId = null;
                // Only a site passes its ParentWebId. The site rule in
                // IsCopyAllowedForGivenVersion uses it to tell a site with no parent from a
                // subsite.
                if (singleSourceObject.ObjectType == PowerControlsObjectType.Site)
                {
                    sourceParentWebId = ((SharePointSite)singleSourceObject).ParentWebId;
                }

                if (IsCopyAllowedForGivenVersion(singleSourceObject, sourceParentWebId, targetInformation.CompatibilityLevel, (int)targetVersion, isNewSiteCollectionCopy, out copyDeniedReason))
                {
                    allowCopy = true;
                }

                // Example: a site refused as Downgrade is still copied when
                // disableExperienceDowngradeCopy is false, and the reason is cleared to None.
                if (!allowCopy && copyDeniedReason == CopyDeniedReason.Downgrade &&
                    !disableExperienceDowngradeCopy)
                {
                    allowCopy = true;
                    copyDeniedReason = CopyDeniedReason.None;
                }

                if (!allowCopy && copyDeniedReason == CopyDeniedReason.UnsupportedUpgrade &&
                    !disableUnsupportedUpgradeCopy)
                {
                    allowCopy = true;
                    copyDeniedReason = CopyDeniedReason.None;
                }
            }
            else if (source is List<IPowerControlsObject>)
            {
                // In a list, the first object that is allowed, directly or through an override,
                // ends the loop and allows the whole list. If no object is allowed, the result is
                // false with the reason left by the last object. List members get no parent web
                // id, so a site in the list is judged as if it had no parent.
                foreach (IPowerControlsObject singleSourceObject in source as List<IPowerControlsObject>)
                {
                    if (IsCopyAllowedForGivenVersion(singleSourceObject, null, targetInformation.CompatibilityLevel, (int)targetVersion,
                        isNewSiteCollectionCopy, out copyDeniedReason))
                    {
                        allowCopy = true;
                    }

                    if (!allowCopy && copyDeniedReason == CopyDeniedReason.Downgrade &&
                        !disableExperienceDowngradeCopy)
                    {
                        allowCopy = true;
                        copyDeniedReason = CopyDeniedReason.None;
                    }

                    if (!allowCopy && copyDeniedReason == CopyDeniedReason.UnsupportedUpgrade &&
                        !disableUnsupportedUpgradeCopy)
                    {
                        allowCopy = true;
                        copyDeniedReason = CopyDeniedReason.None;
                    }

                    if (allowCopy)
                    {
                        break;
                    }
                }
            }

            return allowCopy;
        }

        /// <summary>
        /// Allows a copy only for a single SharePointItem; a list of objects or any other type
        /// returns false. The condition groups as (A or (B and C)) or (not B and not C). A is a
        /// target build at or above
        /// SharePointStaticFunctions.MinVersionMixedModeAuthenticationCopy, B is claims-based
        /// authentication supported at the target, and C is the item having at least one CBA user
        /// name. Example: a build below the minimum, with claims support and no CBA names, fails
        /// every branch. The minimum is a static value, so the outcome follows the options of the
        /// last ProcessData call.
        /// </summary>
        public static bool AllowCopyAuthenticationCheck(object source, Service.Types.TargetInformation targetInformation)
        {
            bool allowCopy = false;

            if (source is IPowerControlsObject)
            {
                SharePointItem singleSourceObject = source as SharePointItem;
                if (singleSourceObject != null)
                {
                    if ((targetInformation.SharePointBuildVersion >= SharePointStaticFunctions.MinVersionMixedModeAuthenticationCopy ||
                       targetInformation.siteHasClaimsBasedAuthenticationSupport == Service.Types.CBAState.Supported &&
                       singleSourceObject.GetUserCBANames(null).Count > 0) ||
                     ((targetInformation.siteHasClaimsBasedAuthenticationSupport != Service.Types.CBAState.Supported && singleSourceObject.GetUserCBANames(null).Count == 0)))
                    {
                        allowCopy = true;
                    }
                }
            }

            return allowCopy;
        }


        /// <summary>
        /// This method checks whether the given Sharepoint DirName is valid.
        /// If it refers to a list/library that exists, or the lack of listname with a MainPage that exists then it is valid.
        /// </summary>
        /// <param name="dirName">The directory name to examine.</param>
        /// <param name="pasteDataProvider">The datalprovider used to check if the dirName is valid, i.e. it exists at the target.</param>
        /// <returns>True if the directory name is valid.</returns>
        internal static bool DirNameExists(string dirName, ISharePointPasteDataProvider pasteDataProvider)
        {
            // Splits a path at its last '/' into a parent directory and a leaf, strips one leading
            // '/' from the parent, and asks DirNameLeafNamePathExists whether that pair exists
            // through the paste data provider. Example: "/sites/a/Shared Documents" has its last
            // slash at index 8, giving dir "sites/a" and leaf "Shared Documents". dirName must not
            // be null.
            string methodName = "SharePointCopyManagerProvider::DirNameExists";

            Logger.MethodStart(methodName, dirName);
            bool exists = false;

            try
            {
                int lastSlashIndex = dirName.LastIndexOf('/');

                // A path whose only slash is its first character, such as "/Docs", skips the
                // lookup and is reported as existing.
                if (lastSlashIndex != 0)
                {
                    string newDirName = dirName;
                    string leafName = dirName;
                    if (lastSlashIndex > 0)
                    {
                        newDirName = dirName.Substring(0, lastSlashIndex);
                        leafName = dirName.Substring(lastSlashIndex + 1);
                    }
                    else
                    {
                        // With no slash at all (index -1), the whole string is the leaf and the
                        // parent is represented as an empty string: "Docs" gives dir "" and leaf
                        // "Docs".
                        newDirName = "";
                    }

                    // Only one leading slash is removed, so "//x/y" gives dir "/x" and leaf "y".
                    if (newDirName.StartsWith("/"))
                    {
                        // this dirname is relative to the root of the site collection.
                        newDirName = newDirName.Substring(1);
                    }

                    Logger.MethodEnd(methodName);

                    exists = DirNameLeafNamePathExists(newDirName, leafName, pasteDataProvider);
                }
                else
                {
                    Logger.Write(String.Format("{0} - Failed to get the '/' from the given dirname {1}.", methodName, dirName));
                    exists = true; //i.e. don't throw errors
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
            return exists;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the document library row id.
        /// </summary>
        internal static bool DirNameLeafNamePathExists(string dirName, string leafName, ISharePointPasteDataProvider pasteDataProvider)
        {
            int? docLibRowID = null;
            return DirNameLeafNamePathExists(dirName, leafName, out docLibRowID, pasteDataProvider);
        }

        /// <summary>
        /// The path exists when the provider's GetItemsByDirNameLeafName reader yields at least one
        /// row. Only the first row is read, and its DoclibRowID column becomes doclibRowId through
        /// DbConvert.ToNullable. The using block disposes the reader before the result is returned.
        /// </summary>
        internal static bool DirNameLeafNamePathExists(string dirName, string leafName, out int? doclibRowId, ISharePointPasteDataProvider pasteDataProvider)
        {
            string methodName = "SharePointCopyManagerProvider::DirNameLeafNamePathExists";

            Logger.MethodStart(methodName, dirName, leafName);
            bool exists = false;
            // Set before the lookup so that it stays null whenever no row is found.
            doclibRowId = null;

            try
            {
                using (IDataReader reader = pasteDataProvider.GetItemsByDirNameLeafName(dirName, leafName))
                {
                    if (reader.Read())
                    {
                        exists = true;
                        doclibRowId = DbConvert.ToNullable<int>(reader["DoclibRowID"]);
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return exists;
        }

        /// <summary>
        /// Convenience overload that discards the UI version of the row actually chosen.
        /// </summary>
        internal static DataRow GetRowFromUIVersion(DataRow[] dataRows, int uiVersion, string uiVersionColumnName)
        {
            int retUIVer;
            return GetRowFromUIVersion(dataRows, uiVersion, uiVersionColumnName, out retUIVer);
        }

        /// <summary>
        /// Chooses a row for a UI version, reading versions from the column named
        /// uiVersionColumnName. Otherwise the first row whose version equals uiVersion wins. When
        /// no row matches, the first row is used and its own version is reported, or -1 if that
        /// column is null. Example: rows with versions 512, 1024 and 1536 and uiVersion 1024 return
        /// the second row and 1024; uiVersion 2048 returns the first row and 512.
        /// </summary>
        internal static DataRow GetRowFromUIVersion(DataRow[] dataRows, int uiVersion, string uiVersionColumnName, out int returnedRowUIVersion)
        {
            string methodName = "SharePointCopyManagerProvider::GetRowFromUIVersion";
            Logger.MethodStart(methodName);
            DataRow row = null;

            try
            {
                returnedRowUIVersion = -1;
                // A single row is returned without reading its version, so returnedRowUIVersion
                // stays -1 even if the row has one. The finally block still logs MethodEnd on this
                // early return.
                if (dataRows.Length == 1)
                {
                    row = dataRows[0];
                    return row;
                }
                foreach (DataRow currentRow in dataRows)
                {
                    int? currentUiVersion = DbConvert.ToNullable<int>(currentRow[uiVersionColumnName]);
                    if (currentUiVersion.HasValue && currentUiVersion.Value == uiVersion)
                    {
                        row = currentRow;
                        returnedRowUIVersion = currentUiVersion.Value;
                        break;
                    }
                }

                if (row == null)
                {
                    // Fallback to the first row. An empty array reaches this line and throws
                    // IndexOutOfRangeException, so callers must pass at least one row.
                    row = dataRows[0];
                    int? tempUiVersion = DbConvert.ToNullable<int>(row[uiVersionColumnName]);
                    if (tempUiVersion.HasValue)
                    {
                        returnedRowUIVersion = tempUiVersion.Value;
                    }
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return row;

        }

        /// <summary>
        /// Reorders the bytes from Guid.ToByteArray. That array stores the first three fields (4, 2
        /// and 2 bytes) least significant byte first, and each of those fields is reversed here to
        /// read most significant byte first. Bytes 8 to 15 are copied unchanged. The input needs at
        /// least 16 elements; the output has the input's length.
        /// </summary>
        internal static byte[] UnmangleGuid(byte[] guidBytes)
        {
            byte[] unmangledBytes = new byte[guidBytes.Length];
            unmangledBytes[0] = guidBytes[3];
            unmangledBytes[1] = guidBytes[2];
            unmangledBytes[2] = guidBytes[1];
            unmangledBytes[3] = guidBytes[0];
            unmangledBytes[4] = guidBytes[5];
            unmangledBytes[5] = guidBytes[4];
            unmangledBytes[6] = guidBytes[7];
            unmangledBytes[7] = guidBytes[6];
            unmangledBytes[8] = guidBytes[8];
            unmangledBytes[9] = guidBytes[9];
            unmangledBytes[10] = guidBytes[10];
            unmangledBytes[11] = guidBytes[11];
            unmangledBytes[12] = guidBytes[12];
            unmangledBytes[13] = guidBytes[13];
            unmangledBytes[14] = guidBytes[14];
            unmangledBytes[15] = guidBytes[15];

            return unmangledBytes;
        }

        /// <summary>
        /// Formats a Guid as five dash-separated hex groups of 8, 4, 4, 4 and 12 digits from the
        /// reordered bytes, removing the dashes BitConverter.ToString puts between bytes.
        /// BitConverter writes uppercase hex, so the result is the "D" format in uppercase.
        /// Example: 00112233-4455-6677-8899-aabbccddeeff becomes
        /// "00112233-4455-6677-8899-AABBCCDDEEFF".
        /// </summary>
        internal static string ConvertGuidToString(Guid guid)
        {
            byte[] unmangledBytes = UnmangleGuid(guid.ToByteArray());

            return BitConverter.ToString(unmangledBytes, 0, 4).Replace("-", "") + "-"
                + BitConverter.ToString(unmangledBytes, 4, 2).Replace("-", "") + "-"
                + BitConverter.ToString(unmangledBytes, 6, 2).Replace("-", "") + "-"
                + BitConverter.ToString(unmangledBytes, 8, 2).Replace("-", "") + "-"
                + BitConverter.ToString(unmangledBytes, 10, 6).Replace("-", "");
        }
        #endregion

        #region ProcessSite

        /// <summary>
        /// Thirty hours, built with the hours, minutes, seconds constructor.
        /// </summary>
        internal static readonly TimeSpan DebugTransactionTimeout = new TimeSpan(30, 0, 0);

        /// <summary>
        /// Copies a whole site. When the options carry no precomputed counts, whether the site
        /// already exists at the target decides what is counted: hidden lists, folders and items
        /// are added only for a site the target does not have yet. The counts feed OnCopyBegin,
        /// MasterCopyManager then copies the site, and the outcome goes to OnCopyCompleted.
        /// Exceptions from any of these steps are logged and passed to OnCopyCompleted rather than
        /// rethrown, so ProcessData's own catch never sees them.
        /// </summary>
        private void ProcessSite(SharePointSite sourceSite, CopyDataOptions copyDataOptions, IPowerControlsObject targetObject)
        {
            string methodName = "SharePointCopyManagerProvider.ProcessSite";

            Logger.MethodStart(methodName);

            try
            {
                bool exists = false;
                PowerControlsObjectCounts counts = null;

                try
                {
                    // SiteExists runs even when counts are supplied. An ArgumentException for an
                    // unsupported target therefore reaches the catch below before the begin event
                    // is raised.
                    exists = SharePointCopyManagerProvider.SiteExists(sourceSite, targetObject, copyDataOptions.DirName, copyDataOptions.LeafName);

                    counts = copyDataOptions.Counts;

                    if (counts == null)
                    {
                        PowerControlsObjectTypes objectTypes = PowerControlsObjectTypes.Site | PowerControlsObjectTypes.List |
                                                                PowerControlsObjectTypes.Folder | PowerControlsObjectTypes.Item;

                        if (!exists)
                        {
                            objectTypes = objectTypes | PowerControlsObjectTypes.HiddenList | PowerControlsObjectTypes.HiddenFolder |
                                          PowerControlsObjectTypes.HiddenItem;
                        }

                        counts = PowerControlsObjectCounts.CountPowerControlsObjectAndChildren(sourceSite, null, true, objectTypes);
                    }

                    OnCopyBegin(counts.NumberOfSites, counts.NumberOfLists, counts.NumberOfHiddenLists, counts.NumberOfFolders, counts.NumberOfHiddenFolders, counts.NumberOfItems, counts.NumberOfHiddenItems);

                    // This provider is passed for both callback parameters of the manager. The
                    // using block disposes the manager before OnCopyCompleted runs.
                    using (MasterCopyManager masterCopyManager = new MasterCopyManager(sourceSite, targetObject, copyDataOptions, this, this))
                    {
                        masterCopyManager.CopySiteToTarget(sourceSite, targetObject);

                        //Call the CheckForCancelBeforeAnythingWasCopied method to check if anything was actually copied after user clicked "Cancel"
                        if (masterCopyManager.CheckForCancelBeforeAnythingWasCopied(methodName))
                        {
                            //Since nothing was copied, invoke the OnCopyUpdateProgress method to pass in the cancel info,  handled at the Client Layer.
                            masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceSite.DirName, sourceSite.LeafName, sourceSite.WebId,
                            PowerControlsObjectType.Site, SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied);
                        }
                    }

                    // Null signals success. The cancel flag in the completion args comes from
                    // AsyncOperationInfo, not from this call.
                    OnCopyCompleted(null);
                }

                catch (Exception ex)
                {
                    Logger.Fail(String.Format("{0} - Exception: {1}", methodName, ex), false);

                    OnCopyCompleted(ex);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region ProcessList
        /// <summary>
        /// Copies one list with its folders and items. When the options carry no counts, folders
        /// and items are counted, hidden ones included. OnCopyBegin then announces one list plus
        /// the counted folders and items, and passes zero for sites and every hidden slot. Errors
        /// anywhere in the body, counting included, are logged and sent to OnCopyCompleted instead
        /// of propagating.
        /// </summary>
        private void ProcessList(SharePointList sourceList, CopyDataOptions copyDataOptions, IPowerControlsObject targetObject)
        {
            string methodName = "SharePointCopyManagerProvider.ProcessList";

            Logger.MethodStart(methodName);

            try
            {
                PowerControlsObjectCounts counts = copyDataOptions.Counts;

                if (counts == null)
                {
                    PowerControlsObjectTypes objectTypes = PowerControlsObjectTypes.Folder | PowerControlsObjectTypes.Item
                                                            | PowerControlsObjectTypes.HiddenFolder | PowerControlsObjectTypes.HiddenItem;

                    counts = PowerControlsObjectCounts.CountPowerControlsObjectAndChildren(sourceList, null, true, objectTypes);
                }

                OnCopyBegin(0, 1, 0, counts.NumberOfFolders, 0, counts.NumberOfItems, 0);


                using (MasterCopyManager masterCopyManager = new MasterCopyManager(sourceList, targetObject, copyDataOptions, this, this))
                {
                    masterCopyManager.CopyListToTarget(sourceList, targetObject);

                    //Call the CheckForCancelBeforeAnythingWasCopied method to check if anything was actually copied after user clicked "Cancel"
                    if (masterCopyManager.CheckForCancelBeforeAnythingWasCopied(methodName))
                    {
                        //Since nothing was copied, invoke the OnCopyUpdateProgress method to pass in the cancel info, handled at the Client Layer.
                        masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceList.DirName, sourceList.LeafName, sourceList.WebId,
                            PowerControlsObjectType.List, SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied);
                    }
                }

                OnCopyCompleted(null);
            }
            catch (Exception ex)
            {
                Logger.Fail(String.Format("{0} - Exception: {1}", methodName, ex), false);
                OnCopyCompleted(ex);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region ProcessFolder
        /// <summary>
        /// Same flow as ProcessList for a single folder, except that the begin event announces no
        /// list, only the counted folders and items.
        /// </summary>
        private void ProcessFolder(SharePointFolder sourceFolder, CopyDataOptions copyDataOptions, IPowerControlsObject targetObject)
        {
            string methodName = "SharePointCopyManagerProvider.ProcessFolder";

            Logger.MethodStart(methodName);

            try
            {
                PowerControlsObjectCounts counts = copyDataOptions.Counts;

                if (counts == null)
                {
                    PowerControlsObjectTypes objectTypes = PowerControlsObjectTypes.Folder | PowerControlsObjectTypes.Item
                                                            | PowerControlsObjectTypes.HiddenFolder | PowerControlsObjectTypes.HiddenItem;

                    counts = PowerControlsObjectCounts.CountPowerControlsObjectAndChildren(sourceFolder, null, true, objectTypes);
                }

                OnCopyBegin(0, 0, 0, counts.NumberOfFolders, 0, counts.NumberOfItems, 0);


                using (MasterCopyManager masterCopyManager = new MasterCopyManager(sourceFolder, targetObject, copyDataOptions, this, this))
                {
                    masterCopyManager.CopyFolderToTarget(sourceFolder, targetObject);

                    //Call the CheckForCancelBeforeAnythingWasCopied method to check if anything was actually copied after user clicked "Cancel"
                    if (masterCopyManager.CheckForCancelBeforeAnythingWasCopied(methodName))
                    {
                        //Since nothing was copied, invoke the OnCopyUpdateProgress method to pass in the cancel info, handled at the Client Layer.
                        masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sourceFolder.DirName, sourceFolder.LeafName, sourceFolder.WebId,
                            PowerControlsObjectType.Folder, SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied);
                    }
                }

                OnCopyCompleted(null);
            }
            catch (Exception ex)
            {
                Logger.Fail(String.Format("{0} - Exception: {1}", methodName, ex), false);
                OnCopyCompleted(ex);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }

        #endregion

        #region ProcessItems
        /// <summary>
        /// Copies a batch of items. Every element must be a SharePointItem and the batch must not
        /// be empty. These checks run outside the inner try, so any exception they raise is not
        /// caught here and reaches ProcessData's catch. The item total for the begin event is
        /// simply the batch size, with no counting pass. The first item seeds the MasterCopyManager
        /// and is the one named in the early-cancel report.
        /// </summary>
        private void ProcessItems(List<IPowerControlsObject> sourceItems, CopyDataOptions copyDataOptions, IPowerControlsObject targetObject)
        {
            string methodName = "SharePointCopyManagerProvider.ProcessItems";

            Logger.MethodStart(methodName);

            try
            {
                List<SharePointItem> sharePointItems = new List<SharePointItem>();

                foreach (IPowerControlsObject iPowerControlsObject in sourceItems)
                {
                    SharePointItem item = iPowerControlsObject as SharePointItem;

                    if (item == null)
                    {
                        SharePointStaticFunctions.LogAndThrow(methodName, String.Format("Attempted to copy items but one of the items was not a SharePointItem type. Type is: {0}", iPowerControlsObject.ObjectType), false);
                    }

                    sharePointItems.Add(item);
                }

                // Count cannot be negative, so this is the empty-batch check.
                if (sharePointItems.Count <= 0)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy items but sourceItems collection is empty.", false);
                }

                try
                {
                    OnCopyBegin(0, 0, 0, 0, 0, sharePointItems.Count, 0);

                    using (MasterCopyManager masterCopyManager = new MasterCopyManager(sharePointItems[0], targetObject, copyDataOptions, this, this))
                    {
                        masterCopyManager.CopyItemsToTarget(sharePointItems, targetObject);
                        //Call the CheckForCancelBeforeAnythingWasCopied method to check if anything was actually copied after user clicked "Cancel"
                        if (masterCopyManager.CheckForCancelBeforeAnythingWasCopied(methodName))
                        {
                            //Since nothing was copied, invoke the OnCopyUpdateProgress method to pass in the cancel info, handled at the Client Layer.
                            masterCopyManager.ProgressProvider.OnCopyUpdateProgress(sharePointItems[0].DirName, sharePointItems[0].LeafName, sharePointItems[0].WebId,
                                PowerControlsObjectType.Item, SharePointProcessStatus.UserCancelledOperationBeforeAnythingWasCopied);
                        }
                    }

                    OnCopyCompleted(null);
                }
                catch (Exception ex)
                {
                    Logger.Fail(String.Format("{0} - Exception: {1}", methodName, ex), false);
                    OnCopyCompleted(ex);
                }
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        #endregion

        #region ProcessData
        #endregion
        #region ICopyManagerProviderProgress Events

        /// <summary>
        /// BeginEvent carries the expected totals, and CompletedEvent the final exception or null
        /// plus the cancel flag. UpdateEvent carries each progress report, and its handler may
        /// change the error action returned to the copy code.
        /// </summary>
        public event EventHandler<ProcessBeginArgs> BeginEvent;
        public event EventHandler<ProcessCompletedArgs> CompletedEvent;
        public event EventHandler<ProcessUpdateArgs> UpdateEvent;
        #endregion

        #region IProcessProvider Implementation

        /// <summary>
        /// Entry point for a copy. The source must be an IPowerControlsObject or a
        /// List&lt;IPowerControlsObject&gt;, and the options must be a CopyDataOptions. Each option
        /// is then stored in a static setting, the target's paste caches are cleared if the target
        /// is a paste data provider, and the source type selects the Process method. Any exception
        /// that escapes is logged and sent to OnCopyCompleted, so callers learn of failure through
        /// CompletedEvent, not through a throw.
        /// </summary>
        public void ProcessData(object sourceObject, IPowerControlsObject targetObject, ProcessDataOptions processOptions)
        {
            string methodName = "SharePointCopyManagerProvider.ProcessData";
            Logger.MethodStart(methodName);
            try
            {

                if (!(sourceObject is IPowerControlsObject) && !(sourceObject is List<IPowerControlsObject>))
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "Attempted to copy non-valid data.", false);
                }

                CopyDataOptions copyDataOptions = processOptions as CopyDataOptions;

                if (copyDataOptions == null)
                {
                    SharePointStaticFunctions.LogAndThrow(methodName, "ProcessOptions must be a CopyDataOptions type.", false);
                }

                // These are static settings, so they are shared by everything in the process that
                // reads them and outlive this call. An empty TemporaryRootFolder keeps whatever
                // value was stored before; every other setting is overwritten each time.
                if(!String.IsNullOrEmpty(copyDataOptions.TemporaryRootFolder))
                    SharePointStaticFunctions.TemporaryRootFolder = copyDataOptions.TemporaryRootFolder;
                SharePointStaticFunctions.DeleteTemporaryFolders = copyDataOptions.DeleteTemporaryFolders;
                SharePointStaticFunctions.ChunkSizeInBytes = copyDataOptions.ChunkSizeInBytes;
                SharePointStaticFunctions.ManifestObjectsPerFile = copyDataOptions.ManifestObjectsPerFile;
                SharePointStaticFunctions.ContentTypeBatchSize = copyDataOptions.ContentTypeBatchSize;
                SharePointStaticFunctions.FieldBatchSize = copyDataOptions.FieldBatchSize;
                SharePointStaticFunctions.ShowWarningsInCopyProgress = copyDataOptions.ShowWarningsInCopyProgress;
                SharePointStaticFunctions.FilterPagesListId = copyDataOptions.FilterPagesListId;
                SharePointStaticFunctions.DisableExperienceDowngradeCopy = copyDataOptions.DisableExperienceDowngradeCopy;
                SharePointStaticFunctions.DisableUnsupportedUpgradeCopy = copyDataOptions.DisableUnsupportedUpgradeCopy;
                SharePointStaticFunctions.AllowAutoMasterPageUpdate = copyDataOptions.AllowAutoMasterPageUpdate;
                SharePointStaticFunctions.MinVersionMixedModeAuthenticationCopy = copyDataOptions.MinVersionMixedModeAuthenticationCopy;

                // Clear previous caches of the paste data provider
                if (targetObject is ISharePointPasteDataProvider)
                {
                    (targetObject as ISharePointPasteDataProvider).ClearCaches();
                }

                // Only sites, lists, folders and lists of objects are dispatched. A single
                // SharePointItem passes the first validation but is rejected by the final else;
                // items must arrive in a list.
                if (sourceObject is SharePointSite)
                {
                    ProcessSite((SharePointSite)sourceObject, copyDataOptions, targetObject);
                }

                else if (sourceObject is SharePointList)
                {
                    ProcessList((SharePointList)sourceObject, copyDataOptions, targetObject);
                }

                else if (sourceObject is SharePointFolder)
                {
                    ProcessFolder((SharePointFolder)sourceObject, copyDataOptions, targetObject);
                }

                else if (sourceObject is List<IPowerControlsObject>)
                {
                    ProcessItems(sourceObject as List<IPowerControlsObject>, copyDataOptions, targetObject);
                }

                else
                {
                    string message = string.Format("{0} - Invalid source object was passed in.", methodName);
                    Logger.Fail(message, false);
                    throw new ArgumentException(message);
                }
            }
            catch (Exception ex)
            {
                Logger.Fail(string.Format("{0} - An unknown error occured - {1}", methodName, ex), false);
                OnCopyCompleted(ex);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }
        }
        /// <summary>
        /// Reasons reported by the version checks; None goes with an allowed copy, and the other
        /// values name the rule that refused it.
        /// </summary>
        public enum CopyDeniedReason
        {
            None = 0,
            Downgrade = 1,
            UnsupportedUpgrade = 2,
            UnsupportedSiteCollectionCopy = 3,
            UnsupportedSiteCollectionOverwriting= 4
        }


        /// <summary>
        /// Judges one object against the target's SharePoint version and compatibility level. If
        /// GetObjectSharePointVersion reports no version for the object's type, the result is false
        /// with reason Downgrade. A source whose SharePoint version is above the target's is
        /// refused as Downgrade. Otherwise the object's platform level, the major part of its
        /// PlatformVersion string, is compared against the target, and sites face extra upgrade and
        /// overwrite rules.
        /// </summary>
        public static bool IsCopyAllowedForGivenVersion(IPowerControlsObject singleSourceObject, Guid? sourceParentWebId, int targetCompatibilityLevel, int targetSharePointVersion, bool isNewSiteCollectionCopy, out CopyDeniedReason copyDeniedReason)
        {
            SharePointVersion objectVersion;
            bool allowCopy = false;
            copyDeniedReason = CopyDeniedReason.Downgrade;

            if (GetObjectSharePointVersion(singleSourceObject, out objectVersion))
            {
                if (targetSharePointVersion >= (int)objectVersion)
                {
                    allowCopy = true;
                    copyDeniedReason = CopyDeniedReason.None;
                    int objectPlatformVersion = 0;
                    IPlatformVersion platformVersion = singleSourceObject as IPlatformVersion;
                    // The major number is the text before the first '.', or the whole string when
                    // there is no dot: "15.0.4569" gives 15 and "16" gives 16. Anything below 15
                    // is raised to 14, so "12.0" gives 14. An empty string leaves the level at 0,
                    // unless the object is v2010, which gets 14.
                    if (platformVersion.PlatformVersion != "")
                    {
                        int platformVersionEnd = platformVersion.PlatformVersion.IndexOf(".");
                        if (platformVersionEnd < 1)
                            platformVersionEnd = platformVersion.PlatformVersion.Length;
                        objectPlatformVersion = Convert.ToInt32(platformVersion.PlatformVersion.Substring(0, platformVersionEnd));
                        if (objectPlatformVersion < 15) // levels below 15 are treated as 14
                            objectPlatformVersion = 14;
                    }
                    else if (objectVersion == SharePointVersion.v2010)
                    {
                        objectPlatformVersion = 14;
                    }
                    // A level above either the target version or its compatibility level is a
                    // downgrade. Example: a level-15 object going to a target at version 16 with
                    // compatibility 14 is refused here.
                    if (objectPlatformVersion > targetSharePointVersion || objectPlatformVersion > targetCompatibilityLevel)
                    {
                        allowCopy = false;
                        copyDeniedReason = CopyDeniedReason.Downgrade;
                    }
                    switch (singleSourceObject.ObjectType)
                    {
                        case (PowerControlsObjectType.Site):
                            // This test ignores allowCopy, so it can replace a Downgrade reason
                            // set above with UnsupportedUpgrade, which AllowCopyVersionCheck
                            // overrides under a different flag. A site going to a version above 15
                            // from a level below 15 (14 or 0 after the rounding above) is refused.
                            // So is a site with level 0 going to a version above 14. Example:
                            // level 14 to version 16 is refused.
                            if (targetSharePointVersion > 15 && objectPlatformVersion < 15 ||
                                targetSharePointVersion > 14 && objectPlatformVersion == 0)
                            {
                                allowCopy = false;
                                copyDeniedReason = CopyDeniedReason.UnsupportedUpgrade;
                            }
                            // A site that is still allowed, has no parent web and is not copied as
                            // a new site collection is refused as
                            // UnsupportedSiteCollectionOverwriting when either holds: its level
                            // differs from a compatibility level above 14, or the target version
                            // is above 15. Example: level 15, compatibility 15, version 16: the
                            // first part is false, but 16 > 15 makes the condition true.
                            if (allowCopy 
                                // NOTE: Do not check compatibility if the copy is performed into the new site collection
                                && ((objectPlatformVersion != targetCompatibilityLevel && targetCompatibilityLevel > 14) || targetSharePointVersion > 15)
                                && (!sourceParentWebId.HasValue && !isNewSiteCollectionCopy))
                            {
                                allowCopy = false;
                                copyDeniedReason = CopyDeniedReason.UnsupportedSiteCollectionOverwriting;
                            }
                            break;
                        // These types keep the outcome of the downgrade check unchanged.
                        case (PowerControlsObjectType.EventHandler):
                        case (PowerControlsObjectType.Field):
                        case (PowerControlsObjectType.Item):
                        case (PowerControlsObjectType.Folder):
                        case (PowerControlsObjectType.FileStreamFile):
                        case (PowerControlsObjectType.List):
                            break;
                        default:
                            if (targetCompatibilityLevel != objectPlatformVersion)
                            {
                                allowCopy = false;
                                copyDeniedReason = CopyDeniedReason.UnsupportedSiteCollectionCopy;
                            }
                            break;
                    }

                }
            }
            return allowCopy;
        }

 

        static private bool IsVersionMatchedOrUpgraded(int sourceVersion, int targetVersion)
        {
            bool isUpgraded = false;
            if (targetVersion >= sourceVersion)
            {
                isUpgraded = true;
            }
            return isUpgraded;
        }

        /// <summary>
        /// Reports the SharePoint version, through ISharePointVersion, for the seven supported
        /// kinds: site, list, event handler, field, item, folder and file-stream file. For any
        /// other kind, or a null object, it returns false and leaves version at v2013. obj must be
        /// null or an IPowerControlsObject, because the cast throws for anything else.
        /// </summary>
        private static bool GetObjectSharePointVersion(object obj, out SharePointVersion version)
        {
            bool supported = false;
            version = SharePointVersion.v2013;
            IPowerControlsObject powerControlsObject = (IPowerControlsObject) obj;
            if (powerControlsObject != null)
            {
                switch (powerControlsObject.ObjectType)
                {
                    case PowerControlsObjectType.Site:
                    case PowerControlsObjectType.List:
                    case PowerControlsObjectType.EventHandler:
                    case PowerControlsObjectType.Field:
                    case PowerControlsObjectType.Item:
                    case PowerControlsObjectType.Folder:
                    case PowerControlsObjectType.FileStreamFile:
                        ISharePointVersion sharePointVersion = powerControlsObject as ISharePointVersion;
                        version = sharePointVersion.SharePointVersion;
                        supported = true;
                        break;
                    default:
                        break;
                }
            }
            return supported;
        }
        #endregion

        /// <summary>
        /// Passed into every begin, completion and progress argument object. Its Canceled flag
        /// becomes the completion's cancel value, and a null value reads as not cancelled.
        /// </summary>
        public AsyncOperationInfo AsyncOperationInfo { get; set; }

        /// <summary>
        /// Invokes BeginEvent.
        /// </summary>
        /// <param name="numberOfSites">The number of sites.</param>
        /// <param name="numberOfLists">The number of lists.</param>
        /// <param name="numberOfFolders">The number of folders.</param>
        /// <param name="numberOfItems">The number of items.</param>
        public void OnCopyBegin(int numberOfSites, int numberOfLists, int numberOfHiddenLists, int numberOfFolders, int numberOfHiddenFolders, int numberOfItems, int numberOfHiddenItems)
        {
            // Nothing is raised when no handler is attached.
            if (BeginEvent != null)
                BeginEvent(this, new ProcessBeginArgs(0, numberOfSites, numberOfLists, numberOfHiddenLists, numberOfFolders, numberOfHiddenFolders, numberOfItems, numberOfHiddenItems, this.AsyncOperationInfo));
        }

        /// <summary>
        /// Invokes CompletedEvent.
        /// </summary>
        /// <param name="copyException">Exception that describes errors that are copy specified.</param>
        public void OnCopyCompleted(Exception copyException)
        {
            // The same method reports success with null and failure with the exception. The cancel
            // flag is read from AsyncOperationInfo at the moment of completion, and is false when
            // none is set.
            if (CompletedEvent != null)
                CompletedEvent(this, new ProcessCompletedArgs(copyException, this.AsyncOperationInfo != null ? this.AsyncOperationInfo.Canceled : false, null, this.AsyncOperationInfo));
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus)
        {
            // The overloads funnel into the seven- or nine-argument forms, filling any missing
            // inserts, messages and UI version with null and the stored-procedure error with None.
            return this.OnCopyUpdateProgress(dirName, leafName, id, copyObjectType, copyStatus, null, null);
        }
        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus, string[] formatInserts)
        {
            return this.OnCopyUpdateProgress(dirName, leafName, id, copyObjectType, copyStatus, formatInserts, null);
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus, string[] formatInserts, string[] messages)
        {
            // Overwrite is the result when nobody listens. A handler can change CopyErrorAction on
            // the args object it receives, and that value is what this call returns. This form
            // sends no UI version and StoredProcedureErrors.None.
            CopyErrorActions copyErrorActions = CopyErrorActions.Overwrite;

            if (UpdateEvent != null)
            {
                CopyUpdateProgressArgs copyUpdateProgressArgs = new CopyUpdateProgressArgs(dirName, leafName, id, null, StoredProcedureErrors.None, copyObjectType, copyStatus, copyErrorActions, this.AsyncOperationInfo, formatInserts, messages);

                UpdateEvent(this, copyUpdateProgressArgs);

                copyErrorActions = copyUpdateProgressArgs.CopyErrorAction;
            }

            return copyErrorActions;
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus, int? uiVersion)
        {
            // Routes to the nine-argument form with no inserts or messages.
            return this.OnCopyUpdateProgress(dirName, leafName, id, copyObjectType, copyStatus, null, null, uiVersion, StoredProcedureErrors.None);
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType, SharePointProcessStatus copyStatus, StoredProcedureErrors error)
        {
             
            // Carries only the error; inserts, messages and UI version are null.
            return OnCopyUpdateProgress(dirName, leafName, id, copyObjectType, copyStatus, null, null, null, error);
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus, int? uiVersion, StoredProcedureErrors error, string[] formatInserts)
        {
            // Reorders its arguments into the nine-argument form, with messages left null.
            return this.OnCopyUpdateProgress(dirName, leafName, id, copyObjectType, copyStatus, formatInserts, null, uiVersion, error);
        }

        /// <summary>
        /// Update the current progress of copy.
        /// </summary>
        /// <param name="dirName">The dir name.</param>
        /// <param name="leafName">The leaf name.</param>
        /// <param name="id">The id.</param>
        /// <param name="copyObjectType">Type of the object folder copy.</param>
        /// <param name="copyStatus">The status for the copy operation.</param>
        public CopyErrorActions OnCopyUpdateProgress(string dirName, string leafName, Guid id, PowerControlsObjectType copyObjectType,
                                          SharePointProcessStatus copyStatus, string[] formatInserts, string[] messages, int? uiVersion, StoredProcedureErrors error)
        {
            // Same as the seven-argument form, but also carries the UI version and error into
            // CopyUpdateProgressArgs. It again returns Overwrite unless a handler changes the
            // action.
            CopyErrorActions copyErrorActions = CopyErrorActions.Overwrite;

            if (UpdateEvent != null)
            {
                CopyUpdateProgressArgs copyUpdateProgressArgs = new CopyUpdateProgressArgs(dirName, leafName, id, uiVersion, error, copyObjectType, copyStatus, copyErrorActions, this.AsyncOperationInfo, formatInserts, messages);

                UpdateEvent(this, copyUpdateProgressArgs);

                copyErrorActions = copyUpdateProgressArgs.CopyErrorAction;
            }

            return copyErrorActions;
        }
    }
}
