/*
 * Reflects the automation debugger's state in the graphical automation designers. Breakpoint
 * service events restyle the matching links. When the debugger stops on a link, the controller
 * opens that automation, outlines each link on the paused thread's call stack, and marks the
 * paused link with indicators on its source and target blocks. The last call stack, the
 * highlighted links, the active link and the two marked blocks are shared state, so clearing can
 * undo what highlighting set. Work on a designer control is marshalled to its UI thread with
 * Invoke, and breakpoint and debugger events are only handled once Initialize has been called.
 */
namespace RaltaRix.Automation.Design.Debugging
{
    using RaltaRix.Utils.Extensions;
    using System;
    using System.ComponentModel.Design;
    using RaltaRix.Design;
    using RaltaRix.Design.Debugging;
    using RaltaRix.Automation.Design.ConnectionBlocks;
    using RaltaRix.Automation.Debugging;
    using RaltaRix.Diagnostics;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using RaltaRix.Automation.Design.Services;
    using Northwoods.Go;
    using Torrovio.RaltaRix;
    using System.Windows.Forms.Design;
    using System.Windows.Forms;

    [Service(typeof(IDebugUIController), ServiceType.Global, SupportedContainers.Design | SupportedContainers.Studio)]
    public class DebugUIController : IDebugUIController, IDisposable
    {
        /// <summary>
        /// Lets ClearDebugOrnamentation(view) re-invoke itself on the view's UI thread.
        /// </summary>
        private delegate void AutomationViewDelegate(AutomationDesignerControl view);

        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool mDisposing;
        /// <summary>
        /// Stays null until Initialize supplies it, which is why Dispose checks it before
        /// unsubscribing.
        /// </summary>
        private IBreakpointService mBreakpointService;
        private readonly IAutomationDebuggerService mDebugger;
        private readonly IDesignerShell mDesignerShell;
        private readonly IComponentIndexService mCompIndexService;
        private readonly IUIService mUiService;
        private readonly RaltaRix.Automation.Design.Services.IAutomationThemeService mThemeService;
        private readonly RaltaRix.Design.IAutomationUIBridge mAutomationUIBridge;

        /// <summary>
        /// Call stack from the last highlight. ClearDebugOrnamentation() takes the views to clear
        /// from its distinct automation ids, and InternalHighlightCallStack compares its length
        /// with the new stack.
        /// </summary>
        private IEnumerable<LinkInfo> mCallStack;
        /// <summary>
        /// Link the debugger is paused on, flagged with IsActiveDebugLink; ClearActiveLink resets
        /// the flag and nulls the field.
        /// </summary>
        private AutomationLink mActiveLink;
        /// <summary>
        /// Links restyled by the last highlight, the active link included, so clearing can give
        /// each one back its normal line style.
        /// </summary>
        private List<AutomationLink> mHighlightedLinks = new List<AutomationLink>();
        /// <summary>
        /// Source block of the active link, shown with the Current indicator.
        /// </summary>
        private BaseBlock mLastCurrentBlock;
        /// <summary>
        /// Target block of the active link, shown with the Next indicator.
        /// </summary>
        private BaseBlock mLastNextBlock;

        public DebugUIController(IComponentIndexService componentIndexService, IAutomationDebuggerService debugger, IDesignerShell designerShell, IUIService uiService, Services.IAutomationThemeService themeService, IAutomationUIBridge automationUiBridge )
        {
            mCompIndexService = componentIndexService;

            mDebugger = debugger;

            mDesignerShell = designerShell;
            mUiService = uiService;
            mThemeService = themeService;
            mAutomationUIBridge = automationUiBridge;
            // A designer that opens while the debugger is paused picks up the call stack highlight
            // straight away.
            mDesignerShell.DesignComponentInitialized += DesignerShell_DesignComponentInitialized;
        }

        /// <summary>
        /// Until this runs, breakpoint and debugger changes do not reach the designers. A null
        /// service throws ArgumentNullException.
        /// </summary>
        public void Initialize(IBreakpointService breakpointService)
        {
            if (breakpointService == null)
            {
                throw new ArgumentNullException("breakpointService");
            }

            mBreakpointService = breakpointService;

            mBreakpointService.BreakpointEnabled += mBreakpointService_BreakpointEnabled;
            mBreakpointService.BreakpointDisabled += mBreakpointService_BreakpointDisabled;
            mBreakpointService.BreakpointRemoved += mBreakpointService_BreakpointRemoved;
            mBreakpointService.BreakpointAdded += mBreakpointService_BreakpointAdded;
            mDebugger.LinkStopped += mDebugger_LinkStopped;
            mDebugger.LinkContinued += mDebugger_LinkContinued;
            mDebugger.Detached += mDebugger_Detached;
        }

