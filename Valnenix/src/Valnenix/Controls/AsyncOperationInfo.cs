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
    }

    /// <summary>An object whose long-running operations report to an AsyncOperationInfo.</summary>
    public interface ISupportAsyncOperationInfo
    {
        AsyncOperationInfo AsyncOperationInfo { get; set; }
    }
}
