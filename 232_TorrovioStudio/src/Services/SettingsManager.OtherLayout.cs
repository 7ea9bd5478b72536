/*
 * Keeps a settings section for each named provider, loaded once from configuration, and hands each
 * provider its saved section when it registers. Save runs on the UI thread, rebuilds every section
 * from the registered providers' current settings and writes the model back. Initialize can be
 * called directly, and RegisterProvider also calls it, so registration works without an earlier
 * explicit call.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton)]
    public class SettingsManager : ISettingsManagerInitializer, ISettingsManager
    {
        /// <summary>
        /// Settings maps each provider Name to that provider's key/value dictionary.
        /// </summary>
        protected internal SettingsModel Model { get; private set; } = new SettingsModel();
        protected internal List<ISettingsProvider> Providers { get; } = new List<ISettingsProvider>();
        private readonly IConfigurationService mConfigurationService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly ILogger mLogger;

        public SettingsManager(IConfigurationService configurationService, ILogger logger, IUIThreadInvoker uIThreadInvoker)
        {
            mConfigurationService = configurationService;
            mLogger = logger;
            mUIThreadInvoker = uIThreadInvoker;
        }

        public bool Initialized { get; private set; }

        public void Initialize()
        {
            // This guard stops a second call from reloading the file and discarding the current
            // model.
            if (Initialized)
            {
                return;
            }
            if (mConfigurationService.Load(out SettingsModel model))
            {
                Model = model;
            }
            else
            {
                mLogger.LogError<SettingsManager>(ShellLoggerConsts.SHELL, "Error loading TorrovioStudioSettings.json.");
                // A failed load leaves an empty default model, and the manager still counts as
                // initialized, so it will not try to load again.
                Model = new SettingsModel();
            }
            Initialized = true;
        }

        public int ProviderCount => Providers.Count;

        public IDictionary<string, object> RegisterProvider(ISettingsProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            Initialize();
            // A repeated registration is not added twice, but it still gets its saved section
            // returned.
            if (!Providers.Contains(provider))
            {
                Providers.Add(provider);
            }
            IDictionary<string, object> settings;
            // Returns null when no section is stored under the provider's Name, so callers must
            // handle a missing section.
            if (Model.Settings.TryGetValue(provider.Name, out settings))
            {
                return settings;
            }
            return null;
        }

        public void Save()
        {
            // The whole collect-and-save runs through the UI-thread invoker, so each provider's
            // GetSettings is called on that thread.
            mUIThreadInvoker.Invoke(new Action(delegate
            {
                // The sections are rebuilt from scratch, so saved sections of providers not
                // registered in this session are dropped, and so are providers that return null.
                IDictionary<string, IDictionary<string, object>> dictionary = new Dictionary<string, IDictionary<string, object>>();
                foreach (ISettingsProvider mProvider in Providers)
                {
                    IDictionary<string, object> settings = mProvider.GetSettings();
                    if (settings != null)
                    {
                        // Dictionary.Add throws ArgumentException if two registered providers
                        // share the same Name.
                        dictionary.Add(mProvider.Name, settings);
                    }
                }
                Model.Settings = dictionary;
                mConfigurationService.Save(Model);
            }));
        }
    }
}
