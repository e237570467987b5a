/*
 * Builds small XML documents, with one root and child elements directly under it, and turns a node
 * back into tab-indented text. Call CreateXmlDocument first, because CreateXmlNode always appends
 * to the document's root element.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace TallaRen.Timex.TimexSharedStandard.CommonClasses
{
    public static class Convertor
    {
        public static XmlDocument CreateXmlDocument(string rootName)
        {
            var xmlDocument = new XmlDocument();
            // The declaration is added before the root, so the root becomes DocumentElement, which
            // CreateXmlNode depends on.
            xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", "utf-8", null));
            xmlDocument.AppendChild(xmlDocument.CreateElement(rootName));
            return xmlDocument;
        }

        public static XmlElement CreateXmlNode(XmlDocument xmlDocument, string xmlNodeName, string xmlNodeContent = null)
        {
            var xmlElement = xmlDocument.CreateElement(xmlNodeName);
            // Children always go directly under the root and are never nested. A document without
            // a root element has a null DocumentElement, and this call then throws
            // NullReferenceException.
            xmlDocument.DocumentElement.AppendChild(xmlElement);

            if (xmlNodeContent != null)
            {
                xmlElement.InnerText = xmlNodeContent;
            }

            return xmlElement;
        }

        public static string SerializeDocument(XmlNode document)
        {
            var sb = new StringBuilder();
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "\t",
                Encoding = Encoding.UTF8,
            };
            using (var xmlWriter = XmlWriter.Create(sb, settings))
            {
                // Reads the node's OuterXml through a fresh reader so the writer re-emits it with
                // the indentation settings; the true argument also writes default attributes from
                // the reader.
                xmlWriter.WriteNode(XmlReader.Create(new StringReader(document.OuterXml)), true);
            }

            return sb.ToString();
        }
    }
}
