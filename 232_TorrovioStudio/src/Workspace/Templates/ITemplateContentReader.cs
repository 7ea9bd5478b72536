using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace.Templates
{
	/// <summary>Represents the service methods for reading the workspace content</summary>
	public interface ITemplateContentReader
	{
		/// <summary>Read the contents of the template</summary>
		/// <param name="template">The model of the template to read.</param>
		void ReadContent(TemplateModel template);
	}
}
