/*
 * Converts XML text to indented JSON and JSON text to indented XML through Newtonsoft.Json's XML
 * node support. Any parse or conversion failure is logged through the injected logger under the
 * configuration category and then rethrown unchanged. The JSON-to-XML overloads all funnel into
 * one method that defaults to UTF-8 and can optionally return just one named element of the
 * converted result.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Torrovio.Shared.Logging;

namespace Torrovio.Shared.Persistence
{
    public class ConversionService : IConversionService
    {
        /// <summary>
        /// Synthetic wrapper element used when a root is requested, so JSON with several top-level
        /// properties still converts into a single XML document element.
        /// </summary>
        private const string ROOT_NODE_NAME = "_root_" ;

        private readonly ILogger mLogger;

        private readonly Encoding mDefaultEncoding = Encoding.UTF8 ;

        public ConversionService(ILogger logger)
        {
            mLogger = logger;
        }

        public string ConvertXmlToJson(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                // An empty string also raises ArgumentNullException, before any parsing or
                // logging.
                throw new ArgumentNullException(nameof(xml));
            }

            try
            {
                var doc = new XmlDocument() ;

                doc.LoadXml(xml) ;

                return JsonConvert.SerializeXmlNode(doc, Newtonsoft.Json.Formatting.Indented) ;
            }
            catch(Exception ex)
            {
                mLogger.LogError<ConversionService>(SharedLoggerConsts.CONFIGURATION, ex, "Unable to create Json from provided Xml");
                // The bare rethrow keeps the original stack trace after logging.
                throw;
            }
        }

        public string ConvertJsonToXml(string json)
        {
            return ConvertJsonToXml(json, null, mDefaultEncoding);
        }

        public string ConvertJsonToXml(string json, Encoding encoding)
        {
            return ConvertJsonToXml(json, null, encoding);
        }

        public string ConvertJsonToXml(string json, string root)
        {
            return ConvertJsonToXml(json, root, mDefaultEncoding);
        }

        public string ConvertJsonToXml(string json, string root, Encoding encoding)
        {
            if (string.IsNullOrEmpty(json))
            {
                throw new ArgumentNullException(nameof(json));
            }

            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            try
            {
                XmlDocument doc;

                if (string.IsNullOrEmpty(root))
                {
                    doc = JsonConvert.DeserializeXmlNode(json);
                }
                else
                {
                    // For example, {"a":{"x":1},"b":2} with root "a" first becomes
                    // <_root_><a><x>1</x></a><b>2</b></_root_>.
                    doc = JsonConvert.DeserializeXmlNode(json, ROOT_NODE_NAME);
                }

                // In case a root was passed pick it from _root_ and return it in a separate xml.

                if (!string.IsNullOrEmpty(root))
                {
                    // The lookup is an XPath child path, so only a direct child of the wrapper
                    // matches and only the first match is kept; an absent element yields an empty
                    // string, not an exception.
                    var node = doc.SelectSingleNode(ROOT_NODE_NAME + "/" + root);

                    if (node == null)
                    {
                        return string.Empty;
                    }

                    var documentWithRoot = new XmlDocument();
                    // Reloading the element's OuterXml makes it the document element of its own
                    // document.
                    documentWithRoot.LoadXml(node.OuterXml);
                    doc = documentWithRoot;
                }

                // The writer reports the requested encoding instead of StringWriter's default
                // UTF-16, so any encoding the XmlTextWriter records matches the caller's choice.
                using (var sw = new StringWriterWithEncoding(encoding))
                using (var xwt = new XmlTextWriter(sw) { Formatting = global::System.Xml.Formatting.Indented })
                {
                    doc.Save(xwt);
                    return sw.ToString();
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<ConversionService>(SharedLoggerConsts.CONFIGURATION, ex, "Unable to create Xml from provided Json");
                throw;
            }
        }

        private sealed class StringWriterWithEncoding : StringWriter
        {
            public override Encoding Encoding { get; }

            public StringWriterWithEncoding(Encoding encoding)
            {
                Encoding = encoding;
            }
        }
    }
}
