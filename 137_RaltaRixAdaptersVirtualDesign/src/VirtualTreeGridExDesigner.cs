/*
 * Gives the virtual control designer base TreeGridEx as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;


namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTreeGridExDesigner : VirtualControlDesigner
    {
        public override System.Type GetControlType()
        {
            return typeof (TreeGridEx);
        }
    }
}
