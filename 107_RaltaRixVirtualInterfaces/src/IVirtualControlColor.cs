/*
 * Reads a control's back color as an int and declares no base interface.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("2BC14607-E484-4726-849C-42F639787E35")]
    public interface IVirtualControlColor
    {
        int GetBackColor(ref ObjectUri o);
    }
}
