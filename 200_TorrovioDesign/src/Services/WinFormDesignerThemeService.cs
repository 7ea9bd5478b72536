/*
 * Supplies a fixed white background colour for the WinForms designer.
 */
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services;

[Service(typeof(IWinFormDesignerThemeService))]
public class WinFormDesignerThemeService : IWinFormDesignerThemeService
{
    public Color WinFormDesignerBackColor { get; } = Color.White;
}
