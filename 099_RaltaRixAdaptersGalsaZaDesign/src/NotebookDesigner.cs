/*
 * Supplies TabStrip as the control type for a WindowDesigner subclass.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.GalsaZa.Design
{
    public class NotebookDesigner : WindowDesigner
    {
        public override Type GetControlType()
        {
            // TabStrip comes from RaltaRix.Adapters.Controls, not the GalsaZa controls namespace.
            return typeof (TabStrip);
        }
    }
}
