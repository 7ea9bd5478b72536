/*
 * Copies the desktop section of the runtime settings onto the runtime config model and turns its
 * accent color string into a Color, as a singleton service. Load checks both arguments, assigns
 * the values one by one inside a guarded block, and logs then rethrows anything that fails.
 */
using Torrovio.Core.Configuration.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using Torrovio.Core.Shared.Model.Interfaces;
using System;
using System.Drawing;

namespace Torrovio.Core.Configuration.Processors
{
    /// <summary>
    /// Processor for processing Custom JSON configuration Class
    /// </summary>
    [Service(typeof(IRuntimeConfigAgileDesktopProcessor), ServiceType.Singleton, SupportedContainers.All)]
    public class RuntimeConfigAgileDesktopProcessor : RuntimeConfigProcessor, IRuntimeConfigAgileDesktopProcessor
    {
        public RuntimeConfigAgileDesktopProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService) : base(logger, runtimeConfigLoaderService)
        {
        }

        /// <summary>
        /// Converts custom runtime config to model property and loads it.
        /// </summary>
        /// <param name="model">Config that must be loaded. Cannot be null</param>
        /// <param name="settings">Custom JSON settings object that must be converted to custom model. Cannot be null</param>
        public override void Load(RuntimeConfigModel model, RuntimeConfigSettings settings)
        {
            // These checks sit outside the try, so a null argument throws without being logged.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            // Assignments run in order, so if one throws, the values already copied stay on the
            // model.
            try
            {
                model.AgileDesktop.LogoUrl = settings.Configuration.AgileDesktop.LogoUrl;
                model.AgileDesktop.UserCanHide = settings.Configuration.AgileDesktop.UserCanHide;
                model.AgileDesktop.UserCanExit = settings.Configuration.AgileDesktop.UserCanExit;
                model.AgileDesktop.TopMost = settings.Configuration.AgileDesktop.TopMost;
                model.AgileDesktop.ReadUITimeout = settings.Configuration.AgileDesktop.ReadUITimeout;
                // FromHtml parses strings such as "#FF8000" (R=255, G=128, B=0) or named colors;
                // an unparsable value throws here.
                model.AgileDesktop.AccentColor = ColorTranslator.FromHtml(settings.Configuration.AgileDesktop.AccentColor);
                model.AgileDesktop.ViewType = settings.Configuration.AgileDesktop.ViewType;
                model.AgileDesktop.CustomImagePath = settings.Configuration.AgileDesktop.CustomImagePath;
            }
            catch (Exception ex)
            {
                // Every exception from the try lands here, including null references from a
                // missing Configuration or AgileDesktop section.
                mLogger.LogError<RuntimeConfigAgileDesktopProcessor>(RuntimeLoggerConsts.CONFIGURATION, ex, "Failed to parse AccentColor in RuntimeConfig");
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
    }
}
