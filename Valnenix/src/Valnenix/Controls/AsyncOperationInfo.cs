namespace Valnenix.Controls
{
    /// <summary>The state of a long-running operation that its worker polls for cancellation.</summary>
    public class AsyncOperationInfo
    {
        private volatile bool canceled;

        public bool Canceled { get { return canceled; } }

        public void Cancel()
        {
            canceled = true;
        }

        private readonly System.Threading.ManualResetEvent released = new System.Threading.ManualResetEvent(true);

        /// <summary>Blocks while the operation is held (the event is reset) and returns once it is released.</summary>
        public void CheckHold()
        {
            released.WaitOne();
        }

        private readonly System.Collections.Generic.List<int[]> stages = new System.Collections.Generic.List<int[]>();

        /// <summary>Raised with the overall percentage whenever a stage reports progress.</summary>
        public event System.EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;

        /// <summary>For listeners waiting for the end of the operation.</summary>
        public event NoArgsEventHandler Completed;

        /// <summary>Adds a progress stage of total steps, done of them already; returns its id for ReportProgress.</summary>
        public int AddProgress(string name, int total, int done, bool visible, ProgressStageType stageType)
        {
            lock (stages) { stages.Add(new[] { System.Math.Max(total, 0), done }); return stages.Count - 1; }
        }

        /// <summary>Sets a stage's steps done and reports the overall percentage with the given status.</summary>
        public void ReportProgress(int id, object status, int done)
        {
            int total = 0, sum = 0;
            lock (stages)
            {
                stages[id][1] = System.Math.Min(done, stages[id][0]);
                foreach (int[] stage in stages) { total += stage[0]; sum += stage[1]; }
            }
            ProgressUpdated?.Invoke(this, new ProgressUpdatedEventArgs(status == null ? null : status.ToString(), total == 0 ? 0 : sum * 100 / total));
        }

        /// <summary>Releases a held operation: its worker goes on past CheckHold.</summary>
        public void Set()
        {
            released.Set();
        }
    }

    /// <summary>An object whose long-running operations report to an AsyncOperationInfo.</summary>
    public interface ISupportAsyncOperationInfo
    {
        AsyncOperationInfo AsyncOperationInfo { get; set; }
    }
}

namespace Valnenix.Controls
{
    public delegate void NoArgsEventHandler();

    public enum ProgressStageType { Undefined, InProgress }

    public class ProgressUpdatedEventArgs : System.EventArgs
    {
        public ProgressUpdatedEventArgs(string status, int percentageComplete) { Status = status; PercentageComplete = percentageComplete; }
        public string Status { get; private set; }
        public int PercentageComplete { get; private set; }
    }

    /// <summary>Holds the AsyncOperationInfo an object reports to.</summary>
    public class AsyncOperationProgressProvider
    {
        public AsyncOperationInfo AsyncOperationInfo { get; set; }
    }
}
