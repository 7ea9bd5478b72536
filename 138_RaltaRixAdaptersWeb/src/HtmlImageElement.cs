/*
 * Wraps a native MSHTML image element as an image target and exposes its source, alternate text,
 * size, alignment, name and spacing. Initialize caches two native image interfaces, and Dispose
 * clears them under SyncRoot. Every property goes through NativeImageElement, which throws
 * ObjectDisposedException after disposal. The Source and Alignment getters never throw for bad
 * attribute values: they log the parse failure and return a default.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Diagnostics;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;

using mshtml;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents an Image element in an HTML document.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.HtmlImageElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[TargetDescription(2, "Source", "Source")]
    [ToolboxBitmap(typeof(HtmlImageElement), "Image.bmp")]
	[ToolboxItem(false)]
	public class HtmlImageElement : HtmlElement, RaltaRix.Adapters.Targets.IImageTarget
	{
        /// <summary>
        /// Both fields point to the same native object, cast to two interfaces; only the first is
        /// used by the properties here.
        /// </summary>
        private mshtml.IHTMLImgElement mIHTMLImgElement;
        private mshtml.IHTMLImgElement2 mIHTMLImgElement2;

        /// <summary>
        /// Initializes this instance of target.
        /// </summary>
        /// <param name="adapter">The owner adapter.</param>
        /// <param name="process">The owner process.</param>
        /// <param name="server"><see cref="InternetExplorerServer"/> instance.</param>
        /// <param name="browser"><see cref="HtmlBrowser"/> instance.</param>
        /// <param name="document"><see cref="HtmlDocument"/> instance.</param>
        /// <param name="nativeObject">Underlying native COM object.</param>
        public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
        {
            // Both casts run before base.Initialize, so a native object lacking either interface
            // fails before any base initialization.
            this.mIHTMLImgElement = (mshtml.IHTMLImgElement)nativeObject;
            this.mIHTMLImgElement2 = (mshtml.IHTMLImgElement2)nativeObject;
            base.Initialize(adapter, process, server, browser, document, nativeObject);
        }


        /// <summary>
        /// Called when this instance is about to be disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposing path clears the COM references and completes base disposal together
            // under SyncRoot. The finalizer path only runs the base.
            if (disposing)
            {
                lock (this.SyncRoot)
                {
                    this.mIHTMLImgElement = null;
                    this.mIHTMLImgElement2 = null;

                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets underlying native COM mshtml.IHTMLImgElement object of this instance.
        /// </summary>
        [Browsable(false)]
        public mshtml.IHTMLImgElement NativeImageElement
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }

                return this.mIHTMLImgElement;
            }
        }

        /// <summary>
        /// Gets underlying native COM mshtml.IHTMLImgElement2 object of this instance.
        /// </summary>
        [Browsable(false)]
        public mshtml.IHTMLImgElement2 NativeImageElement2
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }

                return this.mIHTMLImgElement2;
            }
        }

        /// <summary>
        /// Gets or sets an image to display for this element.
        /// </summary>
        /// <value>The source for this image.</value>
        public Uri Source 
        {
            get
            {
				// Stays null when the image has no src or when resolving it fails.
				Uri uri = null;
				try
				{
					// A relative src is resolved against the document's URL. Any exception, for
					// example from the Uri constructor, is logged at verbose level instead of
					// being thrown.
					if (this.NativeImageElement.src != null)
					{
						uri = new Uri(this.Document.Url, this.NativeImageElement.src);
					}				
				}
				catch(Exception ex)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB,
						this.Adapter,
						this,
						string.Format("HtmlImageElement.Source.get - Exception retrieving property - {0}",ex.Message));
				}

				return uri;
            }
			set
			{
                // Setting null writes null to src rather than an empty string.
                string val = value != null ? value.ToString() : null;
                this.NativeImageElement.src = val;
            }
        }

        /// <summary>
        /// Gets or sets alternate text to display when the user specifies not to display an image.
        /// </summary>
        /// <value>The alternative text.</value>
        public string AlternateText
        {
            get
            {
                return this.NativeImageElement.alt;
            }
            set
            {
                this.NativeImageElement.alt = value;
            }
        }

        /// <summary>
        /// Gets or sets the intended width of this image.
        /// </summary>
        /// <value>The width of the image.</value>
        public int Width
        {
			get
			{
				return this.NativeImageElement.width;
			}

			set
			{
                this.NativeImageElement.width = value;
            }
        }

        /// <summary>
        /// Gets or sets the intended height of this image.
        /// </summary>
        /// <value>The height of the image.</value>
        public int Height
        {
			get
			{
                return this.NativeImageElement.height;
            }

			set
            {
                this.NativeImageElement.height = value;
            }
        }

        /// <summary>
        /// Gets or sets a <see cref="ImageAlignment"/> enumeration specifying how text is aligned on this element.
        /// </summary>
        /// <value>The alignment for this image.</value>
        public ImageAlignment Alignment
        {
			get
			{
				// Left is returned both when no align attribute exists and when its text matches
				// no ImageAlignment member.
				ImageAlignment align = ImageAlignment.Left;
				if (this.NativeImageElement.align != null)
				{
					try
					{
						// The text is trimmed and matched case-insensitively, so " CENTER " and
						// "center" resolve to the same member when one has that name.
						align = (ImageAlignment)Enum.Parse(typeof(ImageAlignment), this.NativeImageElement.align.Trim(), true);
					}
					catch(Exception ex)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB,
							this.Adapter,
							this,
							string.Format("HtmlImageElement.Alignment.get - Exception retrieving alignment - {0}",ex.Message));
					}
				}
				return align;
            }
			set
            {
                this.NativeImageElement.align = value.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the name that was assigned to this element by its developer.
        /// </summary>
        /// <value>A string containing the name that was assigned to this element by its developer.</value>
        [Browsable(true)]
        [ReadOnly(false)]
		[Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                // Reads the img element's own name attribute rather than the base element's
                // implementation.
                return this.NativeImageElement.name;
            }
            set
            {
                this.NativeImageElement.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal spacing around the image.
        /// </summary>
        /// <value>The horizontal space.</value>
        public int HorizontalSpace
        {
            get
            {
                return this.NativeImageElement.hspace;
            }
            set
            {
                this.NativeImageElement.hspace = value;
            }
        }

        /// <summary>
        /// Gets or sets the vertical spacing around the image.
        /// </summary>
        /// <value>The vertical space.</value>
        public int VerticalSpace
        {
            get
            {
                return this.NativeImageElement.vspace;
            }
            set
            {
                this.NativeImageElement.vspace = value;
            }
        }
	}
}
