using System.Windows;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The windows of the diagnostics application: its console window and its WPF main window.
/// </summary>
public interface IApplicationWindowService
{
    /// <summary>
    /// The main window of the WPF application, or null where there is none (headless).
    /// </summary>
    Window GetApplicationMainWindow();

    /// <summary>
    /// Shows the application's console window.
    /// </summary>
    void ShowApplication();

    /// <summary>
    /// Hides the application's console window.
    /// </summary>
    void HideApplication();
}
