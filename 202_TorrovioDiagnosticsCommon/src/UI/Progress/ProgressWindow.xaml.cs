/*
 * A progress window whose one extra behavior is graying out the Close entry of its system menu
 * through user32 calls.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Torrovio.Diagnostics.Common.UI.Progress;

/// <summary>
/// Interaction logic for ProgressWindow.xaml
/// </summary>
public partial class ProgressWindow : Window
{
    private const uint MF_GRAYED = 0x0001;
    private const uint SC_CLOSE = 0xF060;

    public ProgressWindow()
    {
        InitializeComponent();
    }

    [DllImport("user32.dll")]
    private static extern nint GetSystemMenu(nint hWnd, bool bRevert);

    [DllImport("user32.dll")]
    private static extern bool EnableMenuItem(nint hMenu, uint uIdEnableItem, uint uEnable);

    /// <summary>
    /// Grays out the Close item of the window's system menu.
    /// </summary>
    public void DisableCloseButton()
    {
        // The handle is zero until the window's native source exists, so this needs the window to
        // have been shown or its source created first.
        nint hwnd = new WindowInteropHelper(this).Handle;
        nint hSysMenu = GetSystemMenu(hwnd, false);
        EnableMenuItem(hSysMenu, SC_CLOSE, MF_GRAYED);
    }
}
