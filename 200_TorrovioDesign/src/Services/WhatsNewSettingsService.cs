/*
 * Decides at application start whether to show the What's New dialog and records which version has
 * been seen. Initialize only subscribes to the startup service's Initialized event. The handler
 * then registers this object as the WhatsNew settings provider, reads the stored Version, and
 * compares it with the version in the configured WhatsNewDialogModel, showing the dialog when the
 * stored version is lower. Save copies the current version into the cached string, which
 * GetSettings exposes under Version, and then asks the settings manager to save.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(IWhatsNewSettingsService), ServiceType.Singleton, SupportedContainers.Studio)]
public class WhatsNewSettingsService : IWhatsNewSettingsService, ISettingsProvider, IStartupInitialization, IDisposable
{
    // service instances
    private IApplicationStartupService mApplicationStartupService;
    private readonly ISettingsManager mSettingsManager;
    private readonly IConfigurationService mConfigurationService;
    private readonly IWhatsNewDialogService mWhatsNewDialogService;

    // cache variables
    private string mPreviousVersion;
    /// <summary>
    /// This is set only in the startup handler, so Save must not run before that handler, because
    /// the field is null until then.
    /// </summary>
    private Version mCurrentVersion;

    // constants
    private const string VERSION = "Version";
    private const string WHATS_NEW_PREFERENCES = "WhatsNew";
    
    public WhatsNewSettingsService(IApplicationStartupService applicationStartupService,
        IWhatsNewDialogService whatsNewDialogService, ISettingsManager settingsManager,
        IConfigurationService configurationService)
    {
        mApplicationStartupService = applicationStartupService;
        mWhatsNewDialogService = whatsNewDialogService;
        mSettingsManager = settingsManager;
        mConfigurationService = configurationService;
    }

    #region Public Properties

    public string Name => WHATS_NEW_PREFERENCES;

    #endregion
    
    #region Public Methods

    /// <summary>
    /// Reports the previously stored version, not the current one, until Save copies the current
    /// version over it.
    /// </summary>
    public IDictionary<string, object> GetSettings()
    {
        return new Dictionary<string, object>
        {
            [VERSION] = mPreviousVersion
        };
    }

    public void Initialize()
    {
        mApplicationStartupService.Initialized += ApplicationStartupService_Initialized;
    }
    
    public void Save()
    {
        mPreviousVersion = mCurrentVersion.ToString();
        mSettingsManager.Save();
    }

    public void Dispose()
    {
        if (mApplicationStartupService is not null)
        {
            // Unsubscribing and clearing the field means a second Dispose call does nothing.
            mApplicationStartupService.Initialized -= ApplicationStartupService_Initialized;
            mApplicationStartupService = null;
        }
    }

    #endregion

    #region Private methods

    private void ApplicationStartupService_Initialized(object sender, EventArgs e)
    {
        // cache the local version string and shows whats new dialog on version change
        var settings = mSettingsManager.RegisterProvider(this);
        
        if(settings is not null
           && settings.ContainsKey(VERSION)
           && settings[VERSION] is not null)
        {
            mPreviousVersion = settings[VERSION].ToString();
        }

        // A null or unparsable stored version becomes 0.0, so on a first run the dialog shows
        // whenever the configured version is above 0.0, for example 1.2.
        if (!Version.TryParse(mPreviousVersion, out var previousVersion))
        {
            previousVersion = new Version(0, 0);
        }

        mConfigurationService.Load(out WhatsNewDialogModel whatsNewVersion);
        // Version compares component by component, so a stored 1.9 is lower than a configured 1.10
        // even though the text sorts the other way.
        mCurrentVersion = whatsNewVersion.WhatsNewVersion;
        // The dialog is only shown here; the stored version changes only when Save runs.
        if (previousVersion < mCurrentVersion)
        {
            mWhatsNewDialogService.ShowWhatsNewDialog();
        }
    }

    #endregion
}
