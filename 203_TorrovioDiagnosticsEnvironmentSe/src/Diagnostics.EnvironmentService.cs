/*
 * Registers factory callbacks for the assembly and image analyzer utilities, then builds the
 * environment settings in two passes. The first pass stores the declared defaults of
 * ImageAnalyzerOptions. The second stores validated entries from the app-config section named
 * ImageAnalyzer. Initialize runs these steps in a fixed order, so config values are added after
 * the defaults for the same keys, and EnsureRequiredDefaults runs last over the combined result.
 * Headless and utility modes are rejected with NotImplementedException, so the service can only be
 * used through its UI.
 */
using CommandLine;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Services.Utilities.Environment;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.Models;
using Torrovio.Diagnostics.EnvironmentService.Services;
using Torrovio.Diagnostics.EnvironmentService.UI.AssemblyAnalyzer;
using Torrovio.Diagnostics.EnvironmentService.UI.ImageAnalyzer;
using Torrovio.Shared;
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.EnvironmentService
{
	[Service(typeof(IEnvironmentService), ServiceType.ServiceRequiresExclusiveUI)]
	public class EnvironmentService : BaseDiagnosticsService, IEnvironmentService
	{
		/// <summary>
		/// Prefix for the log messages written by this class.
		/// </summary>
		private const string CLASS_NAME = "EnvironmentService";

		private readonly IEnvironmentServiceSettingsService mEnvironmentServiceSettingsService;
		private readonly IEnvironmentValidationService mEnvironmentValidationService;

		public EnvironmentService(IDIContainer diContainer,
								  IEnvironmentServiceSettingsService environmentServiceSettingsService,
								  IEnvironmentValidationService environmentValidationService,
								  IConfigService configService,
								  IFileLoggerService fileLoggerService) : base(diContainer, fileLoggerService, configService)
		{
			mEnvironmentServiceSettingsService = environmentServiceSettingsService;
			mEnvironmentValidationService = environmentValidationService;
		}

		/// <summary>
		/// The settings-initialized banner is logged only after all three settings steps return,
		/// and an exception thrown from ParseDefaultSettings skips every step after it.
		/// </summary>
		public override void Initialize()
		{
			AddUtilityCallbacks();
			ParseDefaultSettings();
			ParseAppSettings();
			mEnvironmentServiceSettingsService.EnsureRequiredDefaults();
			mFileLoggerService.Info($"<------------------------------------- SETTINGS INITIALIZED ------------------------------------->", LogCategories.Environment);
		}

		public override void ProcessHeadlessMode(string[] args)
		{
			throw new NotImplementedException($"{nameof(EnvironmentService)}.{nameof(ProcessHeadlessMode)}: Headless mode is not supported by this service");
		}

		public override void ProcessUtilityMode(string[] args)
		{
			throw new NotImplementedException($"{nameof(EnvironmentService)}.{nameof(ProcessUtilityMode)}: Utility mode is not supported by this service");
		}

		/// <summary>
		/// The container is given callbacks instead of instances, so an analyzer is only
		/// constructed when the callback for its interface is invoked.
		/// </summary>
		private void AddUtilityCallbacks()
		{
			mDiContainer.AddService(typeof(IAssemblyAnalyzerUtility), new ServiceCreatorCallback(OnCreateAssemblyAnalyzerUtility));
			mDiContainer.AddService(typeof(IImageAnalyzerUtility),  new ServiceCreatorCallback(OnCreateImageAnalyzerUtility));
		}

		[ExcludeFromCodeCoverage]
        private object OnCreateAssemblyAnalyzerUtility(IServiceContainer container, Type serviceType)
        {
            // Both callback arguments are ignored; each invocation builds a new analyzer that
            // shares this service's logger and is initialized before it is returned.
            IAssemblyAnalyzerUtility pea = new AssemblyAnalyzer(mFileLoggerService);
            pea.Initialize();
            return pea;
        }

		[ExcludeFromCodeCoverage]
        private object OnCreateImageAnalyzerUtility(IServiceContainer container, Type serviceType)
        {
			IImageAnalyzerUtility iau = new ImageAnalyzer(mFileLoggerService);
			iau.Initialize();
			return iau;
        }

		[ExcludeFromCodeCoverage]
		private void ParseDefaultSettings()
		{
			mFileLoggerService.Info($"<---------------------------------- DEFAULT ENVIRONMENT OPTIONS --------------------------------->", LogCategories.Environment);

			// Save all default ImageAnalyzerOptions from OptionsAttribute
			Type TOptions = typeof(ImageAnalyzerOptions);
			// GetProperties returns only public properties, so non-public members of
			// ImageAnalyzerOptions never contribute defaults.
			PropertyInfo[] rProperties = TOptions.GetProperties();
			foreach (PropertyInfo p in rProperties)
			{
				// Find all OptionAttributes in the options properties
				OptionAttribute[] rOptionAttr = p.GetCustomAttributes(typeof(OptionAttribute), false) as OptionAttribute[];
				// Properties without an OptionAttribute are skipped, and a property with more than
				// one is treated as a declaration error that stops initialization.
				if (rOptionAttr != null && rOptionAttr.Length > 0)
				{
					if (rOptionAttr.Length > 1)
					{
						throw new ApplicationException($"{nameof(EnvironmentService)}: Properties in {nameof(ImageAnalyzerOptions)} should have exactly one {nameof(OptionAttribute)}");
					}

					// Use the long name of any options with a default value
					if (rOptionAttr[0].Default != null)
					{
						// Options without a Default are not stored at all. Options that have one
						// need a LongName because it becomes the settings key; for example,
						// LongName format with Default 5 is stored as format = "5" through
						// ToString.
						if (string.IsNullOrWhiteSpace(rOptionAttr[0].LongName))
						{
							throw new ApplicationException($"{nameof(EnvironmentService)}: Properties in {nameof(ImageAnalyzerOptions)} must have a {nameof(OptionAttribute.LongName)} option");
						}

						// Save the default value of the option publically
						mEnvironmentServiceSettingsService.AddSetting($"{rOptionAttr[0].LongName}", $"{rOptionAttr[0].Default.ToString()}");
						mFileLoggerService.Info($"{CLASS_NAME}.{p.Name}: Saved default setting [{rOptionAttr[0].LongName} = {rOptionAttr[0].Default}]", LogCategories.Environment);
					}
				}
			}
		}

		private void ParseAppSettings()
		{
			mFileLoggerService.Info($"<------------------------------------- CONFIG SETTINGS ------------------------------------------>", LogCategories.Environment);

			// Read settings from app.config
			var fullSettings = mConfigService.GetAppSettingsSection(nameof(ImageAnalyzer));
			// The section name comes from nameof(ImageAnalyzer), so it is the literal
			// ImageAnalyzer. Each key/value pair is validated on its own, so one bad entry does
			// not stop the rest.
			foreach (var setting in fullSettings)
			{
				// Validate the config setting
				string newValue;
				// ValidateArg can hand back a value in newValue that differs from the raw config
				// text, and that returned value, not setting.Value, is what gets stored.
				if (mEnvironmentValidationService.ValidateArg(setting.Key, setting.Value, out newValue))
				{
					// Update the value to any validated settings
					mEnvironmentServiceSettingsService.AddSetting(setting.Key, newValue);
					mFileLoggerService.Info($"{CLASS_NAME}: Updated setting [{setting.Key} = '{newValue}']", LogCategories.Environment);
				}
				// Log a warning if the config is not valid so that the default value is used
				else
				{
					// Nothing is stored for a rejected entry, so any default that
					// ParseDefaultSettings saved for that key stays in place.
					mFileLoggerService.Warn($"{CLASS_NAME}: Invalid value [{setting.Key} = '{setting.Value}']", LogCategories.Environment);
				}
			}
		}
	}
}
