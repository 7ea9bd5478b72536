/*
 * Designer derived from the virtual control designer; it only overrides the supported control type
 * so that it reports JavaWebView.
 */
using System;

namespace RaltaRix.Adapters.Java.Design
{
    /// <summary>
    /// Represents the designer for the <see cref="RaltaRix.Adapters.Java.Controls.JavaWebView"/> control.
    /// </summary>
    public class JavaWebViewDesigner : Virtual.Design.VirtualControlDesigner
    {
        /// <summary>
        /// Gets the control type supported by this designer.
        /// </summary>
        /// <value>
        /// The control type.
        /// </value>
        public override System.Type GetControlType()
        {
            // The same type is returned on every call, regardless of instance state.
            return typeof(Controls.JavaWebView);
        }
    }
}
