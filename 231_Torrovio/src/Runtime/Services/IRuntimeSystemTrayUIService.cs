/*
 * Lets other services hide the tray icon for a while and then restore how it was before.
 */
namespace Torrovio.Runtime.Services
{
    public interface IRuntimeSystemTrayUIService
    {
        void HideSystemTrayIcon();
        void RestoreSystemTrayIcon();
    }
}
