/*
 * Exposes a frameset element through IHTMLFrameSetElement and lets the BaseWrapper helpers see
 * each property before the element itself is touched. Every getter calls GetProperty with its
 * accessor's reflected name. A true result returns the helper's out value; a false result discards
 * that value and reads the same property straight from the wrapped element. Setters follow the
 * same rule with SetProperty and write to the element only when the helper returns false. The
 * wrapped element, set once in the constructor, is the only state.
 */
namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;

    /// <summary>
    /// Derives from BaseWrapper for its static helpers and implements IHTMLFrameSetElement, so
    /// callers can use it in place of the element.
    /// </summary>
    public class HtmlFrameSetElementWrapper : BaseWrapper, mshtml.IHTMLFrameSetElement
    {
        /// <summary>
        /// Target of both the helper calls and the fallback reads and writes; it is assigned only
        /// in the constructor.
        /// </summary>
        IHTMLFrameSetElement mHtmlElement;

        /// <summary>
        /// There is no null check: a null element is passed on to the helpers, and any fallback
        /// access would throw NullReferenceException.
        /// </summary>
        public HtmlFrameSetElementWrapper(IHTMLFrameSetElement element)
        {
            mHtmlElement = element;
        }

        public string rows
        {
            get
            {
                string toReturn = default(string);
                // Trace for rows: the helper receives "get_rows". If it returns true with
                // "50%,50%", that string is returned. If it returns false, the out value is
                // dropped and mHtmlElement.rows is read instead.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.rows;
            }
            set
            {
                // The setter passes "set_rows"; on a true result it returns at once, and the
                // direct assignment below is skipped.
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                // Reached only when SetProperty returned false; the value goes to the element
                // unchanged.
                mHtmlElement.rows = value;
            }
        }

        public string cols
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.cols;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.cols = value;
            }
        }

        /// <summary>
        /// border is typed object, so GetProperty&lt;object&gt; accepts whatever the helper
        /// supplies, and the fallback returns the element's value without a cast.
        /// </summary>
        public object border
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.border;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.border = value;
            }
        }

        /// <summary>
        /// Uses the same getter-then-fallback order as rows; only the reflected names
        /// "get_borderColor" and "set_borderColor" differ.
        /// </summary>
        public object borderColor
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.borderColor;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.borderColor = value;
            }
        }

        /// <summary>
        /// frameBorder is a string, unlike border, so the helpers are called with the string type
        /// argument here.
        /// </summary>
        public string frameBorder
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.frameBorder;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.frameBorder = value;
            }
        }

        public object frameSpacing
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.frameSpacing;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.frameSpacing = value;
            }
        }

        public string name
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.name;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.name = value;
            }
        }

        /// <summary>
        /// Event handler properties such as onload pass handlers through as plain objects in both
        /// directions; neither path inspects or wraps them.
        /// </summary>
        public object onload
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.onload;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.onload = value;
            }
        }

        public object onunload
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.onunload;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.onunload = value;
            }
        }

        /// <summary>
        /// The last handler property follows the identical pattern; a property added here needs
        /// both the helper call and the fallback to behave like the others.
        /// </summary>
        public object onbeforeunload
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.onbeforeunload;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.onbeforeunload = value;
            }
        }
    }
}
