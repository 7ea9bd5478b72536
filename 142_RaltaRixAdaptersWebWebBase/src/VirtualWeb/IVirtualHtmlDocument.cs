using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A document (page or frame content) in the browser.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlDocument : IVirtualHtmlObject
    {
        string GetUrl(ref ObjectUri o);
        string GetReadyState(ref ObjectUri o);
        IVirtualHtmlObject[] GetElementsByTagName(ref ObjectUri o, string tagName);
        string GetTitle(ref ObjectUri o);
        string GetSource(ref ObjectUri o);
        IVirtualHtmlObject GetElementById(ref ObjectUri o, string id);
        IVirtualHtmlObject GetElementFromPoint(ref ObjectUri o, int x, int y);
        void StartXrayDeserialization(ref ObjectUri o);
        RaltaRix.Adapters.Web.WebBase.InspectionResult[] InspectProperties(ref ObjectUri o, string property, bool includeBlankValues);
        object InvokeScript(ref ObjectUri o, string function, object[] arguments);
    }
}
