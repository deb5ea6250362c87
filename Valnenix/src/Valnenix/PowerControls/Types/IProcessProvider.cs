using System;

namespace Valnenix.PowerControls.Types
{
    /// <summary>A process (copy, export) that works from a source object to a target object and reports through events.</summary>
    public interface IProcessProvider
    {
        event EventHandler<ProcessBeginArgs> BeginEvent;
        event EventHandler<ProcessCompletedArgs> CompletedEvent;
        event EventHandler<ProcessUpdateArgs> UpdateEvent;

        void ProcessData(object sourceObject, IPowerControlsObject targetObject, ProcessDataOptions processDataOptions);
    }
}
