namespace Torrovio.Core.Extensions
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    public static class XDocumentExtensions
    {
        /// <summary>
        /// Extension on XDocument that will parse the xml content in to this XDocument
        /// </summary>
        /// <param name="document">this XDocument to be built</param>
        /// <param name="xml">The xml string to build this with</param>
        /// <param name="normalize">True if white space should be removed in the xml parsing, false othewise</param>
        /// <exception cref="ArgumentNullException">xml is null</exception>
        /// <returns>this XDocument or itself</returns>
        public static XDocument Parse(this XDocument document, string xml, bool normalize = false)
        {
            // Load an XmlTextReader from a TextReader

            if (String.IsNullOrWhiteSpace(xml))
            {
                // Whitespace-only input is rejected too, and reported as ArgumentNullException.
                throw new ArgumentNullException(nameof(xml));
            }

            // With XmlResolver null, no external DTD or entity is fetched. Normalization follows
            // the caller's flag and is off by default.
            var reader = new XmlTextReader(new StringReader(xml))
            {
                Normalization = normalize,
                XmlResolver = null
            };

            using (reader)
            {
                // Skips the declaration, prolog comments and whitespace up to the root element.
                // With no element at all, the reader is at end of input and ReadFrom throws
                // InvalidOperationException.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element) break;
                }

                // Only the root element is read. Prolog nodes before it and anything after it are
                // dropped.
                var content = XNode.ReadFrom(reader);

                // An empty document gets the root added. Otherwise ReplaceNodes discards all
                // existing top-level nodes, comments included.
                if (document.Root == null)
                {
                    document.Add(content);
                }
                else
                {
                    document.ReplaceNodes(content);
                }

                return document;
            }
        }

        public static string Serialize(this XDocument document)
        {
            // CheckCharacters is false so invalid XML characters are written, not rejected. No
            // declaration is written. Indentation is two spaces.
            var settings = new XmlWriterSettings
            {
                CheckCharacters = false,
                OmitXmlDeclaration = true,
                Indent = true,
                IndentChars = "  "
            };

            // The document must have a root; a null Root throws inside SerializeNode.
            using (var stringWriter = new StringWriter())
            {
                // The writer is disposed before ToString, so buffered output is flushed into
                // stringWriter.
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    // to work around c-borg issues, manually serialize instead of doc.Sereialize(writer);
                    SerializeNode(writer, document.Root);
                }
                return stringWriter.ToString();
            }
        }

        private static void SerializeNode(XmlWriter writer, XElement element)
        {
            // The namespace is passed with the local name and the writer chooses the prefix, so
            // the original prefixes may not be kept.
            writer.WriteStartElement(element.Name.LocalName, element.Name.NamespaceName);
            
            foreach (var attribute in element.Attributes())
            {
                writer.WriteAttributeString(attribute.Name.LocalName, attribute.Name.NamespaceName, attribute.Value);
            }
            
            foreach (var node in element.Nodes())
            {
                if (node is XElement childElement)
                {
                    SerializeNode(writer, childElement);
                    continue;
                }

                if (node is XText textNode)
                {
                    // Whitespace-only text is dropped when the element has child elements, and
                    // indentation takes its place. It is kept in an element with no child
                    // elements: "<a>\n  <b/>\n</a>" loses the whitespace text, "<c>  </c>" keeps
                    // its two spaces.
                    if (!element.HasElements || !string.IsNullOrWhiteSpace(textNode.Value))
                    {
                        writer.WriteString(textNode.Value);
                        continue;
                    }
                }

                // Comments are kept; processing instructions are dropped. XCData derives from
                // XText, so CDATA is written above as escaped text, not as a CDATA section.
                if (node is XComment commentNode)
                {
                    writer.WriteComment(commentNode.Value);
                }
            }

            writer.WriteEndElement();
        }
    }
}
