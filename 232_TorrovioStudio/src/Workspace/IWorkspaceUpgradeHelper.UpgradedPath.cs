namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents workspace upgrade helper.</summary>
	public interface IWorkspaceUpgradeHelper
	{
		/// <summary>Uprade the current workspace.</summary>
		/// <param name="path">Full path to the workspace file.</param>
		/// <param name="upgradedProjectPath">Full path to the upgraded project.</param>
		/// <returns><b>true</b> if the workspace was upgraded otherwise <b>false</b>.</returns>
		bool Upgrade(string path, out string upgradedProjectPath);
	}
}
