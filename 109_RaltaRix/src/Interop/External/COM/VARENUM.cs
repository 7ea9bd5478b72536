namespace RaltaRix.Interop.External.COM
{
    /// <summary>
    /// The variant types (VARTYPE) of COM, with the product's own types for object data and
    /// large strings in the free range below VT_BSTR_BLOB (0x0FFF), so that they stand inside VT_TYPEMASK.
    /// </summary>
    public enum VARENUM : ushort
    {
        VT_EMPTY = 0,
        VT_NULL = 1,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_R4 = 4,
        VT_R8 = 5,
        VT_DATE = 7,
        VT_BSTR = 8,
        VT_BOOL = 11,
        VT_UI2 = 18,
        VT_UI4 = 19,
        VT_I8 = 20,
        VT_UI8 = 21,
        VT_VOID = 24,
        VT_SAFEARRAY = 27,
        VT_RECORD = 36,
        VT_RALTARIX_OBJECTDATA = 0x0400,
        VT_RALTARIX_LARGE_STRING = 0x0401,
        VT_ARRAY = 0x2000,
        VT_BYREF = 0x4000,
    }
}
