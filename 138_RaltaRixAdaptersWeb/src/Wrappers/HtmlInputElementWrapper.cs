/*
 * Wraps an MSHTML input element so that every member of IHTMLInputElement goes first to the
 * BaseWrapper helpers and reaches the COM object only if needed. Each getter calls GetProperty
 * with a literal member name and an out variable, and each setter calls SetProperty with that name
 * and the new value. The two methods call InvokeVoidMethod or InvokeMethod. A true return means
 * the helper has handled the call and its result is used; false sends the same call straight to
 * the stored element. The only state is the wrapped element, set once in the constructor and never
 * replaced.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers
{
    /// <summary>
    /// Implements IHTMLInputElement itself, so an instance can be passed to any code typed against
    /// the raw interface. That code then takes the helper-first path without any change on its
    /// side.
    /// </summary>
    public class HtmlInputElementWrapper : BaseWrapper, IHTMLInputElement
    {
        /// <summary>
        /// Every helper call and every fallback uses this element. It is assigned only in the
        /// constructor, so all members of one wrapper always act on the same COM object.
        /// </summary>
        private IHTMLInputElement mHtmlElement;

        public HtmlInputElementWrapper(IHTMLInputElement element)
        {
            // Stored without a null check. If the element is null, any member whose helper call
            // returns false throws NullReferenceException on the direct call.
            mHtmlElement = element;
        }

        /// <summary>
        /// Exposes the raw element. Members called on it go to the COM object directly and skip the
        /// helper step that every wrapper member takes first.
        /// </summary>
        public IHTMLInputElement Element { get { return mHtmlElement; } }

        #region IHTMLInputElement Members

        /// <summary>
        /// When InvokeVoidMethod returns true, the element's own select is not called, so one call
        /// to the wrapper never runs select on both paths.
        /// </summary>
        public void select()
        {
            // The key passed is the literal string "@select", with the at sign, while the
            // properties below pass plain names. Any name matching in the helper sees that exact
            // string, and a null argument array stands for no arguments.
            if (InvokeVoidMethod(mHtmlElement, "@select", null))
                return;
            else
                mHtmlElement.select();
        }

        /// <summary>
        /// Returns the same interface type on both paths, so the caller cannot tell from the result
        /// whether the helper or the element produced the text range.
        /// </summary>
        public IHTMLTxtRange createTextRange()
        {
            IHTMLTxtRange result;
            // InvokeMethod fills result through its out parameter. That value is returned only
            // when the call reports true; otherwise a new text range comes from the element
            // itself.
            if (InvokeMethod(mHtmlElement, "createTextRange", out result, null))
                return result;
            else
                return mHtmlElement.createTextRange();
        }

        #endregion

        /// <summary>
        /// Every property from here on has the same shape. The getter tries GetProperty with a
        /// literal name, the setter tries SetProperty, and each falls back to the matching member
        /// of mHtmlElement only when the helper returns false.
        /// </summary>
        public string type
        {
            get
            {
                string result;
                // The same literal, "type", is used by the getter and the setter. The helper sees
                // one key for a read and a write and can tell them apart only by which helper was
                // called.
                if (GetProperty(mHtmlElement, "type", out result))
                    return result;
                else
                    return mHtmlElement.type;
            }
            set
            {
                // When SetProperty returns true, the element is not written here, so each
                // assignment is applied by exactly one path.
                if (SetProperty(mHtmlElement, "type", value))
                    return;
                else
                    mHtmlElement.type = value;
            }
        }

        /// <summary>
        /// Inside this property's setter the word value has two meanings, so read that accessor
        /// carefully before editing it.
        /// </summary>
        public string value
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "value", out result))
                    return result;
                else
                    return mHtmlElement.value;
            }
            set
            {
                // Here the bare value is the C# setter argument, not a read of this property. The
                // quoted "value" beside it is only the key string.
                if (SetProperty(mHtmlElement, "value", value))
                    return;
                else
                    mHtmlElement.value = value;
            }
        }

        public string name
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "name", out result))
                    return result;
                else
                    return mHtmlElement.name;
            }
            set
            {
                if (SetProperty(mHtmlElement, "name", value))
                    return;
                else
                    mHtmlElement.name = value;
            }
        }

        /// <summary>
        /// The out variable always has the property's own type: bool here, int for size and
        /// maxLength, object for the event handlers. GetProperty is therefore called with an out
        /// argument of that exact type.
        /// </summary>
        public bool status
        {
            get
            {
                bool result;
                // On a true return, result holds whatever the helper wrote into it. The element is
                // not read at all on that path.
                if (GetProperty(mHtmlElement, "status", out result))
                    return result;
                else
                    return mHtmlElement.status;
            }
            set
            {
                if (SetProperty(mHtmlElement, "status", value))
                    return;
                else
                    mHtmlElement.status = value;
            }
        }

        public bool disabled
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, "disabled", out result))
                    return result;
                else
                    return mHtmlElement.disabled;
            }
            set
            {
                if (SetProperty(mHtmlElement, "disabled", value))
                    return;
                else
                    mHtmlElement.disabled = value;
            }
        }

        /// <summary>
        /// Read-only, as in the interface. There is no setter, so SetProperty is never called with
        /// "form".
        /// </summary>
        public IHTMLFormElement form
        {
            get
            {
                IHTMLFormElement result;
                // The helper may supply the form through the out variable. Only on a false return
                // is the element's own form read.
                if (GetProperty(mHtmlElement, "form", out result))
                    return result;
                else
                    return mHtmlElement.form;
            }
        }

        public int size
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "size", out result))
                    return result;
                else
                    return mHtmlElement.size;
            }
            set
            {
                if (SetProperty(mHtmlElement, "size", value))
                    return;
                else
                    mHtmlElement.size = value;
            }
        }

        public int maxLength
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "maxLength", out result))
                    return result;
                else
                    return mHtmlElement.maxLength;
            }
            set
            {
                if (SetProperty(mHtmlElement, "maxLength", value))
                    return;
                else
                    mHtmlElement.maxLength = value;
            }
        }

        /// <summary>
        /// Event handler slots are typed object. The setter passes the given object unchanged to
        /// SetProperty or to the element, and null goes through the same way.
        /// </summary>
        public object onchange
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "onchange", out result))
                    return result;
                else
                    return mHtmlElement.onchange;
            }
            set
            {
                if (SetProperty(mHtmlElement, "onchange", value))
                    return;
                else
                    mHtmlElement.onchange = value;
            }
        }

        public object onselect
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "onselect", out result))
                    return result;
                else
                    return mHtmlElement.onselect;
            }
            set
            {
                if (SetProperty(mHtmlElement, "onselect", value))
                    return;
                else
                    mHtmlElement.onselect = value;
            }
        }

        public string defaultValue
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "defaultValue", out result))
                    return result;
                else
                    return mHtmlElement.defaultValue;
            }
            set
            {
                if (SetProperty(mHtmlElement, "defaultValue", value))
                    return;
                else
                    mHtmlElement.defaultValue = value;
            }
        }

        public bool readOnly
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, "readOnly", out result))
                    return result;
                else
                    return mHtmlElement.readOnly;
            }
            set
            {
                if (SetProperty(mHtmlElement, "readOnly", value))
                    return;
                else
                    mHtmlElement.readOnly = value;
            }
        }

        /// <summary>
        /// A bool, like checked and readOnly. The wrapper does not convert it on either path.
        /// </summary>
        public bool indeterminate
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, "indeterminate", out result))
                    return result;
                else
                    return mHtmlElement.indeterminate;
            }
            set
            {
                if (SetProperty(mHtmlElement, "indeterminate", value))
                    return;
                else
                    mHtmlElement.indeterminate = value;
            }
        }

        public bool defaultChecked
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, "defaultChecked", out result))
                    return result;
                else
                    return mHtmlElement.defaultChecked;
            }
            set
            {
                if (SetProperty(mHtmlElement, "defaultChecked", value))
                    return;
                else
                    mHtmlElement.defaultChecked = value;
            }
        }

        public bool @checked
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, "@checked", out result))
                    return result;
                else
                    return mHtmlElement.@checked;
            }
            set
            {
                if (SetProperty(mHtmlElement, "@checked", value))
                    return;
                else
                    mHtmlElement.@checked = value;
            }
        }

        /// <summary>
        /// Typed object, unlike vspace and hspace which are int. Whatever object the caller assigns
        /// is passed to the helper or the element without conversion.
        /// </summary>
        public object border
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "border", out result))
                    return result;
                else
                    return mHtmlElement.border;
            }
            set
            {
                if (SetProperty(mHtmlElement, "border", value))
                    return;
                else
                    mHtmlElement.border = value;
            }
        }

        /// <summary>
        /// An int on both paths. No range check is made here, so negative values reach the helper
        /// or the element as given.
        /// </summary>
        public int vspace
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "vspace", out result))
                    return result;
                else
                    return mHtmlElement.vspace;
            }
            set
            {
                if (SetProperty(mHtmlElement, "vspace", value))
                    return;
                else
                    mHtmlElement.vspace = value;
            }
        }

        public int hspace
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "hspace", out result))
                    return result;
                else
                    return mHtmlElement.hspace;
            }
            set
            {
                if (SetProperty(mHtmlElement, "hspace", value))
                    return;
                else
                    mHtmlElement.hspace = value;
            }
        }

        /// <summary>
        /// From here to dynsrc the properties are strings, handled with the same literal-key
        /// pattern.
        /// </summary>
        public string alt
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "alt", out result))
                    return result;
                else
                    return mHtmlElement.alt;
            }
            set
            {
                if (SetProperty(mHtmlElement, "alt", value))
                    return;
                else
                    mHtmlElement.alt = value;
            }
        }

        public string src
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "src", out result))
                    return result;
                else
                    return mHtmlElement.src;
            }
            set
            {
                if (SetProperty(mHtmlElement, "src", value))
                    return;
                else
                    mHtmlElement.src = value;
            }
        }

        public string lowsrc
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "lowsrc", out result))
                    return result;
                else
                    return mHtmlElement.lowsrc;
            }
            set
            {
                if (SetProperty(mHtmlElement, "lowsrc", value))
                    return;
                else
                    mHtmlElement.lowsrc = value;
            }
        }

        public string vrml
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "vrml", out result))
                    return result;
                else
                    return mHtmlElement.vrml;
            }
            set
            {
                if (SetProperty(mHtmlElement, "vrml", value))
                    return;
                else
                    mHtmlElement.vrml = value;
            }
        }

        public string dynsrc
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "dynsrc", out result))
                    return result;
                else
                    return mHtmlElement.dynsrc;
            }
            set
            {
                if (SetProperty(mHtmlElement, "dynsrc", value))
                    return;
                else
                    mHtmlElement.dynsrc = value;
            }
        }

        /// <summary>
        /// Read-only and a string here. The object-element wrapper in this folder declares
        /// readyState as int, so the out variable's type differs between the two wrappers.
        /// </summary>
        public string readyState
        {
            get { 
                string result;
                if (GetProperty(mHtmlElement, "readyState", out result))
                    return result;
                else
                    return mHtmlElement.readyState; 
            }
        }

        /// <summary>
        /// Read-only bool. Only GetProperty with "complete" is tried before the element is read.
        /// </summary>
        public bool complete
        {
            get { 
                bool result;
                if (GetProperty(mHtmlElement, "complete", out result))
                    return result;
                else
                    return mHtmlElement.complete; }
        }

        /// <summary>
        /// Typed object, so any value, including null, passes through unchanged on both paths.
        /// </summary>
        public object loop
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "loop", out result))
                    return result;
                else
                    return mHtmlElement.loop;
            }
            set
            {
                if (SetProperty(mHtmlElement, "loop", value))
                    return;
                else
                    mHtmlElement.loop = value;
            }
        }

        public string align
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "align", out result))
                    return result;
                else
                    return mHtmlElement.align;
            }
            set
            {
                if (SetProperty(mHtmlElement, "align", value))
                    return;
                else
                    mHtmlElement.align = value;
            }
        }

        /// <summary>
        /// The onload, onerror and onabort handler slots follow the same object pattern as
        /// onchange.
        /// </summary>
        public object onload
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "onload", out result))
                    return result;
                else
                    return mHtmlElement.onload;
            }
            set
            {
                if (SetProperty(mHtmlElement, "onload", value))
                    return;
                else
                    mHtmlElement.onload = value;
            }
        }

        public object onerror
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "onerror", out result))
                    return result;
                else
                    return mHtmlElement.onerror;
            }
            set
            {
                if (SetProperty(mHtmlElement, "onerror", value))
                    return;
                else
                    mHtmlElement.onerror = value;
            }
        }

        public object onabort
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, "onabort", out result))
                    return result;
                else
                    return mHtmlElement.onabort;
            }
            set
            {
                if (SetProperty(mHtmlElement, "onabort", value))
                    return;
                else
                    mHtmlElement.onabort = value;
            }
        }

        /// <summary>
        /// Here width and height are int, while the object-element wrapper types them as object.
        /// Code moving values between the two must convert.
        /// </summary>
        public int width
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "width", out result))
                    return result;
                else
                    return mHtmlElement.width;
            }
            set
            {
                if (SetProperty(mHtmlElement, "width", value))
                    return;
                else
                    mHtmlElement.width = value;
            }
        }

        public int height
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, "height", out result))
                    return result;
                else
                    return mHtmlElement.height;
            }
            set
            {
                if (SetProperty(mHtmlElement, "height", value))
                    return;
                else
                    mHtmlElement.height = value;
            }
        }

        /// <summary>
        /// The key keeps the capital S of the interface member, "Start", so the helper receives it
        /// exactly as the interface spells it.
        /// </summary>
        public string Start
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, "Start", out result))
                    return result;
                else
                    return mHtmlElement.Start;
            }
            set
            {
                if (SetProperty(mHtmlElement, "Start", value))
                    return;
                else
                    mHtmlElement.Start = value;
            }
        }
    }
}
