/*
 * Carries CSV formatting settings; the constructor sets defaults of UTF-8, comma-separated fields,
 * a line-feed row separator, double-quote encapsulation and a header row.
 */
using System.Text;

namespace Valnenix.PowerControls.Types.SQL.Export.CSV
{
   public class CsvOptions
   {
      public CsvOptions()
      {
         Encoding = Encoding.UTF8;
         FieldDelimiter = ",";
         NewLineDelimiter = "\n";
         Encapsulator = '"';
         IncludeHeader = true;
      }

      public Encoding Encoding { get; set; }
      public string FieldDelimiter { get; set; }
      public string NewLineDelimiter { get; set; }
      public char Encapsulator { get; set; }
      public bool IncludeHeader { get; set; }
   }
}
