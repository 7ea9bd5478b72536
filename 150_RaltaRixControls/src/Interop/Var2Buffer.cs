using System;
using System.Runtime.InteropServices;   // DLLImport


namespace RaltaRix.Controls.Interop
{
    /// <summary>
    /// Data block passed to the native API. With no StructLayout attribute the struct is sequential
    /// and uses the ANSI character set. Description is therefore an inline 128-byte buffer, and
    /// longer strings are cut to 127 characters plus the terminating null. Version is marshaled as
    /// an unsigned 16-bit value. Any value below 32768, such as 200, reads the same either way.
    /// </summary>
    public struct LPWHLLAPIDATA
    {
        /// <summary>
        /// Maximum length of the description field (including terminating null character).
        /// </summary>
        public const int WHLLDESCRIPTION_LEN = 128;

        /// <summary>
        /// API interface version. Currently, this value is 200.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public short Version;

        /// <summary>
        /// Contains a brief description of the API interface.
        /// On Winsock interface, description field is filled by the system library with the Winsock version information 
        /// and the Windows operating system.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LPWHLLAPIDATA.WHLLDESCRIPTION_LEN)]
        public string Description;

    } // End LPWHLLAPIDATA.

    /// <summary>
    /// Return codes of the terminal API. Some names share a value (1, 2 and 4), and the meaning
    /// depends on which function returned it. A switch can list only one name per value, since a
    /// second case label with the same constant does not compile. The numbers are not contiguous:
    /// 13 to 19, 29, 30 and 33 have no name here, so a table indexed by code needs a default entry.
    /// </summary>
    public static class ReturnCodes
    {
        /// <summary>
        ///  Method completed sucessfully. 
        /// </summary>
        public const short WHLLOK = 0;

        /// <summary>
        /// Undefined return code. 
        /// </summary>
        /// <description>
        /// WHLLNOTCONNECTED (from wpcHllApiConnectPS)
        /// Host Presentation Space was not connected (applicable to IBM Personal Communications only).
        /// 
        /// WHLLBLOCKNOTAVAIL (from wpcHllApiWaitEvent)
        /// No macro is currently requesting a block event to occur.
        /// </description>
        public const short WHLLNOTCONNECTED = 1;
        /// <summary>
        /// Same value as WHLLNOTCONNECTED. This name applies to the wait-event call and the other
        /// to the connect call, so decode 1 only together with the function that produced it.
        /// </summary>
        public const short WHLLBLOCKNOTAVAIL = 1;

        /// <summary>
        /// Parameter error. This value is returned when one of the parameter value is not correct. 
        /// It can be due to invalid run mode or direction or call direction. 
        /// </summary>
        public const short WHLLPARAMETERERROR = 2;

       /// <summary>
        /// Invalid block event identifier provided. 
       /// </summary>
        /// <DEPRECATED>Use WHLLPARAMETERERROR relational word.</DEPRECATED>
        public const short WHLLBLOCKIDINVALID = 2;

        /// <summary>
        /// File Transfer was Completed.
        /// A file transfer has successfully completed.
        /// </summary>
        public const short WHLLFTXCOMPLETE = 3;

        /// <summary>
        /// File Transfer was Segment.
        /// A file transfer has completed the current file and has additional files in the transfer queue.
        /// </summary>
        public const short WHLLFTXSEGMENTED = 4;

        /// <summary>
        /// PS is busy. This value is returned (for wpcHllApiSendKeys methods only) when the system has 
        /// timed out while waiting for the host to release the Input Inhibit condition prior to sending 
        /// the macro text to the host. 
        /// </summary>
        /// <DEPRECATED>Use WHLLINHIBITED relational word.</DEPRECATED>
        public const short WHLLPSBUSY = 4;

        /// <summary>
        /// PS is Input Inhibited. This value is returned (for wpcHllApiSendKeys methods only) when the system has 
        /// timed out while waiting for the host to release the Input Inhibit condition prior to sending 
        /// the macro text to the host. 
        /// </summary>
        public const short WHLLINHIBITED = 5;

        /// <summary>
        /// Fields truncated. This value is returned (for wpcHllApiGetText methods only) when the data copied to 
        /// the buffer was truncated (due to the buffer being too small). 
        /// </summary>
        public const short WHLLTRUNCATED = 6;

        /// <summary>
        ///  Position Error. This value indicates that you specified an invalid position. 
        /// <DESCRIPTION>
        /// Possible causes of this error are: 
        /// o Starting Position is not within the Host Presentation Space. 
        ///   (This requirement relates to IRMA sharing only. With IBM Personal Communications, 
        ///   wpcHllApiSearchPS is used instead of wpchllApiGetText and wpcHllApiGetText does not have an error to indicate 
        ///   a starting position error.) 
        ///   Position 0 is always valid; however, it contains no useful information. 
        /// o Invalid Horizontal Value
        /// o Invalid Vertical Value
        /// </DESCRIPTION>
        /// </summary>
        public const short WHLLPOSITIONERROR = 7;

