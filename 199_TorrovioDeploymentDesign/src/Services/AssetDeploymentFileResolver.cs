/*
 * Supplies the package builder with the files that make up one asset, all found through the
 * workspace index from the path of the asset's own file. Initialize stores the identity every
 * query uses. RootDirectory and GetDesignComponentFiles call VerifyInitialized and throw until it
 * has been set. The queries return deferred LINQ sequences, so the file-type checks run only when
 * the caller enumerates them.
 */
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Deployment.Design.Services
{
	/// <summary>
	/// Resolves files to be included in an asset deployment service
	/// </summary>
	[Service(typeof(IAssetDeploymentFileResolver), ServiceType.Factory, SupportedContainers.MdiClient)]
	public class AssetDeploymentFileResolver : IAssetDeploymentFileResolver
	{
		readonly IWorkspaceIndexService mWorkspaceIndexService;
		readonly IFileSupportService mFileSupportService;
		/// <summary>
		/// Empty until Initialize is called; a later Initialize call replaces it, which points the
		/// same instance at another asset.
		/// </summary>
		global::RaltaRix.Design.ComponentIdentity mAssetId;

		public AssetDeploymentFileResolver(IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mFileSupportService = fileSupportService;
		}

		/// <summary>
		/// Initializes the resolver with an asset ID
		/// This will return all items in the folder associated with this asset ID
		/// </summary>
		/// <param name="assetId">An identity representing an asset</param>
		public void Initialize(global::RaltaRix.Design.ComponentIdentity assetId)
		{
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(assetId))
			{
				throw new ArgumentNullException("assetId");
			}

			mAssetId = assetId;
		}

		/// <summary>
		/// Returns true if this resolver is looking at the contents of an asset
		/// </summary>
		public bool IsAssetDeployment
		{
			// Constant: this resolver always describes an asset deployment.
			get { return true; }
		}

		/// <summary>
		/// Returns the root directory of the asset
		/// </summary>
		public string RootDirectory
		{
			get
			{
				VerifyInitialized();

				// get the design component file name
				FileInformation fileInformation = mWorkspaceIndexService.GetFileById(mAssetId.ToString());
				return Path.GetDirectoryName(fileInformation.Path);
			}
		}

		/// <summary>
		/// Returns all the design component files in an asset folder
		/// </summary>
		public IEnumerable<FileInformation> GetDesignComponentFiles()
		{
			VerifyInitialized();
			FileInformation fileInformation = mWorkspaceIndexService.GetFileById(mAssetId.ToString());
			// Keeps only those container files under the asset's path that the index tags as
			// design components.
			return mWorkspaceIndexService.GetContainerFiles(fileInformation.Path).Where(f => f.Type == DesignerType.DesignComponent);
		}

		/// <summary>
		/// Returns all <see cref="FileInformation"/> objects representing files that could own X-Ray files.
		/// </summary>
		/// <returns>
		/// Returns all <see cref="FileInformation"/> objects representing files that could own X-Ray files.
		/// </returns>
		public IEnumerable<FileInformation> GetPotentialXrayFileOwners()
		{
			// Narrows the design component files to those the file support service classifies as
			// adapters.
			return GetDesignComponentFiles().Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.Adapter);
		}

		public IEnumerable<DeploymentFileInfo> GetNonDesignComponentFileInfos()
		{
			FileInformation fileInformation = mWorkspaceIndexService.GetFileById(mAssetId.ToString());
			// Container files classified as project assets are wrapped as support files for the
			// package.
			return mWorkspaceIndexService.GetContainerFiles(fileInformation.Path).
				Where(file=>mFileSupportService.GetFileType(file.Path) == KnownFileType.ProjectAsset).
				Select(file => new DeploymentFileInfo
				{
					PackageFileType = PackageFileType.SupportFile,
					FileInformation = file
				});
		}

		public IEnumerable<string> GetAllFiles()
		{
			FileInformation fileInformation = mWorkspaceIndexService.GetFileById(mAssetId.ToString());
			// An asset unknown to the index yields an empty sequence rather than an exception.
			if (fileInformation == null)
			{
				return new string[]{};
			}
			
			return mWorkspaceIndexService.GetAllFiles(fileInformation.Path).Select(f => f.Path);
		}

		private void VerifyInitialized()
		{
			if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(mAssetId))
			{
				// Raised for any query made before Initialize has stored a non-empty identity.
				throw new ApplicationException("Service is not initialized");
			}
		}
	}
}
