using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json;
using Torrovio.Core.Configuration.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;

namespace Torrovio.Core.Configuration
{
    /// <summary>
    /// Reads the runtime config file (the one the server hands down into the user folder, else the one installed
    /// beside the product) and lets each registered processor copy its section into the runtime config model.
    /// </summary>
    [Service(typeof(IRuntimeConfigLoaderService), ServiceType.Singleton, SupportedContainers.All)]
    public class RuntimeConfigLoaderService : IRuntimeConfigLoaderService
    {
        private readonly ILogger mLogger;
        private readonly IConfigurationService mConfigurationService;
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IFileService mFileService;
        private readonly List<IRuntimeConfigProcessor> mProcessors = new List<IRuntimeConfigProcessor>();
        private readonly object mLock = new object();
        private RuntimeConfigSettings mSettings;
        private RuntimeConfigModel mModel;

        public RuntimeConfigLoaderService(ILogger logger, IConfigurationService configurationService,
            IConfigurationLocationService configurationLocationService, IFileService fileService)
        {
            mLogger = logger;
            mConfigurationService = configurationService;
            mConfigurationLocationService = configurationLocationService;
            mFileService = fileService;
        }

        /// <inheritdoc/>
        public void RegisterProcessor(IRuntimeConfigProcessor processor)
        {
            if (processor == null)
            {
                throw new ArgumentNullException(nameof(processor));
            }

            lock (mLock)
            {
                if (mProcessors.Contains(processor))
                {
                    return;
                }

                mProcessors.Add(processor);

                // a processor that comes after the model was made still fills its section
                if (mModel != null)
                {
                    processor.Load(mModel, mSettings);
                }
            }
        }

        /// <inheritdoc/>
        public RuntimeConfigModel GetModel()
        {
            lock (mLock)
            {
                if (mModel == null)
                {
                    mSettings = LoadSettings();
                    var model = new RuntimeConfigModel();
                    foreach (var processor in mProcessors)
                    {
                        processor.Load(model, mSettings);
                    }

                    mModel = model;
                }

                return mModel;
            }
        }

        private RuntimeConfigSettings LoadSettings()
        {
            var fileName = RuntimeLoggerConsts.LOG_CONFIG;
            foreach (var location in new[] { mConfigurationService.GetBaseUserPath(), mConfigurationLocationService.GetApplicationLocation() })
            {
                if (string.IsNullOrEmpty(location))
                {
                    continue;
                }

                var path = Path.Combine(location, fileName);
                if (!mFileService.FileExists(path))
                {
                    continue;
                }

                try
                {
                    var document = new XmlDocument();
                    document.LoadXml(mFileService.ReadAllText(path));
                    var settings = JsonConvert.DeserializeObject<RuntimeConfigSettings>(JsonConvert.SerializeXmlNode(document.DocumentElement));
                    mLogger.LogInformation<RuntimeConfigLoaderService>(RuntimeLoggerConsts.CONFIGURATION, $"Loaded runtime config '{path}'.");
                    return settings ?? new RuntimeConfigSettings();
                }
                catch (Exception ex)
                {
                    mLogger.LogError<RuntimeConfigLoaderService>(RuntimeLoggerConsts.CONFIGURATION, ex, $"Failed to read runtime config '{path}'.");
                }
            }

            mLogger.LogError<RuntimeConfigLoaderService>(RuntimeLoggerConsts.CONFIGURATION, $"Runtime config '{fileName}' was not found; defaults are used.");
            return new RuntimeConfigSettings();
        }
    }
}
