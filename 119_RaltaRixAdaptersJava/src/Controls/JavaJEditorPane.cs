using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Java.Controls
{
    /// <summary>
    /// The control a Swing JEditorPane target (JavaJEditorPaneTarget) is matched to.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.TextBox)), DesignerCategory("Code"), ToolboxItem(false)]
    public class JavaJEditorPane : RaltaRix.Adapters.Controls.TextBox
    {
        /// <summary>
        /// Declares IJavaJEditorPaneTarget as the target type this wrapper may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IJavaJEditorPaneTarget);
        }
    }
}
