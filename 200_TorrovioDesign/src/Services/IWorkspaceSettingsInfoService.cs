/*
 * Declares one call that returns the workspace settings file path as a string.
 */
namespace Torrovio.Design.Services;

public interface IWorkspaceSettingsInfoService
{
    string GetSettingsFilePath();
}
