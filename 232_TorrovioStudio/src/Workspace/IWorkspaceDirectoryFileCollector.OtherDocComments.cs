using Torrovio.Core.Shared.Services;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents the workspace directory and file collector service.</summary>
	public interface IWorkspaceDirectoryFileCollector : IDirectoryFileCollector
	{
		/// <summary>Initializes the service.</summary>
		void Initialize();
	}
}
