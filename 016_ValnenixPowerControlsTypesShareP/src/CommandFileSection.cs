/*
 * Defines a configuration section whose single required child, `<commandFiles>`, is a
 * CommandFileCollection. ConfigurationHelper casts each section in the mapping group to this type.
 */
using System.Configuration;

namespace Valnenix.PowerControls.Types.SharePoint
{
    public class CommandFileSection : ConfigurationSection
	{
        static CommandFileSection()
        {
            _commandFiles = new ConfigurationProperty("commandFiles", typeof(CommandFileCollection), null, ConfigurationPropertyOptions.IsRequired);

            _properties = new ConfigurationPropertyCollection()
            {
                _commandFiles
            };
        }

        [ConfigurationProperty("commandFiles", IsRequired = true)]
        public CommandFileCollection CommandFiles
        {
            get
            {
                // The value is read through the shared static property and cast to the collection
                // type it was registered with.
                return (CommandFileCollection)base[_commandFiles];
            }
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        private static ConfigurationPropertyCollection _properties;
        private static ConfigurationProperty _commandFiles;
	}
}
