using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Valnenix.PowerControls.SharePoint.RBS.Framework.RBSCommon;
using Valnenix.Diagnostics;


namespace Valnenix.PowerControls.SharePoint.RBS.Framework.RBSPluginSystem
{
    /// <summary>
    /// Handles the managing for all services
    /// </summary>
    public class RBSPluginSystemSupport
    {
        /// <summary>
        /// Gets the plugin provider with the given ID.
        /// </summary>
        /// <param name="providerID">The provider ID.</param>
        /// <returns></returns>
        internal static IRBSPlugin GetProviderPlugin(string providerID)
        {
            //assumed that the application files path is the path for the exe location


            string[] result = Directory.GetFiles(
                Path.GetDirectoryName(Application.ExecutablePath),
                "PC.SharePoint.RBS.Plugins.RBS*.dll");

            return searchForPlugin(providerID, result);
            
        }

        private static IRBSPlugin searchForPlugin(string providerID, string[] result)
        {
            //result is a collection of file paths, for each one, validate the file, 
            //and if it is a valid assembly add it to the collection

            foreach (String item in result)
            {
                IRBSPlugin plugin = AttemptToLoadPlugin(item);
                
                if (plugin != null)
                {
                    if (providerID == plugin.UniqueName)
                    {
                        return plugin;
                    }
                }
            }
            return null;
        }

        private static IRBSPlugin AttemptToLoadPlugin(String pluginFilePath)
        {
            string methodName = "RBSPluginSystemSupport.AttemptToLoadPlugin";
            Logger.MethodStart(methodName, pluginFilePath);
            try
            {
                Assembly tempAssembly = Assembly.LoadFrom(pluginFilePath);
                //if the file at this file path does not point to an assembly, 
                //we skip it and move on.  No exceptions here.
                if (tempAssembly != null)
                {
                    Type[] myTypes = tempAssembly.GetTypes();

                    //if the user has supplied any valid services (have IRBSPlugin interface), 
                    //load them.
                    foreach (Type current in myTypes)
                    {
                        if (current.GetInterface(typeof(IRBSPlugin).ToString()) != null)
                        {
                            IRBSPlugin plugin = (IRBSPlugin)
                                Activator.CreateInstance(current);

                            if (plugin != null)
                            {
                                return plugin;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write(ex.Message, System.Diagnostics.TraceLevel.Error);
            }
            finally
            {
                Logger.MethodEnd(methodName);
            }

            return null;
        }
    }
}
