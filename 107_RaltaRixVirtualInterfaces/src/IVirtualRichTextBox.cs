/*
 * Adds RTF get and set on top of IVirtualTextBoxBase, next to the plain GetText and SetText
 * inherited from IVirtualControl.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("32306578-7122-4517-A3C0-FF3AD6BEB81E")]
    public interface IVirtualRichTextBox : IVirtualTextBoxBase
    {
        string GetRtf(ref ObjectUri o);
        void SetRtf(ref ObjectUri o, string value);
    }
}
