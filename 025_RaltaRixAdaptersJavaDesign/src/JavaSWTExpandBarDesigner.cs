/*
 * Designer derived from the virtual control designer; its only addition is reporting
 * JavaSWTExpandBar as the control type it supports.
 */
using System;

namespace RaltaRix.Adapters.Java.Design
{
    /// <summary>
    /// Represents the designer for the <see cref="RaltaRix.Adapters.Java.Controls.JavaSWTExpandBar"/> control.
    /// </summary>
    public class JavaSWTExpandBarDesigner : Virtual.Design.VirtualControlDesigner
    {
        /// <summary>
        /// Gets the control type supported by this designer.
        /// </summary>
        /// <value>
        /// The control type.
        /// </value>
        public override System.Type GetControlType()
        {
            // The returned type is constant and does not depend on any instance state.
            return typeof(Controls.JavaSWTExpandBar);
        }
    }
}
