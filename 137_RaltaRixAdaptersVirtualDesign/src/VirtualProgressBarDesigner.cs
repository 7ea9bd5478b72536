/*
 * Gives the virtual control designer base ProgressBar as the control type it designs.
 */
using System;
using Torrovio.RaltaRix.Design;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualProgressBarDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(ProgressBar);
        }
    }
}
