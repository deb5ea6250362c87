using System;

namespace Valnenix.PowerControls.Types
{
    /// <summary>A long-running job that reports its begin, progress and end through events.</summary>
    public interface IProcess
    {
        event EventHandler<ProcessBeginArgs> BeginEvent;
        event EventHandler<ProcessCompletedArgs> CompletedEvent;
        event EventHandler<ProcessUpdateArgs> UpdateEvent;

        void ProcessData();
    }
}
