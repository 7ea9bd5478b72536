/*
 * Wraps a native mshtml input element and exposes its attributes as managed properties and events.
 * Initialize stores the same native object under two input interfaces, and every property then
 * reads and writes through a wrapper built over the first of them. Dispose clears both interfaces
 * again while holding the base SyncRoot lock, so the properties depend on Initialize having run
 * and Dispose not yet having cleared them. The form lookup moves itself onto the process's invoke
 * path when required and maps the native form back through the document's element factory.
 * Property-change notifications for "value" become change, value-changing and value-changed
 * events, and subscribing to those events turns on the notifications.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
    [Designer("RaltaRix.Adapters.Web.Design.HtmlInputElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [TargetDescription(2, "Name", "Name")]
    [TargetDescription(3, "Value", "Value")] 
    [ToolboxItem(false)]
    public class HtmlInputElement : HtmlElement, IHtmlFormItem
    {
        #region data members

        // native interfaces
        private mshtml.IHTMLInputElement mIHTMLInputElement;
        private mshtml.IHTMLInputElement2 mIHTMLInputElement2;

        /// <summary>
        /// <see cref="GetFormElement"/>
        /// </summary>
        private HtmlObject.GetFormElementDelegate mGetFormElementDelegate;

        #endregion data members

        #region properties

        /// <summary>
        /// Gets a reference to the underlying COM object that is represented by this <see cref="HtmlElement"/> instance.
        /// This object also exposes the native methods provided.
        /// </summary>
        /// <value>
        /// An <see cref="RaltaRix.Adapters.Web.Wrappers.HtmlInputElementWrapper"/> object that represents the 
        /// underlying COM object that is represented by this <see cref="HtmlInputElement"/> instance.
        /// </value>
        [Browsable(false)]
        public RaltaRix.Adapters.Web.Wrappers.HtmlInputElementWrapper NativeInputElement
        {
            get
            { 
                // After a disposing Dispose the interface field is null, so this check raises
                // ObjectDisposedException instead of returning a wrapper around null.
                if (IsDisposed)
                { 
                    throw new ObjectDisposedException(GetType().Name); 
                }

                // A new wrapper is built on every access. Every property below goes through this
                // getter, so each one also gets the disposal check.
                return new RaltaRix.Adapters.Web.Wrappers.HtmlInputElementWrapper(mIHTMLInputElement); 
            }
        }
        /// <summary>
        /// Gets a reference to the underlying COM object that is represented by this <see cref="HtmlInputElement"/> instance.
        /// This object also exposes the native methods provided.
        /// </summary>
        /// <value>
        /// An <see cref="RaltaRix.Adapters.Web.Wrappers.HtmlInputElement2Wrapper"/> object that represents the 
        /// underlying COM object that is represented by this <see cref="HtmlInputElement"/> instance.
        /// </value>
        [Browsable(false)]
        public RaltaRix.Adapters.Web.Wrappers.HtmlInputElement2Wrapper NativeInputElement2
        { 
            get 
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // Works the same way as NativeInputElement, but over the second interface captured
                // in Initialize.
                return new RaltaRix.Adapters.Web.Wrappers.HtmlInputElement2Wrapper(mIHTMLInputElement2); 
            }
        }

        #region common properties
        #region IObjectTarget
        /// <summary>
        /// Gets or sets the name that was assigned to this element by its developer.
        /// </summary>
        /// <value>
        /// A <see cref="String"/> object representing the element's name.
        /// </value>
        [Browsable(true), ReadOnly(false)]
        [Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            // Name is stored on the native input's name attribute and not through the base
            // element.
            get { return NativeInputElement.name; }
            set { NativeInputElement.name = value; }
        }
        #endregion IObjectTarget

        #region IWebElementTarget

        /// <summary>
        /// Gets the <see cref="HtmlFormElement"/> that is the container of the <see cref="HtmlInputElement"/>.
        /// </summary>
        /// <remarks>
        /// Each HTML form element returns a null value.
        /// </remarks>
        /// <value>
        /// An <see cref="HtmlFormElement"/> object that represents the containing <see cref="HtmlFormElement"/> object.
        /// </value>
        [Browsable(false)]
        public HtmlFormElement FormElement
        {
            get
            {
                // Calls the virtual method, so an override in a subclass also changes what this
                // property returns.
                return this.GetFormElement();
            }
        }
        /// <summary>
        /// Gets the <see cref="HtmlFormElement"/> that is the container of the <see cref="HtmlInputElement"/>.
        /// </summary>
        /// <remarks>
        /// Each HTML form element returns a null value.
        /// </remarks>
        /// <returns>
        /// An <see cref="HtmlFormElement"/> object that represents the containing <see cref="HtmlFormElement"/> object.
        /// </returns>
        protected virtual HtmlFormElement GetFormElement()
        {
            // When Process reports that invoking is required, this same method runs again through
            // Process.Invoke and its result is cast back. A result that is not an HtmlFormElement
            // becomes null.
            if (Process.InvokeRequired)
            {
                if (mGetFormElementDelegate == null)
                {
                    // The method group binds virtually to this instance, so the marshalled call
                    // reaches any override.
                    mGetFormElementDelegate = GetFormElement;
                }

                return Process.Invoke(mGetFormElementDelegate, null) as HtmlFormElement;
            }

            try
            {
                HtmlFormElement parent = null;
                // An input outside any form, or a form object that is not an IHTMLElement, gives
                // null here, and the method then returns null.
                mshtml.IHTMLElement formElement = NativeInputElement.form as mshtml.IHTMLElement;
                if (formElement != null)
                {
                    // The document's factory turns the native form into its managed element. If
                    // the factory produces any other type, the as cast also gives null.
                    parent = Document.CreateElement(formElement) as HtmlFormElement;
                }

                return parent;
            }
            catch (Exception e)
            {
                // The exception is published to diagnostics and then rethrown unchanged, so
                // callers still see the failure.
                Diagnostic.PublishException(e, null);
                throw;
            }
        }
        #endregion IWebElementTarget
        #endregion common properties

        #region unique properties
        /// <summary>
        /// Gets type of input device this instance represents.
        /// </summary>
        /// <value>
        /// A <see cref="InputType"/> enumerator element representing the type.
        /// </value>
        public InputType Type
        {
            get
            {
                // Text is the fallback for a null type and for any string not listed below.
                // Matching is upper-cased and trimmed, so " checkbox " becomes "CHECKBOX" and maps
                // to CheckBox.
                InputType type = InputType.Text;
                string inputType = NativeInputElement.type;
                if (inputType != null)
                {
                    switch (inputType.ToUpper().Trim())
                    {
                        case "BUTTON":
                            type = InputType.Button;
                            break;
                        case "CHECKBOX":
                            type = InputType.CheckBox;
                            break;
                        case "FILE":
                            type = InputType.File;
                            break;
                        case "HIDDEN":
                            type = InputType.Hidden;
                            break;
                        case "IMAGE":
                            type = InputType.Image;
                            break;
                        case "PASSWORD":
                            type = InputType.Password;
                            break;
                        case "RADIO":
                            type = InputType.Radio;
                            break;
                        case "RESET":
                            type = InputType.Reset;
                            break;
                        case "SUBMIT":
                            type = InputType.Submit;
                            break;
                        case "COLOR":
                            type = InputType.Color;
                            break;
                        // DATE, DATETIME and DATETIME-LOCAL all map to the single Datetime value,
                        // so Type cannot tell these three apart.
                        case "DATE":
                            type = InputType.Datetime;
                            break;
                        case "DATETIME":
                            type = InputType.Datetime;
                            break;
                        case "DATETIME-LOCAL":
                            type = InputType.Datetime;
                            break;
                        case "EMAIL":
                            type = InputType.Email;
                            break;
                        case "MONTH":
                            type = InputType.Month;
                            break;
                        case "NUMBER":
                            type = InputType.Number;
                            break;
                        case "RANGE":
                            type = InputType.Range;
                            break;
                        case "SEARCH":
                            type = InputType.Search;
                            break;
                        case "TEL":
                            type = InputType.Tel;
                            break;
                        case "TIME":
                            type = InputType.Time;
                            break;
                        case "URL":
                            type = InputType.Url;
                            break;
                        case "WEEK":
                            type = InputType.Week;
                            break;
                    }
                }

                return type;
            }
        }
        public int Size
        {
            get { return NativeInputElement.size; }
            set { NativeInputElement.size = value; } 
        }
        /// <summary>
        /// Value overrides the base and goes straight to the native input's value attribute.
        /// </summary>
        [Browsable(true), ReadOnly(false)]
        public override string Value
        {
            get { return NativeInputElement.value; }
            set { NativeInputElement.value = value; }
        }
        public bool Checked
        {
            get { return NativeInputElement.@checked; }
            set { NativeInputElement.@checked = value; }
        }
        public bool DefaultChecked
        {
            get { return NativeInputElement.defaultChecked; }
            set { NativeInputElement.defaultChecked = value; }
        }
        public bool ReadOnly
        {
            get { return NativeInputElement.readOnly; }
            set { NativeInputElement.readOnly = value; }
        }
        public string DefaultValue
        {
            get { return NativeInputElement.defaultValue; }
            set { NativeInputElement.defaultValue = value; }
        }
        public Uri Source
        {
            get
            {
                // A null src gives a null Uri. Otherwise src is resolved against Document.Url, so
                // a relative path is taken from the document's location and an absolute one is
                // kept unchanged.
                string src = NativeInputElement.src;
                Uri uri = null;
                if (src != null)
                {
                    uri = new Uri(Document.Url, NativeInputElement.src);
                }

                return uri;
            }
            // Assigning null passes null to src. Any other Uri is stored as its string form.
            set { NativeInputElement.src = value != null ? value.ToString() : null; }
        }
        public string AlternateText
        {
            get { return NativeInputElement.alt; }
            set { NativeInputElement.alt = value; }
        }
       	public int Width
        {
            get { return NativeInputElement.width; }
            set { NativeInputElement.width = value; }
        }
		/// <summary>
        /// Gets and Sets the Height value.
        /// </summary>
        public int Height
        {
            get { return NativeInputElement.height; }
            set { NativeInputElement.height = value; }
        }
		public ImageAlignment Alignment
        {
            get 
            {
                // Left is returned when align is null and also when it cannot be parsed.
                ImageAlignment alignment = ImageAlignment.Left;
                if (NativeInputElement.align != null)
                {
                    try
                    {
                        // The parse ignores case and surrounding spaces, so an align value that
                        // differs from an ImageAlignment name only in case still parses.
                        alignment = (ImageAlignment)Enum.Parse(typeof(ImageAlignment), NativeInputElement.align.Trim(), true);
                    }
                    catch (Exception e)
                    {
                        // A parse failure is only traced at verbose level, and the getter still
                        // returns Left. An unknown align string therefore never throws from here.
                        Diagnostic.TraceVerbose(TraceCategory.WEB, (IDesignComponent)Adapter, this, string.Format("HtmlInputElement.Alignment.get - Exception retrieving alignment - {0}", e.Message));
                    }
                }
                return alignment; 
            }
            // Writes the enum's ToString text, which the getter parses back with Enum.Parse.
            set { NativeInputElement.align = value.ToString(); }
        }
        public int HorizontalSpace
        {
            get { return NativeInputElement.hspace; }
            set { NativeInputElement.hspace = value; }
        }
        public int VerticalSpace
        {
            get { return NativeInputElement.vspace; }
            set { NativeInputElement.vspace = value; }
        }
        public int MaxLength
        {
            get { return NativeInputElement.maxLength; }
            set { NativeInputElement.maxLength = value; }
        }
        #endregion unique properties

        #region inherited properties
        // Text is always an alias for Value.
        [Browsable(true), ReadOnly(false)]
        [Description("Gets or sets the text associated with the element.")]
        public override string Text
        {
            // Routing through the virtual Value means a subclass override of Value also governs
            // Text.
            get { return this.Value; }
            set { this.Value = value; }
        }
        #endregion inherited properties

        #endregion properties

        #region method overrides
        /// <summary>
        /// Initializes the object after creation by an <see cref="IHtmlDocument"/> implementation.
        /// </summary>
        /// <param name="adapter">
        /// <para>
        /// A reference to the 'managing' <see cref="RaltaRix.Adapters.IAdapter"/> instance.
        /// </para>
        /// </param>
        /// <param name="process">
        /// <para>
        /// A reference to the <see cref="RaltaRix.Adapters.Windows.IWindowsProcess"/> object being targeted by the <paramref name="adapter"/>.
        /// </para>
        /// </param>
        /// <param name="server">
        /// A reference to the <see cref="InternetExplorerServer"/> object that represents the instance of IE itself.
        /// </param>
        /// <param name="browser">
        /// A reference to the <see cref="HtmlBrowser"/> object that represents the IE view control.
        /// </param>
        /// <param name="document">
        /// A reference to the <see cref="HtmlDocument"/> object that represents the DHTML DOM.
        /// </param>
        /// <param name="nativeObject">
        /// A reference to the object upon whose prototype this instace's native interface is based (expected to implement a mshtml interface).
        /// </param>
        public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
        {
            // Both casts run before base initialization. A native object missing either interface
            // throws InvalidCastException here, and base.Initialize is then never reached.
            this.mIHTMLInputElement = (mshtml.IHTMLInputElement)nativeObject;
            this.mIHTMLInputElement2 = (mshtml.IHTMLInputElement2)nativeObject;
            base.Initialize(adapter, process, server, browser, document, nativeObject);
        }
        /// <summary>
        /// Disposes all datamembers of the current instance.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether monaged objects should be disposed. ALL datamembers should be set to null.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Clearing the interfaces and running the base disposal happen inside one lock on
                // SyncRoot. When disposing is false, the fields are left as they are and only the
                // base runs.
                lock (base.SyncRoot)
                {
                    mIHTMLInputElement = null;
                    mIHTMLInputElement2 = null;
                    base.Dispose(disposing);
                }
            }
            else
                base.Dispose(disposing);
        }

        /// <summary>
        /// Handles internal property change events.
        /// </summary>
        /// <param name="sender">
        /// sender of the event.
        /// </param>
        /// <param name="args">
        /// The parameters of the event.
        /// </param>
        protected override void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs args)
        {
            // some element definitions dont support onchange, so we'll monitor the value property to approximate the same functionality
            switch (args.PropertyName == null ? string.Empty : args.PropertyName.ToLower())
            {
                // The property name is compared in lower case, and a null name is treated as
                // empty. A "value" notification raises Change with the original args, then
                // ValueChanging and ValueChanged with empty args, in that order.
                case "value":
                    {
                        FireEvent(ChangeEvent, args);
                        FireEvent(ValueChangingEvent, EventArgs.Empty);
                        FireEvent(ValueChangedEvent, EventArgs.Empty);
                        break;
                    }
            }
            // The base handler runs for every notification, "value" included, after any events
            // raised above.
            base.InternalPropertyChangeHandler(sender, args);
        }
        #endregion method overrides

        #region event definitions
        /// <summary>
        /// These static objects serve only as identity keys passed to AddEventHandler,
        /// RemoveEventHandler and FireEvent.
        /// </summary>
        protected static readonly object ValueChangingEvent = new object();
        public virtual event EventHandler ValueChanging
        {
            // Each subscription also registers for internal property-change notifications, which
            // are what reach InternalPropertyChangeHandler. Each removal unregisters once, so adds
            // and removes stay paired one to one.
            add { AddEventHandler(ValueChangingEvent, value); RegisterInternalPropertyChangeEvent(); }
            remove { RemoveEventHandler(ValueChangingEvent, value); UnregisterInternalPropertyChangeEvent(); }
        }
        protected static readonly object ValueChangedEvent = new object();
        public virtual event EventHandler ValueChanged
        {
            add { AddEventHandler(ValueChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
            remove { RemoveEventHandler(ValueChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
        }
        #endregion event definitions
    }
}
