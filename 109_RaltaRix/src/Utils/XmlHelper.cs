using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Loads and checks XML with the safe reader settings (no DTD processing, no external resolution) that
    /// .NET only made the default in 4.5.2.
    /// </summary>
    public static class XmlHelper
    {
        private static XmlReaderSettings SafeSettings()
        {
            return new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
            };
        }

        /// <summary>
        /// The XPath document of the file, read with the safe settings.
        /// </summary>
        public static XPathDocument LoadXPathDocumentFromFilePre452(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            using (XmlReader reader = XmlReader.Create(path, SafeSettings()))
            {
                return new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Whether the file exists and holds well-formed XML.
        /// </summary>
        public static bool IsValidXmlFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            try
            {
                using (XmlReader reader = XmlReader.Create(path, SafeSettings()))
                {
                    while (reader.Read())
                    {
                    }
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the text is well-formed XML; if not, error tells why.
        /// </summary>
        public static bool IsValidXml(string xml, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(xml))
            {
                error = "The XML text is empty.";
                return false;
            }
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), SafeSettings()))
                {
                    while (reader.Read())
                    {
                    }
                }
                return true;
            }
            catch (XmlException ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
