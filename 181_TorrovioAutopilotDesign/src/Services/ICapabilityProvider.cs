using System;
using System.Collections.Generic;

using Torrovio.Autopilot.Design.Capabilities;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides capabilities by name.
/// </summary>
public interface ICapabilityProvider
{
    /// <summary>
    /// Gets all capability types supported.
    /// </summary>
    /// <returns>Enumerable of supported <see cref="Type"/>s.</returns>
    IEnumerable<Type> GetCapabilityTypes();

    /// <summary>
    /// Gets a capability of any type listed in <see cref="GetCapabilityTypes"/>.
    /// </summary>
    /// <param name="capabilityName">Name of capability.</param>
    /// <returns>The capability.</returns>
    ICapability? GetCapability(string capabilityName);
}
