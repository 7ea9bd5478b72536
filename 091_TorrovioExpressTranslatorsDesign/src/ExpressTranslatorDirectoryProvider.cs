/*
 * Supplies the folders searched for express translators. The UI connectors sub-directory of the
 * install folder always comes first, followed by any directories from user configuration. The list
 * is built on the first request and kept in mSearchDirectories for the life of this singleton, so
 * configuration read later is not reflected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.RaltaRix;
using RaltaRix.ExpressTranslators.Design.Services;
using Torrovio.RaltaRix.Services;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.ExpressTranslators;
using Torrovio.Design;
using Torrovio.Shared;

namespace Torrovio.ExpressTranslators.Design
{
    [Service(typeof(IExpressTranslatorDirectoryProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorDirectoryProvider : IExpressTranslatorDirectoryProvider
    {
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IConfigurationService mConfigurationService;
        private readonly ILogger mLogger;
        private string[] mSearchDirectories;

        public ExpressTranslatorDirectoryProvider(IKnownFolderService knownFolderService,
                                                  IConfigurationService configurationService,
                                                  ILogger logger)
        {
            this.mKnownFolderService = knownFolderService;
            this.mConfigurationService = configurationService;
            this.mLogger = logger;
        }

        public IEnumerable<string> GetExpressTranslatorDirectories()
        {
            // The array is built only on the first call; every later call returns the same
            // instance.
            if (this.mSearchDirectories == null)
            {
                this.mSearchDirectories = this.GetSearchDirectories();
            }

            return this.mSearchDirectories;
        }

        private string[] GetSearchDirectories()
        {
            // The install-folder entry is added before configuration is read, so it is present
            // even when the configuration section is missing.
            var directories = new List<string>
            {
                Path.Combine(this.mKnownFolderService.InstallFolder, ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY)
            };             
                
            this.mConfigurationService.Load<ExpressTranslatorConfigModel>(ExpressTranslatorConfigModel.ROBOTICS_CONFIG, out var torrovioStudioConfigModel);

            if (torrovioStudioConfigModel != null)
            {
                // A section whose SearchDirectories is null adds nothing. Each entry has
                // environment variables expanded, so a path starting with %USERPROFILE% becomes
                // the full profile path.
                foreach (var directory in torrovioStudioConfigModel.SearchDirectories ?? Array.Empty<string>())
                {
                    directories.Add(Environment.ExpandEnvironmentVariables(directory));
                }
            }
            else
            {
                // A missing section is only logged as a warning, and the install-folder entry is
                // still returned.
                this.mLogger.LogWarning<ExpressTranslatorDirectoryProvider>(StudioLoggerConsts.EXPRESS_TRANSLATORS, $"Configuration section: '{ExpressTranslatorConfigModel.ROBOTICS_CONFIG}' not found.");
            }

            return directories.ToArray();
        }
    }
}
