// The program's part of the RBS start-up: take the RBS options out of the command line, then
// find the plug-in (from the PC.SharePoint.RBS.Plugins.RBS*.dll files beside this program) for
// each blob-store provider id left on it.
using System;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem;

static class Program
{
    static void Main(string[] args)
    {
        foreach (string providerId in RBSCommonSupport.CommandLineArgumentPrescan(args))
        {
            IRBSPlugin plugin = RBSPluginSystemSupport.GetProviderPlugin(providerId);
            Console.WriteLine("{0}: {1}", providerId, plugin == null ? "(none)" : plugin.GetType().FullName);
        }
        foreach (string path in RBSCommonSupport.FileStreamArgs)
            Console.WriteLine("-rbsfilestream {0}", path);
        foreach (StorSimpleCLIINfo info in RBSCommonSupport.StorSimpleArgs)
            Console.WriteLine("-rbsstorsimple {0}={1}", info.OrgPathLowerCase, info.NewPathLowerCase);
    }
}
