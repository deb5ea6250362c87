/*
 * Builds a fixed-size modal dialog around one plug-in's panel. ConfigureRBSProvider creates the
 * form and lets the plug-in fill the group box through the IRBSConfiguratorInfo members. It then
 * shows the dialog and reports the chosen result. Every button except Help goes through Finish,
 * which records its RBSConfigurationResult and closes the dialog. Index and count choose the
 * group-box caption, the Next or Finish caption, and whether Previous is enabled.
 */
using System.Drawing;
using System.Windows.Forms;
using Valnenix.Diagnostics;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using static Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon.RBSCommonSupport;

namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    /// <summary>
    /// The dialog that hosts one plug-in's settings panel in its group box. The panel's
    /// ValidationSignal enables Next/Finish; the buttons map to an RBSConfigurationResult, and
    /// the plug-in hears whether its settings were accepted when the dialog closes.
    /// </summary>
    public class RBSHandler : Form, IRBSConfiguratorInfo
    {
        /// <summary>
        /// The plug-in places its panel inside this group box through ParentControl.
        /// </summary>
        private readonly GroupBox groupBox = new GroupBox { Dock = DockStyle.Fill, Padding = new Padding(8) };
        /// <summary>
        /// Starts disabled; only the plug-in's ValidationSignal turns it on.
        /// </summary>
        private readonly Button nextButton = new Button { Name = "nextButton", Enabled = false };
        private readonly IRBSDatabaseConfigurationHelper databaseConfigurator;
        private readonly IRBSConfiguratorUIHelper uiHelper;
        /// <summary>
        /// Stays Cancelled unless Finish sets another value, so closing the window from its frame
        /// counts as Cancel.
        /// </summary>
        private RBSConfigurationResult result = RBSConfigurationResult.Cancelled;

        private RBSHandler(IRBSPlugin plugin, IRBSDatabaseConfigurationHelper databaseConfigurator, IRBSConfiguratorUIHelper uiHelper, int index, int count)
        {
            this.databaseConfigurator = databaseConfigurator;
            this.uiHelper = uiHelper;
            Text = plugin.ProviderName;
            // With count 3 and index 1, the numbered caption gets the provider name, 2 and 3; a
            // single plug-in gets the plain caption.
            groupBox.Text = count > 1
                ? string.Format(uiHelper.STR_RBS_UI_GROUPBOX_NO_X_OF_Y, plugin.ProviderName, index + 1, count)
                : string.Format(uiHelper.STR_RBS_UI_GROUPBOX, plugin.ProviderName);
            // Shows Finish only on the last plug-in: index 2 of 3 gives 3 < 3, which is false.
            nextButton.Text = index + 1 < count ? uiHelper.ButtonNextCaption : uiHelper.ButtonFinishCaption;
            // With RightToLeft, the first-added button sits at the right edge, so Cancel ends up
            // rightmost and Help leftmost.
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(4) };
            Button cancelButton = AddButton(buttons, "cancelButton", "Cancel", RBSConfigurationResult.Cancelled);
            AddButton(buttons, "skipButton", "Skip", RBSConfigurationResult.Skipped);
            buttons.Controls.Add(nextButton);
            nextButton.Click += delegate { Finish(RBSConfigurationResult.Next); };
            // Previous is disabled on the first plug-in, where index is 0.
            AddButton(buttons, "previousButton", "< Previous", RBSConfigurationResult.Previous).Enabled = index > 0;
            Button helpButton = new Button { Name = "helpButton", Text = "Help" };
            helpButton.Click += delegate { uiHelper.DisplayHelp(plugin.ProviderName); };
            buttons.Controls.Add(helpButton);
            Controls.Add(groupBox);
            // The fill-docked group box is added before the bottom strip, so the strip is laid out
            // first and the group box takes the remaining space.
            Controls.Add(buttons);
            AcceptButton = nextButton;
            // Esc clicks Cancel, which still records Cancelled through Finish; Enter clicks Next.
            CancelButton = cancelButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(560, 320);
        }

        private Button AddButton(FlowLayoutPanel buttons, string name, string text, RBSConfigurationResult buttonResult)
        {
            Button button = new Button { Name = name, Text = text };
            button.Click += delegate { Finish(buttonResult); };
            buttons.Controls.Add(button);
            return button;
        }

        private void Finish(RBSConfigurationResult buttonResult)
        {
            result = buttonResult;
            // Setting DialogResult closes the modal dialog. Every button uses OK, so callers read
            // result rather than DialogResult.
            DialogResult = DialogResult.OK;
        }

        public Control ParentControl { get { return groupBox; } }

        /// <summary>
        /// Each read returns a new delegate; the plug-in calls it with true or false to set whether
        /// Next is enabled.
        /// </summary>
        public ConfigurationValidityState ValidationSignal { get { return valid => nextButton.Enabled = valid; } }

        public string DatabaseConnectionString { get { return null; } }

        public IRBSDatabaseConfigurationHelper DatabaseConfigurator { get { return databaseConfigurator; } }

        public IRBSConfiguratorUIHelper ConfiguratorUIHelper { get { return uiHelper; } }

        /// <summary>
        /// Shows the plug-in's panel and returns the button chosen. A plug-in that returns no
        /// control is already configured, so the wizard moves on without showing it.
        /// </summary>
        public static RBSConfigurationResult ConfigureRBSProvider(IRBSPlugin plugin, IRBSDatabaseConfigurationHelper databaseConfigurator,
            IRBSConfiguratorUIHelper configuratorUIHelper, int index, int count)
        {
            string methodName = "RBSHandler.ConfigureRBSProvider";
            Logger.MethodStart(methodName, plugin.UniqueName, index, count);
            // This is also the value logged in finally if construction or the plug-in throws
            // before the dialog returns.
            RBSConfigurationResult result = RBSConfigurationResult.Next;
            try
            {
                using (RBSHandler handler = new RBSHandler(plugin, databaseConfigurator, configuratorUIHelper, index, count))
                {
                    // The plug-in adds its panel to ParentControl here and returns the control to
                    // focus, or null.
                    Control focused = plugin.PopulateConfigurationControls(handler);
                    if (focused == null)
                        return result;
                    // Setting ActiveControl before ShowDialog gives the plug-in's control the
                    // first focus.
                    handler.ActiveControl = focused;
                    handler.ShowDialog();
                    result = handler.result;
                    // The plug-in receives true only for Next or Finish; Skip, Previous and Cancel
                    // all pass false.
                    plugin.ConfiguratorClosing(result == RBSConfigurationResult.Next);
                    return result;
                }
            }
            finally
            {
                // Runs on every exit, including the early return for a null control and any
                // exception.
                Logger.MethodEnd(methodName, result);
            }
        }
    }
}
