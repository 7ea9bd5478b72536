/*
 * Gives the virtual control designer base TextBox as its type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualTextBoxDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(TextBox);
        }
    }
}
