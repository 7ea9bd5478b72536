/*
 * Gives names to the numeric codes used around the WinHLLAPI interop and turns them back into
 * readable text. Errors pairs three interop error codes with message templates held in a shared
 * static dictionary. Functions lists the HLLAPI function numbers as short constants, the same type
 * as the lpwFunction argument of the WinHLLAPI wrappers, and maps a number back to its description
 * through a switch. Nothing here holds state beyond the dictionary and the constants, so the
 * lookups can be used in any order.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.WinHllapi.Interop.Constants
{
    /// <summary>
    /// Interop error codes and their messages; the codes are plain int constants, and the
    /// dictionary below is the only place that ties each code to its text.
    /// </summary>
    public class Errors
    {
        /// <summary>
        /// Error codes start at 1000, outside the 1 to 137 span used by the function numbers in
        /// Functions, so a code from one set never equals a code from the other.
        /// </summary>
        public const int NOT_INITIALIZED = 1000;
        /// <summary>
        /// The message for this code holds the placeholder {0}, so formatting it with String.Format
        /// fills in the DLL name from the first argument.
        /// </summary>
        public const int DLL_NOT_FOUND = 1001;
        /// <summary>
        /// This message uses only the placeholder {1}, so String.Format must get at least two
        /// arguments, with the function name in the second; with a single argument it throws
        /// FormatException.
        /// </summary>
        public const int FUNCTION_NOT_FOUND = 1002;

        /// <summary>
        /// Interop Errors indexed by their respective error code
        /// </summary>
        public static Dictionary<int, string> HllapiInteropErrors = new Dictionary<int, string>(3) {
                { NOT_INITIALIZED, "The WinHLLLAPI proxy dll has not been inititalized." },
                { DLL_NOT_FOUND, "The specified WinHLLLAPI dll ({0}) could not be found." },
                { FUNCTION_NOT_FOUND, "The specified WinHLLLAPI function ({1}) could not be found in the WinHLLAPI dll."}
            };
    }

    /// <summary>
    /// HLLAPI function numbers as short constants, plus a lookup for their names. The numbers are
    /// not contiguous: 16, 19 and 26 to 29, among others, have no constant, and
    /// GetFunctionDescription treats them like any other unknown value.
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// Numbering starts at 1, and each constant is a distinct short, which lets every one of
        /// them serve as a case label in GetFunctionDescription.
        /// </summary>
        public const short CONNECTPS = 1;
        public const short DISCONNECTPS = 2;
        public const short SENDKEY = 3;
        public const short WAIT = 4;
        public const short COPYPS = 5;
        public const short SEARCHPS = 6;
        public const short QUERYCURSORLOC = 7;
        public const short COPYPSTOSTR = 8;
        public const short SETSESSIONPARAMETERS = 9;
        public const short QUERYSESSIONS = 10;
        public const short RESERVE = 11;
        public const short RELEASE = 12;
        public const short COPYOIA = 13;
        public const short QUERYFIELDATTRIBUTE = 14;
        public const short COPYSTRTOPS = 15;
        public const short STORAGEMGR = 17;
        public const short PAUSE = 18;
        public const short QUERYSYSTEM = 20;
        public const short RESETSYSTEM = 21;
        public const short QUERYSESSIONSTATUS = 22;
        public const short STARTHOSTNOTIFICATION = 23;
        public const short QUERYHOSTUPDATE = 24;
        public const short STOPHOSTNOTIFICATION = 25;
        public const short SEARCHFIELD = 30;
        public const short FINDFIELDPOSITION = 31;
        public const short FINDFIELDLENGTH = 32;
        public const short COPYSTRINGTOFIELD = 33;
        public const short COPYFIELDTOSTRING = 34;
        public const short SETCURSOR = 40;
        public const short STARTCLOSEINTERCEPT = 41;
        public const short QUERYCLOSEINTERCEPT = 42;
        public const short STOPCLOSEINTERCEPT = 43;
        public const short STARTKSINTERCEPT = 50;
        public const short GETKEY = 51;
        public const short POSTINTERCEPTSTATUS = 52;
        public const short STOPKSINTERCEPT = 53;
        public const short LOCKPSAPI = 60;
        public const short LOCKWSAPI = 61;
        public const short SENDFILE = 90;
        public const short RECEIVEFILE = 91;
        public const short CONVERT = 99;
        /// <summary>
        /// Codes above 100 start here; since the constants are short, all of them, up to 137, fit
        /// well within its range of -32768 to 32767.
        /// </summary>
        public const short CONNECTWINDOWSERVICES = 101;
        public const short DISCONNECTWINDOWSERVICES = 102;
        public const short QUERYWINDOWCOORDINATES = 103;
        public const short WINDOWSTATUS = 104;
        public const short CHANGEPSNAME = 105;
        public const short CONNECTSTRFLDS = 120;
        public const short DISCONSTRFLDS = 121;
        public const short QUERYCOMMBUFSIZ = 122;
        public const short ALLOCCOMMBUFF = 123;
        public const short FREECOMMBUFF = 124;
        public const short GETREQUESTCOMP = 125;
        public const short READSTRFLDS = 126;
        public const short WRITESTRFLDS = 127;
        public const short GETSOMPOSITION = 128;
        public const short SETCURSOR7561 = 132;
        public const short GETSYSTEMSTATE = 133;
        public const short GETSESSIONSTATE = 134;
        public const short GET_ICL_WINDOWHANDLE = 137;

        /// <summary>
        /// The private constructor means Functions cannot be instantiated; its members are all
        /// static and are reached through the class name.
        /// </summary>
        private Functions() { }

        /// <summary>
        /// Maps a function number to its display name with a switch over the constants above. For
        /// example, GetFunctionDescription(8) matches COPYPSTOSTR and returns "Copy Presentation
        /// Space To String", while a number with no constant, such as 16 or 0, falls to the default
        /// case. The text is returned exactly as written in each case.
        /// </summary>
        public static string GetFunctionDescription(short function)
        {
            // A switch on a short compares against the constant values, so a caller may pass
            // either a named constant or a raw number read back from native code.
            switch (function)
            {
                case Functions.CONNECTPS:
                    return "Connect Presentation Space";
                case Functions.DISCONNECTPS:
                    return "Disconnect Presentation Space";
                case Functions.SENDKEY:
                    return "Send Key";
                case Functions.WAIT:
                    return "Wait";
                case Functions.COPYPS:
                    return "Copy Presentation Space";
                case Functions.SEARCHPS:
                    return "Search Presentation Space";
                case Functions.QUERYCURSORLOC:
                    return "Query Cursor Location";
                case Functions.COPYPSTOSTR:
                    return "Copy Presentation Space To String";
                case Functions.SETSESSIONPARAMETERS:
                    return "Set Session Parameters";
                case Functions.QUERYSESSIONS:
                    return "Query Sessions";
                case Functions.RESERVE:
                    return "Reserve";
                case Functions.RELEASE:
                    return "Release";
                case Functions.COPYOIA:
                    return "Copy OIA Information";
                case Functions.QUERYFIELDATTRIBUTE:
                    return "Query Field Attribute";
                case Functions.COPYSTRTOPS:
                    return "Copy String To Presentation Space";
                case Functions.STORAGEMGR:
                    return "Storage Manager";
                case Functions.PAUSE:
                    return "Pause";
                case Functions.QUERYSYSTEM:
                    return "Query System";
                case Functions.RESETSYSTEM:
                    return "Reset System";
                case Functions.QUERYSESSIONSTATUS:
                    return "Query Session Status";
                case Functions.STARTHOSTNOTIFICATION:
                    return "Start Host Notification";
                case Functions.QUERYHOSTUPDATE:
                    return "Query Host Update";
                case Functions.STOPHOSTNOTIFICATION:
                    return "Stop Host Notification";
                case Functions.SEARCHFIELD:
                    return "Search Field";
                case Functions.FINDFIELDPOSITION:
                    return "Find Field Position";
                case Functions.FINDFIELDLENGTH:
                    return "Find Field Length";
                case Functions.COPYSTRINGTOFIELD:
                    return "Copy String To Field";
                case Functions.COPYFIELDTOSTRING:
                    return "Copy Field To String";
                case Functions.SETCURSOR:
                    return "Set Cursor";
                case Functions.STARTCLOSEINTERCEPT:
                    return "Start Close Intercept";
                case Functions.QUERYCLOSEINTERCEPT:
                    return "Query Close Intercept";
                case Functions.STOPCLOSEINTERCEPT:
                    return "Stop Close Intercept";
                case Functions.STARTKSINTERCEPT:
                    return "Start Keystroke Intercept";
                case Functions.GETKEY:
                    return "Get Key";
                case Functions.POSTINTERCEPTSTATUS:
                    return "Post Intercept Status";
                case Functions.STOPKSINTERCEPT:
                    return "Stop  Keystroke Intercept";
                case Functions.LOCKPSAPI:
                    return "Lock Presentation Space API";
                case Functions.LOCKWSAPI:
                    return "Lock Window Services API";
                case Functions.SENDFILE:
                    return "Send File";
                case Functions.RECEIVEFILE:
                    return "Receive File";
                case Functions.CONVERT:
                    return "Convert Position or RowCol";
                case Functions.CONNECTWINDOWSERVICES:
                    return "Connect Window Services";
                case Functions.DISCONNECTWINDOWSERVICES:
                    return "Disconnect Window Services";
                case Functions.QUERYWINDOWCOORDINATES:
                    return "Query or Set Window Coordinates";
                case Functions.WINDOWSTATUS:
                    return "Query or Set Window Status";
                case Functions.CHANGEPSNAME:
                    return "Change Presentation Space Name";
                case Functions.CONNECTSTRFLDS:
                    return "Connect Structured Fields";
                case Functions.DISCONSTRFLDS:
                    return "Disconnect Structured Fields";
                case Functions.QUERYCOMMBUFSIZ:
                    return "Query Communications Buffer Size";
                case Functions.ALLOCCOMMBUFF:
                    return " Allocate Communications Buffer";
                case Functions.FREECOMMBUFF:
                    return "Free Communications Buffer";
                case Functions.GETREQUESTCOMP:
                    return "Get Request Completion";
                case Functions.READSTRFLDS:
                    return "Read Structured Fields";
                case Functions.WRITESTRFLDS:
                    return "Write Structured Fields";
                case Functions.GETSOMPOSITION:
                    return "Get Start-of-Message Position";
                case Functions.SETCURSOR7561:
                    return "Get Cursor Location (7561 only)";
                case Functions.GETSYSTEMSTATE:
                    return "Get System State";
                case Functions.GETSESSIONSTATE:
                    return "Get Session State";
                case Functions.GET_ICL_WINDOWHANDLE:
                    return "Get Window Handle";
                // Unknown numbers yield null rather than an exception, so callers that print the
                // result must handle null themselves, for instance by showing the raw number
                // instead.
                default:
                    return null;
            }
        }
    }
}
