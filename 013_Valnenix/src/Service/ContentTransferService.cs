/*
 * Receives an exported SharePoint content package in chunks over WCF and writes the chunks into
 * one file per job under the configured TempPath. On the final chunk it decompresses the package
 * and runs a SharePoint import through an ImportManager. The service is a single object that
 * serves calls concurrently, so the child AppDomain, the cached SharePoint version and the lease
 * sponsor are shared and guarded by one lock. A client sends the first chunk without a job id,
 * gets the generated id back in an InProgress response, and must send that id with each later
 * chunk; Cleanup removes a job's folder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Configuration;
using System.Runtime.Remoting.Lifetime;
using System.Security.Policy;
using System.Security.Principal;
using System.ServiceModel;
using Valnenix.PowerControls.SharePoint.Service;
using Service.Types;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Valnenix.Diagnostics;

namespace Service
{
    /// <summary>
    /// Single plus Multiple means one object handles all requests on several threads at once, which
    /// is why the shared fields below are only touched inside lock (lockObject).
    /// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ContentTransferService : Service.Types.IContentTransferService
    {
        private object lockObject = new object();
        private AppDomain domain;
        private Version version;

        /// <summary>
        /// Creates the child AppDomain on first use and returns that same domain on every later
        /// call. It uses the service's base directory and evidence but reads ImportManager.config,
        /// so the import code runs with its own configuration; the name is "A" followed by a new
        /// GUID in 32-digit form.
        /// </summary>
        private AppDomain Domain
        {
            get
            {
                lock (lockObject)
                {
                    if (domain == null)
                    {
                        var setup = new AppDomainSetup();
                        setup.ApplicationBase = string.Format("{0}", AppDomain.CurrentDomain.BaseDirectory);
                        setup.ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImportManager.config");

                        var evidence = AppDomain.CurrentDomain.Evidence;
                        domain =
                            AppDomain.CreateDomain(
                                string.Format(CultureInfo.InvariantCulture, "A{0}", Guid.NewGuid().ToString("N")), 
                                    evidence, setup);

                        Logger.Write(string.Format("ContentTransferService - AppDomain created successfully.." ), TraceLevel.Warning );
                    }
                }

                return domain;
            }
        }

        // Provides the ImportManager. For SharePoint 2007 it is created in a child AppDomain
        // that uses its own configuration file (ImportManager.config).
        private ImportManager GetManager()
        {
            ImportManager manager = null;

            // For MOSS/SPS2007 we need to use AppDomains
            if (GetSharePointVersion().Major == 12)
            {
                lock (lockObject)
                {
                    // Create an instance of the ImportManager in the child domain
                    manager = (ImportManager)Domain.CreateInstanceAndUnwrap("PC.SharePoint.Service", "Service.ImportManager");
                    // The returned object is a remoting proxy whose lease could run out during a
                    // long import; the sponsor keeps renewing it until ReturnManager unregisters
                    // it.
                    sponsor.Register(manager);
                }
            }
            else
            {
                manager = new ImportManager();
            }
            return manager;
        }

        /// <summary>
        /// Undoes GetManager: for version 12 it drops the sponsor registration so the remote
        /// object's lease can expire; in-process managers need nothing.
        /// </summary>
        private void ReturnManager(ImportManager manager)
        {
            if (GetSharePointVersion().Major == 12)
            {
                lock (lockObject)
                {
                    sponsor.Unregister(manager);
                    manager = null;
                }
            }
        }

        /// <summary>
        /// Shared by every proxy GetManager registers; each renewal extends a lease by 365 days.
        /// </summary>
        private ClientSponsor sponsor = new ClientSponsor(TimeSpan.FromDays(365));

        /// <summary>
        /// Handles one chunk per call and writes it at StartingOffset in the job file. The import
        /// starts only on the call whose chunk ends exactly at TotalSize. Example: TotalSize 300000
        /// sent as 100000-byte chunks at offsets 0, 100000 and 200000; only the third call sees
        /// 200000 + 100000 == 300000.
        /// </summary>
        public Service.Types.ImportResponse Import(Service.Types.ImportRequest importRequest)
        {
            const string mn = "ContentTransferService.Import";
            Logger.MethodStart(mn);

            ImportManager manager = null;
            var importJobId = Guid.Empty;
            string tempFileNameAll = null;
            string tempPath = null;
            long length = 0;
            long offset = 0;

            try
            {
                // Runs before any path is set, so a rejected token leaves nothing for the finally
                // block to delete.
                ValidateToken(importRequest.Token);

                tempPath = ConfigurationManager.AppSettings["TempPath"];
                Logger.Write(string.Format("{0} -  TempPath {1} read successfully from app.config", mn, tempPath), TraceLevel.Verbose);

                if (!Directory.Exists(tempPath))
                {
                    Logger.Write(string.Format("{0} - Temporary path {1} does not exist. Creating path.", mn, tempPath), TraceLevel.Warning);
                    Directory.CreateDirectory(tempPath);
                    Logger.Write(string.Format("{0} - Created temporary path {1}", mn, tempPath), TraceLevel.Verbose);
                }

                // A missing id marks the first chunk of a new job; a later chunk without the
                // returned id would start a separate job.
                if (importRequest.ImportJobId.HasValue)
                {
                    importJobId = importRequest.ImportJobId.Value;
                }
                else
                {
                    // If its a new job, generate a JobId
                    importJobId = Guid.NewGuid();
                }

                tempPath = Path.Combine(tempPath, importJobId.ToString());

                if (!Directory.Exists(tempPath))
                {
                    Logger.Write(string.Format("{0} - Temporary path {1} does not exist. Creating path.", mn, tempPath), TraceLevel.Warning);
                    Directory.CreateDirectory(tempPath);
                    Logger.Write(string.Format("{0} - Created temporary path {1}", mn, tempPath), TraceLevel.Verbose);
                }

                // The upload file sits inside the job folder under the same id, e.g.
                // TempPath\<id>\<id>; the folder later receives the extracted files and is passed
                // to the import as its file location.
                tempFileNameAll = Path.Combine(tempPath, importJobId.ToString());
                Logger.Write(string.Format("{0} -  unique temp file name {1} created successfully.", mn, tempFileNameAll), TraceLevel.Info);

                // open the temp file and write the chunck of data into it
                using (var fs = File.Open(tempFileNameAll, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    Logger.Write(string.Format("{0} -  File {1}: Seek to {2} ", mn, tempFileNameAll, importRequest.StartingOffset), TraceLevel.Verbose);
                    // OpenOrCreate keeps bytes written by earlier calls, and the seek places this
                    // chunk at its position in the whole package.
                    fs.Seek(importRequest.StartingOffset, SeekOrigin.Begin);

                    var buffer = new byte[65536];
                    var size = 65536;

                    Logger.Write(string.Format("{0} - File {1}: Writing starting at {2} for {3} bytes. Total Size: {4}\n", mn, tempFileNameAll, importRequest.StartingOffset, importRequest.Length, importRequest.TotalSize), TraceLevel.Info);

                    // Copies at most 64 KB per pass; Length 100000 gives passes of 65536 and 34464
                    // bytes. The loop also stops when Read returns 0, so a stream shorter than
                    // Length ends the copy early.
                    for (; offset < importRequest.Length && size > 0; offset += size)
                    {
                        size = (importRequest.Length - offset) > 65536 ? 65536 : (int)(importRequest.Length - offset);
                        length += size;
                        size = importRequest.ImportStream.Read(buffer, 0, size);
                        fs.Write(buffer, 0, size);
                    }

                    Logger.Write(string.Format("{0} -  File contents written successfully", mn), TraceLevel.Info);
                    fs.Close();
                    Logger.Write(string.Format("{0} -  Filestream closed successfully", mn), TraceLevel.Verbose);
                }

                // if the last chunk of the file has been sent call import service
                if ((importRequest.Length + importRequest.StartingOffset) == importRequest.TotalSize)
                {

                        Logger.Write(string.Format("{0} - decompressing files.", mn), TraceLevel.Verbose);

                    // Decompress the base file
                    FileCompressor.DecompressFiles(tempPath, tempFileNameAll);

                        // Delete the base file. We don't need it anymore and we don't want SharePoint to import it.
                        File.Delete(tempFileNameAll);
                        // Clearing the name makes the finally block skip the file; tempPath stays
                        // set so the extracted folder is removed after the import.
                        tempFileNameAll = null;

                       // Obtained only on the final chunk; the finally block hands it back through
                       // ReturnManager whether the import succeeds or throws.
                       manager = GetManager();
                       // baseFileName is null, so ImportManager turns compression off and SPImport
                       // reads the files already extracted into tempPath.
                       var importResult = manager.Import(importRequest.CopyOptions.IncludeSecurity.ConvertToSharePointIncludeSecurity(), 
                                                        importRequest.CopyOptions.UpdateVersions.ConvertToSharePointUpdateVersions(),
                                                        importRequest.CopyOptions.IgnoreWebParts,
                                                       importRequest.CopyOptions.UserInfoDateTime.ConvertToSharePointImportUserInfoDateTimeOption(),
                                                        tempPath, null, importRequest.Url, importJobId);

                        Logger.Write(string.Format("{0} -  Import called successfully.", mn), TraceLevel.Verbose);

                        return new Service.Types.ImportResponse(importResult);
                }
                else
                {
                    Logger.Write(string.Format("{0} - File not done, returning for job {1}.", mn, importJobId.ToString()), TraceLevel.Verbose);

                    // Set imports to null such the finally clause doesn't clear the temporary path
                    tempFileNameAll = null;
                    tempPath = null;

                    // Zero counts with InProgress tell the client to send the next chunk with the
                    // job id carried in this result.
                    return new Service.Types.ImportResponse(new Service.Types.ImportResult(0, 0, Service.Types.DeploymentStatus.InProgress, importJobId));
                }
            }
            catch (FileLoadException fle)
            {
                Logger.Write(string.Format("{0} -  Fail to load the temporary input file {1}: {2}", mn, tempFileNameAll, fle.Message), TraceLevel.Error);
                throw;
            }
            catch (FileNotFoundException fnfe)
            {
                Logger.Write(string.Format("{0} -  Fail to find the temporary input file {1}: {2}", mn, tempFileNameAll, fnfe.Message), TraceLevel.Error);
                throw;
            }
            catch (FaultException<InvalidTokenFaultContract>)
            {
                // Token faults are rethrown before the general handler so the client gets
                // InvalidTokenFaultContract, not an ImportFaultContract.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is logged one stack line at a time and turned into an
                // ImportFaultContract carrying only its message.
                foreach (var strace in e.StackTrace.Split('\n'))
                {
                    Logger.Write(string.Format("{0} - {1}", mn, strace), TraceLevel.Error);
                }
                throw new FaultException<ImportFaultContract>(new ImportFaultContract(e.Message));                
            }
            finally
            {
                // Always delete temporary input file
                if (!string.IsNullOrEmpty(tempFileNameAll)) 
                {
                    if (File.Exists(tempFileNameAll))
                    {
                       File.Delete(tempFileNameAll);
                       Logger.Write(string.Format("{0} -  temporary file {1} successfully deleted", mn, tempFileNameAll), TraceLevel.Verbose);
                    }
                }

                // When a failure comes after the job folder was chosen, this removes the folder
                // with every chunk received so far, so that upload must start again.
                if (!string.IsNullOrEmpty(tempPath))
                {
                    if (Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                }

                // return the manager if one was obtained
                if (manager != null)
                {
                    ReturnManager(manager);
                    Logger.Write(string.Format("{0} -  AppDomain unloaded successfully.", mn), TraceLevel.Verbose);
                }

                Logger.MethodEnd(mn);
            }
        }

        /// <summary>
        /// Deletes the job folder TempPath\&lt;ImportJobId&gt; and its contents. Every path that
        /// does not throw returns true, including a missing TempPath or a folder already gone, so
        /// repeated calls for one job succeed.
        /// </summary>
        public CleanupResponse Cleanup(Service.Types.CleanupRequest cleanupRequest)
        {

            var responseValue = false;
            const string mn = "ContentTransferService.Cleanup";

            Logger.MethodStart(mn);
            string tempPath=null;
            string tempFilePath = null;

            try
            {
                ValidateToken(cleanupRequest.Token);

                tempPath = ConfigurationManager.AppSettings["TempPath"];
                Logger.Write(string.Format("{0} -  TempPath {1} read successfully from app.config", mn, tempPath), TraceLevel.Verbose);

                if (!Directory.Exists(tempPath)) // say something bad happened to get rid of all the files in the temp directory.
                {
                    responseValue = true;

                }
                else if (!string.IsNullOrEmpty(cleanupRequest.ImportJobId.ToString()))
                {
                    tempFilePath = Path.Combine(tempPath, cleanupRequest.ImportJobId.ToString());

                    if (Directory.Exists(tempFilePath))
                    {
                        Directory.Delete(tempFilePath, true);
                        Logger.Write(string.Format("{0} -  Deleted directory {1} ", mn, tempFilePath), TraceLevel.Verbose);
                        responseValue = true;
                    }
                    else
                        responseValue = true;
                }
                else
                {
                    responseValue = true;
                }

                return new CleanupResponse(responseValue);
            }
            catch (DirectoryNotFoundException dnfe)
            {
                Logger.Write(string.Format("{0} -  Fail to find the Directory {1}: {2}", mn, tempFilePath, dnfe.Message), TraceLevel.Error);
                throw;
            }
            catch (FileNotFoundException fnfe)
            {
                Logger.Write(string.Format("{0} -  Fail to find the temporary input file {1}: {2}", mn, tempFilePath, fnfe.Message), TraceLevel.Error);
                throw;
            }
            catch (FaultException<InvalidTokenFaultContract>)
            {
                throw;
            }
            catch (Exception generalException)
            {
                // Same fault mapping as Import: the listed exceptions and token faults are
                // rethrown as they are, anything else becomes an ImportFaultContract.
                Logger.Write(string.Format("{0} -  Failure: {1}.", mn, generalException.Message), TraceLevel.Error);

                foreach (var strace in generalException.StackTrace.Split('\n'))
                {
                    Logger.Write(string.Format("{0} - {1}", mn, strace), TraceLevel.Error);
                }

                throw new FaultException<ImportFaultContract>(new ImportFaultContract(generalException.Message));
            }

        }

        private static void ValidateToken(Service.Types.AuthenticationToken token)
        {
            if (!AuthenticationTokenValidator.ValidateToken(token))
            {
                throw new FaultException<InvalidTokenFaultContract>(new InvalidTokenFaultContract());
            }
        }

        /// <summary>
        /// Computed once under the lock and cached, so later calls return the first answer even if
        /// more assemblies load afterwards. Each loaded assembly whose full name contains
        /// Microsoft.SharePoint overwrites major and minor, so the last match wins; with no match
        /// the cached result is 0.0.
        /// </summary>
        private Version GetSharePointVersion()
        {
            lock (lockObject)
            {
                if (null != version)
                {
                    return version;
                }

                int major = 0, minor = 0;

                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.FullName.Contains("Microsoft.SharePoint"))
                    {
                        major = asm.GetName().Version.Major;
                        minor = asm.GetName().Version.Minor;
                    }
                }
            
                version = new Version(major, minor);
                return version;
            }
        }
    }
}
