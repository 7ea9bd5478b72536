/*
 * Maps between capability names, profiles and capability instances using the library returned by
 * the loader. It fetches that library on every call and keeps no copy of its own. Profile names
 * are the keys of the library's Capabilities dictionary. An instance's name is its runtime type
 * name with a trailing "Capability" removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.RaltaRix;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
///     Represents a profile service for capabilities.
/// </summary>
[Service(typeof(ICapabilityProfileService), ServiceType = ServiceType.Singleton,
    Containers = SupportedContainers.DOT_NET)]
public class CapabilityProfileService : ICapabilityProfileService
{
    /// <summary>
    ///     The suffix of capability type names.
    /// </summary>
    private const string CAPABILITY_SUFFIX = "Capability";

    /// <summary>
    ///     Initializes a new instance of the <see cref="CapabilityProfileService" /> class.
    /// </summary>
    /// <param name="capabilityLibraryLoader">The capability library loader.</param>
    /// <param name="serializerService">The serializer service.</param>
    public CapabilityProfileService(ICapabilityLibraryLoader capabilityLibraryLoader,
        Shared.ISerializerService serializerService)
    {
        mCapabilityLibraryLoader = capabilityLibraryLoader;
        mSerializerService = serializerService;
    }

    /// <inheritdoc />
    public string GetCapabilityName(ICapability capability)
    {
        ArgumentNullException.ThrowIfNull(capability);

        // Uses the concrete runtime type, so for example an instance of ChatCapability gives
        // "Chat". A type name without the suffix is returned unchanged, and the suffix check is
        // ordinal and case-sensitive.
        string typeName = capability.GetType().Name;
        if (typeName.EndsWith(CAPABILITY_SUFFIX, StringComparison.Ordinal))
        {
            typeName = typeName[..^CAPABILITY_SUFFIX.Length];
        }

        return typeName;
    }

    /// <inheritdoc />
    public CapabilityProfile GetCapabilityProfile(ICapability capability)
    {
        ArgumentNullException.ThrowIfNull(capability);
        string name = GetCapabilityName(capability);
        return GetCapabilityProfile(name);
    }

    /// <inheritdoc />
    public string GetCapabilityProfileName(CapabilityProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        CapabilityLibrary capabilityLibrary = mCapabilityLibraryLoader.GetCapabilityLibrary();
        // Returns null for a profile that is not in the library; otherwise the values are scanned
        // a second time to find its key.
        if (!capabilityLibrary.Capabilities.ContainsValue(profile))
        {
            return null;
        }

        return capabilityLibrary.Capabilities.First(c => c.Value == profile).Key;
    }

    /// <inheritdoc />
    public IEnumerable<string> GetCapabilityProfileNames()
    {
        CapabilityLibrary capabilityLibrary = mCapabilityLibraryLoader.GetCapabilityLibrary();
        // The enumeration order of these keys decides which profile wins a local match and which
        // profile serves as the fallback default in the manager.
        return capabilityLibrary.Capabilities.Keys;
    }

    /// <inheritdoc />
    public CapabilityProfile GetCapabilityProfile(string name)
    {
        // Empty names throw, while unknown names return null so callers can treat them as not
        // found.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        CapabilityLibrary capabilityLibrary = mCapabilityLibraryLoader.GetCapabilityLibrary();
        if (!capabilityLibrary.Capabilities.TryGetValue(name, out CapabilityProfile value))
        {
            return null;
        }

        return value;
    }

    /// <inheritdoc />
    public IEnumerable<CapabilityProfile> GetCapabilityProfiles()
    {
        CapabilityLibrary capabilityLibrary = mCapabilityLibraryLoader.GetCapabilityLibrary();
        return capabilityLibrary.Capabilities.Values;
    }

    /// <inheritdoc />
    public string GetCapabilitiesJson()
    {
        CapabilityLibrary capabilityLibrary = mCapabilityLibraryLoader.GetCapabilityLibrary();
        // The whole library is serialized, and the manager sends that text to the prompt engine as
        // the list of capabilities to choose from.
        return mSerializerService.Serialize(capabilityLibrary);
    }

    #region Private Members

    private readonly ICapabilityLibraryLoader mCapabilityLibraryLoader;
    private readonly Shared.ISerializerService mSerializerService;

    #endregion
}
