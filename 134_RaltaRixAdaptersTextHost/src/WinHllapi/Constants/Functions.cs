/*
 * Holds the numeric function codes, return codes and option values passed to and received from the
 * WinHLLAPI entry point, grouped into classes that hold only constants and cannot be instantiated
 * from outside. Function numbers are decimal constants whose trailing comments give the same value
 * in hex, and GetFunctionDescription turns a number back into readable text for tracing.
 * ReturnCodes reuses several numbers for different meanings, so a result is read together with the
 * function that produced it. The remaining classes supply bit flags for session parameters and
 * window status, sub-function numbers, and single-character option codes for conversion and
 * locking requests.
 */
namespace RaltaRix.Adapters.Text.Host.WinHllapi.Constants
{
    /* Functions */

    public class Functions
    {
        /* Standard WinHLLAPI Functions */
        public const short CONNECTPS = 1; /* 01 Connect Presentation Space */
        /// <summary>
        /// Each trailing comment repeats the decimal code in two-digit hex, e.g. 10 is 0A and 15 is
        /// 0F.
        /// </summary>
        public const short DISCONNECTPS = 2; /* 02 Disconnect Presentation Space */
        public const short SENDKEY = 3; /* 03 Send Key */
        public const short WAIT = 4; /* 04 Wait */
        public const short COPYPS = 5; /* 05 Copy Presentation Space */
        public const short SEARCHPS = 6; /* 06 Search Presentation Space */
        public const short QUERYCURSORLOC = 7; /* 07 Query Cursor Location */
        public const short COPYPSTOSTR = 8; /* 08 Copy Presentation Space to String */
        public const short SETSESSIONPARAMETERS = 9; /* 09 Set Session Parameters */
        public const short QUERYSESSIONS = 10; /* 0A Query Sessions */
        public const short RESERVE = 11; /* 0B Reserve */
        public const short RELEASE = 12; /* 0C Release */
        public const short COPYOIA = 13; /* 0D Copy OIA Information */
        public const short QUERYFIELDATTRIBUTE = 14; /* 0E Query Field Attribute */
        public const short COPYSTRTOPS = 15; /* 0F Copy String to Presentation Space */

        /* Private functions */
        public const short STORAGEMGR = 17; /* 11 Storage Manager */
        /// <summary>
        /// Codes 17 to 21 form the private group; 16 and 19 have no constant, and
        /// GetFunctionDescription returns null for them.
        /// </summary>
        public const short PAUSE = 18; /* 12 Pause */
        public const short QUERYSYSTEM = 20; /* 14 Query System */
        public const short RESETSYSTEM = 21; /* 15 Reset System */

