namespace Torrovio.Studio.ViewModels
{
    /// <summary>Values that represent AddToSystemFolder.</summary>
    public enum AddToSystemFolderType
    {
        /// <summary>An enum constant representing the 'Add to system folder' option.</summary>
        Add = 0,

        /// <summary>An enum constant representing the 'Always add without prompting' option.</summary>
        AlwaysAdd = 1,

        /// <summary>An enum constant representing the 'Do not add' option.</summary>
        DoNotAdd = 2,
    }
}
