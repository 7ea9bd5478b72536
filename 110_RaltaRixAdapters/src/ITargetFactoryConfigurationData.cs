/*
 * Read-only description of one configured factory: its file and type, and the module and version
 * it applies to, each with its own TextMatchMode, plus the files it deploys.
 */
namespace RaltaRix.Adapters
{
    public interface ITargetFactoryConfigurationData
    {
        bool AllowManualAssociation { get; }
        string Description { get; }
        string File { get; }
        string Type { get; }
        string Module { get; }
        TextMatchMode ModuleMatchMode { get; }
        string Version { get; }
        TextMatchMode VersionMatchMode { get; }
        string[] DeployedFiles { get; }
        bool InvokeAfterAll { get; }
    }
}
