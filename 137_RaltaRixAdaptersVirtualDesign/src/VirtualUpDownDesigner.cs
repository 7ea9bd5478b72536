/*
 * Gives the virtual control designer base UpDown as its type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualUpDownDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof (UpDown);
        }
    }
}
