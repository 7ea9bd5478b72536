/*
 * Gives the virtual control designer base ToolBar as its type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualToolBarDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(ToolBar);
        }
    }
}
