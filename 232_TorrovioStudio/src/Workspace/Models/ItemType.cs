/*
 * Kinds of workspace item: directories, files and their container variants.
 */
namespace Torrovio.Studio.Workspace.Models
{
    public enum ItemType
    {
        Directory,
        File,
        DirectoryContainerHost,
        FileContainer
    }
}
