using System.Collections.Generic;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Creates workspaces and rehaestro files and adds them to the workspace
    /// </summary>
    public interface IWorkspaceCreator
    {
        /// <summary>
        /// Creates a new workspace
        /// </summary>
        /// <param name="template">The template to use</param>
        /// <param name="workspaceFile">The workspace file name</param>
        /// <returns></returns>
        bool CreateWorkspace(TemplateModel template, string workspaceFile);

        /// <summary>
        /// Creates a file based on the provided template.
        /// </summary>
        string CreateFile(TemplateModel template, string directory);

        /// <summary>
        /// Creates a file based on the provided template.
        /// </summary>
        string CreateFile(TemplateModel template, string directory, bool addToWorkspace, IDictionary<string, string> replacements);
    }
}
