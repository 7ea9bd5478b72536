/*
 * Runs as a Studio singleton that subscribes to the project settings Loaded event during startup
 * initialization. From then on, each load asks the update service to update the project, passing
 * false. Initialize must run before a project loads; a load that happens earlier triggers no
 * update.
 */
namespace Torrovio.ExpressTranslators.Design;

using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;

[Service(typeof(IExpressTranslatorWorkspaceMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
public class ExpressTranslatorWorkspaceMonitor : IExpressTranslatorWorkspaceMonitor, IStartupInitialization
{
    private readonly global::RaltaRix.ExpressTranslators.Design.Services.IExpressTranslatorUpdateService mExpressTranslatorUpdateService;
    private readonly IProjectSettingsService mProjectSettingsService;

    public ExpressTranslatorWorkspaceMonitor(global::RaltaRix.ExpressTranslators.Design.Services.IExpressTranslatorUpdateService expressTranslatorUpdateService, IProjectSettingsService projectSettingsService)
    {
        this.mExpressTranslatorUpdateService = expressTranslatorUpdateService;
        this.mProjectSettingsService = projectSettingsService;
    }

    public void Initialize()
    {
        mProjectSettingsService.Loaded += this.OnProjectSettingsLoaded;
    }

    private void OnProjectSettingsLoaded(object sender, EventArgs e)
    {
        this.mExpressTranslatorUpdateService.UpdateProject(false);
    }
}
