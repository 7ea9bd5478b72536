// WinHllapi library file: LockAPI.cs
// Subfunctions for WhllLockAPI.

namespace Torrovio.WinHllapi.Interop.Constants;

public class LockAPI
{
    /// <summary>
    /// Each lock subfunction is one character, and only the letters L, U, R and Q are defined.
    /// </summary>
    public const char WHLL_LOCKAPI_LOCK = 'L';
    public const char WHLL_LOCKAPI_UNLOCK = 'U';
    public const char WHLL_LOCKAPI_RETURN = 'R';
    public const char WHLL_LOCKAPI_QUEUE = 'Q';
    private LockAPI()
    {
    }
}
