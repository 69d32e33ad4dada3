// Replacement for the XLIFF utility library's StringWriterWithEncoding: a StringWriter that reports the encoding it is given,
// so an XmlWriter over it declares that encoding.
using System.IO;
using System.Text;

namespace ect.Xliff.XliffUtilities
{
    public class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding(StringBuilder builder, Encoding encoding) : base(builder)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding => encoding;
    }
}
