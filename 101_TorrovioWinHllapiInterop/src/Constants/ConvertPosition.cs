// WinHllapi library file: ConvertPosition.cs
// Subfunctions for WhllConvertPosition.

namespace Torrovio.WinHllapi.Interop.Constants;

public class ConvertPosition
{
    /// <summary>
    /// Subfunctions here are single characters rather than numbers, so callers pass a char.
    /// </summary>
    public const char WHLL_CONVERT_POSITION = 'P';
    public const char WHLL_CONVERT_ROW = 'R';
    private ConvertPosition()
    {
    }
}
