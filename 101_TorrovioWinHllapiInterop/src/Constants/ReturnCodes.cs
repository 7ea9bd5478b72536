// WinHllapi library file: ReturnCodes.cs
// WinHllapi return codes.
namespace Torrovio.WinHllapi.Interop.Constants;

/// <summary>
/// Several names share one value: 1, 2 and 4 each have two names. A switch cannot list both names
/// of a pair as case labels, and a returned code alone cannot tell which meaning of a pair applies.
/// </summary>
public class ReturnCodes
{
    /// <summary>
    /// The codes in this block are short. The values 13 to 19, 29, 30 and 33 have no name here.
    /// </summary>
    public const short WHLLOK = 0;
    public const short WHLLNOTCONNECTED = 1;
    /// <summary>
    /// Same value as WHLLNOTCONNECTED, so a comparison against either name matches both.
    /// </summary>
    public const short WHLLBLOCKNOTAVAIL = 1;
    public const short WHLLPARAMETERERROR = 2;
    public const short WHLLBLOCKIDINVALID = 2;
    public const short WHLLFTXCOMPLETE = 3;
    public const short WHLLFTXSEGMENTED = 4;
    public const short WHLLPSBUSY = 4;
    public const short WHLLINHIBITED = 5;
    public const short WHLLTRUNCATED = 6;
    public const short WHLLPOSITIONERROR = 7;
    public const short WHLLNOTAVAILABLE = 8;
    public const short WHLLSYSERROR = 9;
    public const short WHLLNOTSUPPORTED = 10;
    public const short WHLLUNAVAILABLE = 11;
    public const short WHLLPSENDED = 12;
    public const short WHLLUNDEFINEDKEY = 20;
    public const short WHLLOIAUPDATE = 21;
    public const short WHLLPSUPDATE = 22;
    public const short WHLLBOTHUPDATE = 23;
    public const short WHLLNOFIELD = 24;
    public const short WHLLNOKEYSTROKES = 25;
    public const short WHLLPSCHANGED = 26;
    public const short WHLLFTXABORTED = 27;
    public const short WHLLZEROLENFIELD = 28;
    public const short WHLLKEYOVERFLOW = 31;
    public const short WHLLSFACONN = 32;
    public const short WHLLTRANCANCLI = 34;
    public const short WHLLTRANCANCL = 35;
    public const short WHLLHOSTCLOST = 36;
    public const short WHLLOKDISABLED = 37;
    public const short WHLLNOTCOMPLETE = 38;
    public const short WHLLSFDDM = 39;
    public const short WHLLSFDPEND = 40;
    public const short WHLLBUFFINUSE = 41;
    public const short WHLLNOMATCH = 42;
    public const short WHLLLOCKERROR = 43;
    public const short WHLLINVALIDFUNCTIONNUM = 301;
    public const short WHLLFILENOTFOUND = 302;
    public const short WHLLACCESSDENIED = 305;
    public const short WHLLMEMORY = 308;
    public const short WHLLINVALIDENVIRONMENT = 310;
    public const short WHLLINVALIDFORMAT = 311;
    /// <summary>
    /// At 9998 and 9999 these are the highest codes in this block, still well inside the short
    /// range.
    /// </summary>
    public const short WHLLINVALIDPSID = 9998;
    public const short WHLLINVALIDRC = 9999;

    /* Virtual Desktop Block APIs error codes */
    public const int WHLLALREADY = 0xF000;
    /// <summary>
    /// These are int rather than short because 0xF000 (61440) and the values above it exceed
    /// short.MaxValue (32767). Comparing one of them with a short code widens the short to int
    /// first.
    /// </summary>
    public const int WHLLINVALID = 0xF001;
    public const int WHLLCANCEL = 0xF002;
    public const int WHLLSYSNOTREADY = 0xF003;
    public const int WHLLVERNOTSUPPORTED = 0xF004;

    /* Configuration Analysis COMM-RT error codes */
    public const int ICL_OPEN_SESSION_VALID = 0x0021;

    private ReturnCodes()
    {
    }
}
