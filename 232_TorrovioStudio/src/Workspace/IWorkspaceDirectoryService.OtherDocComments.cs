using Torrovio.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Represents directory services associated with the current workspace.
	/// </summary>
	public interface IWorkspaceDirectoryService : IDirectoryService
	{
		/// <summary>Initializes the service.</summary>
		void Initialize();
	}
}
