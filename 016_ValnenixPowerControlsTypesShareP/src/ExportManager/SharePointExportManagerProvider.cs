/*
 * Exports SharePoint sites, lists, folders and items to a folder on disk, writing each item's
 * native content and/or a metadata text file, and reports progress through begin, per-object
 * update and completed events. ProcessData validates the request, counts objects for statistics,
 * then walks each source: containers become directories and recurse through
 * ExportPowerControlsObject, while items pass through ExportSharePointItemVersions and
 * ExportSharePointItem, which build paths and names before writing files. Per-object failures
 * become SharePointProcessStatus values in update events rather than exceptions. The shared
 * asyncOperationInfo supplies the cancel flag checked between children and is attached to every
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using Valnenix.Diagnostics;
using Valnenix.Data.SqlLib;
using Valnenix.IO;
using Valnenix.PowerControls.Types;
using Valnenix.PowerControls.Types.Enumerations;
using Valnenix.PowerControls.Types.SharePoint;
using Valnenix.PowerControls.Types.SharePoint.Enumerations;
using Valnenix.PowerControls.Types.SharePoint.Properties;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;
using Valnenix.Controls;

namespace Valnenix.PowerControls.Types.SharePoint.ExportManager
{
    /// <summary>
    /// Export provider driven through IProcessProvider.ProcessData. A caller sets
    /// AsyncOperationInfo first if it wants cancellation, subscribes to the three events, then
    /// calls ProcessData once per export; every helper reads the same asyncOperationInfo field.
    /// </summary>
    class SharePointExportManagerProvider : ISupportAsyncOperationInfo, IProcessProvider
    {
        /// <summary>
        /// Cancellation and progress context. It stays null unless a caller assigns
        /// AsyncOperationInfo, and every cancel check tests for null first, so an export with no
        /// context simply runs to the end.
        /// </summary>
        private AsyncOperationInfo asyncOperationInfo = null;
        /// <summary>
        /// Object kinds that are counted for the begin statistics. It is used only when ProcessData
        /// has to compute counts itself, and never to choose what gets exported.
        /// </summary>
        private PowerControlsObjectTypes supportedExportTypes = (PowerControlsObjectTypes)(PowerControlsObjectTypes.Site | PowerControlsObjectTypes.List | PowerControlsObjectTypes.Folder | PowerControlsObjectTypes.Item);

        #region Static Methods
        /// <summary>
        /// Writes the item's metadata file and returns a status instead of throwing. The catch
        /// order matters: PathTooLongException derives from IOException, so it must be caught first
        /// or it would be mapped by HRESULT in IOExceptionToProcessStatus instead of becoming
        /// DirNameLeafNameTooLong.
        /// </summary>
        protected static SharePointProcessStatus ExportMetaData(SharePointItem item, Dictionary<string, string> displayNameMapping, string metadataFilepath)
        {
            string methodName = "SharePointExportManager.ExportMetaData";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            SharePointProcessStatus processStatus = SharePointProcessStatus.CopyCompletedSuccessfully;
            try
            {
                item.ExportMetadataFile(metadataFilepath, displayNameMapping);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Failures are only logged here; the returned status is what ExportSharePointItem
                // reports in its final update event.
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.AccessDenied;
            }
            catch (PathTooLongException ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.DirNameLeafNameTooLong;
            }
            catch (IOException ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                // Any other IO failure is classified by its HRESULT, for example a full disk
                // becomes NotEnoughStorageSpaceOnTarget.
                processStatus = IOExceptionToProcessStatus(ex);
            }
            catch (Exception ex)
            {
                // Unlike the typed catches above, this log line names the target path rather than
                // the item's leaf name.
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, metadataFilepath, ex.Message), TraceLevel.Error);
                if (FileUtilities.FileExists(metadataFilepath))
                    FileUtilities.DeleteFile(metadataFilepath);
                processStatus = SharePointProcessStatus.GenericError;
            }
            finally
            {
                // On any non-success status a partly written metadata file is removed, so a failed
                // export never leaves a truncated file behind; the file is checked first, which
                // also covers failures before it was created.
                if (SharePointProcessStatus.CopyCompletedSuccessfully != processStatus)
                {
                    if (FileUtilities.FileExists(metadataFilepath))
                        FileUtilities.DeleteFile(metadataFilepath);
                }
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
            return processStatus;
        }

        /// <summary>
        /// Copies the item's content stream to nativeFilepath and maps each failure kind to a
        /// status. Beyond the file-system cases handled in ExportMetaData, it also reports
        /// remote-blob-storage errors and a missing SQL file-stream as their own statuses.
        /// </summary>
        protected static SharePointProcessStatus ExportNativeFile(SharePointItem item, string nativeFilepath)
        {
            string methodName = "SharePointExportManager.ExportNativeFile";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            SharePointProcessStatus processStatus = SharePointProcessStatus.CopyCompletedSuccessfully;
            try
            {
                item.ExportNativeFile(nativeFilepath);
            }
            catch (UnauthorizedAccessException ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.AccessDenied;
            }
            catch (PathTooLongException ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.DirNameLeafNameTooLong;
            }
            catch (IOException ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                processStatus = IOExceptionToProcessStatus(ex);
            }
            catch (ERBSIOError ex)
            {
                // Both RBS catches yield RBSAccessError; this one also logs the blob stream
                // identifier so the failing blob can be found.
                Valnenix.Diagnostics.Logger.Write(string.Format("An I/O error occurred while accessing RBS data. '{0}'. {1}", ex.BlobStreamIdentifier, ex.Error), TraceLevel.Error);
                processStatus = SharePointProcessStatus.RBSAccessError;
            }
            catch (ERBSException erbsex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format("Generic RBS error occurred opening the file: '{0}'", erbsex.RBSDiagnosticsMessage), TraceLevel.Error);
                processStatus = SharePointProcessStatus.RBSAccessError;
            }
            catch (SqlLibMissingFileStreamFileException fssex)
            {
                // Raised when the database row points at file-stream content that cannot be found,
                // and reported as FileStreamNotFound.
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, fssex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.FileStreamNotFound;
            }
            catch (Exception ex)
            {
                Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, nativeFilepath, ex.Message), TraceLevel.Error);
                processStatus = SharePointProcessStatus.GenericError;
            }
            finally
            {
                // Same cleanup rule as ExportMetaData: on any failure a partial native file is
                // deleted so only complete copies remain on disk.
                if (SharePointProcessStatus.CopyCompletedSuccessfully != processStatus)
                {
                    if (FileUtilities.FileExists(nativeFilepath))
                        FileUtilities.DeleteFile(nativeFilepath);
                }
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
            return processStatus;
        }

        /// <summary>
        /// Chooses the native and metadata file names in folderPath and returns them through the
        /// ref parameters. A parameter whose export type is not requested, or whose native file is
        /// skipped because the item has no stream, keeps the value the caller passed in. The loop
        /// repeats until both names carry the same numeric extra, so a file and its metadata stay
        /// paired.
        /// </summary>
        protected static void CreateExportFileNames(SharePointItem spi, string folderPath, ExportTypes exportType, ref string nativeFilepath, ref string metadataFilepath)
        {
            string methodName = "SharePointExportManagerProvider.CreateExportFileNames";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                // previousFileExtra is the extra handed to CreateCompleteFileName as a starting
                // point; fileExtra receives the extra each call actually used.
                int? previousFileExtra = null;
                int? fileExtra = null;
                // Despite its name this flag means "try again"; it is set to false at the top of
                // each pass and set back to true only when the two names disagree.
                bool foundUniqueName = true;

                while (foundUniqueName)
                {
                    foundUniqueName = false;
                    string metaExtension = ".txt";
                    // Versions that are not the current published one get their version string in
                    // the name, so several versions can sit in one folder.
                    string leafName = LeafNameWithVersionNumber(spi);

                    if (ExportTypes.NativeFile == (exportType & ExportTypes.NativeFile) && spi.HasStream)
                    {
                        nativeFilepath = FileUtilities.CreateCompleteFileName(folderPath, leafName, true, previousFileExtra, out fileExtra);
                        // The extra used for the native file becomes the starting extra for the
                        // metadata name, so both start from the same number.
                        previousFileExtra = fileExtra;
                    }
                    if (ExportTypes.Metadata == (exportType & ExportTypes.Metadata))
                    {
                        string nameExtension,nameWithoutExtension;
                        nameExtension = nameWithoutExtension = string.Empty;
                        // The metadata name keeps the item's own extension before ".txt"; for
                        // example "Plan.docx" gives nameWithoutExtension "Plan", nameExtension
                        // ".docx" and a requested file name of "Plan.docx.txt".
                        int lastPeriodIdx = leafName.LastIndexOf('.');
                        if (-1 != lastPeriodIdx)
                        {
                            nameExtension = leafName.Substring(lastPeriodIdx);
                            nameWithoutExtension = leafName.Remove(lastPeriodIdx);
                        }
                        else
                        {
                            nameExtension = string.Empty;
                            nameWithoutExtension = leafName;
                        }

                        // This overload receives the base name and the combined extension
                        // separately, with the same starting extra as the native file.
                        metadataFilepath = FileUtilities.CreateCompleteFileName(folderPath, nameWithoutExtension, nameExtension + metaExtension, true, previousFileExtra, out fileExtra);
                    }

                    // Make sure we get a consistant naming between the native file and the meta data file.
                    if (ExportTypes.NativeFile == (exportType & ExportTypes.NativeFile) && ExportTypes.Metadata == (exportType & ExportTypes.Metadata)
                        && !string.IsNullOrEmpty(metadataFilepath) && !string.IsNullOrEmpty(nativeFilepath) && metadataFilepath != nativeFilepath + metaExtension
                        && 259 != metadataFilepath.Length && 259 != nativeFilepath.Length)
                    {
                        // We need to make sure that we have a consistant naming, so if we have a mismatch and we have a file extra, redo
                        // were the extra is may not have propagated to the metadata/native file.
                        if (previousFileExtra.HasValue)
                        {
                            // If the metadata call settled on a different extra, the next pass
                            // starts both names from that one; if both agreed yet the names still
                            // differ, it moves up by one. For example, an extra of 2 with a
                            // returned 3 restarts at 3, while 2 and 2 restart at 3 by increment.
                            if (previousFileExtra != fileExtra)
                                previousFileExtra = fileExtra;
                            else
                                previousFileExtra = previousFileExtra + 1;
                        }
                        else
                        {
                            // The first mismatch, when no extra has been used yet, starts the
                            // retry at 1.
                            previousFileExtra = 1;
                        }
                        foundUniqueName = true;
                    }
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }

            return;
        }

        /// <summary>
        /// Returns the leaf name, adding spi.UIVersionString when the item is not the current
        /// published version. For example "Plan.docx" at version "1.0" becomes "Plan_1.0.docx",
        /// keeping the extension last so the file still opens.
        /// </summary>
        private static string LeafNameWithVersionNumber(SharePointItem spi)
        {
            string newLeafName = spi.LeafName;
            // Current published versions keep their plain name, so only older versions are marked.
            if (!CheckIfItemIsCurrentPublishedVersion(spi))
            {
                int lastPeriodIdx = newLeafName.LastIndexOf('.');
                // When there is no dot, or the item has no content stream, the version is appended
                // to the whole name instead; for example "Notes" becomes "Notes_1.0" and a
                // stream-less "a.b" becomes "a.b_1.0".
                if (-1 != lastPeriodIdx && spi.HasStream)
                {
                    string nameExtension = newLeafName.Substring(lastPeriodIdx);
                    string nameWithoutExtension = newLeafName.Remove(lastPeriodIdx);
                    newLeafName = string.Format("{0}_{1}{2}", nameWithoutExtension, spi.UIVersionString, nameExtension);
                }
                else
                {
                    newLeafName = string.Format("{0}_{1}", spi.LeafName, spi.UIVersionString);
                }
            }
            return newLeafName;
        }

        /// <summary>
        /// Works out and creates the folder that holds one item's export files. With
        /// MaintainMessagePath, the item's display path is rebuilt under originalPath with invalid
        /// characters replaced by '_' and path separators kept. Any version other than the current
        /// published one goes one level deeper into a revisions folder. The object is read as a
        /// SharePointItem, so callers pass items only.
        /// </summary>
        protected static string CreateItemPath(IPowerControlsObject powerControlsObject, string originalPath, ExportFlags exportFlags)
        {
            string methodName = "SharePointExportManagerProvider.CreateItemPath";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                string itemPath;
                SharePointItem spitem = powerControlsObject as SharePointItem;
                bool isCurrentPublishedVersion = CheckIfItemIsCurrentPublishedVersion(spitem);
                if (ExportFlags.MaintainMessagePath == (exportFlags & ExportFlags.MaintainMessagePath))
                {
                    itemPath = System.IO.Path.Combine(originalPath, FileUtilities.ReplaceInvalidCharactersExceptPathSeperator(powerControlsObject.DisplayPath, '_'));
                    if (!isCurrentPublishedVersion)
                    {
                        itemPath = RevisionsPath(itemPath, spitem);
                    }

                }
                else if (!isCurrentPublishedVersion)
                {
                    // Without MaintainMessagePath an older version still gets its own revisions
                    // folder beside the current file instead of mixing with it.
                    itemPath = RevisionsPath(originalPath, spitem);
                }
                else
                {
                    itemPath = originalPath;
                }

                // Create the directory.
                System.IO.Directory.CreateDirectory(itemPath);

                // Directory.CreateDirectory above builds every missing level and does nothing if
                // the folder already exists, so repeated items in one folder are fine.
                return itemPath;
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Builds "&lt;originalPath&gt;\&lt;leaf&gt;_Revisions"; for example "C:\Out" and leaf
        /// "Plan.docx" give "C:\Out\Plan.docx_Revisions". Every older version of that item shares
        /// the folder, and LeafNameWithVersionNumber tells the files apart.
        /// </summary>
        private static string RevisionsPath(string originalPath, SharePointItem spitemVersion)
        {
            // create a seperate folder to present previous versions to the current item.
            return string.Format("{0}\\{1}_Revisions", originalPath, spitemVersion.LeafName);
        }

        /// <summary>
        /// Raises BeginEvent with the totals ProcessData gathered, but only if there is a
        /// subscriber. Zero is passed in the argument slots between lists and folders and between
        /// folders and items, because this provider has no counts for them.
        /// </summary>
        protected void OnExportBegin(int numberOfDataStores, int numberOfSites, int numberOfLists, int numberOfFolders, int numberOfItems)
        {
            string methodName = "SharePointExportManagerProvider.OnExportBegin";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                if (this.BeginEvent != null)
                {
                    ProcessBeginArgs pbArgs = new ProcessBeginArgs(numberOfDataStores, numberOfSites, numberOfLists, 0, numberOfFolders, 0, numberOfItems, 0, this.asyncOperationInfo);
                    this.BeginEvent.Invoke(this, pbArgs);
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Raises CompletedEvent with any exception from ProcessData and the collected
        /// additionalInfo text. The cancel flag comes from asyncOperationInfo and is false when no
        /// context was assigned.
        /// </summary>
        protected void OnExportCompleted(Exception exportException, string additionalInfo)
        {
            string methodName = "SharePointExportManagerProvider.OnExportCompleted";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                if (this.CompletedEvent != null)
                {
                    bool cancel = false;
                    if (this.asyncOperationInfo != null)
                    {
                        cancel = this.asyncOperationInfo.Canceled;
                    }
                    // The result document argument is always null here, since an export produces
                    // files on disk rather than an object.
                    ProcessCompletedArgs pcArgs = new ExportProcessCompletedArgs(exportException, cancel, null, this.asyncOperationInfo, additionalInfo);
                    this.CompletedEvent.Invoke(this, pcArgs);
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Pulls directory, name and id from each supported object kind and forwards them to the
        /// detailed overload. Any other object type throws ArgumentException; that error reaches
        /// ProcessData's catch and ends the export with that exception.
        /// </summary>
        protected void OnExportUpdate(IPowerControlsObject powerControlsObject, SharePointProcessStatus processStatus)
        {
            string methodName = "SharePointExportManagerProvider.OnExportUpdate";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                string dirName, leafName;
                Guid id;
                switch (powerControlsObject.ObjectType)
                {
                    case PowerControlsObjectType.Site:
                        SharePointSite site = powerControlsObject as SharePointSite;
                        // Sites report their display path and name and use WebId as the id, unlike
                        // lists and folders, which use DirName, LeafName and Id.
                        dirName = site.DisplayPath; leafName = site.DisplayName; id = site.WebId;
                        break;
                    case PowerControlsObjectType.List:
                    case PowerControlsObjectType.SystemList:
                        SharePointList spList = powerControlsObject as SharePointList;
                        dirName = spList.DirName; leafName = spList.LeafName; id = spList.Id;
                        break;
                    case PowerControlsObjectType.Folder:
                    case PowerControlsObjectType.SystemFolder:
                        SharePointFolder spf = powerControlsObject as SharePointFolder;
                        dirName = spf.DirName; leafName = spf.LeafName; id = spf.Id;
                        break;
                    case PowerControlsObjectType.Item:
                        SharePointItem spi = powerControlsObject as SharePointItem;
                        dirName = spi.DirName; leafName = spi.LeafName; id = spi.ItemId;
                        break;
                    case PowerControlsObjectType.DataStore:
                        IPowerControlsDataStore pcds = powerControlsObject as IPowerControlsDataStore;
                        // A data store has no id of its own here, so each call makes a new Guid,
                        // and the begin and end updates for one data store carry different ids.
                        dirName = pcds.FullDisplayName; leafName = pcds.DisplayName; id = Guid.NewGuid();
                        break;
                    default:
                        throw new System.ArgumentException("Invalid object type", "powerControlsObject");
                }
                this.OnExportUpdate(dirName, leafName, id, powerControlsObject.ObjectType, processStatus);
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }
        /// <summary>
        /// Builds the update args and raises UpdateEvent when someone is subscribed.
        /// isCurrentVersion defaults to true for containers; ExportSharePointItem passes the item's
        /// own flag so listeners can tell versions apart.
        /// </summary>
        protected void OnExportUpdate(string dirName, string leafName, Guid id, PowerControlsObjectType objectType, SharePointProcessStatus processStatus, bool isCurrentVersion = true)
        {
            string methodName = "SharePointExportManager.OnExportUpdate";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                if (this.UpdateEvent != null)
                {
                    SharePointProcessUpdateArgs spupArgs = new SharePointProcessUpdateArgs(dirName, leafName, objectType, id, processStatus, this.asyncOperationInfo, isCurrentVersion);
                    this.UpdateEvent.Invoke(this, spupArgs);
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Exports one item or item version and always sends two updates: CopyBegin first and the
        /// final status in the outer finally. All exceptions are caught inside, so listeners get a
        /// final status even when building paths or names fails.
        /// </summary>
        protected void ExportSharePointItem(SharePointItem item, string pathToOutputLocation, ExportTypes exportType, ExportFlags exportFlags, Dictionary<string, string> displayNameMapping)
        {
            string methodName = "SharePointExportManager.ExportSharePointItem";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            SharePointProcessStatus processStatus = SharePointProcessStatus.CopyCompletedSuccessfully;
            try
            {
                // The begin update is sent before any disk work, so a listener sees the item even
                // if its folder cannot be created.
                this.OnExportUpdate(item.DirName, item.LeafName, item.ItemId, item.ObjectType, SharePointProcessStatus.CopyBegin, item.IsCurrentVersion);

                string itemPath = null;

                try
                {
                    // If there is no leaf folder, then we can use the current folder where we are.
                    itemPath = CreateItemPath(item, pathToOutputLocation, exportFlags);

                    string nativeFilepath = null;
                    string metadataFilepath = null;
                    CreateExportFileNames(item, itemPath, exportType, ref nativeFilepath, ref metadataFilepath);

                    // The native file is written only when requested and the item has a content
                    // stream, since list items without files have nothing to copy.
                    if (SharePointProcessStatus.CopyCompletedSuccessfully == processStatus && ExportTypes.NativeFile == (exportType & ExportTypes.NativeFile) && item.HasStream)
                    {
                        //Copy the native file to it's parent folder
                        processStatus = ExportNativeFile(item, nativeFilepath);
                    }

                    // Metadata is written only while the status is still successful, so a failed
                    // native copy skips the metadata file and the two never get out of step.
                    if (SharePointProcessStatus.CopyCompletedSuccessfully == processStatus && ExportTypes.Metadata == (exportType & ExportTypes.Metadata))
                    {
                        processStatus = ExportMetaData(item, displayNameMapping, metadataFilepath);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // These catches cover CreateItemPath and CreateExportFileNames, which run
                    // outside the per-file helpers' own error handling; the rules match theirs,
                    // with PathTooLongException caught before IOException.
                    Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                    processStatus = SharePointProcessStatus.AccessDenied;
                }
                catch (PathTooLongException ex)
                {
                    Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                    processStatus = SharePointProcessStatus.DirNameLeafNameTooLong;
                }
                catch (IOException ex)
                {
                    Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                    processStatus = IOExceptionToProcessStatus(ex);
                }
                catch (Exception ex)
                {
                    Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, item.LeafName, ex.Message), TraceLevel.Error);
                    processStatus = SharePointProcessStatus.GenericError;
                }
            }
            finally
            {
                // The final update carries whatever status the steps above left, and
                // CopyCompletedSuccessfully only if no step failed.
                this.OnExportUpdate(item.DirName, item.LeafName, item.ItemId, item.ObjectType, processStatus, item.IsCurrentVersion);
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Recursive walk over one source object. Items go straight to version export; a container
        /// gets a directory, then its sub-containers when ExportSubFolders is set, then its items.
        /// In root-node mode, parentPath holds the path relative to the output root that has been
        /// built so far, and rootPathLength tells how much of the first container's DisplayPath to
        /// strip.
        /// </summary>
        protected void ExportPowerControlsObject(IPowerControlsObject powerControlsObject, string pathToOutputLocation, ExportTypes exportTypes, ExportFlags exportFlags, Dictionary<string, string> displayNameMapping, int? rootPathLength, ref string additionalInfo, string parentPath = "")
        {
            string methodName = "SharePointExportManagerProvider.ExportPowerControlsObject";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                if (PowerControlsObjectType.Item == powerControlsObject.ObjectType)
                {
                    SharePointItem spitem = powerControlsObject as SharePointItem;
                    //This will export multiple versions of the item as well, if it is required to export the previous versions.
                    ExportSharePointItemVersions(spitem, pathToOutputLocation, exportTypes, exportFlags, displayNameMapping, ref additionalInfo);
                }
                else
                {
                    // Containers get a CopyBegin update before their directory is made and a
                    // second update with the result below.
                    this.OnExportUpdate(powerControlsObject, SharePointProcessStatus.CopyBegin);

                    SharePointProcessStatus processStatus = SharePointProcessStatus.CopyCompletedSuccessfully;
                    // This is the next one to check.
                    string fullExportPath = pathToOutputLocation;
                    string subPath = "";

                    // The display name becomes a single path segment, with invalid characters
                    // replaced by '_'.
                    string actualFileName = FileUtilities.ReplaceInvalidCharacters(powerControlsObject.DisplayName, '_');
                    // Root-node mode keeps the source hierarchy under the output folder. It
                    // applies only when ProcessData supplied a root length, which happens only for
                    // a multi-object source.
                    if (ExportFlags.ExportingRootNode == (exportFlags & ExportFlags.ExportingRootNode) && rootPathLength.HasValue)
                    {
                        if (!String.IsNullOrEmpty(parentPath))
                        {
                            // Nested call: this container's name is appended to the path its
                            // parent built, and the new parentPath is passed down to its own
                            // children.
                            subPath = Path.Combine(fullExportPath, parentPath, actualFileName);
                            parentPath = Path.Combine(parentPath, actualFileName);
                        }
                        else
                        {
                            // Top-level call: the shared root prefix is cut from DisplayPath. For
                            // example, a root path "Web\Lists" has length 9, so "Web\Lists\Sub"
                            // leaves "\Sub"; the leading backslash is dropped, and with name
                            // "Docs" parentPath becomes "Sub\Docs".
                            string setpath = powerControlsObject.DisplayPath.Substring(rootPathLength.Value);
                            if (setpath.StartsWith(@"\"))
                            {
                                setpath = setpath.Substring(1);
                            }
                            parentPath = Path.Combine(FileUtilities.ReplaceInvalidCharacters(setpath, '_'), actualFileName);
                            subPath = Path.Combine(fullExportPath, parentPath);
                        }
                    }
                    else
                    {
                        // Without root-node mode each container just nests under the folder its
                        // caller passed in.
                        subPath = Path.Combine(fullExportPath, actualFileName);
                    }

                    // Failing to create the folder is reported as this container's status rather
                    // than thrown, and skips its whole subtree below.
                    try
                    {
                        // create the new directory.
                        Directory.CreateDirectory(subPath);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error creating path {1}: {2}", methodName, subPath, ex.Message), TraceLevel.Error);
                        processStatus = SharePointProcessStatus.AccessDenied;
                    }
                    catch (PathTooLongException ex)
                    {
                        Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error exporting item {1}: {2}", methodName, subPath, ex.Message), TraceLevel.Error);
                        processStatus = SharePointProcessStatus.DirNameLeafNameTooLong;
                    }
                    catch (IOException ex)
                    {
                        Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error creating path {1}: {2}", methodName, subPath, ex.Message), TraceLevel.Error);
                        processStatus = IOExceptionToProcessStatus(ex);
                    }
                    catch (Exception ex)
                    {
                        Valnenix.Diagnostics.Logger.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Error creating path {1}: {2}", methodName, subPath, ex.Message), TraceLevel.Error);
                        processStatus = SharePointProcessStatus.GenericError;
                    }

                    // Second update for the container, carrying the result of creating its
                    // directory.
                    this.OnExportUpdate(powerControlsObject, processStatus);
                    if (SharePointProcessStatus.CopyCompletedSuccessfully == processStatus)
                    {
                        if (ExportFlags.ExportSubFolders == (exportFlags & ExportFlags.ExportSubFolders))
                        {
                            // Items, files and data stores are left out here; items are handled by
                            // ExportChildItems after the sub-containers.
                            PowerControlsObjectTypes typesToGet = ~(PowerControlsObjectTypes.File | PowerControlsObjectTypes.DataStore | PowerControlsObjectTypes.Item);
                            foreach (IPowerControlsObject child in powerControlsObject.GetChildren(typesToGet))
                            {
                                // In root-node mode children rebuild their path from the output
                                // root and parentPath, so the original root is passed down;
                                // otherwise the new folder becomes their root.
                                if (ExportFlags.ExportingRootNode == (exportFlags & ExportFlags.ExportingRootNode))
                                {
                                    ExportPowerControlsObject(child, pathToOutputLocation, exportTypes, exportFlags, displayNameMapping, rootPathLength, ref additionalInfo, parentPath);
                                }
                                else
                                {
                                    ExportPowerControlsObject(child, subPath, exportTypes, exportFlags, displayNameMapping, rootPathLength, ref additionalInfo, parentPath);
                                }
                                // Have we had a cancel action from the user
                                if (this.asyncOperationInfo != null && this.asyncOperationInfo.Canceled)
                                {
                                    break;
                                }
                            }
                        }
                        //If we were canceled while we are exporting sub folders then there is no point in going further
                        if (this.asyncOperationInfo == null || (this.asyncOperationInfo != null && !this.asyncOperationInfo.Canceled))
                        {
                            //Export the child items as well.
                            ExportChildItems(powerControlsObject, subPath, exportTypes, exportFlags, displayNameMapping, ref additionalInfo);
                        }
                    }
                }
            }
            finally
            {
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Decides which versions of an item to export. An item that is itself an older version is
        /// exported as is. For a current item, the ExportCurrentVersion and ExportPreviousVersions
        /// flags choose whether only that item is exported, or every version row is loaded and
        /// filtered.
        /// </summary>
        private void ExportSharePointItemVersions(SharePointItem item, string pathToOutputLocation, ExportTypes exportTypes, ExportFlags exportFlags, Dictionary<string, string> displayNameMapping, ref string additionalInfo)
        {
            string methodName = "SharePointExportManagerProvider.ExportSharePointItemVersions";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            // Not it's current version
            if (!item.IsCurrent || !item.IsCurrentVersion)
            {
                // Export the item as it is
                ExportSharePointItem(item, pathToOutputLocation, exportTypes, exportFlags, displayNameMapping);

                // This early exit closes the method's log entry itself, since the method has no
                // try/finally.
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
                return;
            }

            bool exportCurrentVersion = (ExportFlags.ExportCurrentVersion == (exportFlags & ExportFlags.ExportCurrentVersion));
            bool exportPreviousVersions = (ExportFlags.ExportPreviousVersions == (exportFlags & ExportFlags.ExportPreviousVersions));

            SharePointItem pitem = null;
            bool done = false;
            int itemNumber = 0;
            int rowCount;
            if (exportPreviousVersions)
            {
                // The version rows are loaded before counting; GetItem below reads from them by
                // index.
                item.Load();
                rowCount = item.GetRowCount();
            }
            else
            {
                //This should be the current version.
                ExportSharePointItem(item, pathToOutputLocation, exportTypes, exportFlags, displayNameMapping);
                done = true;
                rowCount = 0;
            }

            // Walks version indexes from 0 to rowCount minus 1, checking the bound after each row
            // is handled.
            while (false == done)
            {
                pitem = item.GetItem(itemNumber) as SharePointItem;
                // The current published row is exported only with ExportCurrentVersion, every
                // other row only with ExportPreviousVersions.
                if ((CheckIfItemIsCurrentPublishedVersion(pitem) && exportCurrentVersion) || (!CheckIfItemIsCurrentPublishedVersion(pitem) && exportPreviousVersions))
                {
                    ExportSharePointItem(pitem, pathToOutputLocation, exportTypes, exportFlags, displayNameMapping);
                }

                itemNumber++;
                if (itemNumber >= rowCount)
                {
                    done = true;
                }
            }

            // When only previous versions were wanted and fewer than two version rows came back, a
            // note naming the item is added to additionalInfo. That text is handed on to the
            // completed event.
            if (!exportCurrentVersion && exportPreviousVersions)
            {
                if (rowCount < 2)
                {
                    additionalInfo += String.Format(Resources.STR_NO_PREVIOUS_VERSIONS_INFO, item.LeafName, item.DirName);
                    additionalInfo += Environment.NewLine;
                }
            }
            Valnenix.Diagnostics.Logger.MethodEnd(methodName);
        }

        /// <summary>
        /// An item counts as the current published version only when both IsCurrent and
        /// IsCurrentVersion are true; either one false marks an older version.
        /// </summary>
        private static bool CheckIfItemIsCurrentPublishedVersion(SharePointItem itemToProcess)
        {
            return (itemToProcess.IsCurrent && itemToProcess.IsCurrentVersion);
        }

        /// <summary>
        /// Enumerates the container's direct items through the GetFirstItem/GetNextItem cursor and
        /// exports each item's versions. Objects that are not items are skipped. Each enumerated
        /// object is disposed once handled, and the cursor is always closed with CloseItemGet, even
        /// on cancel or an exception.
        /// </summary>
        protected void ExportChildItems(IPowerControlsObject powerControlsObject, string pathToOutputLocation, ExportTypes exportType, ExportFlags exportFlags, Dictionary<string, string> displayNameMapping, ref string additionalInfo)
        {
            string methodName = "SharePointExportManagerProvider.ExportChildItems";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            try
            {
                IPowerControlsObject item;
                // If the container has no items the loop body never runs, but the outer finally
                // still closes the cursor.
                if (powerControlsObject.GetFirstItem(out item, true))
                {
                    do
                    {
                        try
                        {
                            if (PowerControlsObjectType.Item == item.ObjectType)
                            {
                                SharePointItem spItem = item as SharePointItem;
                                //This will export multiple versions of the item as well, if it is required to export the previous versions.
                                ExportSharePointItemVersions(spItem, pathToOutputLocation, exportType, exportFlags, displayNameMapping, ref additionalInfo);
                            }

                            // Have we had a cancel action from the user
                            if (this.asyncOperationInfo != null && this.asyncOperationInfo.Canceled)
                            {
                                // Returning from inside the try still runs the dispose finally and
                                // then the outer CloseItemGet.
                                return;
                            }
                        }
                        finally
                        {
                            //Make sure that the object is disposed if it can be
                            IDisposable disposable = item as IDisposable;
                            if (disposable != null)
                                disposable.Dispose();

                            // Cleared so that a reference to a disposed object is never reused if
                            // GetNextItem returns without assigning one.
                            item = null;
                        }
                    } while (powerControlsObject.GetNextItem(out item));
                }
            }
            finally
            {
                // Closing the cursor in finally makes it run on normal end, cancel and exceptions
                // alike.
                powerControlsObject.CloseItemGet();
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        /// <summary>
        /// Maps an IOException to a status using the HRESULT that Marshal.GetHRForException reads
        /// from the exception. For example, a full target disk maps to
        /// NotEnoughStorageSpaceOnTarget, while any HRESULT not listed falls back to
        /// IOUnknownError.
        /// </summary>
        private static SharePointProcessStatus IOExceptionToProcessStatus(IOException ioex)
        {
            switch ((HResults)Marshal.GetHRForException(ioex))
            {
                case HResults.NetworkPathNotFound:
                    return SharePointProcessStatus.NetworkPathNotFound;
                case HResults.NetworkNameNotAvailable:
                    return SharePointProcessStatus.NetworkNameNotAvailable;
                case HResults.NotEnoughStorageSpace:
                    return SharePointProcessStatus.NotEnoughStorageSpaceOnTarget;
                case HResults.NetworkLocationUnreachable:
                    return SharePointProcessStatus.NetworkLocationUnreachable;
                case HResults.FileNotFoundException:
                    return SharePointProcessStatus.FileStreamNotFound;
                default:
                    return SharePointProcessStatus.IOUnknownError;
            }
        }

        #endregion

        #region ISupportAsyncOperationInfo Members

        /// <summary>
        /// Assign this before ProcessData so that cancel checks and event args use it; when it is
        /// null, exports cannot be cancelled and the events carry null context.
        /// </summary>
        public AsyncOperationInfo AsyncOperationInfo
        {
            get
            {
                return this.asyncOperationInfo;
            }
            set
            {
                this.asyncOperationInfo = value;
            }
        }

        #endregion

        #region IProcessProvider Members

        /// <summary>
        /// Raised once per ProcessData call after validation and counting, before any export work
        /// begins.
        /// </summary>
        public event EventHandler<ProcessBeginArgs> BeginEvent;
        /// <summary>
        /// Raised exactly once per ProcessData call, from its finally block, including after
        /// validation failures.
        /// </summary>
        public event EventHandler<ProcessCompletedArgs> CompletedEvent;
        /// <summary>
        /// Raised at least twice per exported object: once at CopyBegin and once with the final
        /// status.
        /// </summary>
        public event EventHandler<ProcessUpdateArgs> UpdateEvent;
        /// <summary>
        /// Entry point. sourceObject is either one IPowerControlsObject or a List of them,
        /// targetObject must be a SharePointExportFolder whose DisplayPath is the output root, and
        /// the options must be ExportDataOptions. Every exception, validation errors included, is
        /// logged and passed to CompletedEvent instead of reaching the caller.
        /// </summary>
        public void ProcessData(object sourceObject, IPowerControlsObject targetObject, ProcessDataOptions processDataOptions)
        {
            string methodName = "SharePointExportManagerProvider.ProcessData";
            Valnenix.Diagnostics.Logger.MethodStart(methodName);
            Exception exportException = null;
            // Collects notes such as "no previous versions" from the whole walk, and is shown in
            // the completed event.
            string additionalInfo = "";
            try
            {
                IPowerControlsObject singleSource = sourceObject as IPowerControlsObject;
                List<IPowerControlsObject> multiSource = sourceObject as List<IPowerControlsObject>;
                if (null == singleSource && null == multiSource)
                {
                    String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Attempted to process non-valid data.", methodName);
                    Valnenix.Diagnostics.Logger.Fail(desc, false);
                    throw new ArgumentException(desc);
                }

                // Export types, flags and the display-name mapping all come from these options.
                ExportDataOptions exportDataOptions = processDataOptions as ExportDataOptions;
                if (null == exportDataOptions)
                {
                    String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - processDataOptions must be a ExportDataOptions type.", methodName);
                    Valnenix.Diagnostics.Logger.Fail(desc, false);
                    throw new ArgumentException(desc);
                }
                if (!(targetObject is SharePointExportFolder))
                {
                    String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - target object must be a SharePointExportFolder.", methodName);
                    Valnenix.Diagnostics.Logger.Fail(desc, false);
                    throw new ArgumentException(desc);
                }
                ExportTypes exportType = exportDataOptions.ExportTypes;
                ExportFlags exportFlags = exportDataOptions.ExportFlags;
                Dictionary<string, string> displayNameMapping = exportDataOptions.DisplayNameMapping;

                // MaintainMessagePath is applied only in CreateItemPath, that is, to items, so a
                // source containing any container is rejected while the flag is set.
                if (ExportFlags.MaintainMessagePath == (exportFlags & ExportFlags.MaintainMessagePath))
                {
                    if ((null != singleSource && PowerControlsObjectType.Item != singleSource.ObjectType) || 
                        (null != multiSource && multiSource.Any(obj => PowerControlsObjectType.Item != obj.ObjectType)))
                    {
                        String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Flags must not contain MaintainMessagePath when not exporting items.", methodName);
                        Valnenix.Diagnostics.Logger.Fail(desc, false);
                        throw new ArgumentException(desc);
                    }
                }

                // At least one version flag is required, or ExportSharePointItemVersions would
                // have nothing to export for a current item.
                if (0 == (exportFlags & (ExportFlags.ExportCurrentVersion | ExportFlags.ExportPreviousVersions)))
                {
                    String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Flags must contain ExportCurrentVersion or ExportPreviousVersions.", methodName);
                    Valnenix.Diagnostics.Logger.Fail(desc, false);
                    throw new ArgumentException(desc);
                }

                int? initialTreeDepth;
                // Counting depth follows ExportSubFolders: null counts the whole tree, while 1
                // stops one level below each source, matching the items ExportChildItems will
                // reach.
                if (ExportFlags.ExportSubFolders == (exportFlags & ExportFlags.ExportSubFolders))
                    //No limit.
                    initialTreeDepth = null;
                else
                    //Only to the folder level.
                    //For exporting from the folder level (Site,SubSite,List, etc), but exporting sub folders, we need to follow to the next level.
                    initialTreeDepth = 1;
                    
                
                if (null != singleSource)
                {
                    // Counts supplied by the caller are reused as they are; only missing counts
                    // trigger a walk of the tree.
                    PowerControlsObjectCounts pocCounts = exportDataOptions.Counts;
                    if (null == pocCounts)
                    {
                        // Count all of the items to process so that we can give good statistics.
                        pocCounts = PowerControlsObjectCounts.CountPowerControlsObjectAndChildren(singleSource, initialTreeDepth, true, supportedExportTypes);
                    }

                    this.OnExportBegin(pocCounts.NumberOfDataStores, pocCounts.NumberOfSites, pocCounts.NumberOfLists, pocCounts.NumberOfFolders, pocCounts.NumberOfItems);

                    // A single source never uses root-node mode, because no root length is passed.
                    this.ExportPowerControlsObject(singleSource, targetObject.DisplayPath, exportType, exportFlags, displayNameMapping, null, ref  additionalInfo);
                }
                else if (null != multiSource)
                {
                    PowerControlsObjectCounts pocCounts = exportDataOptions.Counts;
                    if (null == pocCounts)
                    {
                        // Each source is counted as itself, and non-items are also counted through
                        // their children to the same depth as above.
                        pocCounts = new PowerControlsObjectCounts();
                        foreach (IPowerControlsObject powerControlsObject in multiSource)
                        {
                            // Add the first node
                            pocCounts.AddPowerControlsObject(powerControlsObject);

                            if (!(powerControlsObject is SharePointItem))
                            {
                                // This will count recursivly into the children of the direct source object.
                                powerControlsObject.GetPowerControlsObjectCounts(initialTreeDepth, 0, supportedExportTypes, true, ref pocCounts);
                            }
                        }
                    }

                    this.OnExportBegin(pocCounts.NumberOfDataStores, pocCounts.NumberOfSites, pocCounts.NumberOfLists, pocCounts.NumberOfFolders, pocCounts.NumberOfItems);

                    //We need to know how much of the path to cut off so we can create the new structure.
                    string rootPath = null;
                    // The first source's DisplayPath length is the prefix cut from every top-level
                    // container, so their folders are laid out relative to it.
                    if (ExportFlags.ExportingRootNode == (exportFlags & ExportFlags.ExportingRootNode) && multiSource.Count > 0)
                    {
                        rootPath = multiSource[0].DisplayPath;
                    }

                    //This is a copy, so we need to raise events on the begin
                    foreach (IPowerControlsObject powerControlsObject in multiSource)
                    {
                        // Sources are exported in list order, and a cancel stops the export before
                        // the next source starts.
                        this.ExportPowerControlsObject(powerControlsObject, targetObject.DisplayPath, exportType, exportFlags, displayNameMapping, null != rootPath ? rootPath.Length : (int?)null, ref additionalInfo);

                        // Have we had a cancel action from the user
                        if (this.asyncOperationInfo != null && this.asyncOperationInfo.Canceled)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    String desc = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Invalid source object was passed in.", methodName);
                    Valnenix.Diagnostics.Logger.Fail(desc, false);
                    throw new ArgumentException(desc);
                }
            }
            catch (Exception ex)
            {
                // Validation failures and any unexpected error are logged here and become the
                // exception reported by OnExportCompleted.
                Valnenix.Diagnostics.Logger.Fail(String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - An unknown error occured - {1}", methodName, ex.ToString()), false);
                exportException = ex;
            }
            finally
            {
                // Completion is raised in finally so listeners always get exactly one
                // CompletedEvent per call, with the cancel state read at that moment.
                this.OnExportCompleted(exportException, additionalInfo);
                Valnenix.Diagnostics.Logger.MethodEnd(methodName);
            }
        }

        #endregion
    }
}
