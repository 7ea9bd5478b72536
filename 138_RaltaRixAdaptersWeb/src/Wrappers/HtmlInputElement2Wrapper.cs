/*
 * Exposes an input element through IHTMLInputElement2, so reads and writes of accept and useMap
 * reach the BaseWrapper helpers first and the element itself only when a helper returns false.
 * These accessors pass the plain property names as literals instead of the reflected accessor
 * names used by the other wrappers here, so the helper receives "accept" rather than "get_accept".
 * The wrapped element, fixed by the constructor, is also returned unchanged by Element.
 */
namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;

    public class HtmlInputElement2Wrapper : BaseWrapper, mshtml.IHTMLInputElement2
    {
        IHTMLInputElement2 mHtmlElement;

        public HtmlInputElement2Wrapper(IHTMLInputElement2 element)
        {
            mHtmlElement = element;
        }

        /// <summary>
        /// Returns the stored element itself, which gives callers a way past the helpers entirely.
        /// </summary>
        public IHTMLInputElement2 Element
        {
            get
            {
                return mHtmlElement;
            }
        }

        public string accept
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    "accept",
                    out toReturn))
                    return toReturn;

                return mHtmlElement.accept;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    "accept",
                    value))
                    return;

                mHtmlElement.accept = value;
            }
        }

        public string useMap
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    "useMap",
                    out toReturn))
                    return toReturn;

                return mHtmlElement.useMap;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    "useMap",
                    value))
                    return;

                mHtmlElement.useMap = value;
            }
        }
    }
}
