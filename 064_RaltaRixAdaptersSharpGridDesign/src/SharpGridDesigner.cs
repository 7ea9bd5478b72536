/*
 * Designer that overrides GetControlType to report the grid control type.
 */
using System;

namespace RaltaRix.Adapters.SharpGrid.Design
{
    public class SharpGridDesigner : Windows.Design.WindowDesigner
    {
        public override Type GetControlType()
        {
            return typeof(Controls.Grid);
        }
    }
}
