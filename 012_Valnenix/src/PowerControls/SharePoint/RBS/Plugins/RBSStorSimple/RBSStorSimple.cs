/*
 * Declares what the host needs: a factory that builds the panel from configurator info, and a
 * panel contract to initialise with earlier paths, close, then read the validation result and the
 * paths.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;

namespace Valnenix.PowerControls.SharePoint.RBS.Plugins.RBSStorSimple
{
    public interface IRBSStorSimpleConfiguratorFactory
    {
        IRBSStorSimpleConfigurator CreateRBSStorSimpleConfigurator(IRBSConfiguratorInfo configuratorInfo);
    }

    public interface IRBSStorSimpleConfigurator
    {
        bool ConfigurationValidated 
        { 
            get; 
        }

        List<string> Paths
        {
            get;
        }

        Control InitialiseAndGetFocusedControl(List<string> previousPaths);
        void ConfiguratorClosing();
    }
}
