using Torrovio.Core.Shared;
using Torrovio.Studio.Shared.Models;
using System.Collections.Generic;

namespace Torrovio.Studio.Workspace
{
	/// <summary>
	/// Represents methods for creating workspaces in Autopilot Development.
	/// </summary>
	public interface IWorkspaceCreator
	{
		/// <summary>Creates a workspace based on the specified template.</summary>
		/// <param name="template">The template file used to base the workspace.</param>
		/// <param name="workspaceFile">Full pathname of the workspace file to create.</param>
		/// <returns>true if it succeeds, false if it fails.</returns>
		bool CreateWorkspace(TemplateModel template, string workspaceFile);

		/// <summary>Creates a file in the specified directory using the specified template.</summary>
		/// <param name="template">The template.</param>
		/// <param name="directory">Pathname of the directory.</param>
		/// <returns>The full pathname where the file was created.</returns>
		string CreateFile(TemplateModel template, string directory);

		/// <summary>Creates a file in the specified directory using the specified template.</summary>
		/// <param name="template">The template.</param>
		/// <param name="directory">Pathname of the directory.</param>
		/// <param name="addToWorkspace">true to add to the workspace.</param>
		/// <param name="replacements">The replacements.</param>
		/// <returns>The full pathname where the file was created.</returns>
		string CreateFile(TemplateModel template, string directory, bool addToWorkspace, IDictionary<string, string> replacements);

		/// <summary>Creates a file in the specified directory using the specified template.</summary>
		/// <param name="template">The template.</param>
		/// <param name="directory">Pathname of the directory.</param>
		/// <param name="addToWorkspace">Determines if the new item should be added to the workspace.</param>
		/// <param name="replacements">The replacements.</param>
		/// <param name="parameters">Options for controlling the operation.</param>
		/// <returns>The full pathname where the file was created.</returns>
		string CreateFile(TemplateModel template, string directory, bool addToWorkspace, IDictionary<string, string> replacements, IDictionary<string, string> parameters);
	}
}
