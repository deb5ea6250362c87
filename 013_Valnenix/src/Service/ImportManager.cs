/*
 * Runs one SharePoint content import from a folder of exported files and reports the outcome.
 * Import configures an SPImport, attaches event handlers, calls Run, and then builds an
 * ImportResult from what the Error and Completed handlers recorded in fields guarded by
 * lockObject. Deriving from MarshalByRefObject lets ContentTransferService create it in a child
 * AppDomain and call it through a proxy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.SharePoint.Deployment;
using System.Security.Permissions;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.Service;

namespace Service
{
    internal class ImportManager: MarshalByRefObject
    {
        /// <summary>
        /// Last Completed event data; if Completed never fires it stays null and the result keeps
        /// its default status and counts.
        /// </summary>
        private SPDeploymentEventArgs completedArgs;
        private object lockObject = new object();
        /// <summary>
        /// Only added to, never cleared, so an instance reports every error it has recorded;
        /// GetManager builds a new instance for each import.
        /// </summary>
        private List<SPDeploymentErrorEventArgs> errorArgs = new List<SPDeploymentErrorEventArgs>();

        public ImportManager()
        {
        }

        /// <summary>
        /// fileLocation is the folder holding the export; a non-empty baseFileName names a
        /// compressed package in it, while null or empty means the files are already extracted
        /// there. importJobId is only copied into the result.
        /// </summary>
        public Service.Types.ImportResult Import(SPIncludeSecurity includeSecurity, SPUpdateVersions updateVersions,
                                   bool ignoreWebParts, SPImportUserInfoDateTimeOption userInfoDateTimeOption, string fileLocation, string baseFileName, string siteUrl, Guid importJobId)
        {
            const string mn = "ImportManager.Import";
            Logger.MethodStart(mn, new object[]{ includeSecurity, updateVersions, ignoreWebParts, userInfoDateTimeOption, fileLocation, baseFileName, siteUrl});
            try
            {
                var importSettings = new SPImportSettings();
                
                Logger.Write(string.Format("{0} -  SPImportSettings object created successfully", mn), TraceLevel.Verbose);

                importSettings.IncludeSecurity = includeSecurity;
                importSettings.UpdateVersions = updateVersions;
                importSettings.IgnoreWebParts = ignoreWebParts;
                importSettings.UserInfoDateTime = userInfoDateTimeOption;
                importSettings.FileLocation = fileLocation;
               
                if (!string.IsNullOrEmpty(baseFileName))
                {
                   importSettings.FileCompression = true;
                   importSettings.BaseFileName = baseFileName;
                }
                else
                {
                   importSettings.FileCompression = false;
                }
                
               importSettings.SiteUrl = siteUrl;

                Logger.Write(string.Format("{0} -  Filecopy CopyParameters assigned successfully.", mn),TraceLevel.Verbose);

                // The using block disposes the SPImport even when Run throws.
                using (var import = new SPImport(importSettings))
                {
                    Logger.Write(string.Format("{0} -  SPImport object created successfully", mn), TraceLevel.Verbose);

                    import.Error += import_Error;
                    import.Completed += import_Completed;
                    import.Canceled += import_Canceled;
                    import.ObjectImported += import_ObjectImported;
                    import.ProgressUpdated += import_ProgressUpdated;
                    import.Started += import_Started;
                    import.Uncompressing += import_Uncompressing;

                    import.Run();
                    Logger.Write(string.Format("{0} -  SPImport Run method called successfully", mn), TraceLevel.Verbose);

                    import.Error -= import_Error;
                    import.Completed -= import_Completed;
                    import.Canceled -= import_Canceled;
                    import.ObjectImported -= import_ObjectImported;
                    import.ProgressUpdated -= import_ProgressUpdated;
                    import.Started -= import_Started;
                    import.Uncompressing -= import_Uncompressing;

                    // Built after the handlers are detached, reading the recorded errors and
                    // completion data under the same lock the handlers take.
                    var result = new Service.Types.ImportResult();
                    result.ImportJobId = importJobId;

                    lock (lockObject)
                    {
                        // Convert error args to a list of error info
                        foreach (var errorArg in errorArgs)
                        {
                            Logger.Write(string.Format("{0} -  SPImport {1}: {2} {3}", mn, errorArg.ErrorType, errorArg.ErrorMessage, errorArg.Recommendation), TraceLevel.Error);
                            Service.Types.ErrorInformation errorInfo;

                            // Errors tied to a deployment object carry its id, parent id and
                            // converted type; others get Guid.Empty for both ids and the overload
                            // without an object type.
                            if (errorArg.DeploymentObject != null)
                            {
                                errorInfo = new Service.Types.ErrorInformation(errorArg.DeploymentObject.Id,
                                                     errorArg.DeploymentObject.ParentId,
                                                     errorArg.DeploymentObject.Type.ConvertObjectType(),
                                                     errorArg.ErrorMessage,
                                                     errorArg.Recommendation,
                                                     errorArg.ErrorType.ConvertErrorType());
                            }
                            else
                            {
                                errorInfo = new Service.Types.ErrorInformation(Guid.Empty,
                                                     Guid.Empty,
                                                     errorArg.ErrorMessage,
                                                     errorArg.Recommendation,
                                                     errorArg.ErrorType.ConvertErrorType());
                            }

                            result.AddErrorInformation(errorInfo);
                        }

                        if (completedArgs != null)
                        {
                            Logger.Write(string.Format("{0} -  SPImport run completed: Objects Processed: {1} Objects Total: {2}", mn, completedArgs.ObjectsProcessed, completedArgs.ObjectsTotal), TraceLevel.Info);
                            result.DeploymentStatus = completedArgs.Status.ConvertDeploymentStatus();
                            result.ObjectsProcessed = completedArgs.ObjectsProcessed;
                            result.ObjectsTotal = completedArgs.ObjectsTotal;
                        }

                    }

                    Logger.Write(string.Format("{0} -  Import Method completed successfully.", mn), TraceLevel.Verbose);

                return result;
            }
        }
        catch (Exception e)
            {
                // Failures are logged and rethrown unchanged; the calling service turns them into
                // a fault.
                Logger.Write(string.Format("{0} - Exception: {1}", mn, e.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(mn);
            }

        }

        /// <summary>
        /// Uncompressing, Started, ProgressUpdated and Canceled only log; ObjectImported does
        /// nothing.
        /// </summary>
        void import_Uncompressing(object sender, SPDeploymentEventArgs e)
        {
            const string mn = "ImportManager.import_Uncompressing";
            Logger.Write(string.Format("{0}", mn), TraceLevel.Info);
        }

        void import_Started(object sender, SPDeploymentEventArgs e)
        {
            const string mn = "ImportManager.import_Started";
            Logger.Write(string.Format("{0}", mn), TraceLevel.Info);
        }

        void import_ProgressUpdated(object sender, SPDeploymentEventArgs e)
        {
            const string mn = "ImportManager.import_ProgressUpdated";
            Logger.Write(string.Format("{0} - Objects processed: {1}. Objects total: {2}", mn, e.ObjectsProcessed, e.ObjectsTotal), TraceLevel.Info);
        }

        void import_ObjectImported(object sender, SPObjectImportedEventArgs e)
        {
        }

        void import_Canceled(object sender, SPDeploymentEventArgs e)
        {
            const string mn = "ContentTransferService.import_Canceled";
            Logger.Write(string.Format("{0} - Objects processed: {1}. Objects total: {2}", mn, e.ObjectsProcessed, e.ObjectsTotal), TraceLevel.Info);
        }

        /// <summary>
        /// Overwrites completedArgs under the lock, so if Completed fired more than once the last
        /// event would win.
        /// </summary>
        void import_Completed(object sender, SPDeploymentEventArgs e)
        {
                const string mn = "ImportManager.import_Completed";
                Logger.MethodStart(mn);
                try
                {
                    lock (lockObject)
                    {
                        completedArgs = e;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format("{0} - Failure {1}", mn, ex.Message), TraceLevel.Error);
                    throw;
                }
                finally
                {
                    Logger.MethodEnd(mn);

                }
            }

        /// <summary>
        /// Appends each reported error in arrival order; Import converts them into ErrorInformation
        /// entries after Run.
        /// </summary>
        void import_Error(object sender, SPDeploymentErrorEventArgs e)
        {
            const string mn = "ImportManager.import_Error";
            Logger.MethodStart(mn);
            try
            {
                lock (lockObject)
                {
                    errorArgs.Add(e);
                }
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("{0} - Failure {1}", mn, ex.Message), TraceLevel.Error);
                throw;
            }
            finally
            {
                Logger.MethodEnd(mn);
            }
        }
    }
}
