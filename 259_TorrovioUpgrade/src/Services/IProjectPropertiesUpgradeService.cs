/*
 * Declares a store for a project's properties, opened from a path by Initialize. It holds exclude
 * lists, deployment exclude lists, a string-to-string upgrade metadata map and an untyped settings
 * object, each with a matching getter and setter.
 */
namespace Torrovio.Upgrade.Services
{
    using System.Collections.Generic;

    public interface IProjectPropertiesUpgradeService
    {
        void Initialize(string path);

        IEnumerable<string> GetExclude();

        IEnumerable<string> GetDeploymentExclude();

        Dictionary<string, string> GetUpgrade();

        object GetSettings();

        void SetExclude(IEnumerable<string> excludes);

        void SetDeploymentExclude(IEnumerable<string> deploymentExcludes);

        void SetUpgrade(Dictionary<string, string> metadata);

        void SetSettings(object settings);
    }
}
