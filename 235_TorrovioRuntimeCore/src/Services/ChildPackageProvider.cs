/*
 * Loads the packages embedded in the current runtime package, either one level deep or
 * recursively. Each embedded package is found through a manifest entry of type Package, opened as
 * a stream by its file id and turned into a runtime package by the package loader. The first level
 * is strict and throws on any failure, while deeper levels log errors and skip the failing branch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Torrovio.Core;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IChildPackageProvider), ServiceType.Replaceable, SupportedContainers.RobotPackage)]
public class ChildPackageProvider(IRuntimePackage runtimePackage, IPackageLoader packageLoader, ILogger logger) : IChildPackageProvider
{
	private readonly IRuntimePackage mRuntimePackage = runtimePackage;

	private readonly IPackageLoader mPackageLoader = packageLoader;

	private readonly ILogger mLogger = logger;

	public IEnumerable<IRuntimePackage> GetChildPackages()
	{
		PackageManifest manifest = mRuntimePackage.GetManifest(throwIfNotFound: false);
		// A missing manifest yields null here; that case and a manifest with no package files both
		// return an empty sequence.
		IEnumerable<FileManifest> packageFiles = manifest?.Files.Where((FileManifest f) => f.FileType == PackageFileType.Package);
		if (packageFiles == null || !packageFiles.Any())
		{
			return Enumerable.Empty<IRuntimePackage>();
		}
		// Packages load in manifest order, and one missing stream or failed load throws before any
		// result is returned.
		List<IRuntimePackage> childPackages = new List<IRuntimePackage>();
		foreach (FileManifest packageFile in packageFiles)
		{
			Stream stream;
			if (!mRuntimePackage.TryGetStreamById(packageFile.Id, out stream))
			{
				throw new ApplicationException("Unable to get stream for File ID: " + packageFile.Id);
			}
			if (!mPackageLoader.TryLoadPackage(stream, packageFile.File, out var package))
			{
				throw new ApplicationException("Failed to load child package: '" + packageFile.File + "'");
			}
			childPackages.Add(package);
		}
		return childPackages;
	}

	/// <summary>
	/// Result order is depth first, parent before children: top-level A holding B, where B holds C,
	/// plus a second top-level D, gives A, B, C, D.
	/// </summary>
	public IEnumerable<IRuntimePackage> GetAllChildPackages()
	{
		List<IRuntimePackage> allChildPackages = new List<IRuntimePackage>();
		foreach (IRuntimePackage childPackage in GetChildPackages())
		{
			CollectChildPackages(childPackage, allChildPackages);
		}
		return allChildPackages;
	}

	private void CollectChildPackages(IRuntimePackage package, List<IRuntimePackage> collectedPackages)
	{
		// The package is added before its manifest is read, so a package whose manifest fails
		// still appears in the result, only without its children.
		collectedPackages.Add(package);
		PackageManifest manifest;
		try
		{
			manifest = package.GetManifest(throwIfNotFound: true);
		}
		catch (Exception exception)
		{
			mLogger.LogError<ChildPackageProvider>(RuntimeLoggerConsts.RUNTIME, exception, "Error getting manifest for package '" + package.Name + "' while collecting nested child packages.");
			return;
		}
		foreach (FileManifest item in manifest.Files.Where((FileManifest f) => f.FileType == PackageFileType.Package))
		{
			try
			{
				Stream stream;
				if (!package.TryGetStreamById(item.Id, out stream))
				{
					throw new ApplicationException("Unable to get stream for nested package file ID: " + item.Id);
				}
				if (!mPackageLoader.TryLoadPackage(stream, item.File, out var nestedPackage))
				{
					throw new ApplicationException("Failed to load nested package: '" + item.File + "'");
				}
				CollectChildPackages(nestedPackage, collectedPackages);
			}
			catch (Exception exception)
			{
				mLogger.LogError<ChildPackageProvider>(RuntimeLoggerConsts.RUNTIME, exception, $"Error processing nested package '{item.File}' in package '{package.Name}'.");
			}
		}
	}
}
