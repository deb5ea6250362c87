namespace Valnenix.PowerControls.Types
{
    /// <summary>Base of the options a process is started with.</summary>
    public class ProcessDataOptions
    {
    }
}
