/*
 * Designer that reports NXTreeList as its control type by overriding GetControlType from
 * WindowDesigner.
 */
using RaltaRix.Adapters.NXCAM.Controls;
using RaltaRix.Adapters.Windows.Design;
using System;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.NXCAM.Design
{
    internal class NXTreeListDesigner : WindowDesigner
    {
        public override Type GetControlType()
        {
            // Returns the type itself, so no NXTreeList instance is created here.
            return typeof(NXTreeList);
        }
    }
}
