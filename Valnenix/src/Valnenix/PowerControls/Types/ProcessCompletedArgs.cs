using System;
using System.ComponentModel;
using Valnenix.Controls;

namespace Valnenix.PowerControls.Types
{
    /// <summary>Sent when a process ends: its error, whether it was cancelled, and its user state.</summary>
    public class ProcessCompletedArgs : AsyncCompletedEventArgs
    {
        public ProcessCompletedArgs(Exception error, bool cancelled, object userState, AsyncOperationInfo asyncOperationInfo)
            : base(error, cancelled, userState)
        {
            AsyncOperationInfo = asyncOperationInfo;
        }

        public AsyncOperationInfo AsyncOperationInfo { get; private set; }
    }
}
