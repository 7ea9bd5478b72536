using System;
using System.Collections;
using System.Collections.Generic;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;
using System.ComponentModel.Design;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Design;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Wraps an HTML frame element and leads from it to the document target loaded inside the
    /// frame.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlFrameElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Frame))]
    [System.ComponentModel.ToolboxItem(false)]
    public class VirtualHtmlFrameElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFrameElementTarget
    {
        #region Private Data Members
        private IVirtualHtmlFrameElement mFrameElement = null;
        #endregion

        #region Virtual Properties
        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLFrameElement"; }
        }
        #endregion

        #region Public Properties
        /// <summary>Gets the content document corrensponding to this frame.</summary>
        /// <value>The content document corrensponding to this frame.</value>
        public VirtualHtmlDocumentTarget ContentDocument
        {
            get
            {
                VirtualHtmlDocumentTarget document = null;

                IVirtualHtmlDocument doc;
                try
                {
                    // Fetching can fail while the frame's document is still loading. Ignorable
                    // errors count as "no document"; any other error is traced, published and
                    // rethrown.
                    doc = mFrameElement.GetContentDocument(ref mObjectId);
                }
                catch (Exception e)
                {
                    if (HtmlUtilities.IsIgnorableWebException(e))
                    {
                        doc = null;
                        Diagnostic.TraceWarning(TraceCategory.WEB, (IDesignComponent)Adapter, this, String.Format("Unable to retrieve content document for {0}. " +
                            "This could be because the document is not available at time of invocation.", this.Uri));
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, "VirtualHtmlFrameElementTarget.ContentDocument: Un-ignorable error encountered when fetching the content document for frame " + Uri);
                        Diagnostic.PublishException(TraceCategory.WEB, e);
                        throw;
                    }
                }
                // Callers must handle null: FrameBrowser, GetTargets and the highlight methods all
                // check for it.
                if (doc == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, (IDesignComponent)Adapter, this, String.Format("VirtualHtmlFrameElementTarget.ContentDocument: The content document for frame {0} has not been created yet", Uri));
                    return null;
                }

                // try to see if the element is already attached to a target.
                ITarget target = VirtualControlContainer.GetVirtualTargetForVirtualInterface(doc, true);
                // Also null when no target exists yet for the document. On every hit, the
                // back-reference to this frame is set on the document target.
                if (target != null)
                {
                    if (target is VirtualHtmlDocumentTarget)
                    {
                        document = (VirtualHtmlDocumentTarget)target;
                        document.FrameElementTarget = this;
                    }
                    else
                    {
                        throw new BaseApplicationException("Target is not VirtualHtmlDocumentTarget");
                    }
                }
                return document;
            }
        }

        /// <summary>Gets the Browser for this frame.</summary>
        /// <value>The VirtualBrowserTarget for this frame.</value>
        [System.ComponentModel.Browsable(false)]
        public VirtualBrowserTarget FrameBrowser
        {
            get
            {
                // ContentDocument is evaluated twice, each time with a native call and a lookup,
                // so the two results can differ.
                if (ContentDocument != null)
                    return ContentDocument.Browser;
                return null;
            }
        }

        /// <summary>Gets the native virtual frame element </summary>
        /// <value>IVirtualHtmlFrameElement</value>
        [System.ComponentModel.Browsable(false)]
        public IVirtualHtmlFrameElement NativeFrameBase
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mFrameElement;
            }
        }

        /// <summary>Gets the unique numeric ID for the Document.</summary>
        /// <value>The unique id for this target's HtmlDocumentTarget.</value>
        [Browsable(true), ReadOnly(true), Description("Gets DocumentId of this target.")]
        public string DocumentId
        {
            get
            {
                // Empty rather than null when there is no document.
                if (Document == null)
                    return String.Empty;
                return Document.Id.ToString();
            }
        }

        /// <summary>Returns the value of the target. </summary>
        /// <value>Value as a string.</value>
        [Browsable(true), ReadOnly(true), Description("Gets value of this target.")]
        public override string Value
        {
            get
            {
                string value = NativeFrameBase.GetSrc(ref mObjectId);
                // A missing src reads as an empty string, while Source reads it as null.
                return value != null ? value : String.Empty;
            }
        }

        /// <summary>When overriden in the derived class, gets or sets the name that was assigned to this element by its developer.</summary>
        /// <value>The name that was assigned to this element by its developer.</value>
        [Browsable(true), ReadOnly(false), Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                return NativeFrameBase.GetHtmlName(ref mObjectId);
            }
            set
            {
                NativeFrameBase.SetHtmlName(ref mObjectId, value);
            }
        }

        /// <summary>Gets the src atrribute of this element.</summary>
        /// <value>The src atrribute of this element.</value>
        public Uri Source
        {
            get
            {
                Uri source = null;
                // Resolved against the document URL like a form action; the native getter is
                // called twice. The setter passes a null Uri through as null.
                if (NativeFrameBase.GetSrc(ref mObjectId) != null)
                    source = new Uri(new Uri(Document.Url), NativeFrameBase.GetSrc(ref mObjectId));
                return source;
            }
            set
            {
                NativeFrameBase.SetSrc(ref mObjectId, value != null ? value.ToString() : null);
            }
        }
        #endregion

        #region Virtual Methods
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            for (int i = 0; i < virtualControls.Length; ++i)
            {
                object control = virtualControls[i];
                if (control is IVirtualHtmlFrameElement)
                {
                    mFrameElement = (IVirtualHtmlFrameElement)control;
                    break;
                }
            }
            if (mFrameElement == null)
                throw new BaseApplicationException("IVirtualHtmlFrameElement not found in virtualControls list");
            //now call the base class implementation
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>Further cleanup of object + call Base class Dispose().</summary>
        /// <param name="disposing">True if disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Same locking rule as the form target: the finalizer path neither locks nor
                // clears the field.
                lock (SyncRoot)
                {
                    mFrameElement = null;
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>Returns the content document target of this frame.</summary>
        public override ICollection GetTargets(IControl control)
        {
            // Fetch the documents target
            VirtualHtmlDocumentTarget documentTarget = ContentDocument;
            // Returns null, not an empty collection, when the frame has no document target.
            if (documentTarget != null)
                return new VirtualHtmlDocumentTarget[] { documentTarget };
            else
                return null;
        }

        /// <summary>refresh window content</summary>
        public void Refresh(RefreshOption opt)
        {
            // Only RefreshOption.Completely requests a full refresh; every other option passes
            // false.
            this.mFrameElement.Refresh(ref mObjectId, opt == RefreshOption.Completely);
        }
        /// <summary>override of Hihgigt method. We need to call child frame Documnet Highight method to make it effective</summary>
        public override void Highlight()
        {
            // Inside a FRAMESET (tag compared case-insensitively), the content document is
            // highlighted instead of the element. With no document, nothing is highlighted and
            // base is not called.
            if (ParentElement != null && String.Compare(ParentElement.TagName, "FRAMESET", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                ContentDocument?.Highlight();
                return;
            }
            base.Highlight();
        }
        /// <summary>override of UnHihgigt method. We need to call child frame Documnet UnHighight method to make it effective</summary>
        public override void UnHighlight()
        {
            // Mirrors Highlight so that unhighlighting reaches the same object that was
            // highlighted.
            if (ParentElement != null && String.Compare(ParentElement.TagName, "FRAMESET", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                ContentDocument?.UnHighlight();
                return;
            }
            base.UnHighlight();
        }
        #endregion
    }
}
