/*
 * Specializes the shared log options page for the Studio container, registered there as a
 * singleton. It passes its services unchanged to the base and supplies the two values the base
 * asks for: a fixed log configuration file name and the user path taken from the configuration
 * service.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Options.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.ViewModels;

/// <summary>
///     <para>
///         ViewModel definition to be used for a Log Options page
///     </para>
/// </summary>
[Service(typeof(StudioLogOptionsViewModel), ServiceType.Singleton, SupportedContainers.Studio)]
public class StudioLogOptionsViewModel : LogOptionsViewModel
{
    /// <summary>
    /// This constructor leaves every service unset, so only the injecting constructor yields a
    /// usable instance.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public StudioLogOptionsViewModel()
    {
    }

    public StudioLogOptionsViewModel(ICommandFactory commandFactory,
        IOptionsService optionsService,
        IStudioLogConfigService runtimeLogConfigManager,
        IConfigurationLocationService configurationLocationService,
        IConfigurationService configurationService,
        IFileService fileService)
        : base(commandFactory, optionsService, runtimeLogConfigManager, configurationLocationService,
            configurationService, fileService)
    {
    }

    /// <summary>
    /// Always returns the same file name whatever the configuration holds.
    /// </summary>
    protected internal override string GetLogFileName()
    {
        return "TorrovioStudioConfig.json";
    }

    protected internal override string GetUserLocation()
    {
        // Reads the configuration service field inherited from the base class, which the injecting
        // constructor fills.
        return mConfigurationService.GetUserPath();
    }
}
