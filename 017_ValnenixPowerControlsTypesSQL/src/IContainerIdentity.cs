/*
 * Declares one method that returns an identity string.
 */
namespace Valnenix.PowerControls.Types.SQL
{
    public interface IContainerIdentity
    {
        string GetIdentity();
    }
}
