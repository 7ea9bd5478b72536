/*
 * Exposes a JavaFX WebView as a target. It reads the loaded document's source and URL and runs
 * scripts in its web engine through the matching virtual control. Initialize takes the first
 * IVirtualJavaWebView from the supplied controls and throws before base initialization if none is
 * found. Every member passes mObjectId by reference.
 */
using System;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Java.Interfaces;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Java.Targets
{
    [Designer("RaltaRix.Adapters.Java.Design.JavaWebViewDesigner,RaltaRix.Adapters.Java.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(System.Windows.Forms.WebBrowser))]
    public class JavaWebViewTarget : VirtualControl, IJavaWebViewTarget
    {
        /// <summary>
        /// The remote web view; it is set once in Initialize and used by all members.
        /// </summary>
        protected IVirtualJavaWebView mJxWebView;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            foreach (object iv in virtualControls)
            {
                if (iv is IVirtualJavaWebView)
                {
                    mJxWebView = (IVirtualJavaWebView)iv;
                    break;
                }
            }
            if (mJxWebView == null)
            {
                throw new Exception("JavaFx WebView control not found");
            }

            base.Initialize(uri, virtualControls, container);
        }

        [Browsable(true), Description("The source of the Document loaded in the WebEngine.")]
        public string Source
        {
            get
            {
                // Fetched from the remote control on every read, so it follows whatever page is
                // currently loaded.
                return mJxWebView.GetSource(ref mObjectId);
            }
        }

        [Browsable(true), Description("The URL of the current Web page in the WebEngine.")]
        public string URL
        {
            get
            {
                return mJxWebView.GetUrl(ref mObjectId);
            }
        }

        [Description("Execute JavaScript in the WebEngine of the WebView.")]
        public string ExecuteScript(string javascript)
        {
            // The script text goes to the remote engine unchanged, and the string it returns is
            // passed back as is.
            return mJxWebView.ExecuteScript(ref mObjectId, javascript);
        }
    }
}
