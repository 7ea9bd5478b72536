/*
 * Wraps a remote HTML frameset element. Initialize binds the first frameset interface it finds,
 * and the row and column counts are read through that interface. When the frameset changes, each
 * child frame's browser visibility is compared with the value stored on that browser, and the
 * stored value is updated. Hidden browsers are told at once, while shown browsers are told only
 * after the whole pass.
 */
using System;
using System.Collections.Generic;
using Torrovio.Exceptions;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualHtmlFrameSetElementTarget : VirtualHtmlElementTarget
    {
        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLFrameSetElement"; }
        }

        /// <summary>
        /// Set by Initialize and read through NativeFrameSetElement, which throws once the target
        /// is disposed.
        /// </summary>
        private IVirtualHtmlFrameSetElement mNativeFrameSetElement = null;

        [System.ComponentModel.Browsable(false)]
        public IVirtualHtmlFrameSetElement NativeFrameSetElement
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mNativeFrameSetElement;
            }
        }

        #region Public Properties
        /// <summary>Gets the number of horizontal frame grid units.</summary>
        public int Rows
        {
            get { return NativeFrameSetElement.GetRows(ref mObjectId); }
        }

        /// <summary>Gets the number of vertical frame grid units.</summary>
        public int Columns
        {
            get { return NativeFrameSetElement.GetColumns(ref mObjectId); }
        }
        #endregion

        #region Public Methods
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            for (int i = 0; i < virtualControls.Length; ++i)
            {
                object control = virtualControls[i];
                // The first frameset interface wins; without one, initialization throws before the
                // base is run.
                if (control is IVirtualHtmlFrameSetElement)
                {
                    mNativeFrameSetElement = (IVirtualHtmlFrameSetElement)control;
                    break;
                }
            }
            if (mNativeFrameSetElement == null)
                throw new BaseApplicationException("IVirtualHtmlFrameSetElement not found in virtualControls list");
            //now call the base class implementation
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>Executed when the event fires.</summary>
        protected void OnFramesetChanged()
        {
            // loop through all the frames and find the ones that are hidden
            // so that they can we marked down
            List<VirtualBrowserTarget> browsersToNotify = new List<VirtualBrowserTarget>();
            // The foreach casts every child to VirtualHtmlElementTarget, so a child of another
            // type throws InvalidCastException; element children that are not frames are skipped.
            foreach (VirtualHtmlElementTarget target in Children)
            {
                VirtualHtmlFrameElementTarget frame = target as VirtualHtmlFrameElementTarget;
                if (frame != null)
                {
                    // FrameBrowser resolves the content document again on each read, so one
                    // frame's browser is looked up several times here, and it is null while the
                    // document has not been created.
                    if (frame.FrameBrowser != null)
                    {
                        bool newVisibleValue = frame.FrameBrowser.Visible;
                        // Only a change from the stored value causes a notification. For example,
                        // stored true and now false calls OnFrameHidden once, and a later pass
                        // that still reads false does nothing.
                        if (newVisibleValue != frame.FrameBrowser.PreviousVisibleValue)
                        {
                            frame.FrameBrowser.PreviousVisibleValue = newVisibleValue;
                            if (newVisibleValue == true)
                                browsersToNotify.Add(frame.FrameBrowser);
                            else
                                frame.FrameBrowser.OnFrameHidden();
                        }
                    }
                }
            }
            // Shown notifications are sent after the loop, so every hide in this pass reaches its
            // browser before any show.
            foreach (VirtualBrowserTarget browser in browsersToNotify)
                browser.OnFrameShown();
        }
        #endregion

    }
}
