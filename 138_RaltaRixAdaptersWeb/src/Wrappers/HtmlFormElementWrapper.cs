/*
 * Exposes a form element through the IHTMLFormElement interface and routes every member through
 * the BaseWrapper helpers instead of calling the element itself. Methods go to InvokeVoidMethod or
 * InvokeMethod with the calling method's reflected name and an argument array. Properties go to
 * GetProperty or SetProperty with the reflected name of the running accessor. The helpers' return
 * values are ignored here, so a getter hands back exactly what the helper wrote into its out
 * argument and never reads the element directly.
 */
namespace RaltaRix.Adapters.Web.Wrappers
{
    using System.Collections.Generic;

    using mshtml;
    using RaltaRix;

    /// <summary>
    /// Inherits BaseWrapper for its static helpers and implements IHTMLFormElement, so an instance
    /// can be passed wherever that interface is expected.
    /// </summary>
    public class HtmlFormElementWrapper : BaseWrapper, mshtml.IHTMLFormElement
    {
        /// <summary>
        /// The form element every member forwards to; it is assigned once in the constructor and
        /// never replaced, so one wrapper always targets one form.
        /// </summary>
        IHTMLFormElement mHtmlElement;

        /// <summary>
        /// Stores the element as given with no null check, so a null element reaches every helper
        /// call unchanged.
        /// </summary>
        public HtmlFormElementWrapper(IHTMLFormElement element)
        {
            mHtmlElement = element;
        }

        #region Methods

        public void submit()
        {
            // Inside submit, GetCurrentMethod().Name yields "submit", which matches the interface
            // member; a null argument array is passed because submit takes no parameters.
            BaseWrapper.InvokeVoidMethod(mHtmlElement,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                null);
        }

        public void reset()
        {
            // Follows the same pattern as submit: the reflected name is "reset" and no arguments
            // are passed.
            BaseWrapper.InvokeVoidMethod(mHtmlElement,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                null);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // C# requires the helper to assign its out argument before it returns normally, so
            // this default is always overwritten and the enumerator comes only from InvokeMethod.
            System.Collections.IEnumerator toReturn = default(System.Collections.IEnumerator);
            BaseWrapper.InvokeMethod<System.Collections.IEnumerator>(mHtmlElement,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                out toReturn,
                null);

            return toReturn;
        }

        public object item(object name,
            object index)
        {
            object toReturn = default(object);
            // Arguments are packed in declaration order, name then index, so the helper receives
            // them by position; swapping them here would hand each value to the other parameter.
            BaseWrapper.InvokeMethod<object>(mHtmlElement,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                out toReturn,
                new object[] { name,
                    index });

            return toReturn;
        }

        public object tags(object tagName)
        {
            object toReturn = default(object);
            // The single tagName argument is wrapped in a one-element array; unlike submit and
            // reset, an array is always supplied.
            BaseWrapper.InvokeMethod<object>(mHtmlElement,
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                out toReturn,
                new object[] { tagName });

            return toReturn;
        }

        #endregion


        public string action
        {
            get
            {
                string toReturn = default(string);
                // Within a getter, GetCurrentMethod().Name is the accessor's name, "get_action"
                // rather than "action", so the helper receives that prefixed string. The helper's
                // return value is not checked, so this getter never falls back to reading
                // mHtmlElement.action.
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                // The setter likewise passes "set_action" along with the new value; nothing is
                // written to the element directly here.
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public string dir
        {
            get
            {
                string toReturn = default(string);
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public string encoding
        {
            get
            {
                string toReturn = default(string);
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public string method
        {
            get
            {
                string toReturn = default(string);
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        /// <summary>
        /// Read-only: there is only a getter, so the collection can be fetched through the wrapper
        /// but never assigned.
        /// </summary>
        public object elements
        {
            get
            {
                object toReturn = default(object);
                BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
        }

        public string target
        {
            get
            {
                string toReturn = default(string);
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public string name
        {
            get
            {
                string toReturn = default(string);
                BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        /// <summary>
        /// Event handlers are typed object, so whatever the helper writes for "get_onsubmit" is
        /// passed on without conversion.
        /// </summary>
        public object onsubmit
        {
            get
            {
                object toReturn = default(object);
                BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public object onreset
        {
            get
            {
                object toReturn = default(object);
                BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }

        public int length
        {
            get
            {
                int toReturn = default(int);
                // Unlike elements, length has a setter, so SetProperty<int> receives "set_length"
                // and the new count.
                BaseWrapper.GetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn);
                return toReturn;
            }
            set
            {
                BaseWrapper.SetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value);
            }
        }
    }
}
