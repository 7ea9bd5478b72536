/*
 * Static lookups that call page script functions by name and turn their results into native
 * elements, view targets or element collections. Every lookup first needs the factory to have
 * detected OpenUI and loaded its scripts. The view lookup checks this through the cached
 * OpenUiProperty and returns null before that. Failures are traced and turned into null results
 * instead of being thrown, except in IsElementViewChild. The factory uses these lookups to find
 * the view, list and nav elements that targets are attached to.
 */
namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
    using System;
    using RaltaRix.Diagnostics;
    using RaltaRix.Adapters.Web;
    using static RaltaRix.Diagnostics.TraceCategory;

    public static class SiebelOpenUIHelper
    {
        /// <summary>
        /// Document property key under which the factory caches the detection result;
        /// GetViewElement reads the same key.
        /// </summary>
        public static string OpenUiProperty { get { return "raltarix_IsOpenUI"; } }

        /// <summary>
        /// Gets the SiebelOpenUIView target for the current view
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static SiebelOpenUIViewTarget GetTargetForCurrentView(HtmlDocument document)
        {
            // Returns the registered view target, or null when there is no view element, the
            // created target has another type, or a call throws.
            try
            {
                mshtml.IHTMLElement viewElement = GetViewElement(document);

                if (viewElement != null)
                {
                    // OBSERVATION: for getting this element into the Runtime's NativeDocument, don't use this directly!
                    // This call is both a factory and repository call (meaning it passes the element to the Runtime) while
                    // CreateTarget is only a factory call and shouldn't be using when complex child/parent navigation is use
                    ITarget target = document.CreateElement(viewElement);

                    // CreateElement goes through the factory chain, so the view element must come
                    // back as a view target. Any other type is traced as an error and gives null.
                    if (target is SiebelOpenUIViewTarget)
                    {
                        return target as SiebelOpenUIViewTarget;
                    }
                    else
                    {
                        Diagnostic.TraceError(WEB, document.Adapter, document, $"SiebelOpenUIHelper.GetTargetForCurrentView: Wrong target type created for View element.  Created type is {target.GetType()}");
                    }
                }
                else
                {
                    Diagnostic.TraceError(WEB, document.Adapter, document, $"SiebelOpenUIHelper.GetTargetForCurrentView: Unable to get the View for the Siebel control");
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetTargetForCurrentView: raltarix_getViewElement threw an exception");

                Diagnostic.PublishException(e);
            }
            return null;
        }

        /// <summary>
        /// Tries to get the List ApplicationScreenHTML element for the element passed in
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static mshtml.IHTMLElement GetListNativeObjectForElement(HtmlElement element)
        {
            // Stays null on every error path, so callers only need a null check.
            mshtml.IHTMLElement listElement = null;
            try
            {
                // returns an ApplicationScreenHTML element for the List
                object viewElement = element.Document.InvokeScript("raltarix_getListElementThatContainsElement", element.NativeObject);
                // A script result that is not a native element, such as null or a string, gives
                // null.
                listElement = viewElement as mshtml.IHTMLElement;
                if (listElement != null)
                {
                    return listElement;
                }
                else
                {
                    Diagnostic.TraceError(WEB, element.Adapter, element, $"SiebelOpenUIHelper.GetListNativeObjectForElement: Unable to get the List element for the Siebel control");
                }
            }
            catch(Exception e)
            {
                Diagnostic.TraceError(WEB, element.Adapter, element, "SiebelOpenUIHelper.GetListNativeObjectForElement: raltarix_getListElementThatContainsElement threw an exception");

                Diagnostic.PublishException(e);
            }

            // Reached only after a trace or a caught exception, and always null here.
            return listElement;
        }

        /// <summary>
        /// Tries to get the NavControl element for the element passed in
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static mshtml.IHTMLElement GetNavControlObjectForElement(HtmlElement element)
        {
            // Same contract as the list lookup: null on any failure, and never throws.
            mshtml.IHTMLElement navControlElement = null;
            try
            {
                // returns an ApplicationScreenHTML element for the NavControl
                object viewElement = element.Document.InvokeScript("raltarix_getNavControlElementThatContainsElement", element.NativeObject);
                navControlElement = viewElement as mshtml.IHTMLElement;
                if (navControlElement != null)
                {
                    return navControlElement;
                }
                else
                {
                    Diagnostic.TraceError(WEB, element.Adapter, element, $"SiebelOpenUIHelper.GetNavControlObjectForElement: Unable to get the NavControl element for the Siebel control");
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(WEB, element.Adapter, element, "SiebelOpenUIHelper.GetNavControlObjectForElement: raltarix_getNavControlElementThatContainsElement threw an exception");

                Diagnostic.PublishException(e);
            }

            // Reached only after a trace or a caught exception, and always null here.
            return navControlElement;
        }

        /// <summary>
        /// Gets the HtmlElements for all of the Siebel controls for the current view
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static RaltaRix.Adapters.Web.HtmlElementCollection GetControlTargetsForCurrentView(HtmlDocument document)
        {
            try
            {
                // The script result is expected to be an array whose first item holds the element
                // array.
                object[] viewElements = document.InvokeScript("raltarix_getAppletControlHtmlElementsForCurrentView") as object[];

                if (viewElements != null && viewElements.Length > 0)
                {
                    // Only the first item is used. For example, [[a, b]] gives a collection of a
                    // and b, and a first item that is not an array gives null.
                    object[] ret = viewElements[0] as object[];
                    if(ret != null)
                    {
                        return new HtmlElementCollection(document, ret);
                    }
                    else
                    {
                        Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetControlTargetsForCurrentView: First element of list returned from raltarix_getAppletControlHtmlElementsForCurrentView did not contain an array of object");
                    }
                }
                else
                {
                    Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetControlTargetsForCurrentView: List returned by raltarix_getAppletControlHtmlElementsForCurrentView was null or had length 0");
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetControlTargetsForCurrentView: raltarix_getAppletControlHtmlElementsForCurrentView threw an exception");

                Diagnostic.PublishException(e);
            }
            return null;
        }

        /// <summary>
        /// Gets the list targets for the current view.  Note this does not actually create the targets
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static RaltaRix.Adapters.Web.HtmlElementCollection GetListTargetsForCurrentView(HtmlDocument document)
        {
            try
            {
                // Same shape as the control lookup. It only wraps existing elements and creates no
                // targets.
                object[] viewElements = (document.InvokeScript("raltarix_getAppletListHtmlElementsForCurrentView") as object[]);

                if (viewElements != null)
                {
                    // Null and empty results are traced separately here but both give null.
                    if (viewElements.Length > 0)
                    {
                        object[] ret = viewElements[0] as object[];
                        if (ret != null)
                        {
                            return new HtmlElementCollection(document, ret);
                        }
                        else
                        {
                            Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetListTargetsForCurrentView: First element of list returned from raltarix_getAppletListHtmlElementsForCurrentView did not contain an array of object");
                        }
                    }
                    else
                    {
                        Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetListTargetsForCurrentView: List returned by raltarix_getAppletListHtmlElementsForCurrentView had length 0");
                    }
                }
                else
                {
                    Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetListTargetsForCurrentView: List returned by raltarix_getAppletListHtmlElementsForCurrentView  was null");
                }
            }
            catch (Exception e)
            {
                Diagnostic.TraceError(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetListTargetsForCurrentView: raltarix_GetListTargetsForCurrentView threw an exception");

                 Diagnostic.PublishException(e);
            }
            return null;
        }

        /// <summary>
        /// A null element or a null native object gives false without calling the script. Otherwise
        /// the script result is cast to bool and not caught, so exceptions reach the caller.
        /// </summary>
        public static bool IsElementViewChild(HtmlElement element)
        {
            if (element != null && element.NativeObject != null)
            {
                bool result = (bool)element.Document.InvokeScript("raltarix_isElementViewChild", element.NativeObject);
                
                return result;
            }
            return false;
        }

        /// <summary>
        /// Gets the 'ApplicationScreenHtml' element for the Siebel View that the document contains. 
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        private static mshtml.IHTMLElement GetViewElement(HtmlDocument document)
        {
            // Null unless OpenUI detection has run for the document and returned true.
            mshtml.IHTMLElement iHTMLElement = null;

            // A missing property means detection has not run yet; a false value means the page is
            // not OpenUI. In both cases the view script is not called.
            if (document.HasProperty(OpenUiProperty) && document.GetProperty<bool>(OpenUiProperty))
            {
                object viewElement = document.InvokeScript("raltarix_getViewElement");

                // A non-element script result also gives null, which the caller traces.
                iHTMLElement = viewElement as mshtml.IHTMLElement;
            }
            else
            {
                Diagnostic.TraceWarning(WEB, document.Adapter, document, "SiebelOpenUIHelper.GetViewElement: Unable to get the view because OpenUI scripts have not been initialized yet.");
            }

            return iHTMLElement;
        }
    }
}
