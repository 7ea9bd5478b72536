using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Java.Controls
{
    /// <summary>
    /// The control an SWT ExpandBar target (JavaSWTExpandBarTarget) is matched to.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.TreeView)), DesignerCategory("Code"), ToolboxItem(false)]
    public class JavaSWTExpandBar : RaltaRix.Adapters.Controls.Control
    {
        /// <summary>
        /// Declares IJavaSWTExpandBarTarget as the target type this wrapper may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IJavaSWTExpandBarTarget);
        }
    }
}
