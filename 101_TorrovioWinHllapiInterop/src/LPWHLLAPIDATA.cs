/*
 * Describes the native data block as a 16-bit version followed by a fixed 128-character ANSI
 * description, laid out in declaration order.
 */
using System.Runtime.InteropServices;

namespace Torrovio.WinHllapi.Interop;

/* WinHllapi library file: LPWHLLAPIDATA.cs */

/* Define structures.  */

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct LPWHLLAPIDATA
{
    public const int WHLLDESCRIPTION_LEN = 128;

    [MarshalAs(UnmanagedType.U2)]
    public short Version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = WHLLDESCRIPTION_LEN)]
    public string Description;
}
