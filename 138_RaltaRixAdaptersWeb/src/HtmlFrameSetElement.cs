/*
 * Wraps a native MSHTML frameset element and exposes its rows and cols layout strings. It also
 * watches for changes that show or hide child frames. Initialize subscribes to the element's
 * property-change notifications. When rows or cols change, OnFramesetChanged compares each child
 * frame's current visibility with the value last recorded on its browser. It then tells each
 * browser whether it was hidden or shown, with all hides reported before any shows.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms;

using RaltaRix.Diagnostics;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;

using SHDocVw;
using mshtml;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents a Frame Set element in an HTML document.
	/// </summary>
	public class HtmlFrameSetElement : HtmlElement
	{
		#region Private member variables
		/// <summary>
		/// Set in Initialize and read only through NativeFrameSetElement, which guards against use
		/// after disposal.
		/// </summary>
		private mshtml.IHTMLFrameSetElement mNativeFrameSetElement;
		#endregion

		/// <summary>
		/// Gets underlying native COM mshtml.IHTMLFrameSetElement object of this instance.
		/// </summary>
		[Browsable(false)]
		public mshtml.IHTMLFrameSetElement NativeFrameSetElement
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(this.GetType().Name);
				}

				return this.mNativeFrameSetElement;
			}
		}

		/// <summary>
		/// Raw rows attribute text, passed through without parsing.
		/// </summary>
		public string Rows
		{
			get
			{
				return this.NativeFrameSetElement.rows;
			}
		}

		public string Columns
		{
			get
			{
				return this.NativeFrameSetElement.cols;
			}
		}

        /// <summary>
        /// Initializes this instance of target.
        /// </summary>
        /// <param name="adapter">The owner adapter.</param>
        /// <param name="process">The owner process.</param>
        /// <param name="server"><see cref="InternetExplorerServer"/> instance.</param>
        /// <param name="browser"><see cref="HtmlBrowser"/> instance.</param>
        /// <param name="document"><see cref="HtmlDocument"/> instance.</param>
        /// <param name="nativeObject">Underlying native COM object.</param>
        public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
        {
            this.mNativeFrameSetElement = (mshtml.IHTMLFrameSetElement)nativeObject;
            base.Initialize(adapter, process, server, browser, document, nativeObject);

            // Registration comes after base initialization, so rows/cols changes start reaching
            // InternalPropertyChangeHandler from then on.
            RegisterInternalPropertyChangeEvent();
        }

        protected override void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs e)
        {
            try
            {
                // Only layout changes can alter which frames are visible; other property names go
                // straight to the base handler.
                if (e.PropertyName == "rows" || e.PropertyName == "cols")
                {
                    // Off the owning thread the check is queued with BeginInvoke, which does not
                    // block the notifying thread. On the owning thread it runs at once.
                    if (this.Process.InvokeRequired)
                        this.Process.BeginInvoke(new MethodInvoker(OnFramesetChanged), null);
                    else
                        OnFramesetChanged();
                }
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.WEB, "An unexpected exception occurred in the OnPropertyChange event handler.");
                Diagnostic.PublishException(ex);
            }

            // The base handler always runs, even when the frameset check threw and was logged
            // above.
            base.InternalPropertyChangeHandler(sender, e);
        }


        /// <summary>
        /// Each frame's visibility is compared with the PreviousVisibleValue recorded on its
        /// browser, and that record is updated. For example, if cols changes so that frame A
        /// collapses and frame B appears, A's OnFrameHidden runs inside the loop and B's
        /// OnFrameShown runs afterwards.
        /// </summary>
        protected void OnFramesetChanged()
        {
            try
            {
                // Shown browsers are collected so that every hide notification is sent before any
                // show notification.
                System.Collections.Generic.List<HtmlBrowser> shownBrowsers = new System.Collections.Generic.List<HtmlBrowser>();

                // Iterate through the frames and check to see if visibility has changed, and take appropriate action
                foreach (HtmlElement child in this.Children)
                {
                    var frame = child as HtmlFrameElement;
                    // Children that are not frames, and frames without a nested browser, are
                    // skipped.
                    if (frame != null && frame.FrameBrowser != null)
                    {
                        bool isVisible = frame.FrameBrowser.Visible;

                        // Check to see if visibility changed
                        if (isVisible != frame.FrameBrowser.PreviousVisibleValue)
                        {
                            // The stored value is updated before the notification, so a frame
                            // whose visibility has not changed again is not reported twice.
                            frame.FrameBrowser.PreviousVisibleValue = isVisible;

                            // Shown frames are handled after the loop below
                            if (isVisible)
                                shownBrowsers.Add(frame.FrameBrowser);
                            else
                                frame.FrameBrowser.OnFrameHidden();
                        }
                    }
                }

                // Call the OnFrameShown event
                foreach (var browser in shownBrowsers)
                    browser.OnFrameShown();
            }
            catch (Exception ex)
            {
                // Failures are traced and published rather than thrown, because this can run as a
                // queued callback with no caller to catch them.
                Diagnostic.TraceError(TraceCategory.WEB, "An unexpected exception occurred in the OnFramesetChanged event handler.");
                Diagnostic.PublishException(ex);
            }
        }
    }
}
