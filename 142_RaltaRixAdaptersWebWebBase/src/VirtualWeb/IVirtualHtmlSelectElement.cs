using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// A select element; SetIntegerPropertyWithEvents sets a property and fires the page events given before and after it.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualHtmlSelectElement : IVirtualHtmlElement
    {
        int GetLength(ref ObjectUri o);
        IVirtualHtmlOptionElement GetItem(ref ObjectUri o, int index, int subIndex);
        IVirtualHtmlOptionElement GetItemByText(ref ObjectUri o, string text);
        IVirtualHtmlOptionElement GetItemByValue(ref ObjectUri o, string value);
        bool GetMultiple(ref ObjectUri o);
        void SetMultiple(ref ObjectUri o, bool value);
        int GetSelectedIndex(ref ObjectUri o);
        void SetSelectedIndex(ref ObjectUri o, int value);
        int GetSize(ref ObjectUri o);
        void SetSize(ref ObjectUri o, int value);
        void Remove(ref ObjectUri o, int index);
        void SetIntegerPropertyWithEvents(ref ObjectUri o, string propertyName, int value, string eventsBefore, string eventsAfter);
        [IpcAsync]
        event VirtualEventDelegate SelectedIndexChanged;
    }
}
