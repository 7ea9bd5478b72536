/*
 * Gives the virtual control designer base TabStrip as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTabStripDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(TabStrip);
        }
    }
}
