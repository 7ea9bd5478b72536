using System.Reflection;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public partial class UpgradeLauncher
    {
        /// <summary>
        /// Registers the upgrade's services (its steps among them) in the given container, with the options
        /// of the upgrade (none where the caller only reads the solution).
        /// </summary>
        public void Initialize(IDIContainer container, UpgradeOptions options, params Assembly[] requiredAssemblies)
        {
            var registrationService = new UpgradeRegistrationService(container);
            registrationService.RegisterStartupServices(null, options);
            registrationService.RegisterRequiredServices(requiredAssemblies);
        }
    }
}
