/*
 * Turns a cell value from a SQL query into display text for a list. Null values of every kind
 * become "<NULL>", and binary, spatial and hierarchy values are first turned into byte arrays. The
 * value's type then decides the text, and every result except a GUID is cut to 300 characters,
 * with "..." appended when it was longer.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using Valnenix.Controls;
using Valnenix.Data;

namespace Valnenix.PowerControls.Types.SQL
{
    public class SqlListFormatProvider : ICellFormatProvider
    {
        public SqlListFormatProvider()
        {
        }

        public string GetFormattedValue(object data)
        {
            // IsNull runs first, so ConvertToBinaryIfNeeded never reads the Value of a null
            // SqlBinary, which would throw.
            if (IsNull(data))
            {
                return "<NULL>";
            }

            string displayString;
            byte[] binaryFromSerializableData = ConvertToBinaryIfNeeded(data, data.GetType());

            if (binaryFromSerializableData != null)
            {
                data = binaryFromSerializableData;
            }

            // A SqlBoolean shows as "1" for true and "0" for false.
            if (data is SqlBoolean)
            {
                //return as text - not the as the sql client wrapped object!                
                if ((SqlBoolean)data)
                {
                    displayString = "1";
                }
                else
                {
                    displayString = "0";
                }                
            }            
            else if (data is SqlGuid)
            {
                //sql should do always upper!
                return ((SqlGuid)data).ToString().ToUpperInvariant();
            }
            else if (data is SqlXml)
            {
                displayString = ((SqlXml)data).Value;
            }
            else if (data is byte[])
            {
                // Byte arrays, including those produced by ConvertToBinaryIfNeeded, use the
                // ToDisplayableString extension.
                displayString = ((byte[])data).ToDisplayableString();
            }
            else if (data is UnsupportedSqlType)
            {
                displayString = "<UNSUPPORTED>";                
            }
            else if (data is UnsupportedBinarySqlType)
            {
                displayString = "<UNSUPPORTED>";
            }
            else if (data is ComputedSqlType)
            {
                displayString = "<COMPUTED>";
            }
            else if (data is DateTime)
            {
                DateTime dateValue = (DateTime)data;

                // A value whose time part is zero, such as midnight, shows as a short date; any
                // other value uses the culture-dependent full ToString.
                if (dateValue.Date == dateValue)
                {
                    //this is case when its date without time
                    displayString = dateValue.ToShortDateString();
                }
                else
                {
                    displayString = dateValue.ToString();
                }
            }
            else 
            {
                displayString = data.ToString();
            }           

            // The GUID branch returns early and is never truncated; for example, a 350-character
            // string comes back as its first 300 characters plus "...", 303 characters in all.
            return TruncateAndAppendEllipses(displayString);
        }

        private string TruncateAndAppendEllipses(string data)
        {
            string retVal = data;

            if (retVal.Length > 300)
            {
                retVal = retVal.Substring(0, 300);
                retVal = retVal + "...";
            }

            return retVal;
        }

        /// <summary>
        /// Treats null, DBNull and any INullable whose IsNull is true, such as a null SqlInt32, as
        /// null.
        /// </summary>
        private static bool IsNull(object data)
        {
            if (data == null || data is DBNull)
            {
                return true;
            }

            if (data is INullable && ((INullable)data).IsNull)
            {
                return true;
            }

            return false;
        }

        private static byte[] ConvertToBinaryIfNeeded(object data, Type fieldType)
        {
            byte[] retVal;
           
            // Matches on the type's full name: SqlBinary yields its bytes directly, the geography,
            // geometry and hierarchy types write themselves through IBinarySerialize into a memory
            // stream, and any other type yields null, so the caller keeps the value unchanged.
            string typeName = fieldType.FullName;
                
            switch (typeName)
            {
                case "System.Data.SqlTypes.SqlBinary":
                    var sqlBinary = (SqlBinary)data;
                    retVal= sqlBinary.Value;
                    break;

                case "Microsoft.SqlServer.Types.SqlGeography":
                case "Microsoft.SqlServer.Types.SqlGeometry":
                case "Microsoft.SqlServer.Types.SqlHierarchyId":
                    var binarySerialize = data as Microsoft.SqlServer.Server.IBinarySerialize;
                    var ms = new MemoryStream();
                    using (var bw = new BinaryWriter(ms))
                    {
                        binarySerialize.Write(bw);
                        bw.Flush();
                        retVal = ms.ToArray();
                    }
                    break;

                default:
                    retVal = null;
                    break;
            }
            return retVal;
        }


    }
}
