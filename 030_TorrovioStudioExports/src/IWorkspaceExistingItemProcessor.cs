using System.Collections.Generic;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Takes existing items into the workspace: finds their files and gives them the new id.
    /// </summary>
    public interface IWorkspaceExistingItemProcessor
    {
        IDictionary<string, string> GetFiles(string path);

        void ProcessFiles(IEnumerable<string> files, string oldId, string newId);
    }
}
