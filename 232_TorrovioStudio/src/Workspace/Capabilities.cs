namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// What the workspace commands may do with an item, by its file type (the <see cref="WorkspaceConsts"/> types).
    /// </summary>
    public static class Capabilities
    {
        /// <summary>
        /// The file types the workspace commands compare an item's type with.
        /// </summary>
        public static class FileType
        {
            /// <summary>An item of no known type (the workspace file's, and an item's before its type is set): it opens in no designer.</summary>
            public const int Unknown = WorkspaceConsts.WORKSPACE_FILE_TYPE;

            /// <summary>The first type of the user's own items (folders, then files): the workspace file and the project's fixed folders and files lie below it and are neither renamed nor deleted.</summary>
            public const int Rule = WorkspaceConsts.FOLDER_FILE_TYPE;
        }
    }
}
