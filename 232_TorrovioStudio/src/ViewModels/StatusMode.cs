namespace Torrovio.Studio.ViewModels
{
    /// <summary>Values that represent StatusMode.</summary>
    public enum StatusMode
    {
        /// <summary>An enum constant representing the none option.</summary>
        None,

        /// <summary>An enum constant representing the debugging option.</summary>
        Debugging,

        /// <summary>An enum constant representing the running option.</summary>
        Running,

        /// <summary>An enum constant representing the processing option.</summary>
        Processing,

        /// <summary>An enum constant representing the modal option.</summary>
        Modal,
    }
}
