using System.Collections.Generic;

namespace Torrovio.Studio.Services
{
	/// <summary>Represents the workspace sample service.</summary>
	public interface IWorkspaceSampleService
	{
		/// <summary>Gets the sample projects.</summary>
		/// <returns>The sample projects.</returns>
		IEnumerable<string> GetSampleProjects();

		/// <summary>Copies the sample project to a specified path and starts a window to select application.</summary>
		/// <param name="path">Path to the sample project.</param>
		/// <param name="header">The name of the sample project.</param>
		/// <returns>Path to the copied project</returns>
		string CopySampleProject(string path, string header);
	}
}
