/*
 * Reads one cell's back color as an int and declares no base interface.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("8A09F922-1DC5-4687-8966-601598AB8643")]
    public interface IVirtualMSFlexGrid
    {
        int GetCellBackColor(ref ObjectUri o, int row, int column);
    }
}
