/*
 * Designs a virtual list box, reporting ListBox as its control type; other behaviour comes from
 * VirtualControlDesigner.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualListBoxDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(ListBox);
        }
    }
}
