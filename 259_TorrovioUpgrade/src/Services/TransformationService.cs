/*
 * Finds XSLT stylesheets embedded in the Torrovio.Upgrade.Transform assembly, turns their resource
 * names into versions, and applies the stylesheet for a requested version to XML text.
 * GetTransformationVersions builds the sorted version list once and caches it. GetTransformation
 * checks a version against that list, then loads, compiles and caches the matching stylesheet per
 * version. TransformFile reads text through the persistence service and passes it to
 * TransformContents, which parses the XML and writes the transformed, indented result to a string.
 * Both caches live on the singleton instance and are never cleared, so all callers share them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Core.AssemblyServices;
using Torrovio.Design;

namespace Torrovio.Upgrade.Services
{
    /// <summary>
    /// The transformation service.
    /// </summary>
    [Service(typeof (ITransformationService), ServiceType.Singleton)]
    public class TransformationService : ITransformationService
    {
        #region Private fields

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// The assembly loaded service.
        /// </summary>
        private readonly IAssemblyLoaderService mAssemblyLoaderService;

        /// <summary>
        /// The persistence service.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;

        /// <summary>
        /// The transformations.
        /// </summary>
        private readonly Dictionary<Version, XslCompiledTransform> mTransformations = new Dictionary<Version, XslCompiledTransform>();

        /// <summary>
        /// The transformation versions.
        /// </summary>
        private List<Version> mTransformationVersions;

        /// <summary>
        /// TRANSFORM_NAMESPACE is the prefix cut off each resource name before its version is
        /// parsed. For example, "Torrovio.Upgrade.Transform.1.2.3.xslt" loses the prefix to give
        /// "1.2.3.xslt", then loses the extension to give version 1.2.3.
        /// </summary>
        private const string TRANSFORM_ASSEMBLY = "Torrovio.Upgrade.Transform";
        private const string TRANSFORM_NAMESPACE = "Torrovio.Upgrade.Transform.";
        private const string XSLT = ".xslt";

        #endregion

        #region  Constructor

        /// <summary>
        /// Initializes a new instance of the TransformationService class.
        /// </summary>
        /// <param name="logger">
        /// The logger.
        /// </param>
        /// <param name="assemblyLoaderService">
        /// The assembly Loader Service.
        /// </param>
        /// <param name="persistenceService">
        /// The Persistence Service.
        /// </param>
        public TransformationService(
            ILogger logger,
            IAssemblyLoaderService assemblyLoaderService,
            IPersistenceService persistenceService)
        {
            mLogger = logger;
            mAssemblyLoaderService = assemblyLoaderService;
            mPersistenceService = persistenceService;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// This methods collects all available transformations versions.
        /// </summary>
        /// <returns>
        /// Collection of versions.
        /// </returns>
        public IEnumerable<Version> GetTransformationVersions()
        {
            // After the first call, the cached list is returned without touching the assembly
            // again.
            if (mTransformationVersions != null)
            {
                return mTransformationVersions;
            }
            var assembly = mAssemblyLoaderService.LoadByName(TRANSFORM_ASSEMBLY);
            // The suffix match ignores case. Any .xslt resource whose remaining name is not a
            // valid version makes the Version constructor throw. Sorting compares Version values,
            // not text, so 1.10 comes after 1.9.
            mTransformationVersions = assembly.GetResourceNames().Where(n => n.EndsWith(XSLT, StringComparison.OrdinalIgnoreCase))
                .Select(n => new Version(Path.GetFileNameWithoutExtension(n.Substring(TRANSFORM_NAMESPACE.Length))))
                .OrderBy(n => n).ToList();
            mLogger.LogDebug<TransformationService>(StudioLoggerConsts.UPGRADE, $"Collected {mTransformationVersions.Count} transformations");
            return mTransformationVersions;
        }

        /// <summary>
        /// This methods returns latest available transformation.
        /// </summary>
        /// <returns>
        /// A transformation.
        /// </returns>
        public Version GetTransformationVersion()
        {
            // The list is sorted ascending, so the last entry is the highest version. The result
            // is null when the assembly holds no .xslt resources.
            return GetTransformationVersions().LastOrDefault();
        }

        /// <summary>
        /// This method returns a transformations for given version.
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// A transformation.
        /// </returns>
        public XslCompiledTransform GetTransformation(Version version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            // Version compares by value, so separately built equal versions hit the same cache
            // entry.
            if (mTransformations.ContainsKey(version))
            {
                return mTransformations[version];
            }
            var versions = GetTransformationVersions();
            // A version with no embedded stylesheet gives null rather than an exception.
            if (!versions.Contains(version))               
            {
                return null;
            }
            var assembly = mAssemblyLoaderService.LoadByName(TRANSFORM_ASSEMBLY);           
            // The resource name is rebuilt from the version's own text. A stylesheet is only found
            // when its file name is written the way Version prints it, for example 1.2.3 and not
            // 1.02.3.
            using (var stream = assembly.GetResourceStream($"{TRANSFORM_NAMESPACE}{version}{XSLT}"))
            {
                using (var reader = XmlReader.Create(stream))
                {
                    var result = new XslCompiledTransform();                    
                    // The compiled transform is cached only after Load succeeds. A stylesheet that
                    // fails to compile throws here and leaves no cache entry, so the next call
                    // tries again.
                    result.Load(reader);
                    mTransformations.Add(version, result);
                    return result;                    
                }
            }
        }

        /// <summary>
        /// Transforms file up to specified version.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// Transformed file contents.
        /// </returns>
        public string TransformFile(string path, Version version)
        {
            // An empty path is rejected with the same exception as a null path.
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            var contents = mPersistenceService.Load(path);
            contents = TransformContents(contents, version);
            mLogger.LogDebug<TransformationService>(StudioLoggerConsts.UPGRADE, $"Transformed '{path}' to {version} version");
            return contents;
        }

        /// <summary>
        /// Transforms file contents up to specified version.
        /// </summary>
        /// <param name="contents">
        /// The contents.
        /// </param>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <returns>
        /// Transformed file contents.
        /// </returns>
        public string TransformContents(string contents, Version version)
        {
            // Empty contents are rejected like null contents, because an empty string cannot be
            // parsed as an XML document.
            if (string.IsNullOrEmpty(contents))
            {
                throw new ArgumentNullException("contents");
            }
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }
            using (TextReader reader = new StringReader(contents))
            {
                // The whole input is parsed into a read-only tree before any stylesheet is
                // fetched, so malformed XML fails here with XmlException.
                IXPathNavigable xpathDocument = new XPathDocument(reader);
                using (var writer = new StringWriter())
                {
                    var sett = new XmlWriterSettings();
                    // With character checking off, characters that XML would reject are written
                    // out as they are. The output has no XML declaration and is indented by two
                    // spaces.
                    sett.CheckCharacters = false;
                    sett.OmitXmlDeclaration = true;
                    sett.Indent = true;
                    sett.IndentChars = "  ";
                    var transformations = GetTransformation(version);
                    using (var xmlWriter = XmlWriter.Create(writer, sett))
                    {
                        // The argument list is empty, so the stylesheet runs with no parameters
                        // passed in.
                        XsltArgumentList arguments = new XsltArgumentList();
                        transformations.Transform(xpathDocument, arguments, xmlWriter);
                        writer.Flush();
                        return writer.ToString();
                    }
                }
            }
        }

        #endregion
    }
}
