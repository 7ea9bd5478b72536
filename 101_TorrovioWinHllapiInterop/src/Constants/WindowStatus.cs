// WinHllapi library file: WindowStatus.cs
// WinHllapi subfunctions for WhllWindowStatus.

namespace Torrovio.WinHllapi.Interop.Constants;

public class WindowStatus
{
    /// <summary>
    /// The subfunction selectors 1 to 3 are plain values, not bits. EXTQUERY (3) equals SET|QUERY,
    /// so these selectors cannot be combined.
    /// </summary>
    public const int WHLL_WINDOWSTATUS_SET = 0x0001;
    public const int WHLL_WINDOWSTATUS_QUERY = 0x0002;
    public const int WHLL_WINDOWSTATUS_EXTQUERY = 0x0003;

    /* WHLL_WINDOWSTATUS_SET actions ( values or masks )   */
    /* Values just use their bits to tell WHLL_WINDOWSTATUS_SET the action to perform		*/
    /* Masks are used to determine the state granted back by WHLL_WINDOWSTATUS_EXTQUERY 	*/
    /* A maximum of 32 actions can be returned or set using  WHLL_WINDOWSTATUS_maSKS 		*/

    public const int WHLL_WINDOWSTATUS_NULL = 0x0000;
    /// <summary>
    /// The actions from SIZE to RESTORE are each a single bit. The bits 0x0020, 0x0040 and 0x0200
    /// are unassigned.
    /// </summary>
    public const int WHLL_WINDOWSTATUS_SIZE = 0x0001;
    public const int WHLL_WINDOWSTATUS_MOVE = 0x0002;
    public const int WHLL_WINDOWSTATUS_ZORDER = 0x0004;
    public const int WHLL_WINDOWSTATUS_SHOW = 0x0008;
    public const int WHLL_WINDOWSTATUS_HIDE = 0x0010;
    public const int WHLL_WINDOWSTATUS_ACTIVATE = 0x0080;
    public const int WHLL_WINDOWSTATUS_DEACTIVATE = 0x0100;
    public const int WHLL_WINDOWSTATUS_MINIMIZE = 0x0400;
    public const int WHLL_WINDOWSTATUS_MAXIMIZE = 0x0800;
    public const int WHLL_WINDOWSTATUS_RESTORE = 0x1000;
    /// <summary>
    /// FRONT (3) and BACK (4) are plain numbers, not single bits. 3 equals SIZE|MOVE and 4 equals
    /// ZORDER, so a bitwise test cannot tell them apart from those actions.
    /// </summary>
    public const int WHLL_WINDOWSTATUS_FRONT = 3;
    public const int WHLL_WINDOWSTATUS_BACK = 4;
    private WindowStatus()
    {
    }
}
