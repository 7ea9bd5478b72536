using System;
using System.Collections.Generic;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The settings of each designer's providers, under the provider's name and designer: a provider hands back its
    /// settings when it unregisters (its designer closes) and is given them when it registers again. Those of a
    /// provider that saves its designer's state are kept in the workspace settings and saved with them, so that the
    /// designer opens as it was left; the others are kept while the studio runs.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceSettingsManager))]
    public class WorkspaceSettingsManager : IWorkspaceSettingsManager
    {
        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;
        private readonly Dictionary<string, IDictionary<string, object>> mSessionSettings = new Dictionary<string, IDictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IWorkspaceSettingsProvider> mProviders = new List<IWorkspaceSettingsProvider>();

        public WorkspaceSettingsManager(IWorkspaceSettingsService workspaceSettingsService)
        {
            mWorkspaceSettingsService = workspaceSettingsService;
        }

        public IDictionary<string, object> RegisterProvider(IWorkspaceSettingsProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (!mProviders.Contains(provider))
            {
                mProviders.Add(provider);
            }

            var key = GetKey(provider);
            if (provider.SaveDesignerState)
            {
                return mWorkspaceSettingsService.GetSettingValue<Dictionary<string, object>>(key);
            }

            return mSessionSettings.TryGetValue(key, out var settings) ? settings : null;
        }

        public void UnregisterProvider(IWorkspaceSettingsProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            // a provider that is not registered (unregistered twice, say) has nothing to hand back
            if (!mProviders.Remove(provider))
            {
                return;
            }

            var settings = provider.GetSettings();
            if (settings == null)
            {
                return;
            }

            var key = GetKey(provider);
            if (!provider.SaveDesignerState)
            {
                mSessionSettings[key] = settings;
                return;
            }

            mWorkspaceSettingsService.SetSettingValue(key, settings);
            mWorkspaceSettingsService.Save();
        }

        private static string GetKey(IWorkspaceSettingsProvider provider)
        {
            return string.IsNullOrEmpty(provider.DesignerId) ? provider.Name : provider.Name + "." + provider.DesignerId;
        }
    }
}
