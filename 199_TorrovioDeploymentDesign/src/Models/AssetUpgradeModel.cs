/*
 * Bindable entry describing an asset's upgrade state: identity, path, System.Version, type, usage
 * count and update availability, with no change notifications.
 */
using System;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Deployment.Design.Models;

public class AssetUpgradeModel : ModelBindableBase
{
	public string Id { get; set; }
	public string Name { get; set; }
	public string Path { get; set; }
	public Version Version { get; set; }
	public PackageType Type { get; set; }
	public int Usages { get; set; }
	public bool IsUpdateAvailable { get; set; }
}
