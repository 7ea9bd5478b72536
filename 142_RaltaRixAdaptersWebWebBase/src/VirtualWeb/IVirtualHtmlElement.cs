using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// An element of a web page in the browser.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlElement : IVirtualHtmlObject
    {
        string GetTagName(ref ObjectUri o);
        int GetIndex(ref ObjectUri o);
        string GetInnerText(ref ObjectUri o);
        void SetInnerText(ref ObjectUri o, string value);
        string GetInnerHtml(ref ObjectUri o);
        void SetInnerHtml(ref ObjectUri o, string value);
        string GetOuterHtml(ref ObjectUri o);
        void SetOuterHtml(ref ObjectUri o, string value);
        string GetAttribute(ref ObjectUri o, string attributeName);
        void SetAttribute(ref ObjectUri o, string attributeName, string value);
        void SetProperty(ref ObjectUri o, string propertyName, string propertyValue);
        IVirtualHtmlElement GetParentElement(ref ObjectUri o);
        IVirtualHtmlCollection GetChildren(ref ObjectUri o);
        IVirtualHtmlCollection GetAll(ref ObjectUri o);
        IVirtualHtmlObject[] GetAncestry(ref ObjectUri o);
        int[] GetFormLocation(ref ObjectUri o);
        string GetXpathSelector(ref ObjectUri o, IVirtualHtmlElement relativeParent);
        string ExtractTabularData(ref ObjectUri o, string rowQuery, string[] columns, string[] selectors, string[] queries);
        void ActivateTab(ref ObjectUri o);
        void Blur(ref ObjectUri o);
        void FireEvent(ref ObjectUri o, string eventName);
        /// <summary>Makes a DOM event of the class ("Mouse", "KeyBoard" ...) and type from its JSON init, and returns the event object's info as JSON.</summary>
        string CreateEvent(ref ObjectUri o, string eventClass, string eventType, string eventInit);
        void ScrollIntoView(ref ObjectUri o, bool alignWithTop);
        /// <summary>Clicks the element as a user does: button is "left", "double" or "right"; x and y are used when atPoint is set; keys are held down meanwhile.</summary>
        IVirtualHtmlElement GetForm(ref ObjectUri o);
        RaltaRix.Adapters.Web.WebBase.InspectionResult[] InspectAttributes(ref ObjectUri o, bool includeBlankValues);
        RaltaRix.Adapters.Web.WebBase.InspectionResult[] InspectProperties(ref ObjectUri o, string property, bool includeBlankValues);
        void Click2(ref ObjectUri o, string button, bool atPoint, int x, int y, int[] keys);
    }
}
