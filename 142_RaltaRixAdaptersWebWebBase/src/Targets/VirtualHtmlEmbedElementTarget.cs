using System;
using Torrovio.Remoting;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.Exceptions;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Design;


namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>Represents an VirtualHtmlEmbedElement on web page</summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design" + ".VirtualHtmlEmbedElementDesigner" + "," + "RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualHtmlEmbedElementTarget : VirtualHtmlExternalContentContainerTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlEmbedElementTarget
    {
        /// <summary>Per class Constants</summary>
        private const string ClassName = "VirtualHtmlEmbedElementTarget";

        /// <summary>Private data members</summary>
        private IVirtualHtmlEmbedElement mNativeEmbedElement = null;

        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get
            {
                // Must match the class name of the virtual object this target wraps.
                return "HTMLEmbedElement";
            }
        }

        /// <summary>Gets the native virtual embed element </summary>
        /// <value>IVirtualHtmlEmbedElement</value>
        public IVirtualHtmlEmbedElement NativeEmbedElement
        {
            get
            {
                // Once disposed, every property that goes through this one, such as Src, throws
                // ObjectDisposedException.
                if (this.IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mNativeEmbedElement;
            }
        }

        /// <summary>Gets the src atrribute of this element.</summary>
        /// <value>The src atrribute of this element.</value>
        public string Src
        {
            get
            {
                // mObjectId is passed by ref, so the native call can update the stored id.
                return NativeEmbedElement.GetSrc(ref mObjectId);
            }
        }

        /// <summary>Initializes the IVirtualHtmlEmbedElement interface.</summary>
        /// <param name="uri">The backend uri of this target.</param>
        /// <param name="virtualControls">Collection of virtual objects pertaining to this target from the browser.</param>
        /// <param name="container">Container reference</param>
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // Only the first IVirtualHtmlEmbedElement in the list is kept; any later ones are
            // ignored.
            for (int i = 0; i < virtualControls.Length; ++i)
            {
                object control = virtualControls[i];
                if (control is IVirtualHtmlEmbedElement)
                {
                    mNativeEmbedElement = (IVirtualHtmlEmbedElement)control;
                    break;
                }
            }
            // An empty list, or one without an embed element, throws here, so base.Initialize
            // never runs for a target that has no native element.
            if (mNativeEmbedElement == null)
                throw new BaseApplicationException("IVirtualHtmlEmbedElement not found in virtualControls list");
            //now call the base class implementation
            base.Initialize(uri, virtualControls, container);
        }
    }
}
