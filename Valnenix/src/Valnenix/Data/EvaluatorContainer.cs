namespace Valnenix.Data
{
    /// <summary>The computed-column evaluators a store is opened with.</summary>
    public class EvaluatorContainer
    {
    }
}
