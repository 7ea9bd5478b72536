namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Determines how an added item relates to a system folder
    /// </summary>
    public enum AddToSystemFolderType
    {
        /// <summary>
        /// Explicit values; keep them stable when adding members.
        /// </summary>
        Add = 0,
        AlwaysAdd = 1,
        DoNotAdd = 2
    }
}
