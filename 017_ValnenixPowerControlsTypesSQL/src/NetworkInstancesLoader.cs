using Valnenix.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace Valnenix.PowerControls.Types.SQL
{
    /// <summary>
    /// Represents an object designated for retrieving and propagating instances available in the network
    /// through the network browsing service.
    /// </summary>
    /// <seealso cref="Valnenix.PowerControls.Types.SQL.IInstancesDataLoader" />
    public class NetworkInstancesLoader : IInstancesDataLoader
    {
        #region Private variables

        /// <summary>
        /// The logger.
        /// </summary>
        private ILog logger;

        /// <summary>
        /// The instances names container.
        /// </summary>
        private List<string> networkInstancesSet;
        #endregion

        #region IInstancesDataLoader implementation
        /// <summary>
        /// Gets the instances names.
        /// </summary>
        /// <value>
        /// The instances names list.
        /// </value>
        public List<string> Instances => networkInstancesSet;

        /// <summary>
        /// Loads the database instances available in the local network through the network browsing service.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public void LoadInstances(ILog logger)
        {
            this.logger = logger;
             networkInstancesSet = PrepareInstances();
        }

        /// <summary>
        /// Retrieves the database instances available in the local network and puts them to <see cref="NetworkInstancesLoader.networkInstancesSet"/>.
        /// </summary>
        /// <returns></returns>
        private List<string> PrepareInstances()
        {
            logger.Debug("PrepareInstances - Retrieving information about instances of SQL servers available in local network");
            DataTable networkInstances = null;
            networkInstancesSet = new List<string>();
            try
            {
                networkInstances = GetNetworkInstancesFromBrowserService();
            }
            catch (Exception ex)
            {
                logger.Error("PrepareInstances - error while retrieving network instances: " + ex.Message);
                throw;
            }

            if (networkInstances != null)
            {
                string serverName = string.Empty;
                string instanceName = string.Empty;
                foreach (DataRow instance in networkInstances.Rows)
                {
                    serverName = instance["ServerName"].ToString();
                    instanceName = instance["InstanceName"].ToString();
                    if (!String.IsNullOrWhiteSpace(instanceName))
                    {
                        serverName += @"\" + instanceName;
                    }
                    networkInstancesSet.Add(serverName);
                }
            }

            if (networkInstances == null || networkInstances.Rows.Count == 0)
                this.logger.Info("No instance was found in local network");
            else
                this.logger.Debug("NetworkInstancesLoader - Processing network instances' names successfully finished");

            networkInstancesSet.Sort();
            return networkInstancesSet;
        }
       
        /// <summary>
        /// Gets the network instances from browser service. The names of the instances are placed in a <see cref="DataTable"/>
        /// with a proper filter from and <see cref="SqlDataSourceEnumerator"/>.
        /// </summary>
        /// <returns><see cref="DataTable"/> with names of the instances in local network.</returns>
        /// <exception cref="System.NullReferenceException"></exception>
        private DataTable GetNetworkInstancesFromBrowserService()
        {
            DataTable networkInstances = null;
            var enumerator = SqlDataSourceEnumerator.Instance;
            if (enumerator != null)
            {
                networkInstances = enumerator.GetDataSources();
            }
            else
                throw new NullReferenceException(); //this should never occur. An exception from the call stack above is expected.
            return networkInstances;
        }
        #endregion
    }
}
