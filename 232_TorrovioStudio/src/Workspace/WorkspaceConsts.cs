/*
 * Numeric file-type codes and folder item names shared across the workspace. The codes rise from 0
 * for the workspace file to 1000 for miscellaneous files.
 */
namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace constants
    /// </summary>
    public static class WorkspaceConsts
    {
        public const int WORKSPACE_FILE_TYPE = 0;
        public const int FIXED_FOLDER_FILE_TYPE = 40;
        public const int FIXED_FILE_TYPE = 80;
        public const int FOLDER_FILE_TYPE = 100;
        public const int MISCELLANEOUS_FILE_TYPE = 1000;

        public const string FOLDER_ITEM_NAME = "Folder";
        public const string SYSTEM_FOLDER_ITEM_NAME = "System folder";
    }
}
