namespace Torrovio.Studio.Workspace
{
    /// <summary>Workspace constants.</summary>
    public static class WorkspaceConsts
    {
        /// <summary>Type of the workspace file.</summary>
        public const int WORKSPACE_FILE_TYPE = 0;

        /// <summary>Type of the fixed folder file.</summary>
        public const int FIXED_FOLDER_FILE_TYPE = 40;

        /// <summary>Type of the fixed file.</summary>
        public const int FIXED_FILE_TYPE = 80;

        /// <summary>Type of the folder file.</summary>
        public const int FOLDER_FILE_TYPE = 100;

        /// <summary>Type of the miscellaneous file.</summary>
        public const int MISCELLANEOUS_FILE_TYPE = 1000;

        /// <summary>Name of the folder item.</summary>
        public const string FOLDER_ITEM_NAME = "Folder";

        /// <summary>Name of the system folder item.</summary>
        public const string SYSTEM_FOLDER_ITEM_NAME = "System folder";
    }
}
