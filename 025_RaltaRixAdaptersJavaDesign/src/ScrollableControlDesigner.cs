/*
 * Designer derived from the virtual control designer that adds only one thing: reporting
 * ScrollableControl from this Java controls namespace as its control type.
 */
using System;

namespace RaltaRix.Adapters.Java.Design
{
    /// <summary>
    /// Represents the designer for the <see cref="RaltaRix.Adapters.Java.Controls.ScrollableControl"/> control.
    /// </summary>
    public class ScrollableControlDesigner : Virtual.Design.VirtualControlDesigner
    {
        /// <summary>
        /// Gets the control type.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Type"/> object that returns the control type for this control.
        /// </returns>
        public override System.Type GetControlType()
        {
            // The type is fixed, so every instance reports the same control type.
            return typeof(Controls.ScrollableControl);
        }
    }
}
