/*
 * Loads the settings model once and acts as the central store for named settings providers. Each
 * provider registers and gets back the values stored under its name. Save rebuilds the whole model
 * from every registered provider and writes it back through the configuration service on the UI
 * thread.
 */
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
	[Registration(RegistrationType.Singleton)]
	public class SettingsManager : ISettingsManagerInitializer, ISettingsManager
	{
		private readonly IConfigurationService mConfigurationService;
		private readonly IUIThreadInvoker mUIThreadInvoker;
		private readonly ILogger mLogger;

		protected internal SettingsModel Model { get; private set; } = new SettingsModel();
		protected internal List<ISettingsProvider> Providers { get; } = new List<ISettingsProvider>();

		public SettingsManager(IConfigurationService configurationService, ILogger logger, IUIThreadInvoker uIThreadInvoker)
		{
			mConfigurationService = configurationService;
			mLogger = logger;
			mUIThreadInvoker = uIThreadInvoker;
		}

		public bool Initialized { get; private set; }

		public void Initialize()
		{
			// Repeat calls return early, so a failed load is not retried and the empty model stays
			// in place.
			if(Initialized)
			{
				return;
			}

			if(mConfigurationService.Load(out SettingsModel model))
			{
				Model = model;
			}
			else
			{
				mLogger.LogError<SettingsManager>(ShellLoggerConsts.SHELL, "Error loading TorrovioStudioSettings.json.");
				Model = new SettingsModel();
			}

			Initialized = true;
		}

		public int ProviderCount
		{
			get
			{
				return Providers.Count;
			}
		}

		public IDictionary<string, object> RegisterProvider(ISettingsProvider provider)
		{
			if(provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			// Loads settings before the lookup, so providers may register before Initialize is
			// called explicitly.
			Initialize();

			if(!Providers.Contains(provider))
			{
				Providers.Add(provider);
			}

			if(Model.Settings.TryGetValue(provider.Name, out IDictionary<string, object> values))
			{
				return values;
			}

			// Null means nothing was stored under the provider's name.
			return null;
		}

		public void Save()
		{
			mUIThreadInvoker.Invoke(() =>
			{
				var providers = new Dictionary<string, IDictionary<string, object>>();
				foreach(var provider in Providers)
				{
					var settings = provider.GetSettings();
					if(settings != null)
					{
						// Dictionary.Add throws if two providers share a Name.
						providers.Add(provider.Name, settings);
					}
				}

				// Replacing the dictionary drops stored entries for any name with no registered
				// provider, and for any provider that returned null.
				Model.Settings = providers;

				mConfigurationService.Save(Model);		
			});
		}
	}
}
