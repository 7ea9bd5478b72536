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
		IEnumerable<FileManifest> enumerable = manifest?.Files.Where((FileManifest f) => f.FileType == PackageFileType.Package);
		if (enumerable == null || !enumerable.Any())
		{
			return Enumerable.Empty<IRuntimePackage>();
		}
		List<IRuntimePackage> list = new List<IRuntimePackage>();
		foreach (FileManifest item in enumerable)
		{
			Stream stream;
			if (!mRuntimePackage.TryGetStreamById(item.Id, out stream))
			{
				throw new ApplicationException("Unable to get stream for File ID: " + item.Id);
			}
			if (!mPackageLoader.TryLoadPackage(stream, item.File, out var package))
			{
				throw new ApplicationException("Failed to load child package: '" + item.File + "'");
			}
			list.Add(package);
		}
		return list;
	}

	public IEnumerable<IRuntimePackage> GetAllChildPackages()
	{
		List<IRuntimePackage> list = new List<IRuntimePackage>();
		foreach (IRuntimePackage childPackage in GetChildPackages())
		{
			CollectChildPackages(childPackage, list);
		}
		return list;
	}

	private void CollectChildPackages(IRuntimePackage package, List<IRuntimePackage> collectedPackages)
	{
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
