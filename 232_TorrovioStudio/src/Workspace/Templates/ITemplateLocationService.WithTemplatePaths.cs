using Torrovio.Core.Shared;
using Torrovio.Studio.Shared.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrovio.Studio.Workspace.Templates
{
	/// <summary>Represents a service for accessing the template locations.</summary>
	public interface ITemplateLocationService
	{
		/// <summary>
		/// Event queue for all listeners interested in TemplateChanged events.
		/// </summary>
		event EventHandler<FileSystemEventArgs> TemplateChanged;

		/// <summary>Get the paths that contain the specified template type.</summary>
		/// <param name="templateType">Type of the template.</param>
		/// <returns>A collection of paths containing the template type.</returns>
		IEnumerable<string> GetTemplatePaths(TemplateType templateType);

		/// <summary>Gets the configured template paths.</summary>
		/// <param name="templateItemType">Type of the template item.</param>
		/// <returns>The configured template paths.</returns>
		IEnumerable<string> GetConfiguredTemplatePaths(TemplateItemType templateItemType);
	}
}
