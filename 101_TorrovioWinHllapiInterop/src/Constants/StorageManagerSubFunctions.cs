// WinHllapi library file: StorageManagerSubFunctions.cs
// Subfunctions for WhllStorageManager.

namespace Torrovio.WinHllapi.Interop.Constants;

public class StorageManagerSubFunctions
{
    /// <summary>
    /// These are sequential codes, not bit flags. OR-ing two of them yields another code: 1|2 = 3,
    /// which is WHLL_FREEALLSTORAGE.
    /// </summary>
    public const int WHLL_GETSTORAGE = 1;
    public const int WHLL_FREESTORAGE = 2;
    public const int WHLL_FREEALLSTORAGE = 3;
    public const int WHLL_QUERYFREESTORAGE = 4;
    private StorageManagerSubFunctions()
    {
    }
}
