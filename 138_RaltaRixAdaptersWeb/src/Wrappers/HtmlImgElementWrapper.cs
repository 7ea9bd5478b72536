/*
 * Exposes an image element through IHTMLImgElement and gives the BaseWrapper helpers the first
 * chance at every property before the element is touched. Each getter calls GetProperty with its
 * accessor's reflected name and returns the helper's out value when the helper returns true. On
 * false it discards that value and reads the property straight from the wrapped element. Setters
 * call SetProperty first and assign to the element only when it returns false. Properties such as
 * fileSize, readyState and complete have getters only, so they can be read through the wrapper but
 * never set.
 */
namespace RaltaRix.Adapters.Web.Wrappers
{
    using mshtml;
    using RaltaRix;

    /// <summary>
    /// Inherits BaseWrapper for its static helpers and implements IHTMLImgElement, so it can stand
    /// in for the image element wherever that interface is used.
    /// </summary>
    public class HtmlImgElementWrapper : BaseWrapper, mshtml.IHTMLImgElement
    {
        /// <summary>
        /// The image element that every helper call and fallback targets; it is assigned only in
        /// the constructor, so a wrapper never switches images.
        /// </summary>
        IHTMLImgElement mHtmlElement;

        /// <summary>
        /// Takes the element as given with no null check; with a null element, any fallback read or
        /// write throws NullReferenceException.
        /// </summary>
        public HtmlImgElementWrapper(IHTMLImgElement element)
        {
            mHtmlElement = element;
        }

        public bool isMap
        {
            get
            {
                bool toReturn = default(bool);
                // For a bool, default(bool) false is only a starting value because the helper must
                // assign the out argument. On true the helper's value is returned; on false
                // mHtmlElement.isMap is read instead.
                if (BaseWrapper.GetProperty<bool>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.isMap;
            }
            set
            {
                // Passes "set_isMap", the setter's reflected name; a true result skips the direct
                // assignment below, so the element is written only when the helper returns false.
                if (BaseWrapper.SetProperty<bool>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.isMap = value;
            }
        }

        public string useMap
        {
            get
            {
                string toReturn = default(string);
                // useMap follows the same order: the helper sees "get_useMap", and the element's
                // own useMap is the fallback.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.useMap;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.useMap = value;
            }
        }

        public string mimeType
        {
            get
            {
                string toReturn = default(string);
                // mimeType is read-only, so only GetProperty is involved; this wrapper has no
                // SetProperty path for it.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.mimeType;
            }
        }

        public string fileSize
        {
            get
            {
                string toReturn = default(string);
                // fileSize is declared as a string here, not a number, so both the helper's out
                // value and the fallback come back as text.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.fileSize;
            }
        }

        public string fileCreatedDate
        {
            get
            {
                string toReturn = default(string);
                // The three file date getters share one pattern and are read-only; each hands the
                // helper a different reflected name, such as "get_fileCreatedDate".
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.fileCreatedDate;
            }
        }

        public string fileModifiedDate
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.fileModifiedDate;
            }
        }

        public string fileUpdatedDate
        {
            get
            {
                string toReturn = default(string);
                // Like the other date getters, this returns the helper's string on true and the
                // element's fileUpdatedDate on false.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.fileUpdatedDate;
            }
        }

        public string protocol
        {
            get
            {
                string toReturn = default(string);
                // protocol, href and nameProp are also getter-only; the image source is written
                // through src instead, which has a setter.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.protocol;
            }
        }

