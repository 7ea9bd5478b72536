/*
 * Stands in for a browser that has no process of its own and answers window questions for the
 * targets inside it. The screen rectangle, visibility and handle for a target are found by walking
 * up its parents to the owning VirtualHtmlDocumentTarget. The native browser then supplies that
 * document's owner window id, which is looked up in the adapter's browser registry. Controls owned
 * by a browser dialog are answered from the control itself, and anything else falls back to the
 * base class. Initialize must supply the ISynchronizeInvoke, because SynchronizeInvoke returns it
 * instead of a process.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Represents a place holder for browser targets
    /// to allow commands to be dynamically built for the container
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualBrowserDynamicFormTargetDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualBrowserDynamicFormTarget : VirtualBrowserTarget
    {
        private const string PROPERTY_NOT_IMPLEMENTED_MESSAGE = @"This property is not applicable for this browser.  Use the equivalent Get- method instead";
        private const string METHOD_NOT_IMPLEMENTED_MESSAGE = @"This method is not applicable for the VirtualControlContainer for this browser";
        private const string ClassName = nameof(VirtualBrowserDynamicFormTarget);

        /// <summary>
        /// Stored by Initialize and cleared on Dispose; SynchronizeInvoke returns it.
        /// </summary>
        ISynchronizeInvoke mSynchronizeInvoke;

        public virtual void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, 
                               ISynchronizeInvoke synchronizeInvoke)
        {
            // The base is always initialized against the IVirtualBrowser interface type, whatever
            // the caller passes.
            base.Initialize(hwnd, broker, brokerInvokeManager, typeof(RaltaRix.Virtual.Web.Interfaces.IVirtualBrowser));
            mSynchronizeInvoke = synchronizeInvoke;
        }

        public override IBrowserWindow GetBrowserWindow(VirtualHtmlDocumentTarget document)
        {
            IBrowserWindow instance = GetDocumentBrowserWindow(document);
            return instance;
        }

        /// <summary>
        /// Always true, which sends SynchronizeInvoke to the stored object and never to
        /// base.Process.
        /// </summary>
        protected override bool NoProcess
        {
            get { return true; }
        }

        public override ISynchronizeInvoke SynchronizeInvoke 
        {
            get
            {
                // if we have a process return thas as we are out of process
                return !this.NoProcess ? base.Process : mSynchronizeInvoke;
            }
        }

        /// <summary>
        /// This container's own rectangle and visibility are unavailable; only the target-based
        /// GetScreenRectangle and GetVisible give answers.
        /// </summary>
        public override Rectangle ScreenRectangle
        {
            get { throw new NotImplementedException(PROPERTY_NOT_IMPLEMENTED_MESSAGE); }
        }

        public override bool Visible
        {
            get { throw new NotImplementedException(PROPERTY_NOT_IMPLEMENTED_MESSAGE); }
        }

        /// <summary>
        /// Always throws; this container never takes a screenshot.
        /// </summary>
        public override System.Drawing.Image GetScreenShot()
        {
            throw new NotImplementedException(METHOD_NOT_IMPLEMENTED_MESSAGE);
        }

        /// <summary>
        /// Checks in this order: a dialog-owned VirtualControl, then an owning document, then the
        /// base class.
        /// </summary>
        public override Rectangle GetScreenRectangle(ITarget target)
        {
            // the control talked about here is VirtualControl not an IControl on the server

            // First check if the control is owned by a browser dialog. If so return its screen
            // rectangle directly.
            VirtualControl vControl = target as VirtualControl;
            if (vControl != null && IsOwnedByBrowserDialog(target))
            {
                return vControl.ScreenRectangle;
            }

            // Now check if the control is contained within an html document target
            VirtualHtmlDocumentTarget documentOwner = GetControlDocumentOwner(target);
            if (documentOwner != null)
            {
                // get the browser window for this document
                IBrowserWindow browserWindow = GetBrowserWindow(documentOwner);

                if (browserWindow != null)
                {
                    return browserWindow.ScreenRectangle;
                }

                Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this,
                    $"{ClassName}.{nameof(GetScreenRectangle)}: Unable to find IBrowserWindow for document {documentOwner.Uri}");

                // When a document is found but its window is not, Rectangle.Empty is returned
                // instead of asking the base class.
                return Rectangle.Empty;
            }

            return base.GetScreenRectangle(target);
        }

        /// <summary>
        /// Unlike GetScreenRectangle, there is no dialog check here; a document with no registered
        /// window yields false.
        /// </summary>
        public override bool GetVisible(ITarget target)
        {
            // Now check if the control is contained within an html document target
            VirtualHtmlDocumentTarget documentOwner = GetControlDocumentOwner(target);
            if (documentOwner != null)
            {
                // get the browser window for this document
                IBrowserWindow browserWindow = GetBrowserWindow(documentOwner);

                if (browserWindow != null)
                {
                    return browserWindow.Visible;
                }

                Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this,
                    $"{ClassName}.{nameof(GetVisible)}: Unable to find IBrowserWindow for document {documentOwner.Uri}");
                return false;
            }

            return base.GetVisible(target);
        }

        /// <summary>
        /// A VirtualControl never takes the document path. If it is not dialog-owned, or its handle
        /// is zero, it goes straight to the base class, while other targets are resolved through
        /// their owning document.
        /// </summary>
        public override IntPtr GetHandle(ITarget target)
        {
            // First check if the control is owned by a browser dialog. If so return its handle.
            VirtualControl vControl = target as VirtualControl;
            if (vControl != null)
            {
                if (IsOwnedByBrowserDialog(target))
                {
                    IntPtr controlHandle = vControl.GetHandle();
                    if (controlHandle != IntPtr.Zero)
                    {
                        return controlHandle;
                    }
                }
            }
            else
            {

                // Now check if the control is contained within an html document target
                VirtualHtmlDocumentTarget documentOwner = GetControlDocumentOwner(target);
                if (documentOwner != null)
                {
                    // get the browser window for this document
                    IBrowserWindow browserWindow = GetBrowserWindow(documentOwner);

                    if (browserWindow != null)
                    {
                        return browserWindow.Handle;
                    }

                    Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this,
                        $"{ClassName}.{nameof(GetHandle)}: Unable to find IBrowserWindow for document {documentOwner.Uri}");
                    return IntPtr.Zero;
                }
            }

            return base.GetHandle(target);
        }

        /// <summary>
        /// For dialog-owned controls the focus argument is ignored: the control is always focused,
        /// given 50 ms, and sent the keys through SendKeys.SendWait, which blocks until they are
        /// processed.
        /// </summary>
        public override bool SendKeysForControl(VirtualControl control, string keys, bool focus)
        {
            if (IsOwnedByBrowserDialog(control))
            {
                control.Focus();
                System.Threading.Thread.Sleep(50);
                System.Windows.Forms.SendKeys.SendWait(keys.ToString());
                return true;
            }

            return base.SendKeysForControl(control, keys, focus);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mSynchronizeInvoke = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The walk starts at the target itself, so a document target returns itself, and it yields
        /// null when no ancestor is a document.
        /// </summary>
        private VirtualHtmlDocumentTarget GetControlDocumentOwner(ITarget control)
        {
            ITarget parent = control;
            while (parent is not VirtualHtmlDocumentTarget && parent != null)
            {
                parent = parent.ParentTarget;
            }

            return parent as VirtualHtmlDocumentTarget;
        }

        private IBrowserWindow GetDocumentBrowserWindow(VirtualHtmlDocumentTarget document)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            try
            {
                // The document uri always represents the browserId
                int ownerWindowId = NativeBrowser.GetDocumentOwnerWindowId(ref mObjectId, document.Uri.BrokerId);

                // A missing registry is traced and null is returned, which the callers above
                // report as a window that could not be found.
                IBrowserRegistry registry = HtmlUtilities.GetBrowserRegistry(Adapter);
                IBrowserWindow instance = null;

                if (registry != null)
                {
                    instance = registry.GetBrowserWindow(ownerWindowId);
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this,
                        string.Format("{0}: Unable to obtain IBrowserRegistry", "VirtualBrowserTarget.GetDocumentBrowserWindow"));
                }

                return instance;
            }
            catch (Exception exc)
            {
                Diagnostic.PublishException(exc);
                // The exception is published first, and then the innermost exception is found; for
                // example, outer wrapping middle wrapping root gives root. Its message and the
                // exception itself go into the new exception.
                Exception harvestedException = exc;
                while (harvestedException.InnerException != null)
                {
                    harvestedException = harvestedException.InnerException;
                }

                throw new BaseApplicationException(
                    "An exception occurred while searching for a matching browser window: " + harvestedException.Message, harvestedException);
            }
        }
    }
}
