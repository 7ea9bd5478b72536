/*
 * Contract returning the install folder paths of three installed components.
 */
namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;

public interface IEnvVarService
{
    string GetPnfInstallFolder();
    string GetStudioInstallFolder();
    string GetRuntimeInstallFolder();
}
