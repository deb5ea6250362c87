/*
 * Flattens a SharePoint content database's properties into a string-keyed dictionary and exposes
 * them through the IPowerControlsDataStoreProperties interface. Both constructors run Initialize
 * first. Initialize records the data store type and copies the common database fields. It adds the
 * file counts and sizes only when the database properties are the SqlLib kind. The interface
 * members then read that dictionary by key name.
 */
namespace Valnenix.PowerControls.Types.SharePoint
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;

  using Valnenix.Data;
  using Valnenix.Data.SharePoint;
  using Valnenix.Data.SqlLib;
  using Valnenix.PowerControls.Types.Enumerations;

  internal class SharePointDataStoreProperties : IPowerControlsDataStoreProperties
  {
    private DataStoreType dataStoreType;

    /// <summary>
    /// Maps each property name to its boxed value; only the constructors write to it, and the
    /// interface members only read it.
    /// </summary>
    private Dictionary<string, object> values = new Dictionary<string, object>();

    internal SharePointDataStoreProperties(ContentDatabaseProperties properties)
    {
      this.Initialize(properties);
    }

    internal SharePointDataStoreProperties(ContentDatabaseProperties properties, ulong totalFileStreamContentFileSize)
    {
      this.Initialize(properties);
      // The indexer replaces any entry Initialize already stored under this key instead of
      // throwing as Add would, so the caller's size wins.
      this.values[DataStoreProperties.TotalFileStreamFileSize.ToString()] = totalFileStreamContentFileSize;
    }

    DataStoreType IPowerControlsDataStoreProperties.DataStoreType
    {
      get
      {
        return this.dataStoreType;
      }
    }

    private void Initialize(ContentDatabaseProperties properties)
    {
      this.dataStoreType = properties.DatabaseProperties.DataStoreType;

      this.values.Add("SharePointVersion", properties.SharePointVersionString);

      this.values.Add("ConnectionString", properties.DatabaseProperties.ConnectionString);
      this.values.Add("Database", properties.DatabaseProperties.Database);
      this.values.Add("DatabaseVersion", properties.DatabaseProperties.DatabaseVersion);
      this.values.Add("DataSource", properties.DatabaseProperties.DataSource);
      this.values.Add("ServerVersion", properties.DatabaseProperties.ServerVersion);

      if (properties.DatabaseProperties is SqlLibDatabaseProperties)
      {
        var sqllibProperties = properties.DatabaseProperties as SqlLibDatabaseProperties;
        this.values.Add("DatabaseFileCount", sqllibProperties.DatabaseFileCount);
        this.values.Add("DatabaseGuid", sqllibProperties.DatabaseGuid);
        this.values.Add("LogFileCount", sqllibProperties.LogFileCount);
        this.values.Add("FileStreamFileCount", sqllibProperties.FileStreamFileCount);
        this.values.Add("TotalDatabaseFileSize", sqllibProperties.TotalDatabaseFileSize);
        this.values.Add("TotalLogFileSize", sqllibProperties.TotalLogFileSize);
        this.values.Add("TotalFileStreamFileSize", sqllibProperties.TotalFileStreamFileSize);
      }
    }

    #region IPowerControlsDataStoreProperties interface

    object IPowerControlsDataStoreProperties.GetValue(string keyName)
    {
      // Throws KeyNotFoundException for a name that GetKeys does not list.
      return this.values[keyName];
    }

    Type IPowerControlsDataStoreProperties.GetValueType(string keyName)
    {
      // Reports the stored value's runtime type, for example ulong for a size set by the second
      // constructor.
      return this.values[keyName].GetType();
    }

    ReadOnlyCollection<string> IPowerControlsDataStoreProperties.GetKeys()
    {
      // Copies the keys into a new list, so callers get a snapshot they cannot use to change the
      // dictionary.
      var list = new List<string>(this.values.Count);
      list.AddRange(this.values.Keys);
      return list.AsReadOnly();
    }

    #endregion
  }
}
