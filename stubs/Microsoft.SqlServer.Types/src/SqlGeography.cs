// Stands in for SqlGeography of the SQL Server spatial types (NuGet Microsoft.SqlServer.Types), whose spatial
// code is native and does not run on Linux. This stand-in handles what SharePoint geolocation columns hold:
// a single point, as SQL Server's geography serialization (SRID, version, flags, latitude, longitude[, z][, m])
// and as well-known text "POINT (longitude latitude[ z[ m]])".
using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.SqlServer.Types
{
    public sealed class SqlGeography
    {
        private const byte HasZ = 0x01, HasM = 0x02, IsValid = 0x04, IsSinglePoint = 0x08;
        private int srid = 4326;
        private double lat, lon;
        private double? z, m;

        /// <summary>Reads a serialized geography; only a single point is supported.</summary>
        public void Read(BinaryReader reader)
        {
            srid = reader.ReadInt32();
            byte version = reader.ReadByte();
            byte flags = reader.ReadByte();
            if (version < 1 || version > 2 || (flags & IsSinglePoint) == 0)
                throw new FormatException("Only a serialized single point geography is supported.");
            lat = reader.ReadDouble();
            lon = reader.ReadDouble();
            z = (flags & HasZ) != 0 ? reader.ReadDouble() : (double?)null;
            m = (flags & HasM) != 0 ? reader.ReadDouble() : (double?)null;
            Check();
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(srid);
            writer.Write((byte)1);
            writer.Write((byte)(IsValid | IsSinglePoint | (z.HasValue ? HasZ : 0) | (m.HasValue ? HasM : 0)));
            writer.Write(lat);
            writer.Write(lon);
            if (z.HasValue) writer.Write(z.Value);
            if (m.HasValue) writer.Write(m.Value);
        }

        /// <summary>Parses "POINT (longitude latitude[ z[ m]])" with SRID 4326.</summary>
        public static SqlGeography Parse(SqlString s)
        {
            string text = s.IsNull ? string.Empty : s.Value.Trim();
            int open = text.IndexOf('('), close = text.LastIndexOf(')');
            if (!text.StartsWith("POINT", StringComparison.OrdinalIgnoreCase) || open < 0 || close < open)
                throw new FormatException("Only a POINT geography is supported: '" + text + "'.");
            double[] v = text.Substring(open + 1, close - open - 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
            if (v.Length < 2 || v.Length > 4)
                throw new FormatException("A POINT needs 2 to 4 coordinates: '" + text + "'.");
            var g = new SqlGeography { lon = v[0], lat = v[1], z = v.Length > 2 ? v[2] : (double?)null, m = v.Length > 3 ? v[3] : (double?)null };
            g.Check();
            return g;
        }

        public override string ToString()
        {
            string r = "POINT (" + F(lon) + " " + F(lat);
            if (z.HasValue || m.HasValue) r += " " + (z.HasValue ? F(z.Value) : "NULL");
            if (m.HasValue) r += " " + F(m.Value);
            return r + ")";
        }

        private static string F(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        private void Check()
        {
            if (double.IsNaN(lat) || lat < -90 || lat > 90 || double.IsNaN(lon) || lon < -15069 || lon > 15069)
                throw new FormatException("Latitude must be within -90 to 90 and longitude within -15069 to 15069 degrees.");
        }
    }
}