        /* Extended Functions */
        public const short QUERYSESSIONSTATUS = 22; /* 16 Query Session Status */
        /// <summary>
        /// Extended codes come in related runs, such as 23 to 25 for starting, querying and
        /// stopping host notification and 41 to 43 for the close intercept, with unused numbers
        /// between the runs.
        /// </summary>
        public const short STARTHOSTNOTIFICATION = 23; /* 17 Start Host Notification */
        public const short QUERYHOSTUPDATE = 24; /* 18 Query Host Update */
        public const short STOPHOSTNOTIFICATION = 25; /* 19 Stop Host Notification */
        public const short SEARCHFIELD = 30; /* 1E Search Field */
        public const short FINDFIELDPOSITION = 31; /* 1F Find Field Position */
        public const short FINDFIELDLENGTH = 32; /* 20 Find Field Length */
        public const short COPYSTRINGTOFIELD = 33; /* 21 Copy String to Field */
        public const short COPYFIELDTOSTRING = 34; /* 22 Copy Field to String */
        public const short SETCURSOR = 40; /* 28 Set Cursor */
        public const short STARTCLOSEINTERCEPT = 41; /* 29 Start Close Intercept */
        public const short QUERYCLOSEINTERCEPT = 42; /* 2A Query Close Intercept */
        public const short STOPCLOSEINTERCEPT = 43; /* 2B Stop Close Intercept */
        public const short STARTKSINTERCEPT = 50; /* 32 Start Keystroke (Send/Receive) Itercept */
        public const short GETKEY = 51; /* 33 Get Key */
        public const short POSTINTERCEPTSTATUS = 52; /* 34 Post Intercept Status */
        public const short STOPKSINTERCEPT = 53; /* 35 Stop Keystroke (Send/Receive) Intercept */
        public const short LOCKPSAPI = 60; /* 3C Lock Presentation Space API */
        public const short LOCKWSAPI = 61; /* 3D Lock Window Services API */
        public const short SENDFILE = 90; /* 5A Send File */
        public const short RECEIVEFILE = 91; /* 5B Receive File */
        public const short CONVERT = 99; /* 63 Convert Position or RowCol */
        public const short CONNECTWINDOWSERVICES = 101; /* 65 Connect Window Services */
        public const short DISCONNECTWINDOWSERVICES = 102; /* 66 Disconnect Window Services */
        public const short QUERYWINDOWCOORDINATES = 103; /* 67 Query or Set Window Coordinates */
        public const short WINDOWSTATUS = 104; /* 68 Query or Set Window Status */
        public const short CHANGEPSNAME = 105; /* 69 Change Presentation Space Name */
        public const short CONNECTSTRFLDS = 120; /* 78 Connect Structured Fields */
        public const short DISCONSTRFLDS = 121; /* 79 Disconnect Structured Fields */
        public const short QUERYCOMMBUFSIZ = 122; /* 7A Query Communications Buffer Size */
        public const short ALLOCCOMMBUFF = 123; /* 7B Allocate Communications Buffer */
        public const short FREECOMMBUFF = 124; /* 7C Free Communications Buffer */
        public const short GETREQUESTCOMP = 125; /* 7D Get Request Completion */
        public const short READSTRFLDS = 126; /* 7E Read Structured Fields */
        public const short WRITESTRFLDS = 127; /* 7F Write Structured Fields */
        public const short GETSOMPOSITION = 128; /* 80 Get Start-of-Message Position */
        public const short SETCURSOR7561 = 132;  /* 84 Get Cursor Location (7561 only) */
        /// <summary>
        /// From 133 on the trailing comments write the hex with a 0x prefix, e.g. 133 is 0x85; the
        /// constants themselves are still decimal.
        /// </summary>
        public const short GETSYSTEMSTATE = 133; /* 0x85 Get System State */
        public const short GETSESSIONSTATE = 134; /* 0x86 Get Session State */
        /// <summary>
        /// 137 is the highest function number defined here, and GetFunctionDescription reports it
        /// as Get Window Handle.
        /// </summary>
        public const short GET_ICL_WINDOWHANDLE = 137; /* 0x89 Get 3270 window handle ICL specific */

        /// <summary>
        /// The private constructor means no instance can be created outside the class; only the
        /// constants and the static lookup are used.
        /// </summary>
        private Functions() { }

