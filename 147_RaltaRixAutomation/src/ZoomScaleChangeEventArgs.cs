/*
 * Event data for a zoom scale change, stating only whether it zooms in.
 */
using System;

namespace RaltaRix.Automation
{
    public class ZoomScaleChangeEventArgs : EventArgs
    {
        public bool IsZoomIn { get; set; }
    }
}
