/*
 * Flags enum of single bits, so Current combined with Public gives 0x9.
 */
using System;

namespace Torrovio.Design.ViewModels
{
    [Flags]
    public enum DisplayTabs
    {
        None = 0x0,

        Current = 0x1,

        DotNet = 0x2,

        Torrovio = 0x4,

        Public = 0x8
    }
}
