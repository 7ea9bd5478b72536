using System;
using System.Windows;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// A window placed at a given point (Left, Top) that moves itself back into the work area of the
    /// screen whenever its size would carry it past an edge.
    /// </summary>
    public class TorrovioRepositioningWindow : TorrovioWindow
    {
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            Rect workArea = SystemParameters.WorkArea;
            if (Left + ActualWidth > workArea.Right)
                Left = Math.Max(workArea.Left, workArea.Right - ActualWidth);
            if (Top + ActualHeight > workArea.Bottom)
                Top = Math.Max(workArea.Top, workArea.Bottom - ActualHeight);
        }
    }
}
