using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    using FExplorer = global::Torrovio.RaltaRix.ObjectExplorerContainerAttribute;
    /// <summary>
    /// Encapsulates a frame of an HTML page.
    /// </summary>
    [FExplorer(true, false)]
    [ToolboxBitmap(typeof(Frame), "Frame.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class Frame : WebControl
    {
        protected override Type GetAllowedTargetType()
        {
            // Only frame element targets can bind to this control.
            return typeof(IHtmlFrameElementTarget);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        protected IHtmlFrameElementTarget FrameElement
        {
            get
            {
                return Element as IHtmlFrameElementTarget;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        protected VirtualBrowserTarget HtmlBrowser
        {
            get
            {
                // Returns null instead of throwing when no frame target is attached. Members that
                // need the browser call VerifyElement first.
                if (FrameElement == null)
                    return null;
                else
                    return FrameElement.FrameBrowser;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        protected VirtualHtmlDocumentTarget ContentDocument
        {
            get
            {
                VirtualHtmlDocumentTarget result = null;
                // The message starts as the no-frame case and changes only after a frame element
                // is found. The exception text therefore shows which of the two lookups gave null.
                string msg = "FrameElement returned null for frame";
                if (FrameElement != null)
                {
                    result = FrameElement.ContentDocument;
                    msg = "ContentDocument returned null for frame";
                }

                // This property never returns null. It throws BaseApplicationException instead, so
                // ReadyState, IsBusy and Url throw when the frame has no document rather than
                // reporting a default.
                if (result == null)
                    throw new global::Torrovio.Exceptions.BaseApplicationException(msg);

                return result;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the target control is busy.
        /// </summary>
        /// <value>true if busy loading a Web page; otherwise, false.</value>
        /// <example>
        /// C# sample code that shows how to use IsBusy:
        /// <code lang="C#">
        /// while (frame.IsBusy) {
        ///   Thread.Sleep(1000);
        /// }
        /// </code>
        /// </example>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public bool IsBusy
        {
           
            get
            {
                VerifyElement();
                // Every ReadyState value ordered below Complete counts as busy. This relies on
                // Complete being the last loading stage in the enum's order.
                return ReadyState < ReadyState.Complete;
            }
        }

        /// <summary>
        /// Gets a value representing the ReadyState of the target control.
        /// </summary>
        /// <value>ReadyState of target control.</value>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public ReadyState ReadyState
        {
          
            get
            {
                VerifyElement();
                // ContentDocument throws when the frame or its document is missing, so this getter
                // never yields a placeholder state.
                return ContentDocument.ReadyState;
            }
        }

        /// <summary>
        /// Gets the current URL of the page displayed in the Web browser title area or status bar of the frame.
        /// </summary>
        /// <value>The URL of the Web browser control.</value>
        /// <example>
        /// C# sample that displays the current URL in a message box dialog.
        /// <code lang="c#">
        /// // Get the Url for the main form Web browser
        /// string url = frame.Url;
        /// </code>
        /// </example>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public string Url
        {
            
            get
            {
                VerifyElement();
                // The URL comes from the frame's content document, not from the browser object
                // behind HtmlBrowser.
                return this.ContentDocument.Url;
            }
        }

        /// <summary>
        /// Navigates back one item in the frame's history list. 
        /// </summary>
        /// <returns><code>bool</code>true if successful; otherwise, <code>false</code>.</returns>
        /// <example>
        /// <code language="C#">
        /// // Navigate back
        /// frame.GoBack();
        /// </code>
        /// </example>
        public bool GoBack()
        {
            VerifyElement();
            // GoBack, GoForward, GoHome, GoSearch, RelativeNavigate and Stop go through
            // HtmlBrowser. HtmlBrowser is null without a frame target, so the VerifyElement call
            // before each of them is required.
            return HtmlBrowser.GoBack();
        }

        /// <summary>
        /// Navigates conframe to the next item in the history list. 
        /// </summary>
        /// <returns><code>bool</code>true if successful; otherwise, <code>false</code>.</returns>
        /// <example>
        /// <code language="C#">
        /// // Navigate forward
        /// frame.GoForward();
        /// </code>
        /// </example>
        public bool GoForward()
        {
            VerifyElement();
            return HtmlBrowser.GoForward();
        }

        /// <summary>
        /// Navigates to the home page of the frame build into the Web authoring tool. 
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// // Go to nav home
        /// frame.GoHome();
        /// </code>
        /// </example>
        public void GoHome()
        {
            VerifyElement();
            HtmlBrowser.GoHome();
        }

        /// <summary>
        /// Navigates to the default search page built into the Web authoring tool. 
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// // Go to search page
        /// frame.GoSearch();
        /// </code> 
        /// </example>
        public void GoSearch()
        {
            VerifyElement();
            HtmlBrowser.GoSearch();
        }

        /// <summary>
        /// Navigates to the URL relatively specified by the urlString parameter.
        /// </summary>
        /// <param name="urlString">String containing the relative URL to navigate to.</param>
        /// <returns><code>bool</code>true if successful; otherwise, <code>false</code>.</returns>
        /// <example>
        /// <code language="C#">
        /// // relative navigation
        /// frame.RelativeNavigate("HelpFiles/HelpIndex.htm");
        /// </code>
        /// </example>        
        public bool RelativeNavigate(string urlString)
        {
            VerifyElement();
            // The string and Uri overloads pass the argument on unchanged; resolving the relative
            // path is left to the frame browser.
            return HtmlBrowser.RelativeNavigate(urlString);
        }

        /// <summary>
        /// Navigates to the URL relatively specified by the urlString parameter.
        /// </summary>
        /// <param name="urlString">String containing the relative URL to navigate to.</param>
        /// <returns><code>bool</code>true if successful; otherwise, <code>false</code>.</returns>
        /// <example>
        /// <code language="C#">
        /// // relative navigation
        /// 
        /// frame.RelativeNavigate("HelpFiles/HelpIndex.htm");
        /// </code>
        /// </example>
        public bool RelativeNavigate(Uri url)
        {
            VerifyElement();
            return HtmlBrowser.RelativeNavigate(url);
        }

        public void Navigate(string urlString)
        {
            VerifyElement();
        }

        public void NavigateTop(string url)
        {
        }

        public void NavigateParent(string url)
        {
        }

        public void Navigate(Uri url)
        {
            VerifyElement();
        }

        public void Navigate(string urlString, bool newWindow)
        {
            VerifyElement();
        }

        public void Navigate(Uri url, bool newWindow)
        {
            VerifyElement();
        }

        public void Navigate(string urlString, NavigateOption option)
        {
            VerifyElement();
        }

        public void Navigate(string urlString, string frame)
        {
            VerifyElement();
        }

        /// <summary>
        /// Reloads the page displayed in the browser control, performing the same actions as when the user clicks the Refresh button in Microsoft Internet Explorer.
        /// </summary>
        public void Refresh() 
        {
            VerifyElement();
            // Delegates with RefreshOption.Normal. The overload calls VerifyElement again, so the
            // check runs twice on this path.
            Refresh(RefreshOption.Normal);
        }

        /// <summary>
        /// Reloads the page displayed in the browser control, performing the same actions as when the user clicks the Refresh button in Microsoft Internet Explorer.
        /// </summary>
        /// <param name="opt">Value representing the page cashing option.</param>
        public void Refresh(RefreshOption opt)
        {
            VerifyElement();
            // Refresh is sent to the frame element itself, unlike the navigation calls, which use
            // the frame's browser.
            FrameElement.Refresh(opt);
        }

        /// <summary>
        /// Stops all operations on a page that is loading.
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// // Stop navigating even if it is not done.
        /// frame.Stop();
        /// </code> 
        /// </example>
        public void Stop()
        {
            VerifyElement();
            HtmlBrowser.Stop();
        }

        protected virtual IHtmlFrameElementTarget VerifyFrame()
        {
            // The `as` cast yields null when the verified element is not a frame target. Overrides
            // may return a narrower frame target.
            return VerifyElement() as IHtmlFrameElementTarget;
        }

        protected override void AttachTarget(ITarget target)
        {
            // AttachTarget and DetachTarget take the same lock, so attaching and detaching never
            // interleave on this control.
            lock (TargetSynchronizationObject)
            {
                base.AttachTarget(target);
            }
        }

        protected override void DetachTarget()
        {
            lock (TargetSynchronizationObject)
            {
                base.DetachTarget();
            }
        }

    }
}
