using Torrovio.Core.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>Represents a workspace file matcher service.</summary>
	public interface IWorkspaceFileMatcher
	{
		/// <summary>Query if 'path' is matched.</summary>
		/// <param name="path">The path.</param>
		/// <returns>true if matched, false if not.</returns>
		bool IsMatched(string path);
	}
}