        /// <summary>
        /// Highlights in whichever automation designer is active, and does nothing unless the
        /// debugger is paused.
        /// </summary>
        public void HighlightActiveCallStack()
        {
            HighlightCallStack(null);
        }

        private void DesignerShell_DesignComponentInitialized(object sender, DesignComponentEventArgs e)
        {
            // Only an Automator has an automation view; for any other component the
            // null-conditional chain gives null and nothing is drawn.
            var automator = e.DesignComponent as Automator;
            var automationView = automator?.Site?.GetService<IAutomationView>(true) as AutomationDesignerControl;
            if (automationView != null)
            {
                HighlightCallStack(automationView);
            }
        }

        private void mBreakpointService_BreakpointAdded(object sender, BreakpointEventArgs e)
        {
            // A link that already reports a breakpoint keeps its current style; only a link
            // without one is drawn as active.
            AutomationLink link = GetLink(e.Breakpoint.AutomationId, e.Breakpoint.LinkPartId);
            if (link != null && !link.HasBreakpoint())
            {
                link.SetBreakpointStyle(BreakpointStyle.Active);
            }
        }

        private void mBreakpointService_BreakpointRemoved(object sender, BreakpointEventArgs e)
        {
            // GetLink returns null when the automation or the link can't be resolved, so each
            // breakpoint handler checks for null before restyling.
            AutomationLink link = GetLink(e.Breakpoint.AutomationId, e.Breakpoint.LinkPartId);
            if (link != null)
            {
                link.SetBreakpointStyle(BreakpointStyle.None);
            }
        }

        private void mBreakpointService_BreakpointDisabled(object sender, BreakpointEventArgs e)
        {
            AutomationLink link = GetLink(e.Breakpoint.AutomationId, e.Breakpoint.LinkPartId);
            if (link != null)
            {
                link.SetBreakpointStyle(BreakpointStyle.Disabled);
            }
        }

        private void mBreakpointService_BreakpointEnabled(object sender, BreakpointEventArgs e)
        {
            AutomationLink link = GetLink( e.Breakpoint.AutomationId, e.Breakpoint.LinkPartId );
            if ( link != null )
            {
                link.SetBreakpointStyle(BreakpointStyle.Active);
            }
        }

        private void mDebugger_LinkContinued(object sender, DebugLinkEventArgs e)
        {
            // The active view only decides whether a thread switch is needed; the clearing itself
            // targets the automation named in the event.
            AutomationDesignerControl automationView = GetActiveAutomationView();

            if ( automationView != null && automationView.InvokeRequired )
            {
                // Debugger events can arrive off the UI thread, and Invoke runs
                // InternalLinkContinued synchronously on the view's thread.
                automationView.Invoke(new EventHandler<DebugLinkEventArgs>(InternalLinkContinued), sender, e);
            }
            else
            {
                this.InternalLinkContinued(sender, e);
            }
        }

        /// <summary>
        /// Returns null when no component is active, when the active component isn't an Automator,
        /// or when its view isn't an AutomationDesignerControl.
        /// </summary>
        private AutomationDesignerControl GetActiveAutomationView()
        {
            var activeComp = mDesignerShell.GetActiveDesignComponent();
            var automator = activeComp as Automator;
            var automationView = automator?.Site?.GetService<IAutomationView>( true );
            return automationView as AutomationDesignerControl;
        }

        private AutomationDesignerControl GetAutomationView(ComponentIdentity automationId)
        {
            // Searches only the open design components; SingleOrDefault throws if two of them
            // share the id.
            var designComp = mDesignerShell.GetOpenDesignComponents().SingleOrDefault( dc => dc.UniqueId == automationId );

            var automator = designComp as Automator;
            if (automator != null)
            {
                // A direct cast, so a non-null view must be an AutomationDesignerControl; a null
                // service result still returns null.
                return (AutomationDesignerControl)automator.Site?.GetService<IAutomationView>(true);
            }

            return null;
        }

