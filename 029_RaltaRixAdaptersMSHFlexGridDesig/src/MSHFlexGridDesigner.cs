/*
 * Ties the WindowDesigner base to MSHFlexGridControl by overriding GetControlType.
 */
using RaltaRix.Adapters.MSHFlexGrid.Controls;
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.MSHFlexGrid.Design
{

    public class MSHFlexGridDesigner : WindowDesigner
    {

        /// <summary>
        /// Every call returns the same Type object, and no control instance is created.
        /// </summary>
        public override Type GetControlType()
        {
            return typeof(MSHFlexGridControl);
        }
    }
}
