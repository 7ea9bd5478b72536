using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Makes a workspace file from a template (by the template's id) in a directory of the workspace.
    /// </summary>
    public interface IWorkspaceFileCreator
    {
        /// <summary>
        /// Creates the file and returns its path, which may differ from the name asked for (null when nothing was made).
        /// </summary>
        /// <param name="templateId">The template's id.</param>
        /// <param name="fileName">The file name asked for, or null for the template's own.</param>
        /// <param name="directory">The directory the file is made in.</param>
        /// <param name="openFile">Whether the new file is opened in its designer.</param>
        /// <param name="addToWorkspace">Whether the new file is added to the workspace.</param>
        /// <param name="replacements">Text replaced in the template's content.</param>
        /// <param name="parameters">Values of the template's parameters.</param>
        string CreateFile(string templateId, string fileName, string directory, bool openFile = true, bool addToWorkspace = true,
                          IDictionary<string, string> replacements = null, IDictionary<string, string> parameters = null);
    }
}
