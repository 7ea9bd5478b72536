/*
 * Per-asset settings. Version defaults to 1.0 and VersionHistory to an empty list, so neither is
 * null after construction.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Deployment.Design.Models;

[DebuggerDisplay("{Version,nq}")]
public class AssetSettingsModel
{
	public string AssetId { get; set; }
	public string Version { get; set; } = "1.0";
	public string BasedOnVersion { get; set; }
	public List<string> VersionHistory { get; set; } = [];
}