        /// <summary>
        /// Host presentation space is not available.
        /// </summary>
        public const short WHLLNOTAVAILABLE = 8;

        /// <summary>
        /// System Error. This value indicates that there is a problem with the Client Access system. 
        /// This could indicate a problem due to one or more of the APPC, TP, respective control block or the 
        /// base library response. 
        /// For details,  contact IBM Software Support. 
        /// </summary>
        public const short WHLLSYSERROR = 9;

        /// <summary>
        /// This function is not supported with the Client Access API. 
        /// </summary>
        /// <DEPRECATED>
        /// wpcHllApiGetTextSearch and wpcHllApiSearchPS Functions are no longer supported.
        /// </DEPRECATED>
        public const short WHLLNOTSUPPORTED = 10;

        /// <summary>
        /// The API is not available.
        /// </summary>
        public const short WHLLUNAVAILABLE = 11;

        /// <summary>
        /// PS Sent. This value indicates that you requested to wait for a block event, but that the 
        /// event that occured was the 3270 presentation space "going in" to the Host system. 
        /// This block event only applies if wpcHllApiWaitEvent was called with wpcHLLWAIT_BLOCK 
        /// as the eventType parameter. 
        /// </summary>
        public const short WHLLPSENDED = 12;

        /// <summary>
        /// Undefined Keystroke. This value is returned when a keystroke is specified that does not exist. 
        /// It applies only to the wpcHLLApiSendKeys functions 
        /// </summary>
        public const short WHLLUNDEFINEDKEY = 20;

        /// <summary>
        /// OIA Updated. This value is returned to indicate that the Operator Information Area (OIA) has been updated. 
        /// </summary>
        public const short WHLLOIAUPDATE = 21;

        /// <summary>
        /// Presentation Space Updated. This value is returned to indicate that the Host Presentation Space has been 
        /// updated . It is returned by the wpcHllApiWaitEvent function only. 
        /// </summary>
        public const short WHLLPSUPDATE = 22;

        /// <summary>
        /// OIA and PS Updated. This value is returned to indicate that both the Operator Information Area (OIA) and the 
        /// Host Presentation Space (PS) have been updated. (See the wpcHLLApiWaitEvent for more information.) 
        /// </summary>
        public const short WHLLBOTHUPDATE = 23;

        /// <summary>
        /// No Field. This value is returned when the starting position and direction given to locate a field are set 
        /// in a way that it is not possible to locate a field. For example, if the starting position is set to 0 
        /// (not pointing to any part of the host presentation space), the application will not be able to locate a field. 
        /// </summary>
        public const short WHLLNOFIELD = 24;

        /// <summary>
        /// No Keystrokes. This value is returned if there are not enough pending keystrokes to move to the next or 
        /// the previous field when wpcHllApiGetText or wpcHllApiGetField is called with direction parameter set to 
        /// wpcHLLNONE. 
        /// </summary>
        public const short WHLLNOKEYSTROKES = 25;

        /// <summary>
        ///  Presentation space changed. This value is returned that the presentation space has changed since the 
        /// last call to the wpcHllApiGetText while moving to the previous or next.
        /// </summary>
        public const short WHLLPSCHANGED = 26;

        /// <summary>
        /// File transfer was aborted. This value indicates that a file transfer was ended before the file transfer 
        /// queue was satisfied.  No datastream errors occurred. 
        /// </summary>
        public const short WHLLFTXABORTED = 27;

        /// <summary>
        /// Zero Length Field. This value is returned if last keystroke is still pending and the field is empty
        /// </summary>
        public const short WHLLZEROLENFIELD = 28;

        /// <summary>
        /// Keystroke Overflow. This value indicates that the function could not typeahead a 
        /// Keystroke because not enough buffer space is available.
        /// </summary>
        public const short WHLLKEYOVERFLOW = 31;

        /// <summary>
        /// SNA Server Client Access API session was not active.
        /// </summary>
        public const short WHLLSFACONN = 32;

        /// <summary>
        /// Transaction canceled. Another system has requested to end the transaction.
        /// </summary>
        public const short WHLLTRANCANCLI = 34;

        /// <summary>
        /// Transaction canceled. This transaction's Client Access ID has not been found by the host.
        /// </summary>
        public const short WHLLTRANCANCL = 35;

