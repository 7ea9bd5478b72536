using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The files that depend on a workspace file (named after it, told apart by name and extension), by the
    /// parent's path or by its id. Add makes the dependent file (from the template given, if any) and returns its path.
    /// </summary>
    public interface IWorkspaceFileDependencyService
    {
        string AddDependency(string uri, string name, string extension, string templateId);

        string AddDependency(string uri, string name, string extension);

        string AddDependency(string uri, string name);

        string AddDependencyById(string id, string name, string extension, string templateId);

        string AddDependencyById(string id, string name, string extension);

        string AddDependencyById(string id, string name);

        string GetDependency(string uri, string name, string extension);

        string GetDependency(string uri, string name);

        string GetDependencyById(string id, string name, string extension);

        string GetDependencyById(string id, string name);

        IEnumerable<string> GetDependencies(string uri, string extension);

        IEnumerable<string> GetDependenciesById(string id, string extension);

        string RenameDependency(string uri, string dependentUri, string name);

        bool DeleteDependency(string uri);

        bool IsDependency(IEnumerable<string> parentUris, string uri);
    }
}
