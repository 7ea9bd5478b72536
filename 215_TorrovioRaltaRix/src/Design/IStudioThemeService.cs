/*
 * Reads theme colors by resource name, as a string or a GDI Color, and signals theme changes.
 */
using System;
using System.Drawing;

namespace Torrovio.RaltaRix.Design;

public interface IStudioThemeService
{
    string GetColorFromResource(string resourceName);
    Color GetGDIColorFromResource(string resourceName);
    event EventHandler<EventArgs> ThemeChanged;
}
