/*
 * Wraps a native Internet Explorer button element as a button target. Initialize casts and stores
 * the native button interface before running the base setup. Every property reads or writes
 * through a fresh wrapper around that interface. Type turns the native type string into a
 * ButtonType. The form lookup is marshalled onto the process thread when needed.
 */
using System;
using System.Drawing;
using RaltaRix;
using mshtml;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.Wrappers;
using RaltaRix.Adapters.Targets;

using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;


namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Supports a specification for a button control. A button (when pressed) causes an action that is immediately applied to the object.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.HtmlButtonElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design"),
	TargetDescription(2, "Name", "Name"),
	TargetDescription(3, "Value", "Value"),
	System.Drawing.ToolboxBitmap(typeof(HtmlButtonElement), "Button.bmp"),
	ToolboxItem(false)]
	public class HtmlButtonElement : HtmlElement, IHtmlFormItem, IButtonTarget
	{
		/// <summary>
		/// Set in Initialize and cleared under SyncRoot in Dispose; every property reaches the
		/// native button only through this field.
		/// </summary>
		private IHTMLButtonElement		mIHTMLButtonElement;

		/// <summary>
		/// Initializes the target with references to the application specific framework the target resides within, the enclosing process, and the internet explorer module in which the native object has been implemented.
		/// </summary>
		/// <param name="adapter">The application specific framework the target resides within.</param>
		/// <param name="process">The enclosing process.</param>
		/// <param name="server">The internet explorer module in which the native object has been implemented.</param>
		/// <param name="browser">The browser this object is associated with.</param>
		/// <param name="document">The document this object is a part of.</param>
		/// <param name="nativeObject">The IUnknown implementation inside Internet Explorer of the object this wraps.</param>
		public override void	Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// The cast throws InvalidCastException if nativeObject does not implement
			// IHTMLButtonElement. It is stored before base.Initialize runs, so the reference
			// already exists while the base setup proceeds.
			mIHTMLButtonElement = (IHTMLButtonElement) nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}

		/// <summary>
		/// Disposes of the memory grabbed by this object.
		/// </summary>
		/// <param name="disposing">Flag indicating whether this is being called from the Dispose() call or not. If so all managed objects are released here but not unmanaged.</param>
		protected override void	Dispose(bool disposing)
		{
			// The managed path clears the field and runs the base dispose inside the same SyncRoot
			// lock. The finalizer path takes no lock and only calls the base.
			if (disposing) {
				lock (SyncRoot) {
					mIHTMLButtonElement = null;
					base.Dispose(disposing);
				}
			} else {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Gets the native object wrapped by this element.
		/// </summary>
		[Browsable(false)]
		public HtmlButtonElementWrapper NativeButtonElement
		{
			get {
				// Name, Value, Text, Type and FormElement all pass through here, so each of them
				// throws ObjectDisposedException after disposal.
				if (IsDisposed)
					throw new System.ObjectDisposedException(GetType().Name);
				// A new wrapper is built on every access; none is cached.
				return new HtmlButtonElementWrapper(mIHTMLButtonElement);
			}
		}

		/// <summary>
		/// Gets the type of button.
		/// </summary>
		[Description("Gets the type of button.")]
		public ButtonType		Type
		{
			get {
				// Falls back to Button when the native type is null or is neither submit nor
				// reset.
				ButtonType result = ButtonType.Button;
				string type = NativeButtonElement.type;
				if (type != null) {
					// The match ignores case and surrounding spaces, so " submit " becomes
					// "SUBMIT" and maps to Submit.
					switch (type.ToUpper().Trim()) {
						case "SUBMIT":
							result = ButtonType.Submit;
							break;
						case "RESET":
							result = ButtonType.Reset;
							break;
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Gets or sets the name that was assigned to this element by its developer.
		/// </summary>
		[Browsable(true), ReadOnly(false), Description("Gets or sets the name that was assigned to this element by its developer.")]
		public override string	Name
		{
			get { return NativeButtonElement.name; }
			set { NativeButtonElement.name = value; }
		}

		/// <summary>
		/// Gets or sets the value associated with the button.
		/// </summary>
		[Browsable(true), ReadOnly(false), Description("Gets or sets the value associated with the button.")]
		public override string	Value
		{
			get { return NativeButtonElement.value; }
			set { NativeButtonElement.value = value; }
		}

		/// <summary>
		/// Gets or sets the text associated with the button.
		/// </summary>
		[Browsable(true), ReadOnly(false), Description("Gets or sets the text associated with the button.")]
		public override string	Text
		{
			// Text is only an alias for Value, so setting Text changes the value the button
			// submits.
			get { return Value; }
			set { Value = value; }
		}

		/// <summary>
		/// Gets the associating form element.
		/// </summary>
		[Browsable(false), Description("The form this control is part of.")]
		public HtmlFormElement	FormElement
		{
			get { return GetFormElement(); }
		}

		/// <summary>
		/// Created lazily on the first cross-thread call and then reused for later calls.
		/// </summary>
		private HtmlObject.GetFormElementDelegate		mGetFormElementDelegate;
		/// <summary>
		/// Gets the form that this element participates in.
		/// </summary>
		protected virtual HtmlFormElement		GetFormElement()
		{
			// When called from the wrong thread, the method re-enters itself through
			// Process.Invoke. A result that is not an HtmlFormElement comes back as null.
			if (Process.InvokeRequired) {
				if (mGetFormElementDelegate == null)
					mGetFormElementDelegate = new HtmlObject.GetFormElementDelegate(GetFormElement);
				return Process.Invoke(mGetFormElementDelegate, null) as HtmlFormElement;
			}
			try {
				HtmlFormElement result = null;
				// This is null when the button belongs to no form, and the method then returns
				// null.
				IHTMLElement form = NativeButtonElement.form as IHTMLElement;
				if (form != null)
					result = Document.CreateElement(form) as HtmlFormElement;
				return result;
			} catch (Exception e) {
				// The exception is first reported through the process and then rethrown with its
				// original stack trace.
				Process.RaiseException(e);
				throw;
			}
		}
	}
}
