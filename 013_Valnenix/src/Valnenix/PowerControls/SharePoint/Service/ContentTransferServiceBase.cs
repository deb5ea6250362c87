/*
 * Hosts three WCF services inside a Windows service. OnStart opens a ServiceHost for
 * ContentTransferService, TargetService and DownloadService in that order. OnStop stops the hosts
 * in the same order, aborting any host whose state is Faulted and closing the others. The three
 * host fields are the only state the two callbacks share, so OnStop depends on OnStart having
 * assigned them. Both callbacks log the failure message and rethrow, so the exception reaches
 * ServiceBase instead of being swallowed.
 */
using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceProcess;
using Valnenix.Diagnostics;
using Service;
using Service.Types;

namespace Valnenix.PowerControls.SharePoint.Service {
    public class ContentTransferServiceBase : ServiceBase {

        #region Private Fields

        /// <summary>
        /// ServiceHost for ContentTransferService; null before the first OnStart and replaced on
        /// every later start.
        /// </summary>
        private ServiceHost contentTransferServiceHost;
        private ServiceHost targetServiceHost;
        private ServiceHost downloadServiceHost;
        private IContainer components;

        #endregion

        #region Public Constructor

        public ContentTransferServiceBase() {

            this.InitializeComponent();

        }

        #endregion

        #region Protected Methods

        protected override void OnStart(string[] args) {
            const string methodname = "ContentTransferServiceBase.OnStart";
            Logger.MethodStart(
                methodname, args);
            try {

                // Hosts left over from an earlier start are closed before new ones are built, so
                // the old host does not still hold the base address the new one opens on.
                if (this.contentTransferServiceHost != null) {
                    this.contentTransferServiceHost.Close();
                }

                if (this.targetServiceHost != null) {
                    this.targetServiceHost.Close();
                }

                if (this.downloadServiceHost != null) {
                    this.downloadServiceHost.Close();
                }

                // the services read the SharePoint version from the loaded assemblies: load the object model and connect to the farm first
                Logger.Write(string.Format("{0} - SharePoint object model {1}, farm {2}", methodname, typeof(Microsoft.SharePoint.SPSite).Assembly.GetName().Version,
                    Microsoft.SharePoint.Administration.SPFarm.Local.BuildVersion), TraceLevel.Info);

                // ServiceHost(Type) reads endpoints and base addresses from the application
                // configuration, matched by service type name; the installer writes the port into
                // entries named after these three types. If a later Open throws, hosts already
                // opened stay open and assigned, and the catch rethrows.
                this.contentTransferServiceHost = new ServiceHost(typeof(ContentTransferService));
                this.contentTransferServiceHost.Open();
                Logger.Write(
                    string.Format(
                        "{0} - Content Transfer Service started",
                        methodname),
                    TraceLevel.Info);

                this.targetServiceHost = new ServiceHost(typeof(TargetService));
                this.targetServiceHost.Open();
                Logger.Write(
                    string.Format(
                        "{0} - Target Service started",
                        methodname),
                    TraceLevel.Info);

                this.downloadServiceHost = new ServiceHost(typeof(DownloadService));
                this.downloadServiceHost.Open();
                Logger.Write(
                    string.Format(
                        "{0} - Download Service started",
                        methodname),
                    TraceLevel.Info);
            } catch (Exception ex) {
                // Only ex.Message is logged; the bare throw below keeps the original exception and
                // stack trace.
                Logger.Write(
                    string.Format(
                        "{0} - Fail to start service: {1}",
                        methodname,
                        ex.Message),
                    TraceLevel.Error);
                // must throw here otherwise we break something later.
                throw;
            } finally {
                // Runs on success and failure alike, so every MethodStart is paired with a
                // MethodEnd.
                Logger.MethodEnd(
                    methodname);
            }

        }

        protected override void OnStop() {
            const string methodname = "ContentTransferServiceBase.OnStop";
            Logger.MethodStart(
                methodname);
            try {

                // Close on a Faulted communication object throws, so a faulted host is torn down
                // with Abort instead.
                if (this.contentTransferServiceHost.State == CommunicationState.Faulted) {
                    this.contentTransferServiceHost.Abort();
                } else {
                    this.contentTransferServiceHost.Close();
                }
                Logger.Write(
                    string.Format(
                        "{0} - Content Transfer Service stopped",
                        methodname),
                    TraceLevel.Info);

                if (this.targetServiceHost.State == CommunicationState.Faulted) {
                    this.targetServiceHost.Abort();
                } else {
                    this.targetServiceHost.Close();
                }
                Logger.Write(
                    string.Format(
                        "{0} - Target Service stopped",
                        methodname),
                    TraceLevel.Info);

                if (this.downloadServiceHost.State == CommunicationState.Faulted) {
                    this.downloadServiceHost.Abort();
                } else {
                    this.downloadServiceHost.Close();
                }
                Logger.Write(
                    string.Format(
                        "{0} - Download Service stopped",
                        methodname),
                    TraceLevel.Info);

                // The logger is closed only after all three hosts have stopped, because each stop
                // step still writes to it.
                Logger.Close();

            } catch (Exception ex) {
                // A failure on one host skips the remaining hosts and Logger.Close; the exception
                // is then rethrown.
                Logger.Write(string.Format("{0} - Fail to stop the service: {1}", methodname, ex.Message), TraceLevel.Error);
                // must throw here otherwise we break something later.
                throw;
            }
        }

        /// <summary>
        /// Standard dispose pattern: components are released only on explicit disposal, never from
        /// a finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the name ServiceBase reports for this service.
        /// </summary>
        private void InitializeComponent() {
            // 
            // ContentTransferService
            // 
            this.ServiceName = "ContentTransferService";
        }

        #endregion

    }
}
