namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;

/// <summary>
/// Sets up, at start-up, the services that load the environment service's options.
/// </summary>
public interface IOptionInitializationService
{
}
