using System.Runtime.InteropServices;
using System.Windows;
using Torrovio.Core.Shared;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The windows of the diagnostics application: the console window it starts in (shown and hidden through Windows;
/// elsewhere the console is the terminal's and stays as it is) and the main window of its WPF application.
/// </summary>
[Registration(RegistrationType.Singleton, typeof(IApplicationWindowService))]
public class ApplicationWindowService : IApplicationWindowService
{
    private const int SW_HIDE = 0;
    private const int SW_SHOW = 5;

    [DllImport("kernel32.dll")]
    private static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public Window GetApplicationMainWindow()
    {
        Application application = Application.Current;
        return application?.Dispatcher.Invoke(() => application.MainWindow);
    }

    public void ShowApplication()
    {
        ShowConsoleWindow(SW_SHOW);
    }

    public void HideApplication()
    {
        ShowConsoleWindow(SW_HIDE);
    }

    private static void ShowConsoleWindow(int command)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return;
        }

        IntPtr consoleWindow = GetConsoleWindow();
        if (consoleWindow != IntPtr.Zero)
        {
            ShowWindow(consoleWindow, command);
        }
    }
}
