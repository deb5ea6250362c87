namespace Valnenix.Data
{
    public static class ByteArrayExtensions
    {
        /// <summary>Binary data as SQL Server shows it: "0x" and two upper-case hex digits per byte.</summary>
        public static string ToDisplayableString(this byte[] data)
        {
            return "0x" + System.BitConverter.ToString(data).Replace("-", "");
        }
    }
}
