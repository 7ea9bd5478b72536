using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A collection of objects of a web page; the property values for the interrogation cache come back asynchronously through PropertyValuesForCacheReceived.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlCollection : IVirtualHtmlObject
    {
        int GetLength(ref ObjectUri o);
        IVirtualHtmlObject GetItem(ref ObjectUri o, int index);
        IVirtualHtmlObject[] GetItems(ref ObjectUri o, int start, int count);
        IVirtualHtmlObject GetNamedItem(ref ObjectUri o, string name);
        void GetPropertyValuesForCachesAsync(ref ObjectUri o);
        [IpcAsync]
        event VirtualPropertyValuesEventDelegate PropertyValuesForCacheReceived;
    }
}
