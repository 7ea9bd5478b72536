/*
 * Wraps a native map element and finds the element that displays it as an image map, so the map's
 * bounds can be taken from that element. The lookup compares the map name, with '#' added in front
 * and upper-cased, against the usemap of images, then inputs, then objects in the document, and
 * caches the first match. CalculateRectangle uses the matched element's rectangle and falls back
 * to the base calculation when there is none. Initialize must run first, because it captures the
 * native map interface that the lookup reads.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Web
{
    public class HtmlMapElement : HtmlElement
    {
        #region data members
        /// <summary>
        /// Set in Initialize by a direct cast, which throws if the native object is not a map
        /// element.
        /// </summary>
        private mshtml.IHTMLMapElement mNativeMapElement;
        /// <summary>
        /// Caches the first element found. Once set it is returned without searching again. While
        /// it is null, every access repeats the search.
        /// </summary>
        private HtmlElement mUseMapElement;
        #endregion
        #region properties
            #region unique properties
            /// <summary>
            /// Gets a reference to the underlying COM object that is represented by this <see cref="HtmlMapElement"/> instance.
            /// This object also exposes all native members presented by the underlying native COM object instance.
            /// </summary>
            /// <value>
            /// An <see cref="mshtml.IHTMLMapElement"/> object that represents the underlying COM object.
            /// </value>
            public mshtml.IHTMLMapElement NativeMapElement
            {
                get 
                { 
                    return mNativeMapElement; 
                }
            }
            /// <summary>
            /// Gets a reference to the object that is using this object for its image map.
            /// </summary>
            /// <value>
            /// An <see cref="HtmlElement"/> object that represents the element using the <see cref="HtmlMapElement"/>, 
            /// or null if no element is using it as an image map.
            /// </value>
            public HtmlElement UseMapElement
            {
                get
                {
                    // The search runs only while nothing is cached and the map has a name. An
                    // unnamed map therefore always yields null.
                    if (mUseMapElement == null && NativeMapElement.name != null)
                    {
                        // cant use IHTMLMap::areas because the areas do not exist unitl the Map is displayed for the first time and so
                        // cant find the 'using element'.  Instead we will find all image objects and search the usemap attribute to 
                        // find our match
                        string elementName = "#" + NativeMapElement.name.ToUpper();
                        // A map named "nav" is looked for as "#NAV". Because both sides are
                        // upper-cased, a usemap of "#nav" or "#Nav" matches. Images are searched
                        // first, and the first match ends the loop.
                        foreach (HtmlElement item in Document.GetElementsByTagName("IMG", true))
                        {
                            // Elements whose native object is not an image become null through the
                            // as cast and are skipped.
                            mshtml.IHTMLImgElement imgElement = item.NativeObject as mshtml.IHTMLImgElement;
                            if (imgElement != null && imgElement.useMap != null && imgElement.useMap.ToUpper() == elementName)
                            {
                                mUseMapElement = item; break;
                            }
                        }
                        if (mUseMapElement == null)
                        {
                            // Inputs are searched only when no image matched, so an image takes
                            // priority over an input with the same usemap.
                            foreach (HtmlElement item in Document.GetElementsByTagName("INPUT", true))
                            {
                                // A wrapper is built for every input, and its Element is checked
                                // for null before useMap is read.
                                RaltaRix.Adapters.Web.Wrappers.HtmlInputElement2Wrapper inputElement2 = new RaltaRix.Adapters.Web.Wrappers.HtmlInputElement2Wrapper(item.NativeObject as mshtml.IHTMLInputElement2);
                                if (inputElement2.Element != null && inputElement2.useMap != null && inputElement2.useMap.ToUpper() == elementName)
                                {
                                    mUseMapElement = item; break;
                                }
                            }
                        }
                        if (mUseMapElement == null)
                        {
                            // Objects are searched last, through IHTMLObjectElement3, with the
                            // same upper-cased comparison.
                            foreach (HtmlElement item in Document.GetElementsByTagName("OBJECT", true))
                            {
                                mshtml.IHTMLObjectElement3 objectElement = item.NativeObject as mshtml.IHTMLObjectElement3;
                                if (objectElement != null && objectElement.useMap != null && objectElement.useMap.ToUpper() == elementName)
                                {
                                    mUseMapElement = item; break;
                                }
                            }
                        }
                        // Returns the match, or null when all three searches fail. A null result
                        // is not cached, so the next access searches again.
                        return mUseMapElement;
                    }
                    return mUseMapElement;
                }
            }
            #endregion unique properties
        #endregion properties
        #region method overrides
            #region MapElementImplementation
		    /// <summary>
		    /// Initializes the object after creation by an <see cref="IHtmlDocument"/> implementation.
		    /// </summary>
		    /// <param name="adapter">
		    /// A reference to the 'managing' <see cref="RaltaRix.Adapters.IAdapter"/> instance
		    /// </param>
		    /// <param name="process">
		    /// A reference to the <see cref="RaltaRix.Adapters.Windows.IWindowsProcess"/> object being targeted by the <paramref name="adapter"/>
		    /// </param>
		    /// <param name="server">
		    /// A reference to the <see cref="InternetExplorerServer"/> object that represents the instance::of IE itself
		    /// </param>
		    /// <param name="browser">
		    /// A reference to the <see cref="HtmlBrowser"/> object that represents the IE view control.
		    /// </param>
		    /// <param name="document">
		    /// A reference to the <see cref="HtmlDocument"/> object that represents the DHTML DOM
		    /// </param>
		    /// <param name="nativeObject">
		    /// A reference to the object upon whose protoype this instace's native interface is based (expected to 
		    /// implement a mshtml interface).
		    /// </param>
		    public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		    {
			    // The map interface is captured before base initialization, which gives
			    // UseMapElement the name it searches for.
			    this.mNativeMapElement = (mshtml.IHTMLMapElement)nativeObject;
			    base.Initialize(adapter, process, server, browser, document, nativeObject);
		    }

            /// <summary>
            /// Returns the rectangle for the target.
            /// </summary>
            /// <returns>
            /// A <see cref="Rectangle"/> object that contains the bounds of the element using this map, 
            /// or the bounds of the map itself if no element uses it.
            /// </returns>
            public override Rectangle CalculateRectangle()
            {
                // The first read may run the search and fill the cache, and the second read then
                // returns the cached element.
                if (UseMapElement != null)
                {
                    // When an image uses this map, for example, the map reports that image's
                    // rectangle as its own bounds.
                    return UseMapElement.CalculateRectangle();
                }
                return base.CalculateRectangle();
            }
            #endregion MapElementImplementation
        #endregion method overrides
    }
}
