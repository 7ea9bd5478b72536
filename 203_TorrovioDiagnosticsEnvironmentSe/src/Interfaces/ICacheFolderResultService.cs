/*
 * Contract exposing one selected CacheFolderResult's comparison as lists of file names and a
 * version, with VersionErrors kept as name-to-version pairs.
 */
namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.EnvironmentService.DataModels;

public interface ICacheFolderResultService
{
    IEnumerable<string> MissingFiles { get; }
    IEnumerable<string> ExtraFiles { get; }
    Dictionary<string, string> VersionErrors { get; }
    IEnumerable<string> VersionErrorsFiles { get; }
    IEnumerable<string> ExpectedFiles { get; }
    IEnumerable<string> ExistingFiles { get; }
    string Version { get; }

    /// <summary>
    /// Chooses which result the getters report on.
    /// </summary>
    void SetCacheFolderResult(CacheFolderResult selected);
}
