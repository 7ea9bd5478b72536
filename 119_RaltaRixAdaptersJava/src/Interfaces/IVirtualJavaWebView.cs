using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.Java.Interfaces
{
    /// <summary>
    /// The Java broker's side of a JavaFX WebView: the document and URL of its WebEngine, and scripts run in it.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualJavaWebView
    {
        string GetSource(ref ObjectUri o);
        string GetUrl(ref ObjectUri o);
        string ExecuteScript(ref ObjectUri o, string javascript);
    }
}
