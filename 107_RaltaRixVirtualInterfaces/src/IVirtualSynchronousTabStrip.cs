/*
 * Sets the selected tab as IVirtualTabStrip does, with an added trailing eventName string.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("337FF742-C8ED-45B1-8180-F08AA069B4C0")]
    public interface IVirtualSynchronousTabStrip
    {
        void SetSelectedIndex(ref ObjectUri o, int tabIndex, string eventName);
    }
}
