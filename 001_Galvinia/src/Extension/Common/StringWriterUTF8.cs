/*
 * A StringWriter that reports UTF-8 as its encoding instead of the base class's UTF-16, so writers
 * that declare an encoding, such as XmlWriter, put utf-8 in their header. The text itself still
 * stays an in-memory string.
 */
using System;
using System.Text;
using System.IO;

namespace Galvinia.Extension.Common
{
    class StringWriterUTF8 : StringWriter
    {        public StringWriterUTF8()
        {}

        public StringWriterUTF8(StringBuilder sb)
            : base(sb)
        { }

        public StringWriterUTF8(IFormatProvider formatProvider)
            : base(formatProvider)
        { }

        public StringWriterUTF8(StringBuilder sb, IFormatProvider formatProvider)
            : base(sb, formatProvider)
        { }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
