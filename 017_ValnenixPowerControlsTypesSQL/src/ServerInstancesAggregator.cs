/*
 * Keeps the lists of local and network server instances, each filled by its own
 * IInstancesDataLoader. Both load methods reset their list to an empty one and then call
 * LoadInstances. LoadInstances rejects a null loader, lets the loader fill itself using this
 * class's logger, and adopts the loader's Instances list as the result. Until its load method has
 * run, each property is null.
 */
using System;
using System.Collections.Generic;
using Valnenix.Logging;

namespace Valnenix.PowerControls.Types.SQL
{
    public class ServerInstancesAggregator : ISqlInstancesAggregator
    {        
        private List<string> localInstances;

        public List<string> LocalServerInstances
        {
            get { return localInstances; }
        }

        private List<string> networkInstances;

        public List<string> NetworkServerInstances
        {
            get { return networkInstances; }
        }
     
        private ILog logger;

        public ServerInstancesAggregator(ILog loggerReference)
        {
            logger = loggerReference;
        }

        public void LoadLocalInstances(IInstancesDataLoader localInstancesLoader)
        {
            localInstances = new List<string>();
            LoadInstances(localInstancesLoader, false);
        }

        public void LoadNetworkInstances(IInstancesDataLoader networkInstancesLoader)
        {
            networkInstances = new List<string>();
            LoadInstances(networkInstancesLoader, true);
        }

        /// <summary>
        /// The list is reset before the null check, so a call with a null loader leaves an empty
        /// list behind before throwing; afterwards the property refers to the loader's own
        /// Instances list rather than to a copy.
        /// </summary>
        private void LoadInstances(IInstancesDataLoader instancesLoader, bool loadFromNetwork)
        {   
            if (instancesLoader == null)
            {
                logger.Error("LoadInstances - empty instances loader");
                throw new ArgumentNullException("IInstanceLoader cannot be null value");
            }
            
            var instancesType = loadFromNetwork ? "network" : "local";
            logger.Info("Loading " + instancesType + " instances started");

            instancesLoader.LoadInstances(logger);

            if (loadFromNetwork)
            {
                networkInstances = instancesLoader.Instances;
            }
            else
            {
                localInstances = instancesLoader.Instances;
            }

            logger.Info("Loading " + instancesType + " instances finished");
            
        }
    }
}
