/*
 * Status bar target whose panels are read and written by index, with icons returned as Bitmaps and
 * a PanelTextChanged event; SetPanelText takes the text first and then the panel index.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Status Bar")]
    public interface IStatusBarTarget : IControlTarget
    {
        int PanelCount { get; }
        bool IsSimple { get; }
        string GetPanelText(int panelIndex);
        void SetPanelText(string text, int panelIndex);
        Bitmap GetIcon(int panelIndex);

        event PanelTextEventHandler PanelTextChanged;
    }
}
