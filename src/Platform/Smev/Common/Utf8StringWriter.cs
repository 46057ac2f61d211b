using System.IO;
using System.Text;

namespace IS.Platform.Smev.Common
{
    /// <summary>
    /// StringWriter с кодировкой UTF-8, чтобы записанный XML объявлял utf-8.
    /// </summary>
    public class Utf8StringWriter : StringWriter
    {
        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
