using System.IO;
using System.Text;

namespace Valnenix.PowerControls.Types.SharePoint.SPDeployment
{
    /// <summary>
    /// A <see cref="StringWriter"/> that reports a chosen encoding.
    /// </summary>
    internal class StringWriterWithEncoding : StringWriter
    {
        /// <summary>
        /// The encoding reported by the writer
        /// </summary>
        private Encoding encoding;

        /// <summary>
        /// Creates a writer on the given builder that reports the given encoding.
        /// </summary>
        /// <param name="builder">The builder to write to.</param>
        /// <param name="encoding">The encoding to report.</param>
        public StringWriterWithEncoding(StringBuilder builder, Encoding encoding)
            : base(builder)
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// Gets the encoding reported by the writer.
        /// </summary>
        public override Encoding Encoding
        {
            get
            {
                return encoding;
            }
        }
    }
}
