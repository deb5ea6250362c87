/*
 * The StoragePoint settings panel: the web application that serves the blobs through its proxy
 * page, the account to call it with (the current Windows user, another Windows account, or a
 * forms login) and the folder for downloaded blobs. The settings are kept in fields when the
 * panel closes, because the plug-in reads them after the dialog has gone; a reopened panel starts
 * from the previous panel's settings. Accepting checks the licence and then the connection.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStoragePoint
{
    public partial class RBSStoragePoint_Configurator : UserControl
    {
        /// <summary>
        /// Passed to the licence check in ConfiguratorClosing.
        /// </summary>
        internal static string ProviderName = "StoragePoint";
        internal static string ProviderNameFriendly = "StoragePoint";

        /// <summary>
        /// The settings copied out of the boxes when the panel closes, which the public properties
        /// and credential methods read; empty strings mean CurrentURL and CreateCredentialCache
        /// never meet null before a first close, and the temporary folder defaults to the system
        /// temp path.
        /// </summary>
        private string url = "", userName = "", password = "", tempPath = Path.GetTempPath();
        /// <summary>
        /// Both false means the current Windows user; when both are true on load, the constructor
        /// checks the forms button.
        /// </summary>
        private bool useWindowsAccount, useForms;

        public RBSStoragePoint_Configurator()
        {
            InitializeComponent();
        }

        public RBSStoragePoint_Configurator(IRBSConfiguratorInfo configuratorInfo, RBSStoragePoint_Configurator previous)
        {
            InitializeComponent();
            if (configuratorInfo == null)
                throw new ArgumentException("configuratorInfo cannot be null.");
            this.configuratorInfo = configuratorInfo;
            // Copies the previous panel's private fields, so a reopened panel shows what was last
            // accepted, password included.
            if (previous != null)
            {
                url = previous.url; userName = previous.userName; password = previous.password;
                tempPath = previous.tempPath; useWindowsAccount = previous.useWindowsAccount; useForms = previous.useForms;
            }
            urlTextBox.Text = url;
            userTextBox.Text = userName;
            passwordTextBox.Text = password;
            tempPathTextBox.Text = tempPath;
            (useForms ? formsRadioButton : useWindowsAccount ? windowsAccountRadioButton : currentUserRadioButton).Checked = true;
            // Called directly because filling the boxes raises TextChanged only when a value
            // differs from the empty box, so without this call the enable state and validation
            // signal would not match the starting values.
            settings_Changed(this, EventArgs.Empty);
            configuratorInfo.ParentControl.Controls.Add(this);
            Dock = DockStyle.Fill;
        }

        public Control InitialFocusedControl
        {
            get { return urlTextBox; }
        }

        public string CurrentURL
        {
            get { return url.TrimEnd('/'); }
        }

        public bool UseFormsCredentials
        {
            get { return useForms; }
        }

        public string TempPath
        {
            get { return tempPath; }
        }

        public bool ConnectionValidated { get; private set; }

        /// <summary>
        /// The current user's credentials, or those of the given Windows account (DOMAIN\user).
        /// </summary>
        public ICredentials CreateCredentialCache()
        {
            // Forms logins also land here, since their radio button leaves useWindowsAccount
            // false.
            if (!useWindowsAccount)
                return CredentialCache.DefaultCredentials;
            // "CORP\jsmith" gives slash 4, user "jsmith" and domain "CORP"; a name without a
            // backslash is used whole with no domain.
            int slash = userName.IndexOf('\\');
            NetworkCredential credential = slash < 0 ? new NetworkCredential(userName, password)
                : new NetworkCredential(userName.Substring(slash + 1), password, userName.Substring(0, slash));
            CredentialCache cache = new CredentialCache();
            // The same credential is registered for Negotiate and NTLM so either scheme the server
            // offers is answered; a malformed URL makes the Uri constructor throw here.
            cache.Add(new Uri(CurrentURL), "Negotiate", credential);
            cache.Add(new Uri(CurrentURL), "NTLM", credential);
            return cache;
        }

        /// <summary>
        /// Logs in through the site's forms authentication service and returns its cookies.
        /// </summary>
        public CookieContainer GetFormsAuthCookies()
        {
            CookieContainer cookies = new CookieContainer();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CurrentURL + "/_vti_bin/Authentication.asmx");
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "http://schemas.microsoft.com/sharepoint/soap/Login");
            // The container collects the cookies set by the login response, and it is what the
            // method returns.
            request.CookieContainer = cookies;
            // User name and password are XML-escaped so characters such as & or < cannot break the
            // envelope.
            string body = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<Login xmlns=\"http://schemas.microsoft.com/sharepoint/soap/\"><username>{0}</username><password>{1}</password></Login></soap:Body></soap:Envelope>",
                System.Security.SecurityElement.Escape(userName), System.Security.SecurityElement.Escape(password));
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream())
                stream.Write(bytes, 0, bytes.Length);
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string answer = reader.ReadToEnd();
                // Success is found by searching the answer text for the NoError code; any other
                // answer throws.
                if (answer.IndexOf("<ErrorCode>NoError</ErrorCode>", StringComparison.Ordinal) < 0)
                    throw new WebException("Forms login failed for '" + userName + "'.");
            }
            return cookies;
        }

        /// <summary>
        /// Keeps the settings, then after the licence check requests the web application with
        /// them; a successful answer validates the connection.
        /// </summary>
        public void ConfiguratorClosing()
        {
            // The settings are kept before the licence check, so they survive a failed check or
            // connection.
            url = urlTextBox.Text.Trim(); userName = userTextBox.Text; password = passwordTextBox.Text;
            tempPath = tempPathTextBox.Text.Trim(); useWindowsAccount = windowsAccountRadioButton.Checked; useForms = formsRadioButton.Checked;
            // Reset first so an earlier success does not carry over.
            ConnectionValidated = false;
            if (!configuratorInfo.ConfiguratorUIHelper.ValidateLicensing(ProviderName))
                return;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(CurrentURL + "/");
                request.Credentials = CreateCredentialCache();
                // Forms login adds its cookies on top of the default credentials.
                if (useForms)
                    request.CookieContainer = GetFormsAuthCookies();
                // GetResponse throws on an error status, so reaching the next line means the site
                // answered with success.
                using (request.GetResponse())
                    ConnectionValidated = true;
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed URL or a refused forms login, is only logged;
                // ConnectionValidated stays false and nothing is rethrown.
                Logger.Write(string.Format("RBSStoragePoint_Configurator.ConfiguratorClosing - cannot connect to '{0}': {1}", url, ex.Message), System.Diagnostics.TraceLevel.Error);
            }
        }

        private void settings_Changed(object sender, EventArgs e)
        {
            // User and password boxes are editable only for a Windows account or a forms login.
            userTextBox.Enabled = passwordTextBox.Enabled = !currentUserRadioButton.Checked;
            if (configuratorInfo != null)
                configuratorInfo.ValidationSignal(Uri.IsWellFormedUriString(urlTextBox.Text.Trim(), UriKind.Absolute) && tempPathTextBox.Text.Trim().Length > 0);
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // The dialog opens at the folder currently typed.
            folderBrowserDialog1.SelectedPath = tempPathTextBox.Text;
            if (DialogResult.OK == folderBrowserDialog1.ShowDialog())
                tempPathTextBox.Text = folderBrowserDialog1.SelectedPath;
        }
    }
}
