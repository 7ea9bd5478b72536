namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Finds the usages of a project item (a file of the workspace) from the project explorer.
    /// </summary>
    public interface IProjectItemFindUsagesService
    {
        /// <summary>
        /// Whether usages can be searched for the file at <paramref name="path"/>.
        /// </summary>
        bool CanFindUsages(string path);

        /// <summary>
        /// Searches the usages of the file at <paramref name="path"/> and shows them.
        /// </summary>
        void FindUsages(string path);
    }
}