        private void InternalLinkContinued(object sender, DebugLinkEventArgs e)
        {
            // The continued automation's designer is opened first, so that it is among the open
            // components that GetAutomationView searches.
            ForceOpenAutomation(e.AutomationId);
            ClearDebugOrnamentation( e.AutomationId );
        }

        /// <summary>
        /// Clears all call stack items.  Used when the debugger has continued.
        /// </summary>
        private void ClearDebugOrnamentation()
        {
            // With no remembered call stack, falls back to the paused link's automation, or to the
            // active designer when nothing is paused.
            if (mCallStack == null)
            {
                AutomationDesignerControl automationView;
                if (mDebugger.PausedLink != null)
                {
                    automationView = GetAutomationView(mDebugger.PausedLink.AutomationId);
                }
                else
                {
                    automationView = GetActiveAutomationView();
                }

                if (automationView != null)
                {
                    ClearDebugOrnamentation(automationView);
                }
                return;
            }

            // Each automation on the stack is cleared once, even when several frames belong to it.
            var automationIds = mCallStack.Select(l => l.AutomationId).Distinct();
            foreach (ComponentIdentity automationId in automationIds)
            {
                AutomationDesignerControl automationView = GetAutomationView(automationId);
                if (automationView != null)
                {
                    ClearDebugOrnamentation(automationView);
                }
            }
        }

        /// <summary>
        /// Clears all call stack items in the specified automation.
        /// </summary>
        /// <param name="automationId"></param>
        private void ClearDebugOrnamentation(ComponentIdentity automationId)
        {
            AutomationDesignerControl view = GetAutomationView(automationId);
            if (view == null)
            {
                return;
            }
            ClearDebugOrnamentation(view);
        }

        /// <summary>
        /// Restores every link in mHighlightedLinks and resets the active link and its blocks. The
        /// list spans all documents, so clearing through one view also resets links in other
        /// automations.
        /// </summary>
        private void ClearDebugOrnamentation(AutomationDesignerControl view)
        {
            // Re-enters on the UI thread and returns, so the code below runs only on that thread.
            if (view.InvokeRequired)
            {
                view.Invoke( new AutomationViewDelegate(ClearDebugOrnamentation), view);
                return;
            }

            // The finally keeps EndUpdate paired with BeginUpdate even if restyling a link throws.
            view.BeginUpdate();
            try
            {
                // Change events of each link's own document are suppressed around the style
                // change, and re-enabled in the finally even if it throws.
                foreach (AutomationLink link in mHighlightedLinks)
                {
                    if (link != null)
                    {
                        ((AutomationDocument)link.Document).BeginSuppressChangeEvents();
                        try
                        {
                            link.SetLineStyle();
                        }
                        finally
                        {
                            ((AutomationDocument)link.Document).EndSuppressChangeEvents();
                        }
                    }
                }
                // Emptied before ClearActiveLink, which restores the active link separately
                // through its IsActiveDebugLink flag.
                mHighlightedLinks.Clear();
                ClearActiveLink();
            }
            finally
            {
                view.EndUpdate();
            }
        }

        /// <summary>
        /// Runs only while the debugger is paused. A null view means the active designer, and with
        /// no view at all nothing is drawn.
        /// </summary>
        private void HighlightCallStack(AutomationDesignerControl view)
        {
            if (mDebugger.Status != DebugStatus.Paused)
            {
                return;
            }

            if (view == null)
            {
                view = GetActiveAutomationView();
            }

            if (view == null)
            {
                return;
            }

            if (view.InvokeRequired)
            {
                // Calls itself again on the UI thread, where InvokeRequired is false, so the else
                // branch runs there.
                view.Invoke(new MethodInvoker(() =>
                {
                    HighlightCallStack(view);
                }));
            }
            else
            {
                this.InternalHighlightCallStack(view);
            }
        }

