/*
 * Contract that maps a project name to the package asset chosen for it.
 */
using RaltaRix.Server;
using Torrovio.Design;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IAssetSelectionResolver
    {
        PackageAsset Resolve(string projectName);
    }
}
