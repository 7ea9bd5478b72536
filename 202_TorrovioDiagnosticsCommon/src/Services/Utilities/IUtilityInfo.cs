namespace Torrovio.Diagnostics.Common.Services.Utilities;

/// <summary>
/// Provides metadata information about a utility service.
/// </summary>
public interface IUtilityInfo
{
    /// <summary>
    /// Gets the type of the utility service.
    /// </summary>
    Type Type { get; }

    /// <summary>
    /// Gets the flag used to identify the utility.
    /// </summary>
    string? Flag { get; }

    /// <summary>
    /// Gets the full name of the utility.
    /// </summary>
    string? Name { get; }

    /// <summary>
    /// Gets the shorter name of the utility.
    /// </summary>
    string? ShortName { get; }

    /// <summary>
    /// Gets the image source used for the utility.
    /// </summary>
    string? ImageSource { get; }

    /// <summary>
    /// Gets a description of the utility's functionality.
    /// </summary>
    string? Description { get; }

    /// <summary>
    /// Gets the UtilityType enum for the utility's functionality.
    /// </summary>
    UtilityType UtilityType { get; }
}
