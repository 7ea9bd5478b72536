/*
 * Reports the monitor count, bounds, working areas, primary status and resolutions; each query
 * takes its screen either as an index or as a Screen object.
 */
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Controls;

namespace Torrovio.Controls.Services;

public interface IScreenInformationService
{
    int GetScreenCount();

    Screen GetPrimaryScreen();

    Screen[] GetAllScreens();

    Rectangle GetBounds(int screenIndex);

    Rectangle GetBounds(Screen screen);

    /// <summary>
    /// The working area is the screen minus taskbars and docked windows, so it can be smaller than
    /// the bounds.
    /// </summary>
    Rectangle GetScreenWorkingArea(int screenIndex);

    Rectangle GetScreenWorkingArea(Screen screen);

    bool IsPrimary(int screenIndex);

    bool IsPrimary(Screen screen);

    void GetScreenResolution(Screen screen, out int width, out int height);

    void GetScreenResolution(int screenIndex, out int width, out int height);

    /// <summary>
    /// The bounds and workingArea values come out as a Size, which drops the location that
    /// GetBounds keeps in its Rectangle.
    /// </summary>
    void GetScreenInformation(Screen screen, out string deviceName, out Size bounds, out Size workingArea, out bool primary);

    void GetScreenInformation(int screenIndex, out string deviceName, out Size bounds, out Size workingArea, out bool primary);

    void GetVirtualScreenResolution(out int width, out int height);
}
