using System.Collections.Generic;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// A provider of settings kept per designer in the workspace settings.
    /// </summary>
    public interface IWorkspaceSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// The designer the settings belong to.
        /// </summary>
        string DesignerId { get; }

        /// <summary>
        /// Whether the designer's state is saved with the workspace.
        /// </summary>
        bool SaveDesignerState { get; }
    }

    /// <summary>
    /// Keeps the workspace settings that the registered providers contribute.
    /// </summary>
    public interface IWorkspaceSettingsManager
    {
        /// <returns>the settings stored for the provider.</returns>
        IDictionary<string, object> RegisterProvider(IWorkspaceSettingsProvider provider);

        void UnregisterProvider(IWorkspaceSettingsProvider provider);
    }
}
