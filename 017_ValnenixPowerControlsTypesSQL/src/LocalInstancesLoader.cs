using Microsoft.Win32;
using Valnenix.Logging;
using System;
using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SQL
{
    /// <summary>
    /// Represents the loader responsible for acquiring all SQL instances installed locally
    /// and propagate the data to the rest of the application.
    /// </summary>
    /// <seealso cref="Valnenix.PowerControls.Types.SQL.IInstancesDataLoader" />
    public class LocalInstancesLoader : IInstancesDataLoader
    {
        #region Private variables

        /// <summary>
        /// The logger.
        /// </summary>
        private ILog logger;

        /// <summary>
        /// The instances names container.
        /// </summary>
        private List<string> localInstancesSet;
        #endregion

        #region IInstancesDataLoader implementation
        /// <summary>
        /// Gets the instances names.
        /// </summary>
        /// <value>
        /// The instances names list.
        /// </value>
        public List<string> Instances => localInstancesSet;

        /// <summary>
        /// Loads the instances available locally. This method must be called
        /// before trying to propagate data with <see cref="IInstancesDataLoader.Instances" />.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public void LoadInstances(ILog logger)
        {
            this.logger = logger;
            localInstancesSet = new List<string>();

            this.logger.Info("Load 32 bit instances");
            AddInstancesFromKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", true);

            this.logger.Info("Load 64 bit instances");
            AddInstancesFromKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

            localInstancesSet.Sort();
        }

        /// <summary>
        /// Retrieves instances from the passed key. The architecture
        /// (32 or 64 bit) might be selected.
        /// </summary>
        /// <param name="keyToProcess">The registry key to process. An instances names are as folders names in this key.</param>
        /// <param name="check6432Node">if set to <c>true</c> the 6432 node will be checked.</param>
        private void AddInstancesFromKey(string keyToProcess,bool check6432Node)
        {
            RegistryKey subkey = null;
            RegistryKey baseKey;
            try
            {
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, check6432Node ? RegistryView.Registry32 : RegistryView.Registry64);
                subkey = baseKey.OpenSubKey(keyToProcess);
            }
            catch (Exception ex)
            {
                this.logger.Error("AddInstanceFromKey - error while retrieving the key: " + ex.Message);
                throw;
            }
            if (subkey != null)
            {
                string instance;
                foreach (var instanceName in subkey.GetValueNames())
                {
                    instance = subkey.GetValue(instanceName).ToString();
                    if (IsLocalInstanceNameValid(baseKey,instance))
                    {
                        var currentInstanceName = Environment.MachineName;
                        if (!instanceName.Equals("MSSQLSERVER"))
                            currentInstanceName += @"\" + instanceName;
                        if (!localInstancesSet.Contains(currentInstanceName))
                            localInstancesSet.Add(currentInstanceName);
                    }
                }
                this.logger.Debug("LocalInstancesLoader - Processing local instances successfully finished");

            }
        }

        private bool IsLocalInstanceNameValid(RegistryKey baseKey, string subkeyName)
        {
            return baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\" + subkeyName) != null;
        }

        #endregion
    }
}
