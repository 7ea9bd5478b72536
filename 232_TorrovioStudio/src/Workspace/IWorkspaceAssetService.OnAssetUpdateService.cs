using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace asset services</summary>
	public interface IWorkspaceAssetService : IWorkspaceAssetUpdateService
	{
		/// <summary>Adds an asset.</summary>
		void AddAsset();

		/// <summary>Adds an asset.</summary>
		/// <param name="path">The path to the asset.</param>
		void AddAsset(string path);

		/// <summary>Query if a particular asset exists.</summary>
		/// <param name="path">The path to the asset.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool AssetExists(string path);
	}
}
