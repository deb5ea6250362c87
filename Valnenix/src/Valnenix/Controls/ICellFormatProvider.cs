namespace Valnenix.Controls
{
    /// <summary>Turns a grid cell's value into the text shown.</summary>
    public interface ICellFormatProvider
    {
        string GetFormattedValue(object data);
    }
}
