/*
 * Declares two contracts. A loader exposes a list of instance strings that LoadInstances fills,
 * using the logger it is given. An aggregator holds separate local and network lists, each filled
 * from a loader passed to its load method.
 */
using Valnenix.Logging;
using System.Collections.Generic;

namespace Valnenix.PowerControls.Types.SQL
{
    public interface IInstancesDataLoader
    {
        List<string> Instances { get; }
        void LoadInstances(ILog logger);
    }

    public interface ISqlInstancesAggregator
    {
        List<string> LocalServerInstances { get; }
        List<string> NetworkServerInstances { get; }
        void LoadLocalInstances(IInstancesDataLoader localInstanceLoader);
        void LoadNetworkInstances(IInstancesDataLoader networkInstanceLoader);
    }
}
