/*
 * Bindable description of one asset package: its name, type, versions, id and description. The
 * properties are plain auto-properties and raise no change notifications.
 */
using System.Diagnostics;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Deployment.Design.Models;

[DebuggerDisplay("{PackageName,nq}, {PackageType,nq}, {PackageVersion,nq}, {(IsLocal ? \"Local\" : \"Remote\"),nq}")]
public class AssetItemModel : ModelBindableBase
{
	public string PackageName { get; set; }

	public string PackageType { get; set; }

	public string DisplayPackageType { get; set; }

	public string PackageVersion { get; set; }

	public string RuntimeVersion { get; set; }

	public string PackageId { get; set; }

	public string Description { get; set; }
}
