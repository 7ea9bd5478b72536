using Torrovio.Core.Shared;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Represents methods for adding existing items to the current workspace,
	/// </summary>
	public interface IWorkspaceExistingItemCreator
	{
		/// <summary>
		/// Creates a copy of an existing file and creates a workspace item for the new file.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <param name="path">Full pathname of the existing file.</param>
		/// <param name="name">The item name.</param>
		/// <param name="generateNewId">Determines if a new id should be generated for the new file.</param>
		/// <param name="includeChildFiles">Determines if child files should be added.</param>
		/// <returns>The full pathname of the new file.</returns>
		string AddExistingFile(string directory, string path, string name, bool generateNewId, bool includeChildFiles);

		/// <summary>
		/// Creates a copy of an existing miscellaneous file and creates a workspace item for the new file.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <param name="path">Full pathname of the existing file.</param>
		/// <param name="name">The item name.</param>
		/// <returns>The full pathname of the new file.</returns>
		string AddExistingMiscellaneousFile(string directory, string path, string name);
	}
}
