using System;
using Valnenix.PowerControls.Types;

namespace Valnenix.Data.SharePoint.CommandProviders
{
    /// <summary>A command file (resource of this assembly) and the store type and database versions it serves.</summary>
    public class CommandFile
    {
        public CommandFile(DataStoreType storeType, Version minVersion, Version maxVersion, string name)
        {
            StoreType = storeType;
            MinVersion = minVersion;
            MaxVersion = maxVersion;
            Name = name;
        }

        public DataStoreType StoreType { get; private set; }
        public Version MinVersion { get; private set; }
        public Version MaxVersion { get; private set; }
        public string Name { get; private set; }

        public bool Serves(DataStoreType storeType, Version version)
        {
            return storeType == StoreType && version >= MinVersion && version <= MaxVersion;
        }

        /// <summary>The command text of key, e.g. "ISharePointSiteDataProvider_GetSites".</summary>
        public string GetCommandText(string key)
        {
            string baseName = Name.Contains(".") ? Name : "Valnenix.PowerControls.Types.SharePoint.CommandFiles." + Name;
            string text = new System.Resources.ResourceManager(baseName, typeof(CommandFile).Assembly).GetString(key);
            if (string.IsNullOrEmpty(text))
                throw new InvalidOperationException(string.Format("Command '{0}' is not in command file '{1}'.", key, Name));
            return text;
        }
    }
}
