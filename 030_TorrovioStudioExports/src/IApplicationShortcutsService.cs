using Torrovio.Core.Shared.Utils;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Opens the application's shortcuts (folders, log and configuration files, programs).
    /// </summary>
    public interface IApplicationShortcutsService
    {
        void OpenShortcut(ApplicationShortcut shortcut);

        bool IsShortcutAvailable(ApplicationShortcut shortcut);
    }
}
