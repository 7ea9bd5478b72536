using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace.Templates
{
	/// <summary>
	/// Represents a template post processor
	/// </summary>
	public interface ITemplatePostProcessor
	{
		/// <summary>Post process the given file using the given item.</summary>
		/// <param name="path">Full pathname of the file.</param>
		/// <param name="item">The item.</param>
		void PostProcess(string path, TemplateItemModel item);
	}
}
