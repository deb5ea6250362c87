using System;
using System.IO;

namespace Valnenix.Data
{
    /// <summary>Converts values read from a database to CLR types; DBNull and null give the default.</summary>
    public static class DbConvert
    {
        public static T To<T>(this object value)
        {
            if (value == null || value is DBNull)
                return default(T);
            if (value is T)
                return (T)value;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(Guid))
                return (T)(object)new Guid(value.ToString());
            return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>As To, but a binary value read as text is decoded with the given encoding.</summary>
        public static T To<T>(this object value, System.Text.Encoding encoding)
        {
            byte[] bytes = value as byte[];
            return bytes != null && typeof(T) == typeof(string) ? (T)(object)encoding.GetString(bytes) : To<T>(value);
        }

        public static T? ToNullable<T>(this object value) where T : struct
        {
            return value == null || value is DBNull ? (T?)null : To<T>(value);
        }
    }

    /// <summary>A data reader that can hand out a column's content as a stream.</summary>
    public interface IColumnStreamProvider
    {
        Valnenix.Shredded.ShreddedStorage.ColumnStream GetColumnStream(int columnIndex);
    }
}
