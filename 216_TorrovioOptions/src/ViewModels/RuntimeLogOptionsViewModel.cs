/*
 * Gives the shared LogOptionsViewModel its runtime-specific values: a fixed config file name and a
 * user location taken from the configuration service's base user path. All dependencies are passed
 * unchanged to the base constructor, which holds the shared behaviour.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Options.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels
{
	[Service(typeof(RuntimeLogOptionsViewModel), ServiceType.Transient, SupportedContainers.NoContainer)]
	public class RuntimeLogOptionsViewModel : LogOptionsViewModel
	{
		/// <summary>
		/// This constructor passes nothing to the base. GetUserLocation reads
		/// mConfigurationService, which this constructor does not supply.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public RuntimeLogOptionsViewModel() { }
		public RuntimeLogOptionsViewModel(ICommandFactory commandFactory,
		                                 IOptionsService optionsService,
		                                 IRuntimeLogConfigService runtimeLogConfigManager,
		                                 IConfigurationLocationService configurationLocationService,
		                                 IConfigurationService configurationService,
		                                 IFileService fileService)
		                                 : base(commandFactory,
		                                        optionsService,
		                                        runtimeLogConfigManager,
		                                        configurationLocationService,
		                                        configurationService,
		                                        fileService) {}

		protected internal override string GetLogFileName()
		{
			// The same file name is returned for every user and configuration.
			return "TorrovioRuntimeConfig.xml";
		}
		protected internal override string GetUserLocation()
		{
			// The location comes from the configuration service's base user path, not from the
			// configuration location service.
			return mConfigurationService.GetBaseUserPath();
		}
	}
}
