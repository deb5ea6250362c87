/*
 * Serves files from the SharePoint TEMPLATE folder to callers with a valid token. Download
 * resolves the requested relative path inside that folder and returns an open file stream with
 * Found true, or an empty stream with Found false, then disposes the stream once WCF has finished
 * the operation.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Principal;
using System.ServiceModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Valnenix.Diagnostics;

namespace Service
{
    [ServiceBehavior]
    public class DownloadService : Service.Types.IDownloadService
    {
        [OperationBehavior(AutoDisposeParameters = true)]
        public Service.Types.DownloadResponse Download(Service.Types.DownloadRequest request)
        {
            const string mn = "DownloadService.Download";
            Logger.MethodStart(mn);
            try
            {
                // validate the passed credentials
                ValidateToken(request.Token);

                var result = new Service.Types.DownloadResponse();

                string fullFilePath = GetSetupPath(request.SetupPath);    

                Logger.Write(string.Format("{0} - Checking path {1}\n", mn, fullFilePath), TraceLevel.Verbose);

                if (File.Exists(fullFilePath))
                {
                    result.FileStream = File.OpenRead(fullFilePath);
                    result.Found = true;
                }
                else
                {
                    result.FileStream = new MemoryStream();
                    result.Found = false;
                }

                // The stream has to stay open until the reply is sent, so it is disposed from
                // OperationCompleted rather than in the finally block.
                OperationContext.Current.OperationCompleted += (sender, args) =>
                {
                    // Dispose of the filestream when the operation is done
                    if (result.FileStream != null)
                    {
                        result.FileStream.Dispose();
                    }
                };

                return result;
            }
            catch (FaultException<Service.Types.InvalidTokenFaultContract>)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Write(string.Format("{0} - Failed: {1}", mn, ex.Message), TraceLevel.Error);
                // Errors here, including the UnauthorizedAccessException from GetSetupPath, reach
                // the client as an ImportFaultContract holding the message.
                throw new FaultException<Service.Types.ImportFaultContract>(new Service.Types.ImportFaultContract(ex.Message));
            }
            finally
            {
                Logger.MethodEnd(mn);
            }
        }

        /// <summary>
        /// Builds &lt;Program Files&gt;\Common Files\Microsoft Shared\web server
        /// extensions\&lt;major&gt;\TEMPLATE, e.g. ...\12\TEMPLATE for version 12, and resolves the
        /// request against it. GetFullPath collapses .. segments, so a request such as ..\..\x
        /// lands outside the folder and is refused.
        /// </summary>
        private static string GetSetupPath(string setupPath)
        {
            string templatePath = Path.GetFullPath(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), 
                                            @"Common Files\Microsoft Shared\web server extensions".Replace('\\', Path.DirectorySeparatorChar)), string.Format("{0}", GetSharePointVersion().Major)), "TEMPLATE"));
            string fullPath = Path.GetFullPath(Path.Combine(templatePath, setupPath.Replace('\\', Path.DirectorySeparatorChar)));
            // The trailing separator stops a sibling folder such as TEMPLATE2 from passing the
            // prefix test; a rooted setupPath replaces the base in Path.Combine and is refused the
            // same way.
            string templatePrefix = templatePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (!fullPath.StartsWith(templatePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("The requested setup path is outside the template folder.");
            }

            return fullPath;
        }

        private static void ValidateToken(Service.Types.AuthenticationToken token)
        {
            if (!Valnenix.PowerControls.SharePoint.Service.AuthenticationTokenValidator.ValidateToken(token))
            {
                throw new FaultException<Service.Types.InvalidTokenFaultContract>(new Service.Types.InvalidTokenFaultContract());
            }
        }

        /// <summary>
        /// Scans loaded assemblies on every call with no caching; the last assembly whose name
        /// contains Microsoft.SharePoint decides, and no match gives 0.0.
        /// </summary>
        private static Version GetSharePointVersion()
        {
            const string mn = "TargetService.GetSharePointVersion";
            Logger.MethodStart(mn);

            int major = 0, minor = 0;

            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.FullName.Contains("Microsoft.SharePoint"))
                {
                    major = asm.GetName().Version.Major;
                    minor = asm.GetName().Version.Minor;
                }
            }
        
            var version = new Version(major, minor);
            Logger.MethodEnd(mn);

            return version;
        }
    }
}
