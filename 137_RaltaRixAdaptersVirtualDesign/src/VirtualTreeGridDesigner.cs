/*
 * Gives the virtual control designer base TreeGrid as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTreeGridDesigner : VirtualControlDesigner
    {
        public override System.Type GetControlType()
        {
            return typeof (TreeGrid);
        }
    }
}
