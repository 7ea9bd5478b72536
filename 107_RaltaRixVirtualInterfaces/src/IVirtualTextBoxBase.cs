/*
 * Shared text box contract extending IVirtualControl: max length and read-only flag with setters,
 * a length query, appending and clearing.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("1C3ADE06-B386-4687-83B6-7AF1BB687D58")]
    public interface IVirtualTextBoxBase : IVirtualControl
    {
        int GetMaxLength(ref ObjectUri o);
        void SetMaxLength(ref ObjectUri o, int value);
        bool GetReadOnly(ref ObjectUri o);
        void SetReadOnly(ref ObjectUri o, bool value);
        int GetTextLength(ref ObjectUri o);
        void AppendText(ref ObjectUri o, string text);
        void Clear(ref ObjectUri o);
    }
}
