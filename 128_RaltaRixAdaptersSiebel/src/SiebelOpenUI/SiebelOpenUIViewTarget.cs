/*
 * Represents a Siebel Open UI view as a target and keeps control attachment in step with view
 * loads. Initialize subscribes to the virtual interface's ViewLoaded event. Attach records the
 * view's unique identifier in mMatchedViewName, and Detach clears it. When a view load reports a
 * different identifier while attached, the bound control is detached. Every view load then asks
 * the document to re-evaluate removed and added elements. GetTargets picks the candidate source by
 * control type.
 */
using System;
using System.Collections;
using System.ComponentModel;

using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web;

namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
    [Designer("RaltaRix.Adapters.Siebel.Design.SiebelOpenUIViewDesigner,RaltaRix.Adapters.Siebel.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SiebelOpenUIViewTarget : RaltaRix.Adapters.Siebel.SiebelOpenUI.SiebelOpenUIHtmlTarget<IVirtualSiebelView>
    {
        public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, RaltaRix.Adapters.Web.InternetExplorerServerVirtualContainer server, RaltaRix.Adapters.Web.HtmlBrowser browser, RaltaRix.Adapters.Web.HtmlDocument document, object nativeObject, Torrovio.Remoting.IpcUri uri)
        {
            // mVirtualInterface is checked only after base initialization, so the ViewLoaded hook
            // depends on the base having set it.
            base.Initialize(adapter, process, server, browser, document, nativeObject, uri);

            if (mVirtualInterface != null)
            {
                mVirtualInterface.ViewLoaded += new VirtualViewLoadedEventDelegate(OnViewLoaded);
            }
        }

        public string GetSiebelName()
        {
            return mVirtualInterface.GetSiebelName(ref mObjectUri);
        }

        public string GetViewTitle()
        {
            return mVirtualInterface.GetViewTitle(ref mObjectUri);
        }

        public string GetUniqueViewIdentifier()
        {
            return mVirtualInterface.GetUniqueViewIdentifier(ref mObjectUri);
        }

        public override ICollection GetTargets(IControl control)
        {
            // The checks run in order and the first match wins; control types not listed yield
            // null.
            if (control is SiebelControl)
            {
                return SiebelOpenUIHelper.GetControlTargetsForCurrentView(Document);
            }
            else if (control is SiebelList)
            {
                return SiebelOpenUIHelper.GetListTargetsForCurrentView(Document);
            }
            else if (control is RaltaRix.Adapters.Web.Controls.WebControl)
            {
                return Document.GetTargets(control);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the identifier captured at Attach; set to empty by Detach.
        /// </summary>
        string mMatchedViewName;

        #region Virtual Control Target
        public override void Attach(IControl control)
        {
            //we already got attached, so detach and reattach to the new control
            if (IsAttached)
            {
                // An already attached target is not refused; its current control is detached
                // first.
                Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, this, "SiebelOpenUIViewTarget.Attach: Target is already attached to another control, detaching from original control.");
                Control.Detach(true);
            }

            base.Attach(control);
            // The identifier is read after the base attach completes.
            mMatchedViewName = GetUniqueViewIdentifier();
        }

        public override void Detach()
        {
            base.Detach();
            mMatchedViewName = string.Empty;
        }

        #endregion

        #region Event handlers

        private bool OnViewLoaded(string viewName)
        {      
            // A null view name throws instead of being treated as a mismatch.
            if (viewName == null)
            {
                throw new ArgumentNullException("viewName");
            }

            // If attached while view "A" is shown, a load of "A" keeps the control, while a load
            // of "B" detaches it.
            bool matchingView = viewName == mMatchedViewName;
            Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, string.Format("SiebelOpenUIViewTarget.OnViewLoaded: Event fired on {0} [{1} {2} {3}] while control is currently {4}", matchingView ? "same view (not rematching)" : "new view", viewName, matchingView?"==":"!=", mMatchedViewName, IsAttached ? "attached" : "detached"));

            //should only reattach if we are not rematching the same view.
            //there are cases where we fire the SIEBEL_VIEWLOADED multiple times and the control is only attached at the first one, if we rebind everytime
            //we essentially always lose the control we had earlier.
            if (!matchingView && IsAttached)
            {
                Control.Detach(true);
            }

            //Notify that the document should reattach its whole tree
            Document.HandleDocumentChange(Web.WebBase.Targets.HtmlDocumentPendingChangeType.ElementRemoved | Web.WebBase.Targets.HtmlDocumentPendingChangeType.ElementAdded, DateTime.Now);

            // The combined removed-and-added change has already been requested on every call,
            // matching or not; the handler always returns true.
            return true;
        }

        #endregion
    }
}
