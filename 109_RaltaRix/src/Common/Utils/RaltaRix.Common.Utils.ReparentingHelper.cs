/*
 * Win32 helpers, built on the User and Kernel P/Invoke wrappers, that move a WinForms control or a
 * native window under a new parent window and size it to fit. ReparentWindow is the main path. It
 * records whether the window has a sizing frame, rewrites its style bits, sizes the parent, calls
 * SetParent with retries, then sizes, repaints and focuses the child. An optional
 * IReparentWindowHelper can supply a preferred size and runs a hook just before SetParent. The
 * other methods are standalone size, ancestry and style queries, plus a splitter that breaks long
 * text into two lines.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Common.Utils;

/// <summary>
///  Provides helper functions for working with window reparenting.
/// </summary>
public static class ReparentingHelper
{
    /// <summary>
    /// Selects whether GetWindowSize measures the whole window including its frame (WindowRect) or
    /// only its client area (ClientRect).
    /// </summary>
    public enum RectType
    {
        ClientRect,
        WindowRect
    }

    /// <summary>
    /// Public length limits for callers; no method in this class reads these two constants itself.
    /// </summary>
    public const int TAB_SPLIT_TEXT_LENGTH = 40;
    public const int TAB_MAX_TEXT_LENGTH = 80;

    /// <summary>
    ///  Re-parent the control to be a child of the new parent window.
    /// </summary>
    public static void ReparentControl(Control control, nint newParentWindow)
    {
        // Passing (0, 0) means the control keeps its current position, because the overload below
        // moves it only for a non-zero offset.
        ReparentControl(new Point(0, 0), control, newParentWindow);
    }

    /// <summary>
    ///  Re-parent the control to be a child of the new parent window.
    /// </summary>
    public static void ReparentControl(Point offsetFromUpperLeft, Control control, nint newParentWindow)
    {
        // Removes the control from its WinForms parent first, so the managed Controls collection
        // no longer holds it when the native parent changes.
        if (control.Parent != null)
        {
            control.Parent.Controls.Remove(control);
        }

        // Reading control.Handle creates the control's native window if it does not exist yet.
        User.SetParent(control.Handle, newParentWindow);

        RECT rect = new RECT();
        // GetClientRect returns client coordinates, so Left and Top are 0 and the differences
        // below are the parent's client width and height, which the control is sized to fill.
        var result = User.GetClientRect(newParentWindow, ref rect);
        if (result == 0)
        {
            var err = Kernel.GetLastError();
        }

        var size = new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);

        control.Size = size;
        // Either non-zero coordinate sets both: an offset of (0, 30) gives Left 0 and Top 30,
        // while (0, 0) leaves the position untouched.
        if (offsetFromUpperLeft.X != 0 || offsetFromUpperLeft.Y != 0)
        {
            control.Left = offsetFromUpperLeft.X;
            control.Top = offsetFromUpperLeft.Y;
        }
    }

    /// <summary>
    ///  Re-parent window to a new parent.
    /// </summary>
    /// <returns>true if the window was resizable.</returns>
    public static bool ReparentWindow(nint windowHandle, nint newParentHandle, IReparentWindowHelper manager, bool resizeToFitParent)
    {
        // Resizability must be read before SetReparentStyleBits, because the replacement style
        // drops WS_THICKFRAME and the check would then always be false.
        var isResizable = IsWindowResizable(windowHandle);

        // The style is applied before any sizing and again after SetParent; only the second call's
        // result decides the caption adjustment.
        SetReparentStyleBits(windowHandle);

        // Both measurements are outer window rectangles; width and height start as the new
        // parent's size.
        var initialWindowSize = GetWindowSize(windowHandle, RectType.WindowRect);
        var newParentSize = GetWindowSize(newParentHandle, RectType.WindowRect);
        var width = newParentSize.Width;
        var height = newParentSize.Height;

        // Runs unless the caller wants the window fitted to the parent and the window can be
        // resized. A resizable window takes the helper's size when both dimensions are positive
        // and otherwise keeps the parent's size. A fixed window keeps its own outer size, and the
        // parent is then moved to (0, 0) at that size. Example: resizable, resizeToFitParent
        // false, helper reports 800x600, parent 1024x768, so the parent becomes 800x600.
        if (!resizeToFitParent || !isResizable)
        {
            if (isResizable)
            {
                // Resize window to match current window size.
                if (manager != null)
                {
                    var currentWindowSize = manager.GetCurrentWindowSize(windowHandle);
                    if (currentWindowSize.Width > 0
                        && currentWindowSize.Height > 0)
                    {
                        width = currentWindowSize.Width;
                        height = currentWindowSize.Height;
                    }
                }
            }
            else
            {
                width = initialWindowSize.Width;
                height = initialWindowSize.Height;
            }

            User.MoveWindow(newParentHandle, 0, 0, width, height, true);
        }

        // The hook runs after the parent is sized but before SetParent, so the window is still
        // under its old parent when the helper sees it.
        if (manager != null)
        {
            manager.BeforeWindowReparented(windowHandle);
        }

        // SetParent returns the previous parent, and zero means failure. The call is retried up to
        // 5 times with 20 ms pauses, about 100 ms in all, and the method carries on either way.
        const int MAX_REPARENT_ATTEMPTS = 5;
        var attempts = 0;
        while (attempts < MAX_REPARENT_ATTEMPTS
               && User.SetParent(windowHandle, newParentHandle) == 0)
        {
            // Try again after pause.
            var lastError = Marshal.GetLastWin32Error();
            var message = $"User.SetParent failed - Window:{windowHandle:X}, Parent:{newParentHandle:X}, Last Error:{lastError}";
            attempts++;
            Thread.Sleep(20);
        }

        // If the style had to be rewritten again, the caption height is subtracted and the parent
        // is resized; for example, a height of 600 with a 23-pixel caption metric gives 577.
        if (SetReparentStyleBits(windowHandle))
        {
            height -= User.GetSystemMetrics(SystemMetric.SM_CYCAPTION);
            User.MoveWindow(newParentHandle, 0, 0, width, height, true);
        }

        // Resize the window (and reparented one) using dimensions of parent.
        User.MoveWindow(windowHandle, 0, 0, width, height, true);

        // The child has just been moved to (0, 0) at the final width and height. Its client area
        // and all its children are now invalidated, and WM_SETFOCUS is sent so it repaints and
        // takes focus inside the new parent.
        RefreshWindow(windowHandle);
        User.SendMessage(windowHandle, (int)WindowMessages.WM_SETFOCUS, 0, 0);
        // Returns the resizability measured before the style change, not whether SetParent
        // succeeded.
        return isResizable;
    }

    /// <summary>
    ///  Returns the size of specified window.
    /// </summary>
    public static Size GetWindowSize(nint handle, RectType rectType)
    {
        // WindowRect is in screen coordinates while ClientRect starts at (0, 0); since only the
        // differences are used, both give a width and height.
        var rect = new RECT();
        if (rectType == RectType.WindowRect)
        {
            User.GetWindowRect(handle, ref rect);
        }
        else
        {
            User.GetClientRect(handle, ref rect);
        }

        return new Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
    }

    /// <summary>
    ///  Resize the window.
    /// </summary>
    public static void AdjustWindowSize(nint handle, int width, int height)
    {
        // Always places the window at its parent's origin (0, 0) and repaints it, so it cannot
        // resize a window in place at another position.
        User.MoveWindow(handle, 0, 0, width, height, true);
    }

    /// <summary>
    ///  Checks if the window is resizable or not.
    /// </summary>
    public static bool IsWindowResizable(nint handle)
    {
        // True only when WS_THICKFRAME, the sizing border bit, is set in the window's style.
        return (User.GetWindowLong(handle, (int)SetWindowLongValues.GWL_STYLE) & (int)WindowStyles.WS_THICKFRAME) == (int)WindowStyles.WS_THICKFRAME;
    }

    /// <summary>
    ///  Splits the long text into 2 lines based on the split and maximum size
    ///  of the text.
    /// </summary>
    public static string SplitLongText(string text, int split, int maxSize)
    {
        // Null or empty input returns an empty string.
        var splitText = string.Empty;
        if (!string.IsNullOrEmpty(text))
        {
            // Fix up any non-printable char.
            var textbuilder = new StringBuilder(text);
            // Characters below 32, such as tab, CR and LF, become spaces, so the only line break
            // in the result is the one added here.
            for (var ii = 0; ii < textbuilder.Length; ii++)
            {
                if ((int)textbuilder[ii] < 32)
                {
                    textbuilder[ii] = ' ';
                }
            }

            text = textbuilder.ToString();

            splitText = text;
            // Text no longer than split is returned unchanged, apart from the control-character
            // cleanup.
            if (text.Length > split)
            {
                // Text up to maxSize keeps every character. A space past split and before maxSize
                // is replaced by the break; otherwise the break is inserted at split. Example:
                // split 40, maxSize 80, a 60-char text whose first space after 40 is at 45 gives
                // chars 0-44, a newline, then chars 46-59.
                if (text.Length <= maxSize)
                {
                    // Look for first space after split
                    var space = text.IndexOf(' ', split);
                    // Requiring space > split rejects a space exactly at split, and IndexOf's -1
                    // for no space also fails this test.
                    if (space > split && space < maxSize)
                    {
                        // There is a blank after split  but before maxSize.
                        // Split there.
                        splitText = text[..space] + System.Environment.NewLine + text[(space + 1)..];
                    }
                    else
                    {
                        // There is no space after split so just split at split
                        splitText = text[..split] + System.Environment.NewLine + text[split..];
                    }
                }
                else
                {
                    // Cut characters from the middle of text and check for spaces.
                    var overlap = text.Length - maxSize;
                    // Longer text drops overlap = Length - maxSize characters from the middle.
                    // Example: length 100 and maxSize 80 give overlap 20 and mid 50 - 10 = 40.
                    // Without a usable space the result is chars 0-39, a newline, then chars
                    // 60-99: 80 characters plus the break.
                    var mid = text.Length / 2 - overlap / 2;

                    // Look for first space after split
                    var space = text.IndexOf(' ', split);
                    // Even when a space is found, the second line still starts at mid + overlap,
                    // so only where the first line ends depends on the space.
                    if (space > split && space < maxSize)
                    {
                        // There is a blank after split  but before maxSize.  Split there.
                        splitText = text[..space] + System.Environment.NewLine + text[(mid + overlap)..];
                    }
                    else
                    {
                        // There is no space after split so just split at split.
                        splitText = text[..mid] + System.Environment.NewLine + text[(mid + overlap)..];
                    }
                }
            }
        }

        return splitText;
    }

    /// <summary>
    ///  Refrehes (repaints) the window.
    /// </summary>
    public static void RefreshWindow(nint handle)
    {
        // Invalidates the client area of the window and all its child windows so they repaint on
        // the next paint cycle; no immediate update is forced.
        var rect = new RECT();
        User.GetClientRect(handle, ref rect);
        User.RedrawWindow(
            handle,
            ref rect,
            System.IntPtr.Zero,
            RedrawWindowFlags.RDW_INVALIDATE |
            RedrawWindowFlags.RDW_ALLCHILDREN
        );
    }

    public static bool IsWindowAnAncestor(nint handle, nint possibleAncestor)
    {
        // Walks up GetParent starting from the window itself, so a handle equal to
        // possibleAncestor counts as its own ancestor. GetParent also returns the owner of an
        // owned top-level window, so owners count as well. A zero possibleAncestor always gives
        // false.
        var parent = handle;
        while (parent != System.IntPtr.Zero && parent != possibleAncestor)
        {
            parent = User.GetParent(parent);
        }

        return parent != System.IntPtr.Zero && parent == possibleAncestor;
    }

    /// <summary>
    /// This function sets the ToolWindow styles bit for the given window.
    /// </summary>
    public static void SetToolWindowStyleBits(nint handle)
    {
        // Writes WS_EX_TOOLWINDOW as the entire extended style rather than OR-ing it in, so any
        // other extended style bits are cleared.
        _ = User.SetWindowLong(handle, (int)SetWindowLongValues.GWL_EXSTYLE, (int)WindowsExStyles.WS_EX_TOOLWINDOW);
    }

    /// <summary>
    ///  Gets the size of virtual screen in case of multiple monitors...
    /// </summary>
    public static Point GetVirtualScreenSize()
    {
        // Packs the virtual screen's width and height, which span all monitors, into the X and Y
        // of a Point.
        return new Point(User.GetSystemMetrics(SystemMetric.SM_CXVIRTUALSCREEN),
                User.GetSystemMetrics(SystemMetric.SM_CYVIRTUALSCREEN));
    }

    /// <summary>
    ///  Sets the style bits on window for reparenting.
    /// </summary>
    static private bool SetReparentStyleBits(nint handle)
    {
        // Replaces the style with WS_VISIBLE | WS_DLGFRAME, plus WS_SYSMENU if it was already set,
        // which removes the sizing frame and all other bits. Returns true only when the style
        // differed and was written.
        var reparented = false;

        // Get rid of sizable style over MDI child as it will screw up the reparenting.
        var reparentStyleBits = (int)WindowStyles.WS_VISIBLE | (int)WindowStyles.WS_DLGFRAME;

        var currentStyle = User.GetWindowLong(handle, (int)SetWindowLongValues.GWL_STYLE);
        if ((currentStyle & (int)WindowStyles.WS_SYSMENU) == (int)WindowStyles.WS_SYSMENU)
        {
            reparentStyleBits |= (int)WindowStyles.WS_SYSMENU;
        }

        // The comparison is exact, so any extra bit, or a missing WS_VISIBLE or WS_DLGFRAME,
        // forces a rewrite.
        if (currentStyle != reparentStyleBits)
        {
            _ = User.SetWindowLong(handle, (int)SetWindowLongValues.GWL_STYLE, reparentStyleBits);
            reparented = true;
            var status = User.GetWindowLong(handle, (int)SetWindowLongValues.GWL_STYLE);
        }

        return reparented;
    }
}
