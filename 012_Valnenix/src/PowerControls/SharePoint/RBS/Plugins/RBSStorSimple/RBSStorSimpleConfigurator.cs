/*
 * Reads this provider's configured storage locations from the database configurator, shows them as
 * original paths and fills in the active paths, then checks the result when the panel closes.
 * InitialiseAndGetFocusedControl takes each matching row and splits its location string with
 * ExtractLocations, which walks the string one component at a time through
 * GetBlobLocationComponent. It fills each active box from the earlier paths or from the override
 * list. ConfiguratorClosing runs the licence check and then ValidatePaths, and only the success of
 * both sets ConfigurationValidated, which the host reads along with Paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple
{
    public partial class RBSStorSimpleConfigurator : UserControl, IRBSStorSimpleConfigurator
    {
        internal static string ProviderName = "StorSimpleBlobStore";
        internal static string ProviderNameFriendly = "StorSimple SharePoint Database Optimizer";

		#region IRBSStorSimpleConfigurator

        /// <summary>
        /// Stays false from construction until ConfiguratorClosing passes both checks. Each close
        /// resets it first, so a failed close clears an earlier success.
        /// </summary>
        public bool ConfigurationValidated
        {
            get;
            private set;
        }

        public RBSStorSimpleConfigurator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps configuratorInfo, which InitialiseAndGetFocusedControl and ConfiguratorClosing
        /// both need, and then adds the panel to the parent to fill it. The parameterless
        /// constructor leaves configuratorInfo unset. A null argument throws ArgumentException
        /// after the controls are built.
        /// </summary>
        internal RBSStorSimpleConfigurator(IRBSConfiguratorInfo configuratorInfo)
        {
            InitializeComponent();
            if (configuratorInfo == null)
                throw new System.ArgumentException("configuratorInfo cannot be null.");           
            this.configuratorInfo = configuratorInfo;
            configuratorInfo.ValidationSignal(true);
            configuratorInfo.ParentControl.Controls.Add(this);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Each row whose blob_store_type equals ProviderName is applied in turn, so a later
        /// matching row overwrites an earlier one. For each box, a path from previousPaths wins
        /// over the override lookup. Example: locations [X, Y] with previousPaths [P] give active
        /// path 1 = P and active path 2 = the override for Y, or Y itself. Returns the first active
        /// box for the host to focus.
        /// </summary>
        public Control InitialiseAndGetFocusedControl(List<string> previousPaths)
        {
            using (new Valnenix.Controls.WaitCursor())
            {
                using (IDataReader datareader = configuratorInfo.DatabaseConfigurator.GetBlobStoresRow())
                {
                    while (datareader.Read())
                    {
                        int ord;
                        ord = datareader.GetOrdinal("blob_store_type");
                        string providerType = System.Convert.ToString(datareader.GetValue(ord));
                        if (providerType == ProviderName)
                        {
                            ord = datareader.GetOrdinal("blob_store_location");
                            string blobStoreLocation = System.Convert.ToString(datareader.GetValue(ord));
                            List<string> extractedLocations = ExtractLocations(blobStoreLocation);
                            if (extractedLocations != null && extractedLocations.Count > 0)
                            {
                                this.originalBlobStorePath1textBox.Text = extractedLocations[0];
                                if (previousPaths != null && previousPaths.Count > 0)
                                    this.activeBlobStorePath1TextBox.Text = previousPaths[0];
                                else
                                    activeBlobStorePath1TextBox.Text = GetCliOverridePath(extractedLocations[0]);
                                // A second location is optional; with only one, the path 2 boxes
                                // keep what they held.
                                if (extractedLocations.Count >= 2)
                                {
                                    this.originalBlobStorePath2textBox.Text = extractedLocations[1];
                                    if (previousPaths != null && previousPaths.Count >= 2)
                                        this.activeBlobStorePath2TextBox.Text = previousPaths[1];
                                    else
                                        activeBlobStorePath2TextBox.Text = GetCliOverridePath(extractedLocations[1]);
                                }
                            }
                        }
                    }
                }
            }
            return this.activeBlobStorePath1TextBox;
        }

		/// <summary>
		/// Returns the new path of the first entry whose OrgPathLowerCase equals this path in lower
		/// case. When no entry matches, the path comes back unchanged; a matched result is the
		/// entry's lower-case form.
		/// </summary>
		private string GetCliOverridePath(string path)
		{
			string response = path;

			foreach (StorSimpleCLIINfo info in RBSCommonSupport.StorSimpleArgs)
			{
				if (info.OrgPathLowerCase == path.ToLower())
				{
					response = info.NewPathLowerCase;
					break;
				}
			}
			return response;
		}

        /// <summary>
        /// Throws InvalidOperationException if ExtractLocations returns a different count or any
        /// component differs at its position. Example: input "C:\a";D:\b with expected C:\a and
        /// D:\b passes.
        /// </summary>
        public static void testPathHandling(string p, params string[] results)
        {
            List<string> testing = ExtractLocations(p);
            if (testing.Count != results.Count<string>())
                throw new System.InvalidOperationException("testPathHandling 1");
            int i = 0;
            foreach (string s in results)
            {
                if (testing[i] != s)
                    throw new System.InvalidOperationException("testPathHandling 2");
                i++;
            }
        }

        /// <summary>
        /// Splits a ';'-separated list whose components may be wrapped in double quotes, then
        /// removes asterisks from each component and trims it. Example: "C:\a";D:\b gives [C:\a,
        /// D:\b], because the quoted component leaves chAdd on the ';' and the increment here steps
        /// over it. Parsing stops at the end of input or at the first malformed component. Any
        /// exception ends it with the components gathered so far, and an empty string gives an
        /// empty list.
        /// </summary>
        public static List<string> ExtractLocations(string blobLocationInfo)
        {
            blobLocationInfo = blobLocationInfo.Trim();
            int chAdd = 0;
            string component;
            List<string> response = new List<string>();

            try
            {
                while (GetBlobLocationComponent(blobLocationInfo, ref chAdd, out component))
                {
                    chAdd++;
                    component = component.Replace("*", "");
                    response.Add(component.Trim());
                }
            }
            catch
            {
            }
            return response;
        }

        /// <summary>
        /// Always has two entries, path 1 then path 2, and either may be an empty string.
        /// </summary>
        public List<string> Paths
        {
            get
            {
                List<string> paths = new List<string>();             
                paths.Add(this.activeBlobStorePath1TextBox.Text);
                paths.Add(this.activeBlobStorePath2TextBox.Text);
                return paths;
            }
        }

        public void ConfiguratorClosing()
        {
            ConfigurationValidated = false;
            // The licence is checked first, and the folder checks run only if it passes.
            if (ValidateConfiguration())
            {
                if (ValidatePaths())
                    ConfigurationValidated = true;
            }
        }

        #endregion

		internal IRBSConfiguratorInfo ConfiguratorInfo
		{
			get
			{
				return configuratorInfo;
			}
		}

		/// <summary>
		/// Reads one component starting at chAdd, after skipping leading spaces. It leaves chAdd
		/// just past a closing quote, on the ';' after an unquoted component, or at the end of
		/// input. Returns false at the end of input, for a quote inside an unquoted component and
		/// for a quote that never closes.
		/// </summary>
		private static bool GetBlobLocationComponent(string blobLocationInfo, ref int chAdd, out string component)
		{
			while (chAdd < blobLocationInfo.Length && blobLocationInfo[chAdd] == ' ' && blobLocationInfo[chAdd] != ';')
			{
				chAdd = chAdd + 1;
			}
			if (chAdd >= blobLocationInfo.Length)
			{
				component = "";
				return false;
			}
			bool useQuotes = blobLocationInfo[chAdd] == '"';
			if (useQuotes)
			{
				chAdd = chAdd + 1;
			}
			int chStart = chAdd;
			while (chAdd < blobLocationInfo.Length)
			{
				if (blobLocationInfo[chAdd] == '"')
				{
					if (!useQuotes)
					{
						component = "";
						return false;
					}
					chAdd = chAdd + 1;
					// chAdd has already moved past the closing quote, so chAdd - 2 is the last
					// character inside the quotes.
					return SuccessString(blobLocationInfo, chStart, chAdd - 2, out component);
				}
				if (blobLocationInfo[chAdd] == ';' && !useQuotes)
				{
					return SuccessString(blobLocationInfo, chStart, chAdd - 1, out component);
				}
				chAdd = chAdd + 1;
			}
			if (useQuotes)
			{
				component = "";
				return false;
			}
			// An unquoted last component runs to the end of the string with no ';' after it.
			component = blobLocationInfo.Substring(chStart);
			return true;
		}

		/// <summary>
		/// componentEnd is inclusive, so an end one below the start gives an empty string, as with
		/// "" in quotes.
		/// </summary>
		private static bool SuccessString(string blobLocationInfo, int componentStart, int componentEnd, out string component)
		{
			component = blobLocationInfo.Substring(componentStart, componentEnd - componentStart + 1);
			return true;
		}

		private bool ValidateConfiguration()
		{
			using (new Valnenix.Controls.WaitCursor())
			{
				if (!this.configuratorInfo.ConfiguratorUIHelper.ValidateLicensing(ProviderName))
					return false;
				return true;
			}
		}

		/// <summary>
		/// Fails when both boxes are empty. Otherwise an empty box passes, and a non-empty one must
		/// name an existing directory. Example: an empty path 1 with an existing folder in path 2
		/// passes.
		/// </summary>
		private bool ValidatePaths()
		{
			bool retValue = false;
			using (new Valnenix.Controls.WaitCursor())
			{
				if (String.IsNullOrEmpty(this.activeBlobStorePath1TextBox.Text) && String.IsNullOrEmpty(this.activeBlobStorePath2TextBox.Text))
					return false;
				bool path1Exists = false;
				bool path2Exists = false;

				if (string.IsNullOrEmpty(this.activeBlobStorePath1TextBox.Text))
				{
					path1Exists = true;
				}
				else
				{
					path1Exists = DirectoryExists(this.activeBlobStorePath1TextBox.Text);
				}
				if (string.IsNullOrEmpty(this.activeBlobStorePath2TextBox.Text))
				{
					path2Exists = true;
				}
				else
				{
					path2Exists = DirectoryExists(this.activeBlobStorePath2TextBox.Text);
				}
				retValue = path1Exists && path2Exists;
			}
			return retValue;
		}

		/// <summary>
		/// Any exception from the check counts as the folder not existing.
		/// </summary>
		private bool DirectoryExists(string path)
		{
			bool exists = false;
			try
			{
				exists = System.IO.Directory.Exists(path);
			}
			catch (System.Exception)
			{
			}
			return exists;
		}


    }

    /// <summary>
    /// Builds the panel through the constructor that attaches it to the host's parent control.
    /// </summary>
    internal class RBSStorSimpleConfiguratorFactory : IRBSStorSimpleConfiguratorFactory
    {
        public IRBSStorSimpleConfigurator CreateRBSStorSimpleConfigurator(IRBSConfiguratorInfo configuratorInfo)
        {
            return new RBSStorSimpleConfigurator(configuratorInfo);
        }
    }

}
