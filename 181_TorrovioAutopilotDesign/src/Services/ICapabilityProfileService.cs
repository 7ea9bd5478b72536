using System.Collections.Generic;
using System.Text.Json;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Encapsulates the logic for understanding profiles and how to ask for capabilities.
/// </summary>
public interface ICapabilityProfileService
{
    /// <summary>
    /// Gets a readonly list of capability profile names.
    /// </summary>
    public IEnumerable<string> GetCapabilityProfileNames();

    /// <summary>
    /// Gets the capability profile for the given name.
    /// </summary>
    /// <param name="name">Name of the capability profile to locate.</param>
    /// <returns>The profile with the given name, or null if not found.</returns>
    CapabilityProfile? GetCapabilityProfile(string name);

    /// <summary>
    /// Gets the capability profile for the given capability.
    /// </summary>
    /// <param name="capability">Capability whose profile to locate.</param>
    /// <returns>The profile matching the given capability, or null if not found.</returns>
    CapabilityProfile? GetCapabilityProfile(ICapability capability);

    /// <summary>
    /// Gets the capability profile name for the given capability.
    /// </summary>
    /// <param name="capability">Capability whose name to locate.</param>
    /// <returns>The name for the given capability, or null if not found.</returns>
    string? GetCapabilityName(ICapability capability);

    /// <summary>
    /// Gets the capability name for the given profile.
    /// </summary>
    /// <param name="profile">The profile to find a name for.</param>
    /// <returns>The capability name, or null if not found.</returns>
    string? GetCapabilityProfileName(CapabilityProfile profile);

    /// <summary>
    /// Gets a collection of capability profiles.
    /// </summary>
    /// <returns>An enumerable of all capability profiles.</returns>
    IEnumerable<CapabilityProfile> GetCapabilityProfiles();

    /// <summary>
    /// Gets a JSON representation of the capability profiles.
    /// </summary>
    /// <returns>JSON string of all capability information.</returns>
    string GetCapabilitiesJson();
}