        /// <summary>
        /// Host Connection Lost. An abend, disconnection, or terminate occurred at the host emulator session.
        /// </summary>
        public const short WHLLHOSTCLOST = 36;

        /// <summary>
        /// A wpcHLLApi request was made with the Keyboard Locked and the OKEnable flag was turned Off. 
        /// This can be programmatically resolved by turning the OKEnable flag on.
        /// </summary>
        public const short WHLLOKDISABLED = 37;

        /// <summary>
        ///Incomplete protocol sequence.
        /// </summary>
        public const short WHLLNOTCOMPLETE = 38;

        /// <summary>
        /// Subsequent File Transfer Request Denied.  This return code is issued when the user attempts to make a call 
        /// to wpcHLLApiFtFile or wpcHLLApiFtQueFile with an invalid options flag. 
        /// </summary>
        public const short WHLLSFDDM = 39;

        /// <summary>
        /// Pending request for locking the PS.
        /// </summary>
        public const short WHLLSFDPEND = 40;

        public const short WHLLBUFFINUSE = 41;

        /// <summary>
        /// No match found. 
        /// </summary>
        public const short WHLLNOMATCH = 42;

        /// <summary>
        /// Lock attempt on presentation space failed. Checks if the shared mutex object was created before calling 
        /// wpcHllApiLockPS function. 
        /// </summary>
        public const short WHLLLOCKERROR = 43;

        /// <summary>
        /// A wpcHLLApi request was made in the middle of a connection or open sequence.
        /// </summary>
        public const int WHLLALREADY = 0xf000;

         /// <summary>
        /// Invalid Function. This value indicates that the function parameter passed is invalid. 
        /// For example, the wpcHllApiGetText was called with a function number not defined by IBM.
        /// </summary>
        public const short WHLLINVALIDFUNCTIONNUM = 301;

        /// <summary>
        ///  File Not Found. This value indicates that the path/session short name you specified is invalid, or 
        /// the system does not have read permission for that file (only applicable to Personal Communications). 
        /// </summary>
        public const short WHLLFILENOTFOUND = 302;

        /// <summary>
        ///Access denied. This value indicates that the system does not have read permission for the system redirection file 
        ///QZOAPACT.wpa  (only applicable to Personal Communications). 
        /// </summary>
        public const short WHLLACCESSDENIED = 305;

        /// <summary>
        /// Memory Insufficient. This value indicates that there is not enough memory available for the function to complete 
        /// successfully. 
        /// </summary>
        public const short WHLLMEMORY = 308;

        /// <summary>
        /// Invalid Environment.
        /// </summary>
        public const short WHLLINVALIDENVIRONMENT = 310;

        /// <summary>
        /// Invalid format.
        /// </summary>
        public const short WHLLINVALIDFORMAT = 311;

        /// <summary>
        /// Invalid PS
        /// </summary>
        public const short WHLLINVALIDPSID = 9998;

        /// <summary>
        /// Cannot retrieve information.
        /// </summary>
        /// <remarks>
        ///Missing or mismatched files
        ///Since version 2 of the Winsock interface uses the same .dll file as IBM Personal Communications, 
        ///it is possible for different versions of the .dll file to be used by each component, though each 
        ///requires a certain version.  Because the library is shared, each component could cause an 
        ///incompatibility by writing a version of the .dll file that is incompatible with one of the others.  
        ///Therefore, if the .dll file is not the correct version or is missing some available functions, 
        ///it may not work.  If such a mismatch occurs, the affected component will detect it and return error RC=9999. 
        ///After configuring a scripting product, check if the .dll is registered.
        /// </remarks>
        public const short WHLLINVALIDRC = 9999;

        /// <summary>
        /// The requested API version is not supported.
        /// </summary>
        public const int WHLLVERNOTSUPPORTED = 0xf044;

        /// <summary>
        /// The 0xf0xx codes are int rather than short because 0xf042 is 61506, above short.MaxValue
        /// 32767. A 16-bit return code with these bits, read into a short, is -4030. Widen it as
        /// unsigned (ushort) before comparing it with these constants.
        /// </summary>
        public const int WHLLCANCEL = 0xf042;

        /// <summary>
        /// With WHLLCANCEL, WHLLSYSNOTREADY and WHLLVERNOTSUPPORTED this fills 0xf041 to 0xf044.
        /// The declarations are not in numeric order, so check for a clash before adding a code in
        /// this block.
        /// </summary>
        public const int WHLLINVALID = 0xf041;

        /// <summary>
        /// 0xf043 is 61507. WHLLALREADY at 0xf000 (61440) lies in the same int range and follows
        /// the same unsigned comparison rule.
        /// </summary>
        public const int WHLLSYSNOTREADY = 0xf043;
    }
}
