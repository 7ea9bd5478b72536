/*
 * Lists message kinds as 16-bit values, with each request kind on its own bit.
 */
using System;

namespace Torrovio.Remoting.InvokeStructs;

public enum MessageType : Int16
{
    InvokeMethod             = 0x1,
    GetProperty              = 0x2,
    SetProperty              = 0x4,
    AddEventHandler          = 0x10,
    RemoveEventHandler       = 0x20,
    RaiseEvent               = 0x40,
    Return                   = 1 << 14,
    /// <summary>
    /// Sets bit 14 together with the InvokeMethod bit, giving 0x4001.
    /// </summary>
    ReturnAddress            = (1 << 14) + 1
}
