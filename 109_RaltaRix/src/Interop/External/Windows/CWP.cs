using System;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// The flags of ChildWindowFromPointEx: which child windows the search skips (Win32 CWP_* values).
    /// Written from its use by the universal web adapter's designer.
    /// </summary>
    [Flags]
    public enum CWP
    {
        CWP_ALL = 0x0000,
        CWP_SKIPINVISIBLE = 0x0001,
        CWP_SKIPDISABLED = 0x0002,
        CWP_SKIPTRANSPARENT = 0x0004
    }
}