        private void InternalHighlightCallStack(AutomationDesignerControl view)
        {
            // Example: if the last highlight held 4 frames and the paused thread now has 3, the
            // old ornamentation is cleared first. A stack of equal or greater length skips the
            // clearing.
            LinkInfo[] linkList = mDebugger.GetCallStack(mDebugger.PausedThreadId);
            if (mCallStack != null && mCallStack.Count() > linkList.Length)
            {
                ClearDebugOrnamentation();
            }

            mCallStack = linkList;
            mHighlightedLinks.Clear();


            if (view == null)
            {
                view = GetActiveAutomationView();
            }

            // The view may still be null here. Links are restyled anyway; only the update block
            // and the scrolling are skipped.
            if (view != null)
            {
                view.BeginUpdate();
            }
            try
            {
                foreach (LinkInfo info in mCallStack)
                {
                    // Links are looked up by automation id and part id, so frames in automations
                    // other than the one in view are styled too.
                    AutomationLink link = this.GetLink(info.AutomationId, info.PartId);
                    if (link != null)
                    {
                        ((AutomationDocument)link.Document).BeginSuppressChangeEvents();
                        try
                        {
                            // Call stack look: a 3-wide pen with a 7-wide light pale goldenrod
                            // outline. ClearDebugOrnamentation undoes it through SetLineStyle.
                            link.PenWidth = 3f;
                            link.SetOutline(ControlPaint.Light(Color.PaleGoldenrod), 7);
                            mHighlightedLinks.Add(link);
                        }
                        finally
                        {
                            ((AutomationDocument)link.Document).EndSuppressChangeEvents();
                        }
                    }
                }

                // Resets the previous active link and its block indicators before the new one is
                // marked.
                ClearActiveLink();
                mActiveLink = GetLink(mDebugger.PausedLink.AutomationId, mDebugger.PausedLink.PartId);
                if ( mActiveLink != null )
                {
                    AutomationDocument document = (AutomationDocument)mActiveLink.Document;
                    document.BeginSuppressChangeEvents();
                    try
                    {
                        // Adding the active link if the stack didn't include it lets clearing
                        // restore it together with the rest.
                        if (!mHighlightedLinks.Contains(mActiveLink))
                        {
                            mHighlightedLinks.Add(mActiveLink);
                        }

                        GoSubGraph subGraph = AutomationDesignerControl.GetSubGraph(mActiveLink);

                        if (mLastCurrentBlock != null)
                        {
                            mLastCurrentBlock.IndicatorStyle = DebugIndicatorStyle.None;
                            mLastCurrentBlock = null;
                        }
                        // The source port's node gets the Current indicator and the target port's
                        // node the Next indicator. Either is null when the node isn't a BaseBlock.
                        mLastCurrentBlock = mActiveLink.SourcePort.ParentNode as BaseBlock;
                        if (mLastCurrentBlock != null)
                        {
                            mLastCurrentBlock.IndicatorStyle = DebugIndicatorStyle.Current;
                        }

                        if (mLastNextBlock != null)
                        {
                            mLastNextBlock.IndicatorStyle = DebugIndicatorStyle.None;
                            mLastNextBlock = null;
                        }
                        mLastNextBlock = mActiveLink.TargetPort.ParentNode as BaseBlock;
                        if (mLastNextBlock != null)
                        {
                            mLastNextBlock.IndicatorStyle = DebugIndicatorStyle.Next;

                            // Scrolls so that both blocks show, or only the target when the source
                            // isn't a BaseBlock. Nothing scrolls when the target isn't a
                            // BaseBlock.
                            if (mLastCurrentBlock == null)
                            {
                                view?.ScrollToVisible(new GoObject[] { mLastNextBlock }, false);
                            }
                            else
                            {
                                view?.ScrollToVisible(new GoObject[] { mLastCurrentBlock, mLastNextBlock }, false);
                            }
                        }

                        // The flag is set before SetLineStyle so the restyle sees it;
                        // ClearActiveLink clears it in the same order.
                        mActiveLink.IsActiveDebugLink = true;
                        mActiveLink.SetLineStyle();
                        // Only the null test uses subGraph; ExpandSubGraphs walks the ancestors
                        // itself.
                        if (subGraph != null)
                        {
                            ExpandSubGraphs(mActiveLink);
                        }
                    }
                    finally
                    {
                        ((AutomationDocument)mActiveLink.Document).EndSuppressChangeEvents();
                    }

                }
            }
            finally
            {
                if (view != null)
                {
                    view.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Walks from the object's parent up to the root and expands each collapsed GoSubGraph on
        /// the way. A link nested two subgraphs deep therefore opens both.
        /// </summary>
        private void ExpandSubGraphs(GoObject obj)
        {
            for (GoObject parent = obj.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is GoSubGraph && !((GoSubGraph)parent).IsExpanded)
                {
                    ((GoSubGraph)parent).Expand();
                }
            }
        }

        /// <summary>
        /// Opens the stopped automation's designer, then highlights in whichever designer is
        /// active.
        /// </summary>
        private void InternalLinkStopped(DebugLinkEventArgs e)
        {
            ForceOpenAutomation(e.AutomationId);
            HighlightCallStack(null);
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        private void ClearActiveLink()
        {
            // Returns at once when nothing is active, so it can be called before every new
            // highlight.
            if (mActiveLink == null) return;

            ((AutomationDocument)mActiveLink.Document).BeginSuppressChangeEvents();
            try
            {
                mActiveLink.IsActiveDebugLink = false;
                mActiveLink.SetLineStyle();

                if (mLastCurrentBlock != null)
                {
                    mLastCurrentBlock.IndicatorStyle = DebugIndicatorStyle.None;
                    mLastCurrentBlock = null;
                }
                if (mLastNextBlock != null)
                {
                    mLastNextBlock.IndicatorStyle = DebugIndicatorStyle.None;
                    mLastNextBlock = null;
                }
            }
            finally
            {
                ((AutomationDocument)mActiveLink.Document).EndSuppressChangeEvents();
                // Nulled in the finally, so the field is cleared even if restyling throws.
                mActiveLink = null;
            }
        }

        /// <summary>
        /// Opens the designer only when the automation isn't already the active component. With no
        /// active component the id is null and the designer is opened.
        /// </summary>
        private void ForceOpenAutomation(ComponentIdentity automationId)
        {
            var activeComp = mDesignerShell.GetActiveDesignComponent();
            var activeCompId = activeComp?.UniqueId;

            if (activeCompId != automationId)
            {
                mAutomationUIBridge.OpenDesignerFromActiveDesigner(automationId, true);
            }
        }

        private AutomationLink GetLink(ComponentIdentity automationId, int linkPartId)
        {
            // Returns null without any message when the id doesn't resolve to an Automator; only a
            // missing link in a resolved automation reports an error.
            Automator automator = mCompIndexService.GetInstance(automationId) as Automator;
            if (automator == null)
            {
                return null;
            }
            return GetLink(automator, linkPartId);
        }

        private AutomationLink GetLink(Automator automator, int linkPartId)
        {
            var automationDocument = (AutomationDocument)automator.AutomationDocument;
            // When the part id isn't a link in that document, the mismatch is traced and shown to
            // the user, and null is returned. Breakpoint handlers go through here too, so the
            // message can appear for them as well.
            var part = automationDocument.FindPartID(linkPartId);
            AutomationLink link = part as AutomationLink;
            if (link == null)
            {
                Diagnostic.TraceError(TraceCategory.DEBUGGER, "Debugger has stopped in a link that does not belong to this project. LinkID: " + linkPartId);
                mUiService.ShowError("Debugger has stopped in a link that does not belong to this project.  Please make sure the project being debugged matches the project open in the IDE.");
                return null;
            }
            return link;
        }

        private void mDebugger_LinkStopped(object sender, DebugLinkEventArgs e)
        {
            // The active view, or else the first open form, is used only to marshal to the UI
            // thread. With neither, InternalLinkStopped runs on the calling thread.
            Control invoker = GetActiveAutomationView();
            if (invoker == null && Application.OpenForms.Count > 0)
            {
                invoker = Application.OpenForms[0];
            }

            if (invoker != null && invoker.InvokeRequired)
            {
                invoker.Invoke(new Action<DebugLinkEventArgs>(InternalLinkStopped), e);
            }
            else
            {
                InternalLinkStopped(e);
            }
        }

        /// <summary>
        /// Detaching clears the highlighting across every automation on the remembered call stack.
        /// </summary>
        private void mDebugger_Detached(object sender, EventArgs e)
        {
            ClearDebugOrnamentation();
        }

        /// <summary>
        /// A second call does nothing. The method disposes the active link and unsubscribes from
        /// the breakpoint events if Initialize ran.
        /// </summary>
        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            mDisposing = true;

            mActiveLink?.Dispose();
            mActiveLink = null;

            if ( mBreakpointService != null )
            {
                mBreakpointService.BreakpointEnabled -= mBreakpointService_BreakpointEnabled;
                mBreakpointService.BreakpointDisabled -= mBreakpointService_BreakpointDisabled;
                mBreakpointService.BreakpointRemoved -= mBreakpointService_BreakpointRemoved;

                mBreakpointService.BreakpointAdded -= mBreakpointService_BreakpointAdded;
            }
                                
        }
    }
}
