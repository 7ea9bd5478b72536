namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The workspace's special folders (unit tests, test plans, smart objects, miscellaneous files) and what may be
    /// done under them.
    /// </summary>
    public interface IWorkspaceSpecialPathService
    {
        string GetSpecialPath(SpecialPathType specialPathType);

        /// <summary>
        /// Whether the path is one of the special folders itself.
        /// </summary>
        bool IsSpecialPath(string path);

        /// <summary>
        /// Whether the path is a special folder or lies under one.
        /// </summary>
        bool IsUnderSpecialPath(string path);

        bool SupportsAdd(string path);

        bool SupportsDelete(string path);

        bool SupportsChildrenRename(string path);
    }

    /// <summary>
    /// The special folders of a workspace.
    /// </summary>
    public enum SpecialPathType
    {
        Misc,
        UnitTests,
        TestPlansFolder,
        SmartObjects
    }
}