        public string href
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.href;
            }
        }

        public string nameProp
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.nameProp;
            }
        }

        public object border
        {
            get
            {
                object toReturn = default(object);
                // border is typed object, so GetProperty<object> accepts whatever the helper
                // supplies, and the fallback returns the element's value without a cast.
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

        public int vspace
        {
            get
            {
                int toReturn = default(int);
                // For an int property, a true result returns the helper's number even if it is 0;
                // only false triggers the fallback. For example, true with 5 returns 5, while
                // false with 5 returns mHtmlElement.vspace.
                if (BaseWrapper.GetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.vspace;
            }
            set
            {
                // The new spacing goes to the helper as "set_vspace"; the element is assigned only
                // when the helper returns false.
                if (BaseWrapper.SetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.vspace = value;
            }
        }

        public int hspace
        {
            get
            {
                int toReturn = default(int);
                // hspace mirrors vspace with the reflected name "get_hspace", so both spacings
                // follow the same helper-first rule.
                if (BaseWrapper.GetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.hspace;
            }
            set
            {
                if (BaseWrapper.SetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.hspace = value;
            }
        }

        public string alt
        {
            get
            {
                string toReturn = default(string);
                // alt, src, lowsrc, vrml and dynsrc are read-write strings that all follow the
                // helper-first order shown for useMap.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.alt;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.alt = value;
            }
        }

        public string src
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.src;
            }
            set
            {
                // Setting src through the wrapper reaches SetProperty first with "set_src"; the
                // element's src is changed directly only when that call returns false.
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.src = value;
            }
        }

        public string lowsrc
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.lowsrc;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.lowsrc = value;
            }
        }

        public string vrml
        {
            get
            {
                string toReturn = default(string);
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.vrml;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.vrml = value;
            }
        }

        public string dynsrc
        {
            get
            {
                string toReturn = default(string);
                // dynsrc is the last of the read-write string sources and follows the identical
                // order; its setter falls back to mHtmlElement.dynsrc.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.dynsrc;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.dynsrc = value;
            }
        }

        public string readyState
        {
            get
            {
                string toReturn = default(string);
                // readyState and complete are read-only status values; each read asks the helper
                // again, so nothing is cached between calls.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.readyState;
            }
        }

        public bool complete
        {
            get
            {
                bool toReturn = default(bool);
                // complete is a bool; a true helper result returns its out value as it is, whether
                // that value is true or false.
                if (BaseWrapper.GetProperty<bool>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.complete;
            }
        }

        public object loop
        {
            get
            {
                object toReturn = default(object);
                // loop is typed object, so the getter returns whatever object either path yields,
                // without a cast.
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.loop;
            }
            set
            {
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                // Reached only when SetProperty returned false; the object is assigned to the
                // element as it is.
                mHtmlElement.loop = value;
            }
        }

        public string align
        {
            get
            {
                string toReturn = default(string);
                // align is a read-write string that uses the same reflected-name scheme,
                // "get_align" and "set_align".
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.align;
            }
            set
            {
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.align = value;
            }
        }

        public object onload
        {
            get
            {
                object toReturn = default(object);
                // onload, onerror and onabort pass event handlers through as plain objects in both
                // directions; neither path wraps or inspects them.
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

        public object onerror
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.onerror;
            }
            set
            {
                // Assigning an onerror handler goes to SetProperty first; the element receives the
                // handler itself only when that call returns false.
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.onerror = value;
            }
        }

        public object onabort
        {
            get
            {
                object toReturn = default(object);
                if (BaseWrapper.GetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.onabort;
            }
            set
            {
                // The onabort setter passes "set_onabort"; a true result leaves the direct
                // assignment below unexecuted.
                if (BaseWrapper.SetProperty<object>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.onabort = value;
            }
        }

        public string name
        {
            get
            {
                string toReturn = default(string);
                // name follows the same helper-first read and write; the helper receives
                // "get_name" or "set_name".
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

                // Reached only on a false SetProperty result; the element's name is then set
                // directly.
                mHtmlElement.name = value;
            }
        }

        public int width
        {
            get
            {
                int toReturn = default(int);
                // width and height are ints; a true result returns the helper's value even when it
                // is 0, so 0 alone does not trigger the fallback.
                if (BaseWrapper.GetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.width;
            }
            set
            {
                // A new width reaches SetProperty as "set_width"; mHtmlElement.width is assigned
                // only if that call returns false.
                if (BaseWrapper.SetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.width = value;
            }
        }

        public int height
        {
            get
            {
                int toReturn = default(int);
                // height mirrors width. For example, if GetProperty<int> returns false with out
                // value 0, that 0 is dropped and mHtmlElement.height is returned.
                if (BaseWrapper.GetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.height;
            }
            set
            {
                if (BaseWrapper.SetProperty<int>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.height = value;
            }
        }

        public string Start
        {
            get
            {
                string toReturn = default(string);
                // Start keeps the interface's capitalised name, so the reflected names are
                // "get_Start" and "set_Start", with the capital included.
                if (BaseWrapper.GetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    out toReturn))
                    return toReturn;

                return mHtmlElement.Start;
            }
            set
            {
                // As with the others, the direct assignment below runs only when SetProperty
                // returns false.
                if (BaseWrapper.SetProperty<string>(mHtmlElement,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    value))
                    return;

                mHtmlElement.Start = value;
            }
        }
    }
}
