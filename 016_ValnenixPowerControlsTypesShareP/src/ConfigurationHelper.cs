/*
 * Builds the list of command files from the application's own configuration file, not from user
 * settings. It walks every CommandFileSection in the "DataStoreCommandFileMappings" group and maps
 * each element's store type string to a DataStoreType. It parses the minimum and maximum version
 * strings. A missing configuration or group is logged and yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Valnenix.Data;
using Valnenix.Data.SharePoint.CommandProviders;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    internal static class ConfigurationHelper
    {
        internal static CommandFile[] GetCommandFiles()
        {
            string methodInfo = "ConfigurationHelper::GetCommandFiles";
            Logger.MethodStart(methodInfo);
            List<CommandFile> result = new List<CommandFile>();
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config == null)
            {
                Logger.Write("Configuration file not found.");
            }
            if (config != null)
            {
                ConfigurationSectionGroup sectionGroup = config.GetSectionGroup("DataStoreCommandFileMappings");
                if (sectionGroup == null)
                {
                    Logger.Write("Configuration file does not contain group 'DataStoreCommandFileMappings'.");
                }
                if (sectionGroup != null)
                {
                    // The foreach casts each section in the group to CommandFileSection. A section
                    // of any other type throws InvalidCastException.
                    foreach (CommandFileSection section in sectionGroup.Sections)
                    {
                        DataStoreType storeType = DataStoreType.Undefined;
                        string configSectionName = section.SectionInformation.Name;
                        string configSectionMappingName = section.SectionInformation.SectionName;
                        foreach (CommandFileElement command in section.CommandFiles)
                        {
                            System.Version minVersion;
                            System.Version maxVersion;
                            // The match is case-sensitive and resets storeType for every element,
                            // so no value carries over from a previous element. "Sql" maps to Db,
                            // "SqlLib" maps to DbLib, and anything else, such as "sql", stays
                            // Undefined.
                            switch (command.StoreType)
                            {
                                case "Sql":
                                    storeType = DataStoreType.Db;
                                    break;
                                case "SqlLib":
                                    storeType = DataStoreType.DbLib;
                                    break;
                                default:
                                    storeType = DataStoreType.Undefined;
                                    break;
                            }
                            if (storeType == DataStoreType.Undefined)
                            {
                                // An unrecognised store type is logged with the section's name,
                                // and that element is skipped.
                                Logger.Write("Found unknown command file mapping section: '" + configSectionMappingName + "'.");
                            }
                            if (storeType != DataStoreType.Undefined)
                            {
                                // System.Version throws when a string is not in version format.
                                // Given storeType "SqlLib", minVersion "1.0" and maxVersion "2.5",
                                // this produces CommandFile(DbLib, 1.0, 2.5, name).
                                minVersion = new System.Version(command.MinVersion);
                                maxVersion = new System.Version(command.MaxVersion);
                                result.Add(new CommandFile(storeType, minVersion, maxVersion, command.CommandFileName));
                            }
                        }
                    }
                }
            }
            Logger.MethodEnd(methodInfo);
            // The array is empty, never null, when nothing valid is found.
            return result.ToArray();
        }
    }
}
