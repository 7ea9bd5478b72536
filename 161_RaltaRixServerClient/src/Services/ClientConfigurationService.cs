/*
 * Keeps a local copy of the RobotManager runtime configuration in step with the server.
 * DownloadConfigIfNeeded first checks that RobotManager is the enabled authentication server and
 * validates any cached files against their stored hashes. It then asks the web cache service for
 * the configuration, passing the cached entry so that an unchanged server copy yields NotModified.
 * A fresh 2xx response is checked as XML, its headers are cached, and the document is split into
 * two files, each written with a matching hash through SaveFileAndHash. Every failure is logged
 * and reported as false rather than thrown, except the directory argument check and the endpoint
 * lookup, which sit outside any try.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Configuration;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Server.Client.Services
{
    /// <inheritdoc cref="IClientConfigurationService"/>
    [Service(typeof(IClientConfigurationService), ServiceType.Object, SupportedContainers.All)]
    public class ClientConfigurationService : IClientConfigurationService
    {
        /// <summary>
        /// Validates cached file hashes, reads cache entries and performs the conditional server
        /// request.
        /// </summary>
        private readonly IWebCacheService mWebCacheService;
        /// <summary>
        /// Stores a hash for each written file so that a later run can validate it.
        /// </summary>
        private readonly IHashService mHashService;

        /// <summary>
        /// Constructor for <see cref="ClientConfigurationService"/>.
        /// </summary>
        /// <param name="webCacheService">The web cache service for accessing the server's Runtime Configuration.</param>
        /// <param name="hashService">The hash service for creating/storing hash values from the Runtime Configuration.</param>
        public ClientConfigurationService(IWebCacheService webCacheService, IHashService hashService)
        {
            mWebCacheService = webCacheService;
            mHashService = hashService;
        }

        /// <inheritdoc cref="IClientConfigurationService.DownloadConfigIfNeeded()" />
        public bool DownloadConfigIfNeeded()
            => DownloadConfigIfNeeded(EnvironmentProperties.UserPathBase);

        /// <inheritdoc cref="IClientConfigurationService.DownloadConfigIfNeeded(string)" />
        public bool DownloadConfigIfNeeded(string directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            var authCfgType = RaltaRixServerHelper.GetEnabledAuthenticationServer();
            // An unset or non-RobotManager authentication server means there is nothing to
            // download, reported as false.
            if (!authCfgType.HasValue || authCfgType != ServerType.RobotManager)
            {
                return false;
            }

            var serverConfigItem = RaltaRixServerHelper.GetServerConfigurationItem(ServerType.RobotManager);
            // This lookup sits outside any try, so whatever it throws reaches the caller.
            var getConfigUri = RobotManagerEndpointHelper.GetEndpoint(serverConfigItem.BaseUrl, "runtimeConfigs",
                throwIfNotFound: true);

            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.OSS, "Failed to create directory to store Runtime Config at: " + directory);
                    Diagnostic.PublishException(ex);
                    return false;
                }
            }

            var manifestCacheFilePath = Path.Combine(directory, $"{ManifestService.RuntimeConfigFileName}{ManifestService.ConfigExtension}");
            var configCacheFilePath = Path.Combine(directory, "RuntimeConfig.xml");
            // The cache counts as valid only if the manifest file exists and its hash checks out.
            // RuntimeConfig.xml is checked only when it is present, so its absence alone does not
            // invalidate the cache.
            var hasCachedFile = File.Exists(manifestCacheFilePath) && mWebCacheService.ValidateHash(manifestCacheFilePath);
            Diagnostic.TraceInfo(TraceCategory.OSS, (hasCachedFile ? "Successfully verified": "Failed to verify") + $" local hash for file '{manifestCacheFilePath}'.");
            if (File.Exists(configCacheFilePath))
            {
                var configFileHash = mWebCacheService.ValidateHash(configCacheFilePath);
                Diagnostic.TraceInfo(TraceCategory.OSS, (configFileHash ? "Successfully verified" : "Failed to verify") + $" local hash for file '{configCacheFilePath}'.");
                hasCachedFile &= configFileHash;
            }

            var cacheUri = string.Empty;
            // The cache entry is read only for a valid cache; otherwise cacheUri stays empty when
            // it is passed to GetNewEtag.
            if (hasCachedFile)
            {
                mWebCacheService.ReadCacheFile(manifestCacheFilePath, out cacheUri);
            }
            var result = mWebCacheService.GetNewEtag(authCfgType.Value, getConfigUri, cacheUri);

            if (result == null || !result.Success)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Failed to download config file from server to '{manifestCacheFilePath}'.");
                return false;
            }

            // NotModified means the local files already match, so nothing is rewritten and the
            // call succeeds.
            if (result.StatusCode == HttpStatusCode.NotModified)
            {
                Diagnostic.TraceInfo(TraceCategory.OSS, $"Cache for file '{manifestCacheFilePath}' matches server configuration.");
                return true;
            }

            // Only 2xx codes continue; for example, 200 proceeds while 302 or 500 is reported as a
            // failure.
            if (result.StatusCode < HttpStatusCode.OK || result.StatusCode > (HttpStatusCode)299)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Unexpected status code while downloading config file from server to '{manifestCacheFilePath}'.");
                return false;
            }

            string responseData;
            try
            {
                using (var sr = new StreamReader(result.Content))
                {
                    responseData = sr.ReadToEnd();
                }

                // The content is checked before the cache headers are saved, so invalid content
                // leaves the stored headers untouched.
                if (!XmlHelper.IsValidXml(responseData, out var error))
                {
                    Diagnostic.TraceError(TraceCategory.OSS, $"Error while parsing response server xml content '{error}'.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error while reading server response.");
                Diagnostic.PublishException(ex);
                return false;
            }
            // The headers are recorded under the manifest cache path, the same path passed to
            // ReadCacheFile on the next call.
            WebCacheService.Cache.SaveCache(manifestCacheFilePath, result.Headers);

            var frt = new XmlDocument();
            XmlNode manifestNode;
            XmlNode configNode;
            try
            {
                frt.LoadXml(responseData);
                manifestNode = frt.SelectSingleNode("/manifest");
                configNode = frt.SelectSingleNode("/manifest/configuration");
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error while processing server XML content.");
                Diagnostic.PublishException(ex);
                return false;
            }

            // A response without a manifest root is stored whole under the manifest cache path.
            if (manifestNode == null)
            {
                return SaveFileAndHash(manifestCacheFilePath, responseData);
            }

            // A manifest without a configuration element is stored whole as RuntimeConfig.xml.
            if (configNode == null)
            {
                return SaveFileAndHash(configCacheFilePath, responseData);
            }

            // The configuration element is detached first, so RuntimeConfig.xml receives the
            // manifest without it. The element alone is then imported into a new document, which
            // is written under the manifest cache path.
            configNode.ParentNode?.RemoveChild(configNode);
            var configStripedSaved = SaveFileAndHash(configCacheFilePath, frt);

            var configDoc = new XmlDocument();
            configDoc.AppendChild(configDoc.ImportNode(configNode, true));
            var runtimeSaved = SaveFileAndHash(manifestCacheFilePath, configDoc);
            // Both saves have already run before the non-short-circuit & combines them; the result
            // is true only if both succeeded.
            return configStripedSaved & runtimeSaved;
        }

        private bool SaveFileAndHash(string filePath, string content)
        {
            try
            {
                File.WriteAllText(filePath, content);
                // The hash is computed from the same string that was written, so a later
                // ValidateHash compares against exactly this content.
                mHashService.SaveHash(filePath, content);
                Diagnostic.TraceInfo(TraceCategory.OSS, $"Successfully saved file and hash value to '{filePath}'.");
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Error while saving file and hash value to '{filePath}'.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }
        private bool SaveFileAndHash(string filePath, XmlDocument doc)
        {
            try
            {
                // The document is serialized to an indented string, which the string overload then
                // writes to disk and hashes.
                var writer = new ConfigFileStringWriter();
                var settings = new XmlWriterSettings
                {
                    Indent = true,
                    Encoding = Encoding.UTF8
                };
                using (var xmlWriter = XmlWriter.Create(writer, settings))
                {
                    doc.Save(xmlWriter);
                }

                return SaveFileAndHash(filePath, writer.ToString());
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Error while saving file and hash value to '{filePath}'.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// StringWriter otherwise reports UTF-16 as its Encoding; overriding it lets XmlWriter
        /// declare UTF-8 for documents built in memory.
        /// </summary>
        public sealed class ConfigFileStringWriter : StringWriter
        {
            private readonly Encoding mEncoding;

            public ConfigFileStringWriter()
            {
                mEncoding = Encoding.UTF8;
            }

            public override Encoding Encoding => mEncoding;
        }
    }
}
