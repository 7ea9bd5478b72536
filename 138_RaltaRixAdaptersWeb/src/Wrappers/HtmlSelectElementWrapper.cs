/*
 * Wraps an MSHTML select element. Its methods go first to InvokeVoidMethod or InvokeMethod and its
 * properties to GetProperty or SetProperty; only a false return sends the call to the wrapped
 * element. Keys come from MethodInfo.GetCurrentMethod().Name, so methods pass their plain name
 * ("add", "remove", "item", "tags") while property accessors pass names such as
 * "get_selectedIndex" or "set_value". Method arguments go to the helper as a new object array in
 * parameter order, and the same values go to the direct call on fallback. The class also
 * implements IEnumerable, so foreach over a wrapper goes through GetEnumerator and therefore tries
 * the helper first.
 */
using mshtml;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace RaltaRix.Adapters.Web.Wrappers
{
    /// <summary>
    /// <see cref="IHTMLSelectElement"/>
    /// </summary>
    public class HtmlSelectElementWrapper : BaseWrapper, IHTMLSelectElement, IEnumerable
    {
        /// <summary>
        /// Every helper call and every fallback uses this element. It is assigned only in the
        /// constructor.
        /// </summary>
        private IHTMLSelectElement mHtmlElement;

        public HtmlSelectElementWrapper(IHTMLSelectElement element)
        {
            // No null check. A null element makes every fallback path throw
            // NullReferenceException.
            mHtmlElement = element;
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.add(mshtml.IHTMLElement, object)"/>
        /// </summary>
        /// <param name="element"></param>
        /// <param name="before"></param>
        public void add(mshtml.IHTMLElement element, object before)
        {
            // The array holds element and then before, matching the parameter order of the
            // element's add. A null before is passed through as a null entry.
            if (InvokeVoidMethod(mHtmlElement, MethodInfo.GetCurrentMethod().Name, new object[] { element, before }))
                return;
            else
                mHtmlElement.add(element, before);
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.remove(int)"/>
        /// </summary>
        /// <param name="index"></param>
        public void remove(int index = -1)
        {
            // The int index is boxed into the array. With the default, the helper receives -1 and
            // the fallback calls remove(-1). The default applies only to calls compiled against
            // this class; calls through an interface reference use that interface's declaration.
            if (InvokeVoidMethod(mHtmlElement, MethodInfo.GetCurrentMethod().Name, new object[] { index }))
                return;
            else
                mHtmlElement.remove(index);
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.GetEnumerator"/>
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            IEnumerator result = null;
            // A null argument array means no arguments. On a true return the helper's enumerator
            // is used; otherwise the element's own enumerator is returned, and foreach over the
            // wrapper takes the same route.
            if (InvokeMethod(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result, null))
                return result;
            else
                return mHtmlElement.GetEnumerator();
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.item(object, object)"/>
        /// </summary>
        /// <param name="name"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public object item(object name, object index)
        {
            object result = null;
            // name and index are sent in that order. The result is typed object on both paths, so
            // the caller casts whatever comes back.
            if (InvokeMethod(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result, new object[] { name, index }))
                return result;
            else
                return mHtmlElement.item(name, index);
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.tags(object)"/>
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public object tags(object tagName)
        {
            object result = null;
            // A single-item array carries tagName. The result is again an untyped object from
            // whichever path answered.
            if (InvokeMethod(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result, new object[] { tagName }))
                return result;
            else
                return mHtmlElement.tags(tagName);
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.size"/>
        /// </summary>
        public int size
        {
            get
            {
                int result;
                // In this getter the key is "get_size"; the setter below sends "set_size".
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.size;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.size = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.multiple"/>
        /// </summary>
        public bool multiple
        {
            get
            {
                bool result;
                // The keys are "get_multiple" and "set_multiple". A bool passes through both paths
                // without conversion.
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.multiple;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.multiple = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.name"/>
        /// </summary>
        public string name
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.name;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.name = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.options"/>
        /// </summary>
        public object options
        {
            get
            {
                object result;
                // Read-only and typed object, so the options collection comes back uncast from the
                // helper or the element.
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.options;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.onchange"/>
        /// </summary>
        public object onchange
        {
            get
            {
                object result;
                // An event handler slot. Any object, or null, is handed on unchanged by the
                // setter.
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.onchange;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.onchange = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.selectedIndex"/>
        /// </summary>
        public int selectedIndex
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.selectedIndex;
            }
            set
            {
                // No range check happens here. A value such as -1, or one past the last option,
                // reaches the helper or the element unchanged.
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.selectedIndex = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.type"/>
        /// </summary>
        public string type
        {
            get
            {
                string result;
                // Read-only. Only GetProperty is tried, under "get_type".
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.type;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.value"/>
        /// </summary>
        public string value
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.value;
            }
            set
            {
                // The bare value is the C# setter argument, while the key passed alongside it is
                // "set_value".
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.value = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.disabled"/>
        /// </summary>
        public bool disabled
        {
            get
            {
                bool result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.disabled;
            }
            set
            {
                // A bool written here reaches the helper or the element as given, with no check
                // against the current state.
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.disabled = value;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.form"/>
        /// </summary>
        public IHTMLFormElement form
        {
            get
            {
                IHTMLFormElement result;
                // Read-only. The out variable is IHTMLFormElement, so a true return must supply
                // that interface type.
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.form;
            }
        }

        /// <summary>
        /// <see cref="IHTMLSelectElement.length"/>
        /// </summary>
        public int length
        {
            get
            {
                int result;
                // length has a setter as well as a getter. Values are passed on without checks, so
                // a negative or larger number reaches the helper or the element as given.
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.length;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.length = value;
            }
        }
    }
}
