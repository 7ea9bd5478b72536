/*
 * Wraps an HTML frame element and its embedded browser as a web control. It forwards navigation
 * commands and browser state, and re-raises the frame's browser notifications as its own events.
 * Unlike Form, all six DOM handlers are hooked as a group in AttachTarget and unhooked in
 * DetachTarget under TargetSynchronizationObject, whether or not anyone subscribes; the event
 * accessors only store handlers. Every command and property first runs the VerifyElement override,
 * which also requires a browser behind the frame. FileDownload, Navigating and NewWindow are
 * re-raised through FireEvent, the others through FireEventAsynchronously.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using SHDocVw;

using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.Controls
{
    [ObjectExplorerContainer(true, false)]
    [System.Drawing.ToolboxBitmap(typeof(Frame), "Frame.bmp")]
    [DesignerCategory( "Code" )]
    [ToolboxItem(false)]
    public class Frame : WebControl
    {
        #region Fields

        /// <summary>
        /// Handler-list keys shared by the event accessors and by the OnX methods that fire them.
        /// </summary>
        [EventName("DocumentCompleted")]
        protected static readonly Object DocumentCompletedEvent = new Object();
        [EventName("FileDownload")]
        protected static readonly Object FileDownloadEvent = new Object();
        [EventName("Navigated")]
        protected static readonly Object NavigatedEvent = new Object();
        [EventName("Navigating")]
        protected static readonly Object NavigatingEvent = new Object();
        [EventName("NavigationError")]
        protected static readonly Object NavigationErrorEvent = new Object();
        [EventName("NewWindow")]
        protected static readonly Object NewWindowEvent = new Object();

        #endregion Fields

        #region Events

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("DocumentComplete")]
        public event DocumentCompletedEventHandler DocumentCompleted
        {
            // Only records the handler; the frame element itself is subscribed in AttachTarget
            // regardless.
            add { AddEventHandler(DocumentCompletedEvent, value); }
            remove { RemoveEventHandler(DocumentCompletedEvent, value); }
        }

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("FileDownload")]
        public event CancelEventHandler FileDownload
        {
            add { AddEventHandler(FileDownloadEvent, value); }
            remove { RemoveEventHandler(FileDownloadEvent, value); }
        }

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("Navigate", RaltaRix.Adapters.ValueSource.Property, "Url.AbsoluteUri", RaltaRix.Adapters.ValueSetTechnique.Method, "Navigate")]
        public event NavigatedEventHandler Navigated
        {
            add { AddEventHandler(NavigatedEvent, value); }
            remove { RemoveEventHandler(NavigatedEvent, value); }
        }

        public event NavigatingEventHandler Navigating
        {
            add { AddEventHandler(NavigatingEvent, value); }
            remove { RemoveEventHandler(NavigatingEvent, value); }
        }

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("NavigateError", RaltaRix.Adapters.ValueSource.Property, "CurrentProgress", RaltaRix.Adapters.ValueSetTechnique.Property, "")]
        public event NavigationErrorEventHandler NavigationError
        {
            add { AddEventHandler(NavigationErrorEvent, value); }
            remove { RemoveEventHandler(NavigationErrorEvent, value); }
        }

        [RaltaRix.Adapters.ExpeditorPropertyDefinition("NewWindow")]
        public event CancelEventHandler NewWindow
        {
            add { AddEventHandler(NewWindowEvent, value); }
            remove { RemoveEventHandler(NewWindowEvent, value); }
        }

        #endregion Events

        #region Constructors

        public Frame(bool isTemporary) : base(isTemporary)
        {
        }

        public Frame()
        {
        }

        #endregion Constructors

        #region Target Overrides

        /// <summary>
        /// Limits accepted targets to HtmlFrameElement, the type that FrameElement casts Element
        /// to.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(HtmlFrameElement);
        }

        #endregion Target Overrides
        #region Methods

        /// <summary>
        /// Returns the browser's result unchanged. VerifyElement has already guaranteed that
        /// HtmlBrowser is non-null here.
        /// </summary>
        public bool GoBack()
        {
            VerifyElement();

            return HtmlBrowser.GoBack();
        }

        public bool GoForward()
        {
            VerifyElement();

            return HtmlBrowser.GoForward();
        }

        public void GoHome()
        {
            VerifyElement();

            HtmlBrowser.GoHome();
        }

        public void GoSearch()
        {
            VerifyElement();

            HtmlBrowser.GoSearch();
        }

        public bool RelativeNavigate(string urlString)
        {
            VerifyElement();

            return HtmlBrowser.RelativeNavigate(urlString);
        }

        public bool RelativeNavigate(Uri url)
        {
            VerifyElement();

            return HtmlBrowser.RelativeNavigate(url);
        }

        public void Navigate(string urlString)
        {
            VerifyElement();

            HtmlBrowser.Navigate(urlString);
        }

        /// <summary>
        /// Goes through Navigate(string, string) with the _top target name, so the verification
        /// happens in that overload.
        /// </summary>
        public void NavigateTop(string url)
        {
            Navigate(url, "_top");
        }

        /// <summary>
        /// Same as NavigateTop, but with the _parent target name.
        /// </summary>
        public void NavigateParent(string url)
        {
            Navigate(url, "_parent");
        }

        public void Navigate(Uri url)
        {
            VerifyElement();

            HtmlBrowser.Navigate(url);
        }

        public void Navigate(string urlString, bool newWindow)
        {
            VerifyElement();

            HtmlBrowser.Navigate(urlString, newWindow);
        }

        public void Navigate(Uri url, bool newWindow)
        {
            VerifyElement();

            HtmlBrowser.Navigate(url, newWindow);
        }

        public void Navigate(string urlString, NavigateOption option)
        {
            VerifyElement();

            HtmlBrowser.Navigate(urlString, option);
        }

        /// <summary>
        /// Passes the frame name straight to the browser. NavigateTop and NavigateParent reach the
        /// browser through this overload.
        /// </summary>
        public void Navigate(string urlString, string frame)
        {
            VerifyElement();

            HtmlBrowser.Navigate(urlString, frame);
        }

        public void Refresh()
        {
            VerifyElement();

            HtmlBrowser.Refresh();
        }

        public void Refresh(RefreshOption opt)
        {
            VerifyElement();

            HtmlBrowser.Refresh(opt);
        }

        public void Stop()
        {
            VerifyElement();

            HtmlBrowser.Stop();
        }

        #endregion Methods
        #region base class overrides

        /// <summary>
        /// Adds a second check to the base one. If the browser is null, because FrameElement or its
        /// FrameBrowser is null, it throws ControlNotCreatedException. The commands and properties
        /// of this class rely on this check to dereference HtmlBrowser without their own null test.
        /// The element from the base check is returned unchanged.
        /// </summary>
        protected override HtmlElement VerifyElement()
        {
            HtmlElement element = base.VerifyElement();

            if (HtmlBrowser == null)
            {
                throw new ControlNotCreatedException(this);
            }

            return element;
        }

        /// <summary>
        /// The base attach runs first, then all six element notifications are routed to the OnX
        /// handlers. The lock keeps this from interleaving with DetachTarget, which takes the same
        /// object.
        /// </summary>
        protected override void AttachTarget(ITarget target)
        {
            lock (TargetSynchronizationObject)
            {
                base.AttachTarget(target);

                FrameElement.DocumentCompleted += new DocumentCompletedEventHandler(OnDocumentCompleted);
                FrameElement.FileDownload += new CancelEventHandler(OnFileDownload);
                FrameElement.Navigated += new NavigatedEventHandler(OnNavigated);
                FrameElement.Navigating += new NavigatingEventHandler(OnNavigating);
                FrameElement.NavigationError += new NavigationErrorEventHandler(OnNavigationError);
                FrameElement.NewWindow += new CancelEventHandler(OnNewWindow);
            }
        }

        /// <summary>
        /// Unhooks the six handlers before the base detach. An exception that
        /// WebAdapter.IsIgnorableWebException accepts is traced as a warning and swallowed, so the
        /// base detach still runs. Any other exception is rethrown, and the base detach is then
        /// skipped.
        /// </summary>
        protected override void DetachTarget()
        {
            lock (TargetSynchronizationObject)
            {
                try
                {
                    FrameElement.DocumentCompleted -= new DocumentCompletedEventHandler(OnDocumentCompleted);
                    FrameElement.FileDownload -= new CancelEventHandler(OnFileDownload);
                    FrameElement.Navigated -= new NavigatedEventHandler(OnNavigated);
                    FrameElement.Navigating -= new NavigatingEventHandler(OnNavigating);
                    FrameElement.NavigationError -= new NavigationErrorEventHandler(OnNavigationError);
                    FrameElement.NewWindow -= new CancelEventHandler(OnNewWindow);
                }
                catch (Exception e)
                {
                    if (WebAdapter.IsIgnorableWebException(e))
                    {
                        RaltaRix.Diagnostics.Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, string.Format("Frame({0}) : {1} occurred while detaching target, ignoring this exception", this, e.GetType().Name));
                    }
                    else
                    {
                        throw;
                    }
                }

                base.DetachTarget();
            }
        }

        #endregion base class overrides
        #region Event Handlers

        /// <summary>
        /// Raised through FireEventAsynchronously; nothing is read back from args afterwards.
        /// </summary>
        protected virtual void OnDocumentCompleted(Object sender, DocumentCompletedEventArgs args)
        {
            FireEventAsynchronously(DocumentCompletedEvent, args);
        }

        /// <summary>
        /// Subscribers receive the same CancelEventArgs object the frame passed in, so a Cancel
        /// they set is visible to the frame only if they run before this method returns.
        /// </summary>
        protected virtual void OnFileDownload(Object sender, CancelEventArgs args)
        {
            FireEvent(FileDownloadEvent, args); // must handle synchronously
        }

        protected virtual void OnNavigated(Object sender, NavigatedEventArgs args)
        {
            FireEventAsynchronously(NavigatedEvent, args);
        }

        /// <summary>
        /// The frame's own args object is passed through unchanged to subscribers.
        /// </summary>
        protected virtual void OnNavigating(Object sender, NavigatingEventArgs args)
        {
            FireEvent(NavigatingEvent, args); // must handle synchronously
        }

        /// <summary>
        /// Like DocumentCompleted, it is raised asynchronously with the frame's args.
        /// </summary>
        protected virtual void OnNavigationError(Object sender, NavigationErrorEventArgs args)
        {
            FireEventAsynchronously(NavigationErrorEvent, args);
        }

        /// <summary>
        /// Same as FileDownload: the CancelEventArgs goes to subscribers as is, so a cancel they
        /// set lands on the object the frame supplied.
        /// </summary>
        protected virtual void OnNewWindow(Object sender, CancelEventArgs args)
        {
            FireEvent(NewWindowEvent, args); // must handle synchronously
        }

        #endregion Event Handlers
        #region Properties

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected HtmlFrameElement FrameElement
        {
            // Null when there is no element or when it is not an HtmlFrameElement.
            get { return Element as HtmlFrameElement; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected HtmlBrowser HtmlBrowser
        {
            // A missing frame element also means no browser. VerifyElement turns this null into
            // ControlNotCreatedException.
            get { return FrameElement != null ? FrameElement.FrameBrowser : null; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Guarded)]
        public bool IsBusy
        {
            get
            {
                VerifyElement();

                return HtmlBrowser.IsBusy;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Guarded)]
        public ReadyState ReadyState
        {
            get
            {
                VerifyElement();

                return HtmlBrowser.ReadyState;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Guarded)]
        public Uri Url
        {
            get
            {
                VerifyElement();

                return HtmlBrowser.Url;
            }
            // Hands the value straight to the browser after the same check the getter makes.
            set
            {
                VerifyElement();

                HtmlBrowser.Url = value;
            }
        }

        #endregion Properties
    }
}
