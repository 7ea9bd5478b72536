/*
 * Wraps an MSHTML map element using the same pattern: GetProperty or SetProperty is tried first,
 * and the element's own member is used only when the helper returns false. The key comes from
 * MethodInfo.GetCurrentMethod().Name. Inside an accessor this is the accessor's method name, so
 * the helper receives "get_areas", "get_name" or "set_name" rather than the bare property name.
 */
using mshtml;
using System.Reflection;

namespace RaltaRix.Adapters.Web.Wrappers
{
    public class HtmlMapElementWrapper : BaseWrapper, IHTMLMapElement
    {
        private IHTMLMapElement mHtmlElement;

        public HtmlMapElementWrapper(IHTMLMapElement element)
        {
            mHtmlElement = element;
        }

        #region IHTMLMapElement Members

        /// <summary>
        /// Read-only, so only the key "get_areas" ever reaches the helper from this wrapper.
        /// </summary>
        public IHTMLAreasCollection areas
        {
            get
            {
                IHTMLAreasCollection result;
                if (GetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, out result))
                    return result;
                else
                    return mHtmlElement.areas;
            }
        }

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
                // This key is "set_name" while the getter's key is "get_name", so a read and a
                // write reach the helper under different strings.
                if (SetProperty(mHtmlElement, MethodInfo.GetCurrentMethod().Name, value))
                    return;
                else
                    mHtmlElement.name = value;
            }
        }

        #endregion
    }
}
