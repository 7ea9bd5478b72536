/*
 * Inherits WindowDesigner's behavior and overrides only the reported control type, which is
 * ToolBar.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.ActBar2.Design
{
    public class ActBar2Designer : WindowDesigner
    {
        public override Type GetControlType()
        {
			return typeof(ToolBar);
        }
    }
}
