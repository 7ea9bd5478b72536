/*
 * Positions and watches elements whose content comes from outside the page. When such an element
 * sits in a frame's content document, its screen origin and rectangle come from walking up the
 * chain of frame elements rather than from the base calculation. Initialize hooks the child-added
 * event before base initialization. Each added child that is a VirtualControl but not an HTML
 * element target gets hierarchy and disposal handlers. A hierarchy change re-runs child matching
 * while this target is attached, and disposal of a child removes both handlers again.
 */
using System;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Design;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    public abstract class VirtualHtmlExternalContentContainerTarget : VirtualHtmlElementTarget
    {
        /// <summary>Per class Constants</summary>
        private const string ClassName = "VirtualHtmlExternalContentContainerTarget";

        /// <summary>Gets the location, in screen coordinates, of the target's DeviceContext.</summary>
        /// <value>The location, in screen coordinates, of the target's DeviceContext.</value>
        public override System.Drawing.Point ScreenRectangleOffset
        {
            // Inside a frame content document the form location serves as the origin; in any other
            // document the inherited offset applies unchanged.
            get
            {
                // if we are inside the content frame of a browser, we will use the client dimensions of the browser 
                // window as the base
                if (Document.IsFrameContentDocument)
                    return FormLocation;
                return base.ScreenRectangleOffset;
            }
        }

        /// <summary>Returns the absolute coordinates for this object.</summary>
        /// <value>A Rectangle object that has the absolute coordinates for this object.</value>
        public override System.Drawing.Rectangle ScreenRectangle
        {
            get
            {
                if (Document.IsFrameContentDocument == false)
                    return base.ScreenRectangle;

                // Bounds are treated as relative to the element's own document and are shifted
                // outward one frame at a time; the size of the rectangle never changes.
                System.Drawing.Rectangle rect = this.Bounds;
                // Example: Bounds at (10,20) in an inner frame, whose frame element lies at
                // (100,0) in a document that is itself frame content, whose own frame element has
                // screen location (300,200) in a top-level document. The first pass adds (100,0)
                // to give (110,20), and the second adds (300,200) to give (410,220) and stops.
                for (VirtualHtmlDocumentTarget document = Document; document.FrameElement != null; document = document.FrameElement.Document)
                {
                    // Once a frame element lives in a document that is not frame content, its
                    // screen rectangle already includes every outer offset, so adding it ends the
                    // walk.
                    if (document.FrameElement.Document.IsFrameContentDocument == false)
                    {
                        rect.Offset(document.FrameElement.ScreenRectangle.Location);
                        break;
                    }
                    // Otherwise only the frame's position inside its enclosing frame document is
                    // added, and the loop moves out to that document. If the chain runs out first,
                    // the rectangle carries just the summed bounds offsets.
                    rect.Offset(document.FrameElement.Bounds.Location);
                }
                return rect;
            }
        }

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // The handler is attached before the base runs, so any child added while the base
            // initializes is already seen.
            ChildTargetAdded += new RaltaRix.Adapters.Virtual.VirtualTargets.TargetAddedRemovedDelegate(OnChildTargetAdded);
            base.Initialize(uri, virtualControls, container);
        }

        private void OnChildTargetAdded(ITarget target)
        {
            string MethodName = "VirtualHtmlExternalContentContainerTarget.OnChildTargetAdded";
            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, MethodName + ": " + target.GetType().Name + " target added to element " + Uri.ToString());

            VirtualControl control = target as VirtualControl;
            VirtualHtmlElementTarget elementTarget = target as VirtualHtmlElementTarget;
            // Only VirtualControl targets that are not HTML element targets get handlers; HTML
            // element targets and all other types are only logged as warnings.
            if (control != null && elementTarget == null)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, MethodName + ": VirtualControl target " + control.Uri.ToString() + " was added to element " + Uri.ToString() + ".  Subscribing to events");
                //if it was a child of this control that was added, try more advanced mapping techniques
                control.HierarchyModified += new EventHandler(OnHierarchyModified);
                control.Disposed += new EventHandler(OnTargetDisposed);
                // Matching is skipped when Control is null, but the handlers stay attached, so a
                // later hierarchy change can still start it.
                if (Control != null)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, MethodName + ": Attempting to match new VirtualControl target " + control.Uri.ToString());
                    HtmlUtilities.MatchChildControls(Control, MatchingService, Adapter);
                }
            }
            else
            {
                string action = "Not attempting to interact with it";
                if (elementTarget != null)
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, MethodName + ": " + elementTarget.TagName + " element " + elementTarget.Uri.ToString() + " added.  " + action);
                else
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, MethodName + ": Non-VirtualControl target of type " + target.GetType().Name + " added.  " + action);
            }
        }

        private void OnTargetDisposed(object sender, EventArgs e)
        {
            string MethodName = "VirtualHtmlExternalContentContainerTarget.OnTargetDisposed";
            try
            {
                if (sender is VirtualControl)
                {
                    VirtualControl control = sender as VirtualControl;
                    Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, MethodName + ": Target " + control.Uri.ToString() + " disposed");
                    // Removing with a new delegate instance works because delegates compare equal
                    // by target and method, so the instance added in OnChildTargetAdded is found
                    // and removed.
                    control.Disposed -= new EventHandler(OnTargetDisposed);
                    control.HierarchyModified -= new EventHandler(OnHierarchyModified);
                }
            }
            catch (Exception exception)
            {
                // Exceptions are published and not rethrown, so a failing cleanup does not escape
                // from the Disposed event.
                Diagnostic.PublishException(exception);
            }
        }

        /// <summary>Event handler for a change in child elements.</summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnHierarchyModified(object sender, EventArgs e)
        {
            string MethodName = "VirtualHtmlExternalContentContainerTarget.OnHierarchyModified";
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, MethodName + ": HierarchyModified event fired");
            // Matching runs only while this target is attached; changes that arrive while it is
            // detached are dropped, not queued.
            if (IsAttached == true)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, MethodName + ": Starting matching cycle on child controls");
                HtmlUtilities.MatchChildControls(Control, MatchingService, Adapter);
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, MethodName + ": Child control matching cycle complete");
            }
        }
    }
}
