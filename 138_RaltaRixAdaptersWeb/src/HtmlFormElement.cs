/*
 * Wraps a native MSHTML form element as a RaltaRix target. It exposes the form's action, method,
 * name and target, submits or resets the form, and enumerates its controls. Initialize casts the
 * native object to three form interfaces before base initialization. Every property then reads or
 * writes through those cached references, which Dispose clears under SyncRoot. After disposal, the
 * Native accessors throw ObjectDisposedException instead of handing out a released COM reference.
 * Listing the controls is marshalled onto the owning process's thread when the caller is on
 * another thread.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Diagnostics;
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
	/// Represents a Form element in an HTML document.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.HtmlFormElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(RaltaRix.Adapters.Web.Controls.Form))]
	[ToolboxItem(false)]
	public class HtmlFormElement : HtmlElement, IHtmlFormTarget
	{
        /// <summary>
        /// Set only in Initialize and cleared only in Dispose; all form members below go through
        /// NativeFormElement rather than this field, so they get the disposal check.
        /// </summary>
        private mshtml.IHTMLFormElement mIHTMLFormElement;
        /// <summary>
        /// Gets underlying native COM mshtml.IHTMLFormElement object of this instance.
        /// </summary>
        [Browsable(false)]
        public mshtml.IHTMLFormElement NativeFormElement
        {
            get
            {
                // The guard sits in the accessor, so every property and method built on it fails
                // with ObjectDisposedException once the instance is disposed.
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }

                return this.mIHTMLFormElement;
            }
        }

        /// <summary>
        /// Same object as mIHTMLFormElement, cast to the second form interface in Initialize.
        /// </summary>
        mshtml.IHTMLFormElement2 mIHTMLFormElement2;
        /// <summary>
        /// Gets underlying native COM mshtml.IHTMLFormElement2 object of this instance.
        /// </summary>
        [Browsable(false)]
        public mshtml.IHTMLFormElement2 NativeFormElement2
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }

                return this.mIHTMLFormElement2;
            }
        }

        /// <summary>
        /// Same object again, cast to the third form interface; it is kept only for callers of
        /// NativeFormElement3.
        /// </summary>
        mshtml.IHTMLFormElement3 mIHTMLFormElement3;
        /// <summary>
        /// Gets underlying native COM mshtml.IHTMLFormElement3 object of this instance.
        /// </summary>
        [Browsable(false)]
        public mshtml.IHTMLFormElement3 NativeFormElement3
        {
            get
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name);
                }

                return this.mIHTMLFormElement3;
            }
        }

        /// <summary>
        /// Gets the absolute URI of the script that processes the form input.
        /// </summary>
        public Uri Action
        {
            get
            {
                // Stays null when the form has no action, so callers can tell "no action" apart
                // from a resolved address.
                Uri action = null;

                // The native action may be relative, so it is resolved against the document's URL;
                // for example, a page at /app/page.html with action submit.aspx yields
                // /app/submit.aspx.
                if (this.NativeFormElement.action != null)
                    action = new Uri(this.Document.Url, this.NativeFormElement.action);

                return action;
            }
        }

        /// <summary>
        /// Gets a <see cref="FormMethod"/> enumeration indicating the method of the form submit.
        /// </summary>
        public FormMethod Method
        {
            get
            {
                // Undefined is returned both when no method is set and when the text matches no
                // FormMethod member.
                FormMethod method = FormMethod.Undefined;

                if (this.NativeFormElement.method != null)
                {
                    try
                    {
                        // The text is trimmed and matched case-insensitively. Unrecognised text
                        // makes Enum.Parse throw; the catch below logs that at verbose level and
                        // keeps Undefined.
                        method = (FormMethod)Enum.Parse(typeof(FormMethod), this.NativeFormElement.method.Trim(), true);
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB,
                            this.Adapter,
                            this,
                            string.Format("HtmlFormElement.Method.get - Exception retrieving property - {0}", ex.Message));
                    }
                }

                return method;
            }
            set
            {
                // Writes the enum member's name as the attribute text, so whatever name the member
                // has, including Undefined, reaches the DOM unchanged.
                this.NativeFormElement.method = value.ToString();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this element acts as a container element with a logical child and parent hierarchy.
        /// </summary>
        /// <returns>true if this element acts as a container element; otherwise, false. The default is true.</returns>
        [Browsable(false)]
        public override bool IsContainer
        {
            get
            {
                // Forms always report themselves as containers, so their controls take part in the
                // parent/child target hierarchy.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets the name that was assigned to this element by its developer.
        /// </summary>
        /// <value>A string containing the name that was assigned to this element by its page developer.</value>
        [Browsable(true)]
        [ReadOnly(false)]
		[Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                // Name comes from the form's own name attribute rather than from the base
                // element's implementation.
                return this.NativeFormElement.name;
            }
            set
            {
                this.NativeFormElement.name = value;
            }
        }

        /// <summary>
        /// Gets or sets a string specifying where to display the results of submitting the form.
        /// </summary>
        public string Target
        {
            get
            {
                return this.NativeFormElement.target;
            }
            set
            {
                this.NativeFormElement.target = value;
            }
        }

        /// <summary>
        /// Retrieves the controls collection for this element.
        /// </summary>
        [Browsable(false)]
        public HtmlElementCollection Elements
        {
            get
            {
                return GetElements();
            }
        }

        /// <summary>
        /// Created lazily on the first cross-thread call and reused after that, so repeated calls
        /// from other threads do not allocate a new delegate each time.
        /// </summary>
        HtmlObject.GetElementCollectionDelegate mGetElementsDelegate;
		/// <summary>
		/// Builds a fresh collection on every call. Each native form control is wrapped through the
		/// document, so the returned elements are HtmlElement targets rather than raw COM objects.
		/// </summary>
		protected virtual HtmlElementCollection GetElements()
		{
            // MSHTML objects must be touched on the thread that owns them. When the caller is
            // elsewhere, this method re-enters itself through Process.Invoke and returns what the
            // owning thread produced.
            if (this.Process.InvokeRequired)
            {
                if (mGetElementsDelegate == null)
                    mGetElementsDelegate = new HtmlObject.GetElementCollectionDelegate(GetElements);

                // Invoke blocks until the owning thread has run GetElements, and the object-typed
                // result is cast back to the collection type.
                return this.Process.Invoke(mGetElementsDelegate, null) as HtmlElementCollection;
            }
            else
            {
                try
                {
                    // The array is sized to the form's current control count; a form with no
                    // controls gives an empty collection rather than null.
                    var controls = new HtmlElement[this.NativeFormElement.length];
                    for (var i = 0; i < this.NativeFormElement.length; i++)
                    {
                        mshtml.IHTMLElement test = (mshtml.IHTMLElement)this.NativeFormElement.item(i, 0);
                        // item(i, 0) fetches the control at position i. Document.CreateElement
                        // turns it into the matching typed HtmlElement wrapper.
                        controls[i] = this.Document.CreateElement((mshtml.IHTMLElement)this.NativeFormElement.item(i, 0));
                    }
                    return new HtmlElementCollection(controls);
                }
                catch (Exception ex)
                {
                    // The failure is published for diagnostics and then rethrown unchanged, so
                    // callers still see the original exception.
                    Diagnostic.PublishException(ex);
                    throw;
                }
            }
		}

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
            // These casts throw InvalidCastException if the native object lacks any of the three
            // form interfaces. In that case base.Initialize is never reached.
            this.mIHTMLFormElement = (mshtml.IHTMLFormElement)nativeObject;
            mIHTMLFormElement2 = (mshtml.IHTMLFormElement2)nativeObject;
            mIHTMLFormElement3 = (mshtml.IHTMLFormElement3)nativeObject;
            // The form interfaces are assigned before the base initializes with the same native
            // object.
            base.Initialize(adapter, process, server, browser, document, nativeObject);
        }

        /// <summary>
        /// Called when this instance is about to be disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // On the disposing path the COM references are dropped under SyncRoot, together with
            // the base disposal, so the clearing happens in one locked step. The finalizer path
            // goes straight to the base.
            if (disposing)
            {
                lock (this.SyncRoot)
                {
                    this.mIHTMLFormElement = null;
                    this.mIHTMLFormElement2 = null;
                    this.mIHTMLFormElement3 = null;

                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Submits the form to the server.
        /// </summary>
        public void Submit()
        {
            // Submits through the native form, so a disposed instance throws
            // ObjectDisposedException rather than submitting.
            this.NativeFormElement.submit();
        }

        /// <summary>
        /// Clears all the fields of the form.
        /// </summary>
        public void Reset()
        {
            this.NativeFormElement.reset();
        }
	}
}
