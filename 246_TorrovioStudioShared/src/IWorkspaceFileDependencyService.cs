using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The files that depend on a workspace file (found by the extension they have).
    /// </summary>
    public interface IWorkspaceFileDependencyService
    {
        IEnumerable<string> GetDependencies(string uri, string extension);

        IEnumerable<string> GetDependenciesById(string id, string extension);

        string RenameDependency(string uri, string dependentUri, string name);

        bool DeleteDependency(string uri);
    }
}