        /// <summary>
        /// Returns a display name for a function number, or null for any number without a case,
        /// such as 16, 19 or a negative value, so a trace built from it must cope with null.
        /// </summary>
        public static string? GetFunctionDescription(short function)
        {
            // Cases use numeric literals rather than the constants above, so adding or renumbering
            // a constant needs a matching case here or the lookup falls through to null.
            switch (function)
            {
                case 1:
                    return "Connect Presentation Space";
                case 2:
                    return "Disconnect Presentation Space";
                case 3:
                    return "Send Key";
                case 4:
                    return "Wait";
                case 5:
                    return "Copy Presentation Space";
                case 6:
                    return "Search Presentation Space";
                case 7:
                    return "Query Cursor Location";
                case 8:
                    return "Copy Presentation Space To String";
                case 9:
                    return "Set Session Parameters";
                case 10:
                    return "Query Sessions";
                case 11:
                    return "Reserve";
                case 12:
                    return "Release";
                case 13:
                    return "Copy OIA Information";
                case 14:
                    return "Query Field Attribute";
                case 15:
                    return "Copy String To Presentation Space";
                case 17:
                    return "Storage Manager";
                case 18:
                    return "Pause";
                case 20:
                    return "Query System";
                case 21:
                    return "Reset System";
                case 22:
                    return "Query Session Status";
                case 23:
                    return "Start Host Notification";
                case 24:
                    return "Query Host Update";
                case 25:
                    return "Stop Host Notification";
                case 30:
                    return "Search Field";
                case 31:
                    return "Find Field Position";
                case 32:
                    return "Find Field Length";
                case 33:
                    return "Copy String To Field";
                case 34:
                    return "Copy Field To String";
                case 40:
                    return "Set Cursor";
                case 41:
                    return "Start Close Intercept";
                case 42:
                    return "Query Close Intercept";
                case 43:
                    return "Stop Close Intercept";
                case 50:
                    return "Start Keystroke Intercept";
                case 51:
                    return "Get Key";
                case 52:
                    return "Post Intercept Status";
                case 53:
                    return "Stop  Keystroke Intercept";
                case 60:
                    return "Lock Presentation Space API";
                case 61:
                    return "Lock Window Services API";
                case 90:
                    return "Send File";
                case 91:
                    return "Receive File";
                case 99:
                    return "Convert Position or RowCol";
                case 101:
                    return "Connect Window Services";
                case 102:
                    return "Disconnect Window Services";
                case 103:
                    return "Query or Set Window Coordinates";
                case 104:
                    return "Query or Set Window Status";
                case 105:
                    return "Change Presentation Space Name";
                case 120:
                    return "Connect Structured Fields";
                case 121:
                    return "Disconnect Structured Fields";
                case 122:
                    return "Query Communications Buffer Size";
                case 123:
                    return " Allocate Communications Buffer";
                case 124:
                    return "Free Communications Buffer";
                case 125:
                    return "Get Request Completion";
                case 126:
                    return "Read Structured Fields";
                case 127:
                    return "Write Structured Fields";
                case 128:
                    return "Get Start-of-Message Position";
                case 132:
                    return "Get Cursor Location (7561 only)";
                case 133:
                    return "Get System State";
                case 134:
                    return "Get Session State";
                case 137:
                    return "Get Window Handle";
                // Unknown codes return null rather than throwing or falling back to the number
                // itself.
                default:
                    return null;
            }
        }
    }

