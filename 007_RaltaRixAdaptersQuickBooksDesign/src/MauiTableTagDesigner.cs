/*
 * Designs the MauiTableTag with the inherited grid designer behaviour, changing only the reported
 * control type.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.QuickBooks.Design
{
    /// <summary>
    /// Designer for the MauiTableTag.
    /// </summary>
    public class MauiTableTagDesigner : VirtualGridDesigner
    {

        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        /// <returns></returns>
        public override Type GetControlType()
        {
            // Grid resolves to RaltaRix.Adapters.Controls.Grid through the using directive above.
            return typeof(Grid);
        }


    }
}
