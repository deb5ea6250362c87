/*
 * The root node of a store, extending the tree node with opening from a connection string, store
 * properties, child counts and the store's type and access mode.
 */
using System;
using System.Data.Common;

namespace Valnenix.PowerControls.Types
{
    /// <summary>The root node of one opened store.</summary>
    public interface IPowerControlsDataStore : IPowerControlsObject, IDisposable
    {
        void Open(DbConnectionStringBuilder connectionStringBuilder);
        /// <summary>
        /// The second overload also takes a container of evaluators.
        /// </summary>
        void Open(DbConnectionStringBuilder connectionStringBuilder, Valnenix.Data.EvaluatorContainer evaluators);
        IPowerControlsDataStoreProperties GetProperties();
        /// <summary>
        /// The flags choose which properties are computed, e.g.
        /// DataStoreProperties.CalculateSizeOnDisk alone.
        /// </summary>
        IPowerControlsDataStoreProperties GetProperties(DataStoreProperties flags);
        PowerControlsObjectCounts GetChildCounts();
        string FullDisplayName { get; }
        /// <summary>
        /// Hides the read-only Key of IPowerControlsObject and adds a setter.
        /// </summary>
        new string Key { get; set; }
        DataStoreType DataStoreType { get; }
        DataStoreAccessMode DataStoreAccessMode { get; }
        bool HasRbsProviders { get; }
    }
}
