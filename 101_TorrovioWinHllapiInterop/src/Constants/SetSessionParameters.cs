// WinHllapi library file: SetSessionParameters.cs
// Bit values for WhllSetSessionParameter.

namespace Torrovio.WinHllapi.Interop.Constants;

/// <summary>
/// Each option is a single bit, so several options can be OR'ed into one int. Most options come in
/// opposing pairs or groups, such as NEWRET and OLDRET, or the NWAIT, LWAIT and TWAIT waits.
/// </summary>
public class SetSessionParameters
{
    public const int WHLL_SSP_NEWRET = 0x00000001;
    public const int WHLL_SSP_OLDRET = 0x00000002;
    public const int WHLL_SSP_ATTRB = 0x00000004;
    public const int WHLL_SSP_NOATTRB = 0x00000008;
    public const int WHLL_SSP_NWAIT = 0x00000010;
    public const int WHLL_SSP_LWAIT = 0x00000020;
    public const int WHLL_SSP_TWAIT = 0x00000040;
    public const int WHLL_SSP_EAB = 0x00000080;
    public const int WHLL_SSP_NOEAB = 0x00000100;
    public const int WHLL_SSP_AUTORESET = 0x00000200;
    public const int WHLL_SSP_NORESET = 0x00000400;
    /// <summary>
    /// Bit 0x00000800 is skipped, and the search options start at 0x00001000.
    /// </summary>
    public const int WHLL_SSP_SRCHALL = 0x00001000;
    public const int WHLL_SSP_SRCHFROM = 0x00002000;
    public const int WHLL_SSP_SRCHFRWD = 0x00004000;
    public const int WHLL_SSP_SRCHBKWD = 0x00008000;
    public const int WHLL_SSP_FPAUSE = 0x00010000;
    /// <summary>
    /// IPAUSE at 0x00020000 is the highest bit, so every option fits in the low 18 bits.
    /// </summary>
    public const int WHLL_SSP_IPAUSE = 0x00020000;
    private SetSessionParameters()
    {
    }
}
