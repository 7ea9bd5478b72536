/*
 * Gives the virtual control designer base TrackBar as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTrackBarDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof (TrackBar);
        }
    }
}
