/*
 * Holds an asset's name, path, identifiers, version and runtime version as plain settable
 * properties.
 */
using System;

namespace Torrovio.RaltaRix.Design.Models;

public class AssetInformation
{
    public string Name { get; set; }

    public string Path { get; set; }

    public string Id { get; set; }

    public string ManifestId { get; set; }

    public Version Version { get; set; }

    public Version RuntimeVersion { get; set; }
}
