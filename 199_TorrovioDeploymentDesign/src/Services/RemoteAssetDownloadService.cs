/*
 * Fetches asset lists and version lists from a package server, and downloads assets from it, but
 * only while the server connection service reports a connection. Each query returns false with a
 * fixed error message when disconnected. Otherwise it returns true and hands out the server
 * results through out parameters. The three supported file types appear both as an array for
 * per-type version queries and as a comma-joined string for the asset query, and both must list
 * the same types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Server;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Deployment.Design.Services;

[Service(typeof(IRemoteAssetDownloadService), ServiceType.Singleton, SupportedContainers.Studio)]
public class RemoteAssetDownloadService : IRemoteAssetDownloadService, IAssetDownloadService
{
	private const string SERVER_CONNECTION_ERROR = "Server not connected.";

	private readonly IServerConnectionService mServerConnectionService;

	private readonly IPackageServerClient mPackageServerClient;

	/// <summary>
	/// GetAssetVersions queries these in this order, one server call per type.
	/// </summary>
	private readonly KnownFileType[] mSupportedFileTypes = new KnownFileType[3]
	{
		KnownFileType.ExtendedData,
		KnownFileType.AddIn,
		KnownFileType.UiAsset
	};

	public RemoteAssetDownloadService(IServerConnectionService serverConnectionService, IPackageServerClient packageServerClient)
	{
		mServerConnectionService = serverConnectionService;
		mPackageServerClient = packageServerClient;
	}

	public string GetDescription()
	{
		return "Robot Manager assets";
	}

	public bool GetAssets(IEnumerable<string> robotStudioVersions, out IEnumerable<PackageAsset> assets, out string errorMessage)
	{
		if (robotStudioVersions == null)
		{
			throw new ArgumentNullException("robotStudioVersions");
		}
		List<PackageAsset> packageAssetList = new List<PackageAsset>();
		// The out list is assigned before the connection check, so callers get an empty list,
		// never null, even on failure.
		assets = packageAssetList;
		errorMessage = string.Empty;
		if (!mServerConnectionService.IsConnected)
		{
			errorMessage = SERVER_CONNECTION_ERROR;
			return false;
		}
		IEnumerable<PackageAsset> packageAssets = mPackageServerClient.GetAssets(robotStudioVersions, GetSupportedAssetTypes());
		// A null server result leaves the list empty but still counts as success.
		if (packageAssets != null)
		{
			packageAssetList.AddRange(packageAssets);
		}
		return true;
	}

	public bool GetAssetVersions(string packageId, out IEnumerable<PackageAssetVersion> assetVersions, out string errorMessage)
	{
		// Whitespace-only ids throw as well as null or empty ones.
		if (string.IsNullOrWhiteSpace(packageId))
		{
			throw new ArgumentNullException("packageId");
		}
		List<PackageAssetVersion> packageAssetVersionList = new List<PackageAssetVersion>();
		assetVersions = packageAssetVersionList;
		errorMessage = string.Empty;
		if (!mServerConnectionService.IsConnected)
		{
			errorMessage = SERVER_CONNECTION_ERROR;
			return false;
		}
		foreach (KnownFileType type in mSupportedFileTypes)
		{
			IEnumerable<PackageAssetVersion> packageAssetVersions = mPackageServerClient.GetAssetVersions(packageId, EnumExtensions.GetEnumDescription(type));
			// Results from all three types are concatenated; a type with no versions adds nothing.
			if (packageAssetVersions != null && packageAssetVersions.Any())
			{
				packageAssetVersionList.AddRange(packageAssetVersions);
			}
		}
		return true;
	}

	public bool DownloadAsset(string packageId, string packageVersion, string packageName, string filePath, string assetType, out string errorMessage)
	{
		if (string.IsNullOrWhiteSpace(packageId))
		{
			throw new ArgumentNullException("packageId");
		}
		if (string.IsNullOrWhiteSpace(packageVersion))
		{
			throw new ArgumentNullException("packageVersion");
		}
		if (string.IsNullOrWhiteSpace(packageName))
		{
			throw new ArgumentNullException("packageName");
		}
		if (string.IsNullOrWhiteSpace(filePath))
		{
			throw new ArgumentNullException("filePath");
		}
		if (string.IsNullOrWhiteSpace(assetType))
		{
			throw new ArgumentNullException("assetType");
		}
		// On success errorMessage stays empty, and the return value is the server client's own
		// result.
		errorMessage = string.Empty;
		if (!mServerConnectionService.IsConnected)
		{
			errorMessage = SERVER_CONNECTION_ERROR;
			return false;
		}
		return mPackageServerClient.DownloadAsset(packageId, packageVersion, filePath, assetType);
	}

	protected internal string GetSupportedAssetTypes()
	{
		// Produces the descriptions of the same three types joined by commas with no spaces.
		return $"{EnumExtensions.GetEnumDescription(KnownFileType.ExtendedData)},{EnumExtensions.GetEnumDescription(KnownFileType.AddIn)},{EnumExtensions.GetEnumDescription(KnownFileType.UiAsset)}";
	}
}
