/*
 * Kinds of folder, with None as the zero default, covering deployment, temporary, system, program
 * and per-user locations.
 */
namespace RaltaRix.ComponentModel;

public enum FolderType
{
    None,
    Deployment,
    Temporary,
    System,
    Windows,
    ProgramFiles,
    Application,
    HostApplication,
    LocalApplicationData,
    CommonApplicationData,
    ApplicationData,
    Documents,
    Personal,
    Templates,
    Pictures,
    Music,
    Desktop,
    PublicFolder
}
