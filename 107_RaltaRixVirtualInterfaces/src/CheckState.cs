/*
 * Three check states with fixed integer values, exposed to COM so clients always see the same
 * numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("52A30D6D-A584-40ee-A369-D56BBC1BC594")]
    public enum CheckState
    {
        Unchecked = 0,
        Checked = 1,
        Indeterminate = 2
    }
}
