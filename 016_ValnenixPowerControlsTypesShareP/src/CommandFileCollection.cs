/*
 * Holds the `<commandFile>` child elements of a configuration section as a basic map keyed by each
 * element's command file name. The static property collection is empty, so the collection defines
 * no attributes of its own. Configuration loading calls CreateNewElement and GetElementKey.
 */
using System.Configuration;

namespace Valnenix.PowerControls.Types.SharePoint
{
    [ConfigurationCollection(typeof(CommandFileElement), AddItemName = "commandFile", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class CommandFileCollection : ConfigurationElementCollection
    {
        static CommandFileCollection()
        {
            _properties = new ConfigurationPropertyCollection();
        }
        
        protected override ConfigurationElement CreateNewElement()
        {
            return new CommandFileElement();
        }

        /// <summary>
        /// The `as` cast is dereferenced directly. This relies on CreateNewElement producing every
        /// element as a CommandFileElement.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return (element as CommandFileElement).CommandFileName;
        }

        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get
            {
                return ConfigurationElementCollectionType.BasicMap;
            }
        }

        protected override string ElementName
        {
            get
            {
                return "commandFile";
            }
        }

        public CommandFileElement this[int index]
        {
            get
            {
                return (CommandFileElement)BaseGet(index);
            }
            // Removing the element at the index first makes the new value take that slot. Without
            // it, the new value would be inserted there and the older element would shift back one
            // place.
            set
            {
                if (BaseGet(index) != null)
                {
                    BaseRemoveAt(index);
                }
                BaseAdd(index, value);
            }
        }

        private static ConfigurationPropertyCollection _properties;
    }
}
