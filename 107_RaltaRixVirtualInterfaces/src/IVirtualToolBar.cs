/*
 * Addresses toolbar buttons by their text; PerformClick overloads IVirtualControl's form with a
 * buttonText argument.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("66471857-F92D-4db2-9D50-FD9612B0A67C")]
    public interface IVirtualToolBar : IVirtualControl
    {
        int GetGroupCount(ref ObjectUri o);
        void PerformClick(ref ObjectUri o, string buttonText);
        void ShowDropDownMenu(ref ObjectUri o, string buttonText);
    }
}
