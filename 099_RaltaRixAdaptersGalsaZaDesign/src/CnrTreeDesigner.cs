/*
 * Supplies CnrControl as the control type for a WindowDesigner subclass.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.GalsaZa.Controls;

namespace RaltaRix.Adapters.GalsaZa.Design
{
    public class CnrTreeDesigner : WindowDesigner
    {
        public override Type GetControlType()
        {
            // Returns the type itself, not an instance, so no control is created here.
            return typeof (CnrControl);
        }
    }
}
