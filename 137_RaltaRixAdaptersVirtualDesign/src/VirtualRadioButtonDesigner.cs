/*
 * Gives the virtual control designer base RadioButton as its control type.
 */
using System;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualRadioButtonDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(RadioButton);
        }
    }
}
