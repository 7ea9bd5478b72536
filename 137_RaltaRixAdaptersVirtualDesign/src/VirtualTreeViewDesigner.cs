/*
 * Gives the virtual control designer base TreeView as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;


namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTreeViewDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(TreeView);
        }
    }
}
