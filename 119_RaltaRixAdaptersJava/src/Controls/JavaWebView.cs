using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Java.Controls
{
    /// <summary>
    /// The control a JavaFX WebView target (JavaWebViewTarget) is matched to.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.WebBrowser)), DesignerCategory("Code"), ToolboxItem(false)]
    public class JavaWebView : RaltaRix.Adapters.Controls.Control
    {
        /// <summary>
        /// Declares IJavaWebViewTarget as the target type this wrapper may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IJavaWebViewTarget);
        }
    }
}
