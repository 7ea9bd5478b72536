/*
 * Reads panels by integer index, writes panel text and returns each panel's icon as a Bitmap.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("7194FAAE-2FB7-498e-AFBD-2424C97362E2")]
    public interface IVirtualStatusBar : IVirtualControl
    {
        int GetPanelCount(ref ObjectUri o);
        bool GetIsSimple(ref ObjectUri o);
        string GetPanelText(ref ObjectUri o, int panelIndex);
        /// <summary>
        /// Text comes before panelIndex here, while GetPanelText takes only the index.
        /// </summary>
        void SetPanelText(ref ObjectUri o, string text, int panelIndex);
        Bitmap GetIcon(ref ObjectUri o, int panelIndex);

        [IpcAsync]
        event VirtualPanelTextEventDelegate PanelTextChanged;
    }
}
