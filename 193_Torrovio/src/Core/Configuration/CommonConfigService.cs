using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;

namespace Torrovio.Core.Configuration
{
    /// <summary>
    /// Reads the machine's common config file (CommonConfig.xml in the common application data folder), which
    /// names the configuration location and the servers the product connects to:
    /// <c>&lt;Manifest&gt;&lt;ServerConfiguration&gt;&lt;Servers&gt;&lt;Server name="RobotManager" enabled="true" baseURL="..." proxyAddress="..." .../&gt;</c>.
    /// The attributes of a server other than those four are its options.
    /// </summary>
    [Service(typeof(ICommonConfigLoaderService), ServiceType.Singleton, SupportedContainers.All)]
    [Service(typeof(ICommonConfigService), ServiceType.Singleton, SupportedContainers.All)]
    public class CommonConfigService : ICommonConfigLoaderService, ICommonConfigService
    {
        private const string COMMON_CONFIG_FILE_NAME = "CommonConfig.xml";
        private const string COMMON_FOLDER = "Dalrera";
        private const string SERVERS_PATH = "ServerConfiguration/Servers";
        private const string NAME = "name";
        private const string ENABLED = "enabled";
        private const string BASE_URL = "baseURL";
        private const string PROXY_ADDRESS = "proxyAddress";

        private readonly ILogger mLogger;
        private readonly IFileService mFileService;
        private readonly object mLock = new object();
        private CommonConfigModel mModel;
        private bool mFileIsValid;

        public CommonConfigService(ILogger logger, IFileService fileService)
        {
            mLogger = logger;
            mFileService = fileService;
        }

        /// <summary>
        /// The path of the common config file.
        /// </summary>
        public string FilePath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), COMMON_FOLDER, COMMON_CONFIG_FILE_NAME);

        /// <inheritdoc/>
        public string GetCommonConfigFilePath() => FilePath;

        /// <inheritdoc/>
        public bool ConfigurationFileIsValid
        {
            get
            {
                GetCommonConfigModel();
                return mFileIsValid;
            }
        }

        /// <inheritdoc/>
        public CommonConfigModel GetCommonConfigModel()
        {
            lock (mLock)
            {
                return mModel ?? (mModel = Load());
            }
        }

        /// <inheritdoc/>
        public void ReloadCommonConfigModel()
        {
            lock (mLock)
            {
                mModel = Load();
            }
        }

        /// <inheritdoc/>
        public IEnumerable<ServerModel> GetAllServerModels()
        {
            return GetCommonConfigModel().Servers;
        }

        /// <inheritdoc/>
        public ServerModel GetServerModel(ServerType serverType)
        {
            return GetAllServerModels().FirstOrDefault(s => s.ServerType == serverType);
        }

        /// <inheritdoc/>
        public bool SetRobotManagerUrl(string url)
        {
            lock (mLock)
            {
                try
                {
                    var document = new XmlDocument();
                    document.LoadXml(mFileService.ReadAllText(FilePath));
                    var servers = document.DocumentElement?.SelectSingleNode(SERVERS_PATH) as XmlElement;
                    if (servers == null)
                    {
                        mLogger.LogError<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, $"'{FilePath}' names no servers.");
                        return false;
                    }

                    var server = servers.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => IsServer(e.GetAttribute(NAME), ServerType.RobotManager));
                    if (server == null)
                    {
                        server = (XmlElement)servers.AppendChild(document.CreateElement("Server"));
                        server.SetAttribute(NAME, ServerType.RobotManager.ToString());
                        server.SetAttribute(ENABLED, "true");
                    }

                    server.SetAttribute(BASE_URL, url);
                    mFileService.WriteAllText(FilePath, document.OuterXml);
                    mModel = Load();
                    return true;
                }
                catch (Exception ex)
                {
                    mLogger.LogError<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, ex, $"Failed to set the Robot Manager URL in '{FilePath}'.");
                    return false;
                }
            }
        }

        private CommonConfigModel Load()
        {
            mFileIsValid = false;
            var model = new CommonConfigModel();
            if (!mFileService.FileExists(FilePath))
            {
                mLogger.LogWarning<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, $"Common config '{FilePath}' was not found.");
                return model;
            }

            try
            {
                var document = new XmlDocument();
                document.LoadXml(mFileService.ReadAllText(FilePath));
                var manifest = document.DocumentElement;
                model.ConfigurationLocation = manifest.SelectSingleNode("ConfigurationLocation")?.InnerText;
                model.DisplayConnectionError = bool.TryParse(manifest.SelectSingleNode("DisplayConnectionError")?.InnerText, out var display) && display;
                model.FlashAllowedDomains = manifest.SelectSingleNode("FlashAllowedDomains")?.InnerText;

                var servers = manifest.SelectNodes(SERVERS_PATH + "/Server")?.OfType<XmlElement>() ?? Enumerable.Empty<XmlElement>();
                foreach (var element in servers)
                {
                    if (!Enum.TryParse(element.GetAttribute(NAME), true, out ServerType serverType))
                    {
                        mLogger.LogWarning<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, $"Unknown server '{element.GetAttribute(NAME)}' in '{FilePath}'.");
                        continue;
                    }

                    var server = new ServerModel
                    {
                        ServerType = serverType,
                        Enabled = bool.TryParse(element.GetAttribute(ENABLED), out var enabled) && enabled,
                        BaseUrl = element.GetAttribute(BASE_URL),
                        ProxyAddress = element.HasAttribute(PROXY_ADDRESS) ? element.GetAttribute(PROXY_ADDRESS) : null
                    };
                    foreach (XmlAttribute attribute in element.Attributes)
                    {
                        if (attribute.Name != NAME && attribute.Name != ENABLED && attribute.Name != BASE_URL && attribute.Name != PROXY_ADDRESS)
                        {
                            server.Options[attribute.Name] = attribute.Value;
                        }
                    }

                    model.Servers.Add(server);
                }

                mFileIsValid = true;
                mLogger.LogInformation<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, $"Loaded common config '{FilePath}'.");
            }
            catch (Exception ex)
            {
                mLogger.LogError<CommonConfigService>(RuntimeLoggerConsts.CONFIGURATION, ex, $"Failed to read common config '{FilePath}'.");
            }

            return model;
        }

        private static bool IsServer(string name, ServerType serverType)
        {
            return Enum.TryParse(name, true, out ServerType parsed) && parsed == serverType;
        }
    }
}
