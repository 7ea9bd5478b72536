/*
 * Adds a password flag and a password character, both readable and settable, to
 * IVirtualTextBoxBase.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("EFC7C665-4A5E-4d0e-864C-C140A68393D8")]
    public interface IVirtualTextBox : IVirtualTextBoxBase
    {
        bool GetIsPassword(ref ObjectUri o);
        void SetIsPassword(ref ObjectUri o, bool value);
        char GetPasswordChar(ref ObjectUri o);
        void SetPasswordChar(ref ObjectUri o, char value);
    }
}
