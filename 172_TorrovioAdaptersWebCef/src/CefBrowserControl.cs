/*
 * Restricts this control to VirtualCefBrowserTarget targets and keeps it from matching until that
 * target reports it is ready. CefTargetFactory makes the targets ready once the messaging host
 * connects.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace Torrovio.Adapters.Web.Cef
{
    /// <summary>
    /// This class represents an Embedded Chromium &lt;CefBrowserControl&gt; control.
    /// </summary>
    [ToolboxBitmap(typeof(CefBrowserControl), "WebBrowser.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class CefBrowserControl : Control
    {
        private const string CLASS_NAME = "CefBrowserControl";

        /// <summary>
        /// Gets the type of the allowed target.
        /// </summary>
        /// <returns></returns>
        protected override Type GetAllowedTargetType()
        {
            // Declares VirtualCefBrowserTarget as the only target type this control accepts.
            return typeof(VirtualCefBrowserTarget);
        }

        /// <summary>
        /// Determines whether this instance is match the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.PublicExtensibility)]
        public override bool IsMatch(ITarget target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            string methodName = $"{CLASS_NAME}.IsMatch";

            // A target of any other type skips the switch and falls through to return false.
            switch (target)
            {
                case VirtualCefBrowserTarget virtualTarget:
                    // Readiness comes from the target itself.
                    // CefTargetFactory.OnMessagingHostConnected calls AllowMatchOnIdle on each
                    // registered browser target.
                    if (virtualTarget.IsReadyToMatch())
                    {
                        return base.IsMatch(target);
                    }

                    // Until the target is ready, every call logs this warning and returns false
                    // without ever reaching base.IsMatch.
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, this, methodName + " - CefBrowserControl is not ready to match. Deferring matching till Messaging Host connects.");

                    break;
            }

            return false;
        }
    }
}
