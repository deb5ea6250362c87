namespace Valnenix.PowerControls.Types.Enumerations
{
    /// <summary>The error a copy step's stored procedure gave; the copy managers report None.</summary>
    public enum StoredProcedureErrors
    {
        None = 0
    }
}
