/*
 * Holds the project directory for later use: Initialize rejects a null or empty path and stores
 * the value, and the property reads null until then.
 */
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.Services
{

    [Service(typeof(IUpgradeInfoService), ServiceType.Transient)]
    public class UpgradeInfoService : IUpgradeInfoService
    {
        public void Initialize(string projectDirectory)
        {
            if (string.IsNullOrEmpty(projectDirectory))
            {
                throw new ArgumentNullException(nameof(projectDirectory));
            }

            ProjectDirectory = projectDirectory;
        }

        #region Implementation of IUpgradeInfoService

        public string ProjectDirectory { get; private set; }

        #endregion
    }

}