    /* Return codes */
    public class ReturnCodes
    {
        public const short WHLLOK = 0; /* Success */
        public const short WHLLNOTCONNECTED = 1; /* PS not connected */
        /// <summary>
        /// Several codes share a value with a different meaning, e.g. 1 is both WHLLNOTCONNECTED
        /// and WHLLBLOCKNOTAVAIL, so a result only means something together with the function that
        /// returned it, and a C# switch cannot list both names as separate cases.
        /// </summary>
        public const short WHLLBLOCKNOTAVAIL = 1; /* Msg buffer not available */
        public const short WHLLPARAMETERERROR = 2; /* Undefined function code */
        /// <summary>
        /// 2 likewise covers both an undefined function code and an invalid communications buffer
        /// ID.
        /// </summary>
        public const short WHLLBLOCKIDINVALID = 2; /* Comm buffer ID is not valid */
        public const short WHLLFTXCOMPLETE = 3; /* File transfer completed */
        public const short WHLLFTXSEGMENTED = 4; /* File transfer is segmented */
        /// <summary>
        /// 4 is shared by a segmented file transfer and a busy presentation space.
        /// </summary>
        public const short WHLLPSBUSY = 4; /* PS busy (system state) */
        public const short WHLLINHIBITED = 5; /* Unable to process request */
        public const short WHLLTRUNCATED = 6; /* Data truncated/operation timed out */
        public const short WHLLPOSITIONERROR = 7; /* Position not same as presentation space position */
        public const short WHLLNOTAVAILABLE = 8;
        public const short WHLLSYSERROR = 9; /* Undefined error */
        public const short WHLLNOTSUPPORTED = 10; /* Function not defined */
        public const short WHLLUNAVAILABLE = 11;
        public const short WHLLPSENDED = 12; /* Connection ended by host */
        public const short WHLLUNDEFINEDKEY = 20;
        public const short WHLLOIAUPDATE = 21; /* OIA updated */
        public const short WHLLPSUPDATE = 22; /* Presentation space updated */
        public const short WHLLBOTHUPDATE = 23; /* Both OIA and PS updated */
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
        /// <summary>
        /// Codes 301 to 311 form a separate range from the per-call results 0 to 43 above.
        /// </summary>
        public const short WHLLINVALIDFUNCTIONNUM = 301;
        public const short WHLLFILENOTFOUND = 302;
        public const short WHLLACCESSDENIED = 305;
        public const short WHLLMEMORY = 308;
        public const short WHLLINVALIDENVIRONMENT = 310;
        public const short WHLLINVALIDFORMAT = 311;
        /// <summary>
        /// 9998 and 9999 still fit within a short, whose maximum is 32,767.
        /// </summary>
        public const short WHLLINVALIDPSID = 9998;
        public const short WHLLINVALIDRC = 9999;

        /// <summary>
        /// These start at 0xF000 (61,440), above short.MaxValue, so they are int; a short return
        /// code can never equal them, since even the bit pattern 0xF000 read as a short is -4096.
        /// </summary>
        public const int WHLLALREADY = 0xf000;
        public const int WHLLINVALID = 0xf001;
        public const int WHLLCANCEL = 0xf002;
        public const int WHLLSYSNOTREADY = 0xf003;
        public const int WHLLVERNOTSUPPORTED = 0xf004;
        /// <summary>
        /// ICL_OPEN_SESSION_VALID is an int of 33, a value no WHLL code above uses.
        /// </summary>
        public const int ICL_OPEN_SESSION_VALID = 33;

        private ReturnCodes() { }
    }

    /* Session Paramter Values */
    public class SetSessionParameters
    {
        /// <summary>
        /// Session parameter options are single-bit flags that combine by OR into one mask, mostly
        /// in opposing pairs such as NEWRET/OLDRET or ATTRB/NOATTRB; e.g. NEWRET | ATTRB | NWAIT is
        /// 0x01 | 0x04 | 0x10 = 0x15.
        /// </summary>
        public const int WHLL_SSP_NEWRET = 0x01;
        public const int WHLL_SSP_OLDRET = 0x02;
        public const int WHLL_SSP_ATTRB = 0x04;
        public const int WHLL_SSP_NOATTRB = 0x08;
        /// <summary>
        /// NWAIT, LWAIT and TWAIT form a three-way group occupying bits 0x10 to 0x40.
        /// </summary>
        public const int WHLL_SSP_NWAIT = 0x10;
        public const int WHLL_SSP_LWAIT = 0x20;
        public const int WHLL_SSP_TWAIT = 0x40;
        public const int WHLL_SSP_EAB = 0x80;
        public const int WHLL_SSP_NOEAB = 0x100;
        public const int WHLL_SSP_AUTORESET = 0x200;
        public const int WHLL_SSP_NORESET = 0x400;
        /// <summary>
        /// Bit 0x800 is not used, so the search options start at 0x1000.
        /// </summary>
        public const int WHLL_SSP_SRCHALL = 0x1000;
        public const int WHLL_SSP_SRCHFROM = 0x2000;
        public const int WHLL_SSP_SRCHFRWD = 0x4000;
        public const int WHLL_SSP_SRCHBKWD = 0x8000;
        /// <summary>
        /// The pause flags need bits 16 and 17 and so do not fit in a 16-bit short; all these
        /// constants are int.
        /// </summary>
        public const int WHLL_SSP_FPAUSE = 0x10000;
        public const int WHLL_SSP_IPAUSE = 0x20000;

