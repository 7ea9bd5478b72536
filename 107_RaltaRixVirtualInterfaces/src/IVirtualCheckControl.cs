/*
 * Adds reading and setting of the check to IVirtualControl, both as a bool and as a CheckState.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("9B7157B9-D831-4adc-B28C-524D84D06A7B")]
    public interface IVirtualCheckControl : IVirtualControl
    {
        bool GetAutoCheck(ref ObjectUri o);

        bool GetChecked(ref ObjectUri o);
        void SetChecked(ref ObjectUri o, bool value);

        /// <summary>
        /// Use this pair for the Indeterminate state (value 2), which the bool of GetChecked cannot
        /// express.
        /// </summary>
        CheckState GetCheckState(ref ObjectUri o);
        void SetCheckState(ref ObjectUri o, CheckState value);

        bool GetThreeState(ref ObjectUri o);

        [IpcAsync]
        event VirtualEventDelegate CheckedChanged;

        [IpcAsync]
        event VirtualEventDelegate CheckStateChanged;
    }
}
