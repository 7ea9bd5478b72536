/*
 * Kind of change reported for a workspace file: changed, created or deleted.
 */
namespace Torrovio.Studio.Workspace
{
    public enum FileChangeType
    {
        Changed,
        Created,
        Deleted
    }
}
