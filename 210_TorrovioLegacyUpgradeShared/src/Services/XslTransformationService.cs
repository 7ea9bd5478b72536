/*
 * Applies legacy XSLT stylesheets stored as embedded resources and works out which transformation
 * versions exist. The versions come from the resource names of the shared assembly, loaded through
 * the assembly loader. ApplyTransformation compiles the stylesheet from the TransformationData's
 * assembly on first use and caches it on that object. It then runs the stylesheet with an
 * extension object built from the service provider and parses the written text into a new
 * XmlDocument.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Torrovio.RaltaRix;
using RaltaRix.Transform;
using Torrovio.Core.AssemblyServices;
using Torrovio.LegacyUpgrade.Shared.Models;
using IAssembly = Torrovio.RaltaRix.Services.IAssembly;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IXslTransformationService), ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Internal)]
    public class XslTransformationService : IXslTransformationService
    {
        private readonly IServiceProvider mServiceProvider;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;

        private const string TRANSFORM_ASSEMBLY = "Torrovio.LegacyUpgrade.Shared";
        private const string TRANSFORM_NAMESPACE = "Torrovio.LegacyUpgrade.Shared.Transformations.";

        private const string XSLT = ".xslt";

        public XslTransformationService(IServiceProvider serviceProvider, IAssemblyLoaderService assemblyLoaderService)
        {
            mServiceProvider = serviceProvider;
            mAssemblyLoaderService = assemblyLoaderService;
        }

        public XmlDocument ApplyTransformation(XmlDocument document, TransformationData transformData)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (transformData == null)
            {
                throw new ArgumentNullException(nameof(transformData));
            }


            var args = new XsltArgumentList();
            // Stylesheets call the extension object's methods through a prefix bound to this
            // namespace URI, so the URI must match the one the stylesheets declare.
            args.AddExtensionObject("http://www.raltarix.com", new TransformationExtensionObject(mServiceProvider));

            // With CheckCharacters off, the writer emits characters that a checking writer would
            // reject; output is indented by two spaces and has no XML declaration.
            var xmlSettings = new XmlWriterSettings
            {
                CheckCharacters = false,
                OmitXmlDeclaration = true,
                Indent = true,
                IndentChars = "  "
            };

            using (StringWriter writer = new StringWriter())
            using (StringReader reader = new StringReader(Transform(document, transformData, writer, xmlSettings, args)))
            {
                var result = new XmlDocument();
                result.Load(reader);
                return result;
            }
        }

        public IEnumerable<Version> GetLegacyTransformationVersions()
        {
            IAssembly assembly = mAssemblyLoaderService.LoadByName(TRANSFORM_ASSEMBLY);

            // Every .xslt resource must be named with the transformation namespace prefix followed
            // by a version. Example: 'Torrovio.LegacyUpgrade.Shared.Transformations.5.2.xslt'
            // becomes '5.2.xslt', then '5.2', then Version 5.2; a name that does not parse makes
            // the Version constructor throw.
            var names = from n in assembly.GetResourceNames()
                        where n.EndsWith(XSLT, StringComparison.OrdinalIgnoreCase)
                        select new Version(Path.GetFileNameWithoutExtension(n.Substring(TRANSFORM_NAMESPACE.Length)));

            // Version values compare numerically, so 5.10 sorts after 5.9.
            return from n in names
                   orderby n
                   select n;
        }

        public Version GetLegacyTransformationVersion()
        {
            // Returns the highest version, or null when no stylesheet resource exists.
            return GetLegacyTransformationVersions().LastOrDefault();
        }

        private string Transform(IXPathNavigable document, TransformationData transformData, TextWriter writer, XmlWriterSettings xmlSettings, XsltArgumentList args)
        {
            using (XmlWriter xmlWriter = XmlWriter.Create(writer, xmlSettings))
            {
                // The stylesheet is compiled once per TransformationData and reused after that.
                if (transformData.Transformer == null)
                {
                    using Stream stream = transformData.TransformAssembly.GetResourceStream(transformData.ResourceName);

                    if (stream != null)
                    {
                        using XmlReader reader = XmlReader.Create(stream);
                        var transformer = new XslCompiledTransform();
                        transformer.Load(reader);
                        transformData.Transformer = transformer;
                    }
                }

                transformData.Transformer.Transform(document, args, xmlWriter);
                return writer.ToString();
            }
        }
    }
}
