using System;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using System.Drawing;
using RaltaRix.Adapters.Windows;
using System.ComponentModel.Design;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Design;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>Represents an HTML IMG element.</summary>
    [System.ComponentModel.Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlImageElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Image), "Image.bmp")]
    [System.ComponentModel.ToolboxItem(false)]
    public class VirtualHtmlImageElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlImageElementTarget
    {
        #region Private Data Members
        /// <summary>
        /// The wrapped image element. Dispose releases it even on the finalizer path.
        /// </summary>
        private IVirtualHtmlImageElement mImageElement = null;
        #endregion

        #region Virtual Properties
        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLImageElement"; }
        }
        #endregion

        #region Public Properties
        /// <summary>Gets the native virtual image element </summary>
        /// <value>IVirtualHtmlImageElement</value>
        [System.ComponentModel.Browsable(false)]
        public IVirtualHtmlImageElement NativeImageElement
        {
            get
            {
                if (this.IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mImageElement;
            }
        }

        /// <summary>
        /// Gets or sets the src atrribute of this element.
        /// </summary>
        public Uri Source
        {
            get
            {
                Uri source = null;
                try
                {
                    // Any failure is logged and published and the getter returns null, including a
                    // disposed target or a src that cannot be parsed as a Uri.
                    if (NativeImageElement.GetSrc(ref mObjectId) != null)
                        source = new Uri(new Uri(Document.Url), NativeImageElement.GetSrc(ref mObjectId));
                }
                catch(Exception exception)
                {
                    Diagnostic.TraceError(TraceCategory.WEB, (IDesignComponent)Adapter, this, string.Format("VirtualHtmlImageElementTarget.Source.get - Exception retrieving property - {0}", exception.Message));
                    Diagnostic.PublishException(exception);
                }
                return source;
            }
            set
            {
                // A null Uri is passed through as null.
                NativeImageElement.SetSrc(ref mObjectId, value != null ? value.ToString() : null);
            }
        }

        /// <summary>Gets or sets the alt atrribute of this element.</summary>
        public string AlternateText
        {
            get
            {
                return NativeImageElement.GetAlternateText( ref mObjectId);
            }
            set
            {
                NativeImageElement.SetAlternateText( ref mObjectId, value);
            }
        }

        /// <summary>Gets the HTML width of the element as specified by the width attribute.</summary>
        public override  int Width
        {
            // Width and Height here are the HTML attributes, not the element's rendered size.
            get { return NativeImageElement.GetHtmlWidth(ref mObjectId);}
            set { NativeImageElement.SetHtmlWidth(ref mObjectId, value); }
        }

        /// <summary>Gets the HTML height of the element as specified by the height attribute.</summary>
        public override  int Height
        {
            get { return NativeImageElement.GetHtmlHeight(ref mObjectId); }
            set { NativeImageElement.SetHtmlHeight(ref mObjectId, value); }
        }

        /// <summary>Gets the alignment of this element with respect to the surrounding text.</summary>
        public ImageAlignment Alignment
        {
            get
            {
                string align = NativeImageElement.GetImageAlignment(ref mObjectId);
                // ImageAlignment.Left is passed as the fallback value for the parse.
                return (ImageAlignment)HtmlUtilities.ParseEnum(typeof(ImageAlignment), ImageAlignment.Left, align, this);
            }
            set
            {
                // Writes the enum member name as the attribute text.
                NativeImageElement.SetImageAlignment(ref mObjectId, value.ToString());
            }
        }

        /// <summary>When overriden in the derived class, gets or sets the name that was assigned to this element by its developer.</summary>
        /// <value>The name that was assigned to this element by its developer.</value>
        [System.ComponentModel.Browsable(true), System.ComponentModel.ReadOnly(false), System.ComponentModel.Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                return NativeImageElement.GetHtmlName(ref mObjectId);
            }
            set
            {
                NativeImageElement.SetHtmlName(ref mObjectId, value);
            }
        }

        /// <summary>
        /// Gets the horizontal margin for this image.
        /// </summary>
        public int HorizontalSpace
        {
            get { return NativeImageElement.GetHorizontalSpace(ref mObjectId); }
            set { NativeImageElement.SetHorizontalSpace(ref mObjectId, value); }
        }

        /// <summary>
        /// Gets the veritcal margin for this image.
        /// </summary>
        public int VerticalSpace
        {
            get { return NativeImageElement.GetVerticalSpace(ref mObjectId); }
            set { NativeImageElement.SetVerticalSpace(ref mObjectId, value); }
        }

        /// <summary>
        /// Gets the mapping coordinates to be used with this element.
        /// </summary>
        public string UseMap
        {
            get { return NativeImageElement.GetUseMap(ref mObjectId); }
        }
        #endregion

        #region Virtual Methods
        public override void Initialize( IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            // Takes the first IVirtualHtmlImageElement and throws before base.Initialize when the
            // list has none.
            for (int i = 0; i < virtualControls.Length; ++i)
            {
                object control = virtualControls[i];
                if (control is IVirtualHtmlImageElement)
                {
                    mImageElement = (IVirtualHtmlImageElement)control;
                    break;
                }
            }
            if (mImageElement == null)
                throw new BaseApplicationException("IVirtualHtmlImageElement not found in virtualControls list");
            //now call the base class implementation
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>Further cleanup of object + call Base class Dispose().</summary>
        /// <param name="disposing">True if disposing.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Release runs whatever the value of disposing, and before base.Dispose. Its
                // failures are published, not thrown, so the base cleanup still runs.
                if ( mImageElement != null)
                {
                    mImageElement.Release( ref mObjectId);
                }
            }
            catch (Exception exception)
            {
                HtmlUtilities.PublishInnerMostExceptionMessage(exception, Uri);
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
