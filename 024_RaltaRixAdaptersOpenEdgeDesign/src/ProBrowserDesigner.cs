/*
 * Designer subclass whose only change to its base designer is reporting Grid as its control type.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.Design;
using System;

namespace RaltaRix.Adapters.OpenEdge.Design
{
    public class ProBrowserDesigner : VirtualControlContainerWindowDesigner
    {
        public override Type GetControlType()
        {
            return typeof(Grid);
        }

    }

}
