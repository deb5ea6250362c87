/*
 * Converts geolocation values between three forms: bytes in the SqlGeography binary format, a hex
 * string of those bytes, and the text that SqlGeography parses and prints. Reading puts the bytes
 * into a MemoryStream, calls SqlGeography.Read and then ToString. Writing calls
 * SqlGeography.Parse, writes the value into a MemoryStream and hex-encodes the result. Validate
 * runs the read path on a hex string and reports only whether it succeeded.
 */
using System;
using System.Linq;
using System.Data.SqlTypes;
using System.IO;
using Microsoft.SqlServer.Types;
using Valnenix.Diagnostics;

namespace Valnenix.PowerControls.Types.SharePoint
{
    /// <summary>
    /// Contains logic to parse geolocation columns.
    /// Is dependent on the assemblies for SQL Server spatial types.
    /// </summary>
    public class Geolocation
    {
        /// <summary>
        /// Prefix joined to a method name for the Logger.MethodStart call in Validate.
        /// </summary>
        const String SOURCE = "Geolocation.";

        public static string GeolocationBytesToHumanReadableString(byte[] source)
        {
            SqlGeography result = new SqlGeography();
            MemoryStream ms = new MemoryStream(source);
            // Read starts at the stream's position, which is zero for a new MemoryStream.
            // Malformed bytes make it throw, and this method does not catch that.
            result.Read(new BinaryReader(ms));

            return result.ToString();
        }

        /// <summary>
        /// Tries to parse geolocation, if not possible returns false.
        /// </summary>
        public static bool Validate(string geolocation)
        {
            Logger.MethodStart(SOURCE + "Validate", geolocation);

            // Null or empty input counts as valid, so an unset value passes without being parsed.
            if (String.IsNullOrEmpty(geolocation) == true)
            {
                Logger.MethodEnd("Empty string. Pass.");
                return true;
            }

            // The hex conversion sits inside the try as well, so both a bad hex string and bad
            // geography bytes lead to false. The geography that is read is then discarded.
            try
            {
                SqlGeography result = new SqlGeography();
                MemoryStream ms = MemoryStreamFromHexString(geolocation);
                result.Read(new BinaryReader(ms));
            }
            catch (Exception e)
            {
                Logger.MethodEnd(String.Format("Failed with exception '{0}'", e.Message));
                return false;
            }

            Logger.MethodEnd("Pass.");
            return true;
        }


        internal static MemoryStream MemoryStreamFromHexString(string hexString)
        {
            return new MemoryStream(hexString.HexStringToByteArray());
        }

        public static string GeolocationHexStringToHumanReadbleString(string geolocationHexString)
        {
            // Unlike Validate, this method lets errors from the hex conversion or the read reach
            // the caller.
            byte[] byteArray = geolocationHexString.HexStringToByteArray();
            return GeolocationBytesToHumanReadableString(byteArray);
        }

        public static string GeolocationHumanReadbleStringToHexString(string geolocationAsHumanReadable)
        {
            var sqlGeoFromString = SqlGeography.Parse(geolocationAsHumanReadable);

            using (var memoryStream = new MemoryStream())
            {
                using (var binaryWriter = new BinaryWriter(memoryStream))
                {
                    sqlGeoFromString.Write(binaryWriter);
                    // ToArray runs after Write, inside the using blocks. The hex it returns can be
                    // passed back to GeolocationHexStringToHumanReadbleString.
                    return memoryStream.ToArray().ByteArrayToHexString();
                }
            }
        }
    }
}
