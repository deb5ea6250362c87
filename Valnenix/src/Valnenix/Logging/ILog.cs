namespace Valnenix.Logging
{
    /// <summary>A log that messages are written to at three levels.</summary>
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Debug(string message);
    }
}
