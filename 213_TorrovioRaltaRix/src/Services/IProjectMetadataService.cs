/*
 * Declares read-only project details plus a settable top-level project path.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IProjectMetadataService
    {
        bool Deployed { get; }

        string ProjectPath { get; }

        string ProjectId { get; }

        string TopLevelProjectPath { get; set; }
    }
}
