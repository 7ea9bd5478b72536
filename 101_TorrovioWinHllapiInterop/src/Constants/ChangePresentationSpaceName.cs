// WinHllapi library file: ChangePresentationSpaceName.cs
// Bit values for WhllChangePresentationSpaceName.

namespace Torrovio.WinHllapi.Interop.Constants;

public class ChangePresentationSpaceName
{
    /// <summary>
    /// The two options sit on separate bits, so each can be tested on its own with a bitwise AND.
    /// </summary>
    public const int WHLL_CHANGEPSNAME_SET = 0x0001;
    public const int WHLL_CHANGEPSNAME_RESET = 0x0002;

    private ChangePresentationSpaceName()
    {
    }
}