        private SetSessionParameters() { }
    }

    /* Convert Position or RowCol */
    public class ConvertPosition
    {
        /// <summary>
        /// One of these characters selects the direction for CONVERT (99); the two directions are
        /// the reverse of each other.
        /// </summary>
        public const char WHLL_CONVERT_POSITION = 'P'; /* Convert RowCol to Position */
        public const char WHLL_CONVERT_ROW = 'R'; /* Convert Position to RowCol */

        private ConvertPosition() { }
    }

    /* Storage Manager Sub-Functions */
    public class StorageManagerSubFunctions
    {
        /// <summary>
        /// Sub-function numbers 1 to 4 choose the operation for STORAGEMGR (17); they are int while
        /// the function number itself is a short.
        /// </summary>
        public const int WHLL_GETSTORAGE = 1; /* Get storage sub-fn */
        public const int WHLL_FREESTORAGE = 2; /* Free storage sub-fn */
        public const int WHLL_FREEALLSTORAGE = 3; /* Free all storage sub-fn */
        public const int WHLL_QUERYFREESTORAGE = 4; /* Query free storage sub-fn */

        private StorageManagerSubFunctions() { }
    }

    /* Change Presentation Space Name Sub-Functions */
    public class ChangePresentationSpaceName
    {
        /// <summary>
        /// These go with CHANGEPSNAME (105); only the values 1 and 2 are defined.
        /// </summary>
        public const int WHLL_CHANGEPSNAME_SET = 1; /* Set extended name */
        public const int WHLL_CHANGEPSNAME_RESET = 2; /* reset to old name */

        private ChangePresentationSpaceName() { }
    }

    /* Window Status */
    public class WindowStatus
    {
        /// <summary>
        /// Values 1 to 3 are sub-function selectors, not flags; the enhanced parser writes EXTQUERY
        /// (3) at byte 4 of its request and the standard parser writes it at byte 1.
        /// </summary>
        public const int WHLL_WINDOWSTATUS_SET = 1;     /* Set window status */
        public const int WHLL_WINDOWSTATUS_QUERY = 2;   /* Query window status */
        public const int WHLL_WINDOWSTATUS_EXTQUERY = 3;  /* Extended Query window status */

        /// <summary>
        /// From here the values are single-bit flags combined by OR, e.g. SIZE | MOVE is 0x0003;
        /// NULL (0) selects nothing, and bits 0x0020, 0x0040 and 0x0200 are not used.
        /// </summary>
        public const int WHLL_WINDOWSTATUS_NULL = 0x0000;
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
        /// FRONT and BACK are plain numbers, not single bits, and they repeat values used above (3
        /// matches EXTQUERY, 4 matches ZORDER), so their meaning comes from where they are passed,
        /// not from the value.
        /// </summary>
        public const int WHLL_WINDOWSTATUS_FRONT = 3;
        public const int WHLL_WINDOWSTATUS_BACK = 4;

        private WindowStatus() { }
    }

    /// <summary>
    /// Character codes for LOCKPSAPI (60) and LOCKWSAPI (61): L or U chooses locking or unlocking,
    /// and R or Q chooses whether a lock that is not free returns at once or is queued.
    /// </summary>
    public class LockAPI
    {
        public const char WHLL_LOCKAPI_LOCK = 'L'; /* Lock the Presentation Space API */
        public const char WHLL_LOCKAPI_UNLOCK = 'U'; /* Unlock the Presentation Space API */
        public const char WHLL_LOCKAPI_RETURN = 'R'; /* Return if Presentation Space can be locked immediately */
        public const char WHLL_LOCKAPI_QUEUE = 'Q'; /* Queue the request and notify the caller when it is satisfied */

        private LockAPI() { }
    }
}
