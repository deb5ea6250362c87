/*
 * Installer picked up by the installation tooling through RunInstaller(true), used to register the
 * content transfer Windows service under a user account. Install reads account, password, port,
 * temp directory and optional naming parameters from the install context. It writes the temp path,
 * an optional log sub-path and three net.tcp base addresses into the service's config file, then
 * registers the service only when account and password are both present. Commit starts the service
 * under the same condition, and Uninstall removes it. Passing the same ServiceName parameter to
 * every phase keeps all three pointed at one service.
 */
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Xml;

namespace Valnenix.PowerControls.SharePoint.Service {
    using Diagnostics;
    using BrandResourceWrapper = Valnenix.Branding.PCSPBrandConfig.BrandResourceWrapper;
    /// <summary>
    /// RunInstaller(true) lets the installation tooling find this class by reflection in the
    /// assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ContentTransferServiceInstaller : Installer {

        #region Private Fields

        private IContainer components;
        private ServiceProcessInstaller copyserviceProcessInstaller;
        private ServiceInstaller copyserviceInstaller;

        #endregion

        #region Public Constructor

        /// <summary>
        /// The default service name comes from branded text; a ServiceName install parameter
        /// overrides it in both Install and Uninstall.
        /// </summary>
        public ContentTransferServiceInstaller() {
            InitializeComponent();
            this.copyserviceInstaller.ServiceName = BrandResourceWrapper.BrandSpecific.TextProvider.Texts.STR_SERVICE_NAME;
        }

        #endregion

        #region Public Methods

        public override void Install(IDictionary stateSaver) {
            const string methodname = "SharePointContentTransferService.Install";
            Logger.MethodStart(
                methodname);
            try {
                // ServiceAccount.User runs the service under the given credentials; absent
                // parameters leave Username and Password null.
                this.copyserviceProcessInstaller.Account = ServiceAccount.User;
                this.copyserviceProcessInstaller.Password = this.Context.Parameters["password"];
                this.copyserviceProcessInstaller.Username = this.Context.Parameters["account"];
                string port = this.Context.Parameters["port"];
                string tempPath = this.Context.Parameters["tempdir"];

                // The config path is targetdir plus the service exe name; Path.Combine throws
                // ArgumentNullException when targetdir is absent. The TempPath key must already
                // exist in appSettings, because the indexer returns null for a missing key.
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(
                    Path.Combine(
                        this.Context.Parameters["targetdir"],
                        "PC.SharePoint.Service.exe"));
                // update the App Settings in configuration file
                config.AppSettings.Settings["TempPath"].Value = tempPath;

                // LogfileSubPath is changed only when the parameter is given, and the key must
                // already exist in the file.
                if (this.Context.Parameters["LogfileSubPath"] != null) {
                    config.AppSettings.Settings["LogfileSubPath"].Value = this.Context.Parameters["LogfileSubPath"];
                }

                // save it     
                config.Save();
                // The path is read after Save, so the raw XML load below sees the appSettings
                // values just written.
                string strFilePath = config.FilePath;

                //load config file
                var xdoc = new XmlDocument();
                // A null resolver stops the loader from fetching external DTDs or entities.
                xdoc.XmlResolver = null;
                xdoc.Load(strFilePath);
                // preplace port in configuration file
                //configuration/system.serviceModel/services/service[@name='Service.ContentTransferService']/host/baseAddresses/add
                xdoc.SelectSingleNode("configuration/system.serviceModel/services/service[@name='Service.ContentTransferService']/host/baseAddresses/add").Attributes["baseAddress"].Value =
                    string.Format(
                        "net.tcp://localhost:{0}/ContentTransferService/",
                        port);

                // preplace port in configuration file
                //configuration/system.serviceModel/services/service[@name='Service.TargetService']/host/baseAddresses/add
                xdoc.SelectSingleNode("configuration/system.serviceModel/services/service[@name='Service.TargetService']/host/baseAddresses/add").Attributes["baseAddress"].Value =
                    string.Format(
                        "net.tcp://localhost:{0}/TargetService/",
                        port);

                // preplace port in configuration file
                //configuration/system.serviceModel/services/service[@name='Service.DownloadService']/host/baseAddresses/add
                xdoc.SelectSingleNode("configuration/system.serviceModel/services/service[@name='Service.DownloadService']/host/baseAddresses/add").Attributes["baseAddress"].Value =
                    string.Format(
                        "net.tcp://localhost:{0}/DownloadService/",
                        port);
                // save our changes
                xdoc.Save(strFilePath);

                // Name overrides are applied before base.Install, so the registration uses them.
                if (this.Context.Parameters["ServiceName"] != null) {
                    this.copyserviceInstaller.ServiceName = this.Context.Parameters["ServiceName"];
                }


                if (this.Context.Parameters["DisplayName"] != null) {
                    this.copyserviceInstaller.DisplayName = this.Context.Parameters["DisplayName"];
                }

                if (this.Context.Parameters["Description"] != null) {
                    this.copyserviceInstaller.Description = this.Context.Parameters["Description"];
                }

                // Registration runs only when both the account and password keys exist, even with
                // empty values, and a state dictionary was passed; otherwise only the config file
                // changes.
                if (this.Context.Parameters.ContainsKey("account")
                    && this.Context.Parameters.ContainsKey("password")
                    && stateSaver != null) {
                    base.Install(stateSaver);
                }
            } finally {
                Logger.MethodEnd(
                    methodname);
            }

        }

        public override void Uninstall(IDictionary stateSaver) {
            const string methodname = "SharePointContentTransferService.Uninstall";
            Logger.MethodStart(
                methodname);
            try {
                // Without the same ServiceName override, the uninstall targets the branded default
                // name.
                if (this.Context.Parameters["ServiceName"] != null) {
                    this.copyserviceInstaller.ServiceName = this.Context.Parameters["ServiceName"];
                }
                base.Uninstall(stateSaver);
            } finally {
                Logger.MethodEnd(
                    methodname);
            }
        }

        public override void Commit(IDictionary savedState) {
            const string methodname = "SharePointContentTransferService.Commit";
            Logger.MethodStart(
                methodname);
            try {
                // Uses the same check as Install, so a run that skipped registration does not try
                // to start a service that was never registered.
                if (this.Context.Parameters.ContainsKey("account")
                    && this.Context.Parameters.ContainsKey("password")) {
                    base.Commit(savedState);
                    // ServiceController.Start sends the start request and returns without waiting
                    // for the service to reach Running.
                    using (ServiceController contentTransferService = new ServiceController(this.copyserviceInstaller.ServiceName)) {
                        contentTransferService.Start();
                    }
                }
            } finally {
                Logger.MethodEnd(
                    methodname);
            }
        }

        #endregion

        #region Event Handlers

        private void copyserviceInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e) {

        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Designer defaults: Install overwrites the credentials and names, and the service is set
        /// to start automatically.
        /// </summary>
        private void InitializeComponent() {
            this.copyserviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.copyserviceInstaller = new System.ServiceProcess.ServiceInstaller();
            //
            // copyserviceProcessInstaller
            // 
            this.copyserviceProcessInstaller.Password = null;
            this.copyserviceProcessInstaller.Username = null;
            //
            // installer
            // 
            this.copyserviceInstaller.Description = "REPLACED AT INSTALL TIME";
            this.copyserviceInstaller.DisplayName = "REPLACED AT INSTALL TIME";
            this.copyserviceInstaller.ServiceName = "REPLACED AT RUNTIME";
            this.copyserviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.copyserviceProcessInstaller,
            this.copyserviceInstaller});
        }

        #endregion
    }
}
