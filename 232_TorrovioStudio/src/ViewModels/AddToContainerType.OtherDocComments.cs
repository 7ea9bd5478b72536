namespace Torrovio.Studio.ViewModels
{
    /// <summary>Values that represent AddToContainer.</summary>
    public enum AddToContainerType
    {
        /// <summary>An enum constant representing the add option.</summary>
        Add = 0,

        /// <summary>An enum constant representing the always add option.</summary>
        AlwaysAdd = 1,

        /// <summary>An enum constant representing the do not add option.</summary>
        DoNotAdd = 2,
    }
}
