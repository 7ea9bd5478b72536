/*
 * Declares building a script assembly for a container as raw bytes, optionally including root
 * container scripts, and reporting the assembly path.
 */
namespace Torrovio.Design.Services;

public interface IDeploymentScriptAssemblyCreator
{
    byte[] CreateScriptAssembly(string containerId, bool includeRootContainerScripts);
    string GetScriptAssemblyPath();
}
