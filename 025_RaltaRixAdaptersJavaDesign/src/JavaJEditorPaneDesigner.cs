/*
 * Ties a designer derived from the virtual text box designer to the JavaJEditorPane control, and
 * adds nothing beyond reporting that control type.
 */
using System;

namespace RaltaRix.Adapters.Java.Design
{
    /// <summary>
    /// Represents the designer for the <see cref="RaltaRix.Adapters.Java.Controls.JavaJEditorPane"/> control.
    /// </summary>
    public class JavaJEditorPaneDesigner : Virtual.Design.VirtualTextBoxDesigner
    {
        /// <summary>
        /// Gets the control type supported by this designer.
        /// </summary>
        /// <value>
        /// The control type.
        /// </value>
        public override System.Type GetControlType()
        {
            // Every instance returns the same fixed type, whatever its state.
            return typeof(Controls.JavaJEditorPane);
        }
    }
}
