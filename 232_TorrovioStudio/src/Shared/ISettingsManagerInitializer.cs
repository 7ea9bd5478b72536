namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Settings managers that require intialization can implement this interface, and they will
    /// be called with every opened settings manager provider.
    /// </summary>
    public interface ISettingsManagerInitializer
    {
        /// <summary>
        /// Gets whether the settings manager has been initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// The initialize method should perform any one time initialization.
        /// </summary>
        void Initialize();
    }
}
