// Stand-in for CryptoPro .NET's XmlDsigSmevTransform: the SMEV 3 normalisation transform
// "urn://smev-gov-ru/xmldsig/transform", written from the rules in stubs/CryptoPro/README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace CryptoPro.Sharpei.Xml
{
    public class XmlDsigSmevTransform : Transform
    {
        public const string Url = "urn://smev-gov-ru/xmldsig/transform";

        private const string XmlnsUrl = "http://www.w3.org/2000/xmlns/";

        private XmlNodeList input;

        public XmlDsigSmevTransform()
        {
            Algorithm = Url;
        }

        public override Type[] InputTypes
        {
            get { return new[] { typeof(Stream), typeof(XmlDocument), typeof(XmlNodeList) }; }
        }

        public override Type[] OutputTypes
        {
            get { return new[] { typeof(Stream) }; }
        }

        protected override XmlNodeList GetInnerXml()
        {
            return null;
        }

        public override void LoadInnerXml(XmlNodeList nodeList)
        {
        }

        public override void LoadInput(object obj)
        {
            var stream = obj as Stream;
            if (stream != null)
            {
                var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
                document.Load(stream);
                obj = document;
            }
            var xmlDocument = obj as XmlDocument;
            input = xmlDocument != null ? xmlDocument.ChildNodes : obj as XmlNodeList;
            if (input == null)
                throw new ArgumentException("Неподдерживаемый тип входных данных.", nameof(obj));
        }

        public override object GetOutput()
        {
            var nodes = input.Cast<XmlNode>().ToList();
            var writer = new Writer();
            foreach (var element in nodes.OfType<XmlElement>().Where(e => !nodes.Contains(e.ParentNode)))
                writer.WriteElement(element, new Dictionary<string, string>());
            return new MemoryStream(new UTF8Encoding(false).GetBytes(writer.Output.ToString()));
        }

        public override object GetOutput(Type type)
        {
            if (type != typeof(Stream) && !type.IsSubclassOf(typeof(Stream)))
                throw new ArgumentException("Неподдерживаемый тип выходных данных.", nameof(type));
            return GetOutput();
        }

        /// <summary>
        /// Writes elements by the SMEV 3 rules; the prefix counter runs over the whole output.
        /// </summary>
        private class Writer
        {
            public readonly StringBuilder Output = new StringBuilder();

            private int counter;

            public void WriteElement(XmlElement element, Dictionary<string, string> inherited)
            {
                var scope = new Dictionary<string, string>(inherited);
                var declarations = new StringBuilder();
                string name = Qualify(element.NamespaceURI, element.LocalName, scope, declarations);
                var attributes = element.Attributes.Cast<XmlAttribute>()
                    .Where(a => a.NamespaceURI != XmlnsUrl)
                    .OrderBy(a => a.NamespaceURI, StringComparer.Ordinal)
                    .ThenBy(a => a.LocalName, StringComparer.Ordinal)
                    .Select(a => " " + Qualify(a.NamespaceURI, a.LocalName, scope, declarations) + "=\"" + Escape(a.Value, true) + "\"")
                    .ToList();

                Output.Append('<').Append(name).Append(declarations);
                attributes.ForEach(a => Output.Append(a));
                Output.Append('>');
                foreach (XmlNode child in element.ChildNodes)
                {
                    if (child is XmlElement)
                        WriteElement((XmlElement)child, scope);
                    else if ((child is XmlText || child is XmlCDataSection) && child.Value.Trim().Length > 0)
                        Output.Append(Escape(child.Value, false));
                }
                Output.Append("</").Append(name).Append('>');
            }

            private string Qualify(string namespaceUri, string localName, Dictionary<string, string> scope, StringBuilder declarations)
            {
                if (string.IsNullOrEmpty(namespaceUri))
                    return localName;
                string prefix;
                if (!scope.TryGetValue(namespaceUri, out prefix))
                {
                    prefix = "ns" + ++counter;
                    scope[namespaceUri] = prefix;
                    declarations.Append(" xmlns:").Append(prefix).Append("=\"").Append(Escape(namespaceUri, true)).Append('"');
                }
                return prefix + ":" + localName;
            }

            private static string Escape(string value, bool isAttribute)
            {
                value = value.Replace("&", "&amp;").Replace("<", "&lt;");
                return isAttribute ? value.Replace("\"", "&quot;") : value.Replace(">", "&gt;");
            }
        }
    }
}
