/*
 * Wraps an MSHTML object element so each property is first offered to the BaseWrapper helpers and
 * falls back to the COM element only when a helper returns false. Member names are not written as
 * literals. Each accessor passes MethodInfo.GetCurrentMethod().Name, which gives the accessor's
 * method name, for example "get_classid" in the classid getter and "set_codeBase" in the codeBase
 * setter. A read and a write of the same property therefore reach the helper under different keys.
 * The wrapped element is the only state and is fixed by the constructor.
 */
using mshtml;
using System.Reflection;

namespace RaltaRix.Adapters.Web.Wrappers
{
    /// <summary>
    /// Declares IHTMLObjectElement, so instances can stand in for the raw element wherever that
    /// interface is expected. Unlike the input wrapper, it has no property that hands back the
    /// wrapped element.
    /// </summary>
    public class HtmlObjectElementWrapper : BaseWrapper, IHTMLObjectElement
    {
        /// <summary>
        /// Every helper call and every fallback uses this element. It is set once in the
        /// constructor.
        /// </summary>
        private IHTMLObjectElement mHtmlElement;

        public HtmlObjectElementWrapper(IHTMLObjectElement element)
        {
            // Stored without a null check. If the element is null, any accessor whose helper
            // returns false throws NullReferenceException on the direct access.
            mHtmlElement = element;
        }

        #region IHTMLObjectElement Members

        /// <summary>
        /// The at sign is needed because object is a C# keyword. The key sent is "get_object",
        /// because GetCurrentMethod reports the accessor name, not the identifier as written.
        /// </summary>
        public object @object
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.@object;
            }
        }

        /// <summary>
        /// Read-only, like data, BaseHref, form and readyState. Only GetProperty is tried, under
        /// the key "get_classid".
        /// </summary>
        public string classid
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.classid;
            }
        }

        /// <summary>
        /// With no setter, data can be read through the wrapper but never assigned through it.
        /// </summary>
        public string data
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.data;
            }
        }

        /// <summary>
        /// Read-write and typed object. The getter sends "get_recordset" and the setter sends
        /// "set_recordset", and the assigned object passes through unchanged.
        /// </summary>
        public object recordset
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.recordset;
            }
            set
            {
                // As in every setter, a true return skips the direct write, so the value reaches
                // the element by one path only.
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.recordset = value;
            }
        }

        public string align
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.align;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.align = value;
            }
        }

        /// <summary>
        /// Keys for this property are "get_name" and "set_name". The map and select wrappers
        /// produce the same strings for their own name properties.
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
            set { 
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.name = value; 
            }
        }

        /// <summary>
        /// The capital B carries into the keys, "get_codeBase" and "set_codeBase", because the
        /// accessor names keep the property's spelling.
        /// </summary>
        public string codeBase
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.codeBase;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.codeBase = value;
            }
        }

        public string codeType
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.codeType;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.codeType = value;
            }
        }

        public string code
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.code;
            }
            set { 
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.code = value; 
            }
        }

        /// <summary>
        /// Read-only. The key is "get_BaseHref", with the capitals kept from the property name.
        /// </summary>
        public string BaseHref
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.BaseHref;
            }
        }

        #endregion

        /// <summary>
        /// Members below the region still belong to the interface and use the same GetCurrentMethod
        /// key scheme.
        /// </summary>
        public string type
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.type;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.type = value;
            }
        }

        /// <summary>
        /// Read-only. The out variable is IHTMLFormElement, so the helper must supply that
        /// interface type on a true return.
        /// </summary>
        public IHTMLFormElement form
        {
            get
            {
                IHTMLFormElement result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.form;
            }
        }

        /// <summary>
        /// Typed object here, while the input wrapper's width is int. The helper's out value and
        /// the setter's argument are objects, and whatever object the caller supplies is passed
        /// through unconverted.
        /// </summary>
        public object width
        {
            get
            {
                object result; 
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.width;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.width = value;
            }
        }

        public object height
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.height;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.height = value;
            }
        }

        /// <summary>
        /// Read-only int here, while the input wrapper's readyState is a string. Callers switching
        /// between wrappers must account for the different type.
        /// </summary>
        public int readyState
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.readyState;
            }
        }

        /// <summary>
        /// An event handler slot typed object. Its keys are "get_onreadystatechange" and
        /// "set_onreadystatechange".
        /// </summary>
        public object onreadystatechange
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.onreadystatechange;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.onreadystatechange = value;
            }
        }

        public object onerror
        {
            get
            {
                object result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.onerror;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.onerror = value;
            }
        }

        /// <summary>
        /// A string with both accessors, following the same helper-then-element order as codeBase
        /// and codeType.
        /// </summary>
        public string altHtml
        {
            get
            {
                string result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.altHtml;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.altHtml = value;
            }
        }

        /// <summary>
        /// An int on both paths, with no range check before the helper or the element receives it.
        /// </summary>
        public int vspace
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.vspace;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.vspace = value;
            }
        }

        /// <summary>
        /// The last member. Its keys are "get_hspace" and "set_hspace".
        /// </summary>
        public int hspace
        {
            get
            {
                int result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.hspace;
            }
            set
            {
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.hspace = value;
            }
        }
    }
}
