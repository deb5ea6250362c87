/*
 * Works out the folder where temporary files go. It reads the per-user roaming and local
 * configuration and takes the first path from the deserialized "TempFileHistory" string list, if
 * one exists. Otherwise it builds a branded folder under the system temp directory. The search,
 * export and copy paths are fixed subfolders of that result.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using BrandResourceWrapper = Valnenix.Branding.PCSPBrandConfig.BrandResourceWrapper;
using Valnenix.Config.ConfigLoader.Types;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class AppTempPathProvider : IAppTempPathProvider
    {
        /// <summary>
        /// The loop takes the first section in the "userSettings" group whose "TempFileHistory"
        /// setting has value XML, then stops looking. The first entry of that history is the
        /// current path.
        /// </summary>
        public string GetPcTempPath()
        {
            ConfigurationSectionGroup tempSettingsSectionGroup = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).GetSectionGroup("userSettings");
            StringCollection tempPathHistory = null;

            foreach (var section in tempSettingsSectionGroup.Sections)
            {
                // The cast requires every section in "userSettings" to be a ClientSettingsSection.
                var setting = ((ClientSettingsSection) section).Settings.Get("TempFileHistory");

                if (AreSettingsPresent(setting))
                {
                    tempPathHistory = ExtractSettingsValue(tempPathHistory, setting);
                    break;
                }
            }

            // A history of ["C:\A\", "C:\B\"] returns "C:\A\". A missing setting or an empty list
            // falls back to the default path.
            if (tempPathHistory != null && tempPathHistory.Count > 0)
            {
                return tempPathHistory[0];
            }
            else
            {
                return GetDefaultPcTempPath();
            }
        }

        public string GetDefaultPcTempPath()
        {
            // The appended "\\" makes the default end with a separator. For example, with temp
            // "C:\T\" and folder "X", the result is "C:\T\X\".
            return Path.Combine(Path.GetTempPath(), StringExpander.ExpandTokenisedString(BrandResourceWrapper.BrandSpecific.TextProvider.Texts.IDS_BRAND_TEMP_DIR_FOLDER) + "\\");
        }

        /// <summary>
        /// Each subfolder getter calls GetPcTempPath again, so the configuration is reopened and
        /// read on every call.
        /// </summary>
        public string GetPcTempSearchPath()
        {
            return Path.Combine(GetPcTempPath(), "Search");
        }

        public string GetPcTempExportPath()
        {
            return Path.Combine(GetPcTempPath(), "TempFiles");
        }

        public string GetPcTempCopyPath()
        {
            return Path.Combine(GetPcTempPath(), "TempPackages");
        }

        private static StringCollection ExtractSettingsValue(StringCollection tempPathHistory, SettingElement tempFileHistory)
        {
            // InnerXml is the serialized StringCollection element stored in the setting's value.
            // The reader parses that string as a standalone element fragment.
            var valueString = tempFileHistory.Value.ValueXml.InnerXml;
            XmlSerializer xmlSerial = new XmlSerializer(typeof(StringCollection));
            tempPathHistory = (StringCollection) xmlSerial.Deserialize(new XmlTextReader(valueString, XmlNodeType.Element, null) { XmlResolver = null });
            return tempPathHistory;
        }

        private static bool AreSettingsPresent(SettingElement tempFileHistory)
        {
            // All three must be non-null because ExtractSettingsValue dereferences
            // Value.ValueXml.InnerXml without checking.
            return tempFileHistory != null && tempFileHistory.Value != null && tempFileHistory.Value.ValueXml != null;
        }
    }
}
