/*
 * Reads a legacy solution file. It can locate one project file by name, list every project file,
 * and list a given project's references, with the solution file passed to each call.
 */
using System.Collections.Generic;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface ILegacySolutionParser
    {
        string GetProjectFile(string solutionFile, string projectName);
        IEnumerable<string> GetProjectFiles(string solutionFile);
        IEnumerable<string> GetProjectReferences(string solutionFile, string projectFile);

        /// <summary>
        /// Retrieve the reference assemblies loaded by the legacy main project.
        /// This does not return multi project dependencies (GetProjectReferences(solution,file) handles this).
        /// </summary>
        /// <param name="solutionFile"></param>
        /// <returns></returns>
        List<string> GetLegacyProjectAssemblyNames(string solutionFile);
    }
}
