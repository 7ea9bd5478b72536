using Torrovio.Diagnostics.Common.Services.Utilities;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Provides metadata information about a service.
/// </summary>
public interface IServiceInfo
{
    /// <summary>
    /// Gets the type of the service.
    /// </summary>
    Type Type { get; }

    /// <summary>
    /// Gets the flag used to identify the service.
    /// </summary>
    string Flag { get; }

    /// <summary>
    /// Gets the full name of the service.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the shorter name of the service.
    /// </summary>
    string ShortName { get; }

    /// <summary>
    /// Gets the image source used for the service.
    /// </summary>
    string ImageSource { get; }

    /// <summary>
    /// Gets the utilities
    /// </summary>
    List<IUtilityInfo> Utilities { get; }

    /// <summary>
    /// Gets a description of the service.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets the utility info instance for a given utility type.
    /// </summary>
    /// <param name="utilityType">Type of utility.</param>
    /// <returns>Utility info or null.</returns>
    IUtilityInfo GetUtilityInfo(Type utilityType);
}
