/*
 * Describes one `<commandFile>` entry: the command file name, which serves as its key, a minimum
 * and maximum version string, and a store type string. The static constructor creates the
 * ConfigurationProperty objects once for the type. Each getter reads its value through those
 * shared objects. No parsing happens here. ConfigurationHelper converts the store type and
 * versions when it builds CommandFile objects.
 */
using System.Configuration;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class CommandFileElement : ConfigurationElement 
    {
        public CommandFileElement()
        {
        }

        static CommandFileElement()
        {
            // The three ConfigurationProperty objects here are flagged IsRequired and have no
            // default value. The version strings are kept unparsed, so a malformed version only
            // fails later, when ConfigurationHelper constructs System.Version from it.
            _minVersion = new ConfigurationProperty("minVersion", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _maxVersion = new ConfigurationProperty("maxVersion", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            _storeType = new ConfigurationProperty("storeType", typeof(string), null, ConfigurationPropertyOptions.IsRequired);
            // This property is flagged IsKey. CommandFileCollection.GetElementKey uses the same
            // value to identify elements.
            _commandFileName = new ConfigurationProperty("commandFileName", typeof(string), null, ConfigurationPropertyOptions.IsKey);

            _properties = new ConfigurationPropertyCollection()
            {
                _minVersion,
                _maxVersion,
                _storeType,
                _commandFileName
            };
        }

        /// <summary>
        /// A null result here would reach the CommandFile that ConfigurationHelper builds from this
        /// element.
        /// </summary>
        [ConfigurationProperty("commandFileName", IsRequired = true)]
        public string CommandFileName 
        {
            get
            {
                return (string)base[_commandFileName];
            }
        }

        [ConfigurationProperty("minVersion", IsRequired = true)]
        public string MinVersion 
        {
            get
            {
                return (string)base[_minVersion];
            }
        }

        [ConfigurationProperty("storeType", IsRequired = true)]
        public string StoreType 
        {
            get
            {
                return (string)base[_storeType];
            }
        }

        [ConfigurationProperty("maxVersion", IsRequired = true)]
        public string MaxVersion 
        {
            get
            {
                return (string)base[_maxVersion];
            }
        }

        private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _minVersion;
        private static ConfigurationProperty _maxVersion;
        private static ConfigurationProperty _commandFileName;
        private static ConfigurationProperty _storeType;
    }
}
