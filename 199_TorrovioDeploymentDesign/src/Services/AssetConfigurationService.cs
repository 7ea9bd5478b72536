/*
 * Resolves the configured asset folder. It loads the "Shell" configuration, expands environment
 * variables in its asset path, makes that path absolute and caches it, then checks on every call
 * that the folder still exists. IsConfigured only tests whether that result is non-empty.
 */
using System;
using Torrovio.Core.Shared.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Service that retrieves shell setting information about the asset path
	/// </summary>
	[Service(typeof(IAssetConfigurationService), ServiceType.Factory, SupportedContainers.MdiClient)]
	public class AssetConfigurationService : IAssetConfigurationService
	{
		readonly IDirectoryService mDirectoryService;
		readonly IConfigurationService mConfigurationService;
		/// <summary>
		/// Cached absolute asset path, set on the first successful load and reused afterwards
		/// without reading the configuration again.
		/// </summary>
		string mAssetPath;

		public AssetConfigurationService(IDirectoryService directoryService, IConfigurationService configurationService)
		{
			mDirectoryService = directoryService;
			mConfigurationService = configurationService;
		}

		/// <summary>
		/// Returns whether the asset sciprt has been configured
		/// </summary>
		/// <returns>True if there is an valid folder path to an asset</returns>
		public bool IsConfigured()
		{
			return !String.IsNullOrEmpty(GetAssetPath());
		}

		/// <summary>
		/// Returns the asset path from the shell configuration if it is true
		/// </summary>
		/// <returns>The asset path or null if the shell is not configured or the folder path is not valid</returns>
		public string GetAssetPath()
		{
			// A failed load or an empty configured path returns early and leaves the cache empty,
			// so the next call tries the configuration again.
			if (string.IsNullOrWhiteSpace(mAssetPath))
			{
				ShellConfigModel shellConfigModel;
				if (!mConfigurationService.Load("Shell", out shellConfigModel))
				{
					return null;
				}

				if (String.IsNullOrEmpty(shellConfigModel.AssetPath))
				{
					return null;
				}

				// attempt to resolve the path
				mAssetPath =
					System.IO.Path.GetFullPath(Environment.ExpandEnvironmentVariables(shellConfigModel.AssetPath));
			}

			// This check runs on every call, even with a cached path, so a folder removed after
			// resolution makes this return null while the cached path is kept.
			if (!mDirectoryService.DirectoryExists(mAssetPath))
			{
				return null;
			}

			return mAssetPath;
		}
	}
}
