/*
 * Declares the background color of the WinForms designer.
 */
using System.Drawing;

namespace Torrovio.RaltaRix.Services
{
    public interface IWinFormDesignerThemeService
    {
        Color WinFormDesignerBackColor { get; }
    }
}
