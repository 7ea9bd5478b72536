/*
 * Wraps a remote HTML form element. Initialize binds the first form interface it finds, and reads,
 * writes, submit and reset are forwarded through that interface with the target's object id.
 * Action is resolved to an absolute Uri against the document URL, and method values pass to and
 * from the native side as text. The form reports itself as a container. Disposal drops the native
 * reference under the sync lock before the base cleanup runs.
 */
using System;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Adapters.Virtual;
using System.ComponentModel.Design;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlFormElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Form))]
    [System.ComponentModel.ToolboxItem(false)]
    public class VirtualHtmlFormElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFormElementTarget
    {
        /// <summary>
        /// Set only by Initialize and cleared by Dispose; callers reach it through
        /// NativeFormElement, which throws once IsDisposed is true.
        /// </summary>
        private IVirtualHtmlFormElement mIHTMLFormElement = null;

        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLFormElement"; }
        }

        [System.ComponentModel.Browsable(false)]
        public IVirtualHtmlFormElement NativeFormElement
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mIHTMLFormElement;
            }
        }

        public Uri Action
        {
            get
            {
                Uri formAction = null;
                // A null action yields a null Uri. Otherwise the action string is resolved against
                // the document URL, so a relative value becomes absolute and an absolute one is
                // kept. The native getter is called twice, once for the test and once for the
                // value.
                if (NativeFormElement.GetAction(ref mObjectId) != null)
                    formAction = new Uri(new Uri(Document.Url), NativeFormElement.GetAction(ref mObjectId));
                return formAction;
            }
        }

        public FormMethod Method
        {
            get
            {
                string method = NativeFormElement.GetMethod(ref mObjectId);
                // FormMethod.Undefined is passed to HtmlUtilities.ParseEnum as the fallback for
                // text that does not match a FormMethod member.
                return (FormMethod)HtmlUtilities.ParseEnum(typeof(FormMethod), FormMethod.Undefined, method, this);
            }
            set
            {
                // The enum member's name is written as the method text.
                NativeFormElement.SetMethod(ref mObjectId, value.ToString());
            }
        }

        public string Target
        {
            get
            {
                return NativeFormElement.GetHtmlTarget(ref mObjectId);
            }
            set
            {
                NativeFormElement.SetHtmlTarget(ref mObjectId, value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public VirtualHtmlCollection Elements
        {
            // The native collection is cast directly, so any other collection type throws
            // InvalidCastException.
            get { return (VirtualHtmlCollection)NativeFormElement.GetElements(ref mObjectId); }
        }

        public override bool IsContainer
        {
            get { return true; }
        }

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            for (int i = 0; i < virtualControls.Length; ++i)
            {
                object control = virtualControls[i];
                // Only the first matching interface is kept. The field must be set before
                // base.Initialize runs, and an array without such an interface throws instead.
                if (control is IVirtualHtmlFormElement)
                {
                    mIHTMLFormElement = (IVirtualHtmlFormElement)control;
                    break;
                }
            }
            if (mIHTMLFormElement == null)
                throw new BaseApplicationException("IVirtualHtmlFormElement not found in virtualControls list");
            //now call the base class implementation
            base.Initialize(uri, virtualControls, container);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the field and running base disposal inside one lock on SyncRoot keeps
                // other code that locks SyncRoot from seeing a half-disposed target. The finalizer
                // path skips the lock.
                lock (SyncRoot)
                {
                    mIHTMLFormElement = null;
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        public void Submit()
        {
            // Submit and Reset both go through NativeFormElement, so each throws
            // ObjectDisposedException once IsDisposed is true.
            NativeFormElement.Submit(ref mObjectId);
        }

        public void Reset()
        {
            NativeFormElement.Reset(ref mObjectId);
        }
    }
}
