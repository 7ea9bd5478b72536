/*
 * Reads and sets the checked flag of one grid cell, named by row and column, on an
 * IVirtualControl.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("904346D1-D754-4694-8933-D17E735ECE29")]
    public interface IVirtualGridCellCheckBox : IVirtualControl
    {
        bool GetChecked(ref ObjectUri o, int row, int column);
        void SetChecked(ref ObjectUri o, int row, int column, bool value);
    }
}
