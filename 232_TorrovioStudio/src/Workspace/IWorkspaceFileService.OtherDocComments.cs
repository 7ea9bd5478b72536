using Torrovio.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace file service.</summary>
	public interface IWorkspaceFileService : IFileService
	{
		/// <summary>Initializes the file service.</summary>
		void Initialize();
	}
}
