/*
 * Scroll state for a control: a minimum, a maximum and a settable position on each axis,
 * line-count scrolling in four directions, and the rectangle of the visible panel.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Targets
{
    public interface IScrollableControlTarget
    {
        int VScrollMaximum { get; }
        int VScrollMinimum { get; }
        int HScrollMaximum { get; }
        int HScrollMinimum { get; }
        int VScrollPosition { get; set; }
        int HScrollPosition { get; set; }
        void ScrollDown(int nLines);
        void ScrollUp(int nLines);
        void ScrollRight(int nLines);
        void ScrollLeft(int nLines);
        Rectangle VisiblePanelRectangle { get; }        
    }
}
