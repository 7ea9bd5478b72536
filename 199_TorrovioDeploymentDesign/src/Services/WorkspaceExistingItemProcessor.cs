/*
 * Finds the xray files under a workspace path and, when an item's identity changes, runs the xray
 * asset finalizer if any given file path contains the _xray_ marker. GetFiles tags each found file
 * with that marker as its dictionary value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Deployment.Design.AssetFinalizers;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deployment.Design.Services;

[Service(typeof(IWorkspaceExistingItemProcessor), ServiceType.Singleton, SupportedContainers.Studio)]
public class WorkspaceExistingItemProcessor : IWorkspaceExistingItemProcessor
{
	private readonly IDIProvider mDIProvider;

	private readonly IXrayAssetFinalizer mXrayAssetFinalizer;

	public WorkspaceExistingItemProcessor(IDIProvider diProvider, IXrayAssetFinalizer xrayAssetFinalizer)
	{
		mDIProvider = diProvider;
		mXrayAssetFinalizer = xrayAssetFinalizer;
	}

	public IDictionary<string, string> GetFiles(string path)
	{
		if (string.IsNullOrWhiteSpace(path))
		{
			throw new ArgumentNullException("path");
		}
		// The resolver is fetched from the provider on every call.
		IXrayFileResolverService instance = mDIProvider.GetInstance<IXrayFileResolverService>();
		IEnumerable<string> xrayFiles = instance.GetXrayFiles(path);
		if (xrayFiles == null)
		{
			return null;
		}
		// ToDictionary throws if the resolver yields the same path twice.
		return xrayFiles.ToDictionary((string f) => f, (string xrayFile) => "_xray_");
	}

	public void ProcessFiles(IEnumerable<string> files, string oldId, string newId)
	{
		if (files == null)
		{
			throw new ArgumentNullException("files");
		}
		if (string.IsNullOrWhiteSpace(oldId))
		{
			throw new ArgumentNullException("oldId");
		}
		if (string.IsNullOrWhiteSpace(newId))
		{
			throw new ArgumentNullException("newId");
		}
		// The finalizer runs at most once, however many paths match, and receives both identities
		// wrapped as ComponentIdentity.
		if (files.Any((string f) => f.Contains("_xray_")))
		{
			mXrayAssetFinalizer.FinalizeAsset(new ComponentIdentity(oldId), new ComponentIdentity(newId));
		}
	}
}
