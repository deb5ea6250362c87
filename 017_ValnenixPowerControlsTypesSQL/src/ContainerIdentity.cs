/*
 * Holds the key given at construction and returns it unchanged from GetIdentity.
 */
namespace Valnenix.PowerControls.Types.SQL
{
    public class ContainerIdentity : IContainerIdentity
    {
        private string _key;

        public ContainerIdentity(string key)
        {
            _key = key;
        }

        public string GetIdentity()
        {
            return _key;
        }
    }
}
