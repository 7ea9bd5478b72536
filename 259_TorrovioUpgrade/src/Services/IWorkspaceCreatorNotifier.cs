namespace Torrovio.Upgrade.Services
{
    /// <summary>
    /// Told of a workspace the studio created, to finalize its project properties.
    /// </summary>
    public interface IWorkspaceCreatorNotifier
    {
    }
}
