/*
 * Runs an upgrade after Initialize has received the DI provider, returning success and the
 * resulting project file.
 */
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services
{

    public interface IUpgradeController
    {
        void Initialize(IDIProvider provider);
        bool Upgrade(UpgradeOptions options, out string projectFile);
    }

}
