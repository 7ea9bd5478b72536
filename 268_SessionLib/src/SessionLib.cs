/*
 * Declares the managed view of a COM text-session control. SessionClass holds no code of its own:
 * each extern method is routed by the runtime to the COM object, and the call is matched by the
 * same DispId used in the dispatch-only _DSession interface. Outgoing notifications come through
 * _DSessionEvents, which SessionClass names as its event source, and each notification has a
 * matching delegate type so a handler can be attached. The enums at the end give names to the
 * numeric command, status, event and return codes that pass through these short and int
 * parameters. The assembly-level ComVisible(false) hides every type here from COM unless the type
 * itself says otherwise.
 */
[assembly: System.Runtime.InteropServices.ComVisible(false)]
namespace SessionLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///provides text session support for VBScript developers.  Also 
    ///                 used as an ActiveX custom control on web pages.
    /// </summary>
    [ComImport(), ComSourceInterfaces("SessionLib._DSessionEvents\0\0"), TypeLibType(((short)(38))), Guid("0446B53A-4C03-11D0-9178-02608C6A12EF"), ClassInterface(((short)(0)))]
    public partial class SessionClass : _DSession, Session, _DSessionEvents_Event {
        
        /// <summary>
        ///sends shutoff message to DRIFT and tells it to exit
        ///                 immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(71)]
        public virtual extern short HAPIShutDown();
        
        /// <summary>
        ///reveals the current Common API version implementation
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(72)]
        public virtual extern int HAPIApiVersion();
        
        /// <summary>
        ///reveals the current DRIFT version
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(73)]
        public virtual extern int HAPIVersion();
        
        /// <summary>
        ///Brings DRIFT run-time application into view from wherever 
        ///it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(74)]
        public virtual extern short HAPIBringDriftToTop();
        
        /// <summary>
        ///Brings the main (host) session window to the top
        ///                 in your  Windows interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(75)]
        public virtual extern short HAPIBringSessionToTop();
        
        /// <summary>
        ///You retrieve an error 
        ///                 message by its ID code using this function.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(76)]
        public virtual extern short HAPIGetDriftErrorMsg(int lErrorMsgID, int lErrorFilter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string sErrMsg, ref short pnNrChars);
        
        /// <summary>
        ///used to queue the connection session, to find out about 
        ///                   it, or to cancel it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(77)]
        public virtual extern short HAPIQueueSession(short iCommand, int lHoldTime);
        
        /// <summary>
        /// Takes a short command code and also has a ref lpiSessCount argument, so the call can
        /// pass a session count back besides its short result. DispId 78 must stay equal to the one
        /// on _DSession.HAPIQueueInfo, because dispatch calls find the member by that ID and not by
        /// its position in the list.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(78)]
        public virtual extern short HAPIQueueInfo(short iInfoCommand, ref short lpiSessCount);
        
        /// <summary>
        ///returns the row coordinate (from upper left) of a 
        ///                 screen field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(82)]
        public virtual extern short get_FieldRow(short index);
        
        /// <summary>
        ///returns the column coordinate (from upper left) of 
        ///                 the beginning of a screen field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(83)]
        public virtual extern short get_FieldColumn(short index);
        
        /// <summary>
        ///returns the width (in characters) of a screen 
        ///                 field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(84)]
        public virtual extern short get_FieldWidth(short index);
        
        /// <summary>
        ///reads a specific number of characters from the
        ///                 screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(79)]
        public virtual extern void GetScreenText(short nRow, short nColumn, short nSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string sScreenText);
        
        /// <summary>
        ///writes characters to the screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(80)]
        public virtual extern void PutScreenText(short nRow, short nColumn, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sScreenText);
        
        /// <summary>
        /// Uses DispId -552, the standard dispatch ID that containers invoke to show a control's
        /// About box. It takes no arguments and returns nothing, so a caller gets no status back
        /// from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(-552)]
        public virtual extern void AboutBox();
    }
    
    /// <summary>
    ///provides text session support for VBScript developers.  Also 
    ///                 used as an ActiveX custom control on web pages.
    /// </summary>
    [Guid("0446B53B-4C03-11D0-9178-02608C6A12EF"), TypeLibType(((short)(4112))), InterfaceType(((short)(2))), ComImport()]
    public partial interface _DSession {
        
        /// <summary>
        ///sends shutoff message to DRIFT and tells it to exit
        ///                 immediately.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(71)]
        short HAPIShutDown();
        
        /// <summary>
        ///reveals the current Common API version implementation
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(72)]
        int HAPIApiVersion();
        
        /// <summary>
        ///reveals the current DRIFT version
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(73)]
        int HAPIVersion();
        
        /// <summary>
        ///Brings DRIFT run-time application into view from wherever 
        ///it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(74)]
        short HAPIBringDriftToTop();
        
        /// <summary>
        ///Brings the main (host) session window to the top
        ///                 in your  Windows interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(75)]
        short HAPIBringSessionToTop();
        
        /// <summary>
        ///You retrieve an error 
        ///                 message by its ID code using this function.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(76)]
        short HAPIGetDriftErrorMsg(int lErrorMsgID, int lErrorFilter, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string sErrMsg, ref short pnNrChars);
        
        /// <summary>
        ///used to queue the connection session, to find out about 
        ///                   it, or to cancel it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(77)]
        short HAPIQueueSession(short iCommand, int lHoldTime);
        
        /// <summary>
        /// Matches SessionClass.HAPIQueueInfo in DispId, parameter types and ref-ness. If either
        /// side changes alone, late-bound callers reach a member whose signature no longer fits. As
        /// in the class, GetScreenText and PutScreenText (79, 80) are declared after the field
        /// getters (82–84), which does no harm because this interface is dispatch-only and dispatch
        /// goes by ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(78)]
        short HAPIQueueInfo(short iInfoCommand, ref short lpiSessCount);
        
        /// <summary>
        ///returns the row coordinate (from upper left) of a 
        ///                 screen field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(82)]
        short get_FieldRow(short index);
        
        /// <summary>
        ///returns the column coordinate (from upper left) of 
        ///                 the beginning of a screen field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(83)]
        short get_FieldColumn(short index);
        
        /// <summary>
        ///returns the width (in characters) of a screen 
        ///                 field
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName, System.Runtime.InteropServices.DispId(84)]
        short get_FieldWidth(short index);
        
        /// <summary>
        ///reads a specific number of characters from the
        ///                 screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(79)]
        void GetScreenText(short nRow, short nColumn, short nSize, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string sScreenText);
        
        /// <summary>
        ///writes characters to the screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(80)]
        void PutScreenText(short nRow, short nColumn, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string sScreenText);
        
        /// <summary>
        /// The only member here with a negative DispId. All the others use positive IDs from 71 to
        /// 84, leaving 81 unassigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(-552)]
        void AboutBox();
    }
    
    /// <summary>
    /// Event source interface named in SessionClass's ComSourceInterfaces string (a list of names
    /// ended by two null characters). A sink implements these methods, and each DispId from 1 to 14
    /// marks one notification. Every argument is passed by ref, which lets the receiving code
    /// assign to it. Each method has a delegate further down with the same parameter list.
    /// </summary>
    [Guid("0446B53C-4C03-11D0-9178-02608C6A12EF"), TypeLibType(((short)(4096))), InterfaceType(((short)(2))), ComImport()]
    public interface _DSessionEvents {
        
        /// <summary>
        ///notifies the program using the API that
        ///                         DRIFT has sent a message.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(1)]
        void GotDRIFTMessage(ref short Message, ref short Response);
        
        /// <summary>
        ///notifies the program using the API that
        ///                         acknowledgement message was received from the host.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(2)]
        void GotData(ref short Ack, ref int ExtraInfo);
        
        /// <summary>
        ///notifies the program using the API of a
        ///                         DRIFT error message.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(3)]
        void GotDRIFTError(ref int ErrorID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string ErrorMsg);
        
        /// <summary>
        ///notifies the program using the API that
        ///                         a trap key was set
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(4)]
        void GotTrapKey(ref int TrapKey, ref short Keyboard, ref short TrapKeyMasked);
        
        /// <summary>
        ///notifies the program using the API that
        ///                         a trap function was set
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(5)]
        void GotTrapFunction(ref int TrapFunction, ref short Keyboard, ref short TrapKeyMasked);
        
        /// <summary>
        ///notifies the program using the API that
        ///                         a response has been received from the host.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(6)]
        void GotResponse(ref short RType, ref short BlkNmbr, ref int ResponseTime, ref short BlkSize);
        
        /// <summary>
        /// FTPCommand is an int, not a short, because the enumFTPCommands values go up to 32792
        /// (FTPCMD_SERVER), above the short maximum of 32767. FTPResult comes as a BSTR string
        /// passed by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(7)]
        void FileTransferCmdDone(ref int FTPCommand, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FTPResult);
        
        /// <summary>
        /// Carries no arguments, so a handler only learns that the event fired. Any detail must be
        /// fetched some other way.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(8)]
        void FileTransferExeDone();
        
        /// <summary>
        /// Passes the file name as a by-ref BSTR together with a short Result, so one handler can
        /// link the outcome to the file it belongs to.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(9)]
        void FileTransferEnd([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, ref short Result);
        
        /// <summary>
        /// Delivers only a message string. Unlike GotDRIFTError, which also passes an int ErrorID,
        /// it has no numeric code to branch on, so a handler can only show or log the text.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(10)]
        void FileTransferError([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string ErrMessage);
        
        /// <summary>
        ///the function gets information about how much of a file has
        ///                         been processed up to now.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(11)]
        void FileTransferProcessed(ref int BytesProcessed);
        
        /// <summary>
        ///the function gets information about how many retries
        ///                         have been performed up to now.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(12)]
        void FileTransferRetries(ref short Retries);
        
        /// <summary>
        ///notifies the host application of the beginning or
        ///                         restart of a file transfer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(13)]
        void FileTransferStart([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string FileName, ref int FileSize);
        
        /// <summary>
        /// Last notification, DispId 14, with no arguments. Like FileTransferExeDone it only
        /// signals that something happened.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), System.Runtime.InteropServices.DispId(14)]
        void FileTransferUnload();
    }
    
    /// <summary>
    /// Handler type for GotDRIFTMessage. Its two ref short parameters match
    /// _DSessionEvents.GotDRIFTMessage one for one, and ComVisible(false) keeps the delegate itself
    /// out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotDRIFTMessageEventHandler(ref short Message, ref short Response);
    
    /// <summary>
    /// Matches GotData: a ref short Ack and a ref int ExtraInfo, in that order. A handler with a
    /// different parameter list cannot be converted to this type.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotDataEventHandler(ref short Ack, ref int ExtraInfo);
    
    /// <summary>
    /// Matches GotDRIFTError. The string keeps the BStr marshaling of the interface method, so the
    /// delegate and the event interface describe the text the same way.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotDRIFTErrorEventHandler(ref int ErrorID, [MarshalAs(UnmanagedType.BStr)] ref string ErrorMsg);
    
    /// <summary>
    /// Shared shape for the trap-key notification: an int key code plus two short values, all by
    /// ref.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotTrapKeyEventHandler(ref int TrapKey, ref short Keyboard, ref short TrapKeyMasked);
    
    /// <summary>
    /// Same parameter shape as the trap-key delegate, but it stands for GotTrapFunction, DispId 5.
    /// The two delegate types are different types, so a handler of one cannot be assigned where the
    /// other is expected.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotTrapFunctionEventHandler(ref int TrapFunction, ref short Keyboard, ref short TrapKeyMasked);
    
    /// <summary>
    /// Matches GotResponse. ResponseTime is the only int here, and the other three values are
    /// shorts, all by ref.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_GotResponseEventHandler(ref short RType, ref short BlkNmbr, ref int ResponseTime, ref short BlkSize);
    
    /// <summary>
    /// Matches FileTransferCmdDone. FTPCommand is an int so that every enumFTPCommands value,
    /// including those above 32767, can be passed without loss.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferCmdDoneEventHandler(ref int FTPCommand, [MarshalAs(UnmanagedType.BStr)] ref string FTPResult);
    
    /// <summary>
    /// No parameters, matching FileTransferExeDone.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferExeDoneEventHandler();
    
    /// <summary>
    /// Matches FileTransferEnd: a BStr file name followed by a short result.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferEndEventHandler([MarshalAs(UnmanagedType.BStr)] ref string FileName, ref short Result);
    
    /// <summary>
    /// Matches FileTransferError, whose only argument is the by-ref message string.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferErrorEventHandler([MarshalAs(UnmanagedType.BStr)] ref string ErrMessage);
    
    /// <summary>
    /// Matches FileTransferProcessed. BytesProcessed is an int, so it holds at most 2,147,483,647.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferProcessedEventHandler(ref int BytesProcessed);
    
    /// <summary>
    /// Matches FileTransferRetries. Retries is a short, so it holds at most 32767.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferRetriesEventHandler(ref short Retries);
    
    /// <summary>
    /// Matches FileTransferStart. FileSize is an int, the same width as BytesProcessed in the
    /// progress delegate.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferStartEventHandler([MarshalAs(UnmanagedType.BStr)] ref string FileName, ref int FileSize);
    
    /// <summary>
    /// No parameters, matching FileTransferUnload, the last event.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSessionEvents_FileTransferUnloadEventHandler();
    
    /// <summary>
    /// Four window states numbered 0 to 3. APP_NONE is 0, so the default value of the type is a
    /// named member.
    /// </summary>
    public enum enumAPPTYPE {
        
        APP_NONE = 0,
        
        APP_MINIMISE = 1,
        
        APP_MAXIMISE = 2,
        
        APP_RESTORE = 3,
    }
    
    /// <summary>
    /// All four values are negative and count down from -10 to -13. They can't collide with zero or
    /// with any of the positive enumHapiReturn codes.
    /// </summary>
    public enum enumAckReturn {
        
        SYS_HOSTTIMEOUT = -10,
        
        SYS_DELAYEXPIRED = -11,
        
        SYS_HOSTINFORMSMODE = -12,
        
        SYS_GOTDATA = -13,
    }
    
    /// <summary>
    /// Starts at 1 with no zero member, so default(enumAttachType) is the unnamed value 0 rather
    /// than either attach mode.
    /// </summary>
    public enum enumAttachType {
        
        ATT_READWRITE = 1,
        
        ATT_READONLY = 2,
    }
    
    /// <summary>
    /// HAPI_DISCONN is 0, and the two connect modes count downward to -1 and -2 rather than upward.
    /// </summary>
    public enum enumConnectType {
        
        HAPI_DISCONN = 0,
        
        HAPI_SYNC = -1,
        
        HAPI_ASYN = -2,
    }
    
    /// <summary>
    /// Values run from 1 to 15 without gaps. There is no zero member, so an uninitialized field of
    /// this type holds 0, which matches no message name.
    /// </summary>
    public enum enumDispatchMsg {
        
        HAPIMSG_SHUTDOWN = 1,
        
        HAPIMSG_SESS_SHUTDOWN = 2,
        
        HAPIMSG_SESS_DISCONNECT = 3,
        
        HAPIMSG_SESS_CONNECT = 4,
        
        HAPIMSG_SESS_DELETE = 5,
        
        HAPIMSG_ISRUNNING = 6,
        
        HAPIMSG_HOSTREADY = 7,
        
        HAPIMSG_HOSTOFFLINE = 8,
        
        HAPIMSG_ATTACH_COMPLETE = 9,
        
        HAPIMSG_ATTACH_FAILED = 10,
        
        HAPIMSG_SESSION_FREE = 11,
        
        HAPIMSG_SESSION_QUEUE_CANCELLED = 12,
        
        HAPIMSG_DETACH_COMPLETE = 13,
        
        HAPIMSG_LISTENING = 14,
        
        HAPIMSG_DEAF = 15,
    }
    
    /// <summary>
    /// Only two named modes, 1 and 2. A zero or any other value cast to this type has no name and
    /// prints as a number.
    /// </summary>
    public enum enumEnqModeReturn {
        
        MODE_FORMS = 1,
        
        MODE_TEXT = 2,
    }
    
    /// <summary>
    /// Status codes run from 1 to 6. Zero is unnamed, so default(enumEnqStatusReturn) is not one of
    /// these states.
    /// </summary>
    public enum enumEnqStatusReturn {
        
        SESS_NOTCONNECTED = 1,
        
        SESS_CONNECTED = 2,
        
        SESS_DROPOUT = 3,
        
        SESS_TIMEOUT = 4,
        
        SESS_CONNECTING = 5,
        
        SESS_LISTENING = 6,
    }
    
    /// <summary>
    /// Enquiry kinds run from 0 to 6 without gaps, and ENQ_STATUS is the default value of the type.
    /// </summary>
    public enum enumEnquireType {
        
        ENQ_STATUS = 0,
        
        ENQ_NMBRFIELDS = 1,
        
        ENQ_RESPONSETIME = 2,
        
        ENQ_CURSOR_POSITION = 3,
        
        ENQ_MODE = 4,
        
        ENQ_SCREEN_SIZE = 5,
        
        ENQ_FIELD_LOCATION = 6,
    }
    
    /// <summary>
    /// Actions are numbered 1 to 6 with no zero member, so the default value of the type names no
    /// action.
    /// </summary>
    public enum enumFTPActions {
        
        FTP_UPLOAD = 1,
        
        FTP_DOWNLOAD = 2,
        
        FTP_AUTODOWNLOAD = 3,
        
        FTP_ABORT = 4,
        
        FTP_SKIP = 5,
        
        FTP_CANCEL = 6,
    }
    
    /// <summary>
    /// Remote commands use small values from 0 to 20. Each _LOCAL command is its remote counterpart
    /// plus 32768, which sets bit 15: for example FTPCMD_CD 1 gives FTPCMD_CD_LOCAL 32769, and
    /// FTPCMD_SITE 20 gives FTPCMD_SITE_LOCAL 32788. Every value from 32768 up is too large for a
    /// short, which is why event parameters carrying these codes are int.
    /// </summary>
    public enum enumFTPCommands {
        
        /// <summary>
        /// FTPCMD_DELETE is 0, so it is also the default value of the type. An unset field of this
        /// type reads as DELETE.
        /// </summary>
        FTPCMD_DELETE = 0,
        
        FTPCMD_CD = 1,
        
        FTPCMD_INFO = 2,
        
        FTPCMD_MKDIR = 3,
        
        FTPCMD_RMDIR = 4,
        
        FTPCMD_RENAME = 5,
        
        FTPCMD_GETDIR = 6,
        
        FTPCMD_GETSUBDIRS = 7,
        
        FTPCMD_GETFILES = 8,
        
        /// <summary>
        ///site function
        /// </summary>
        FTPCMD_SITE = 20,
        
        /// <summary>
        /// 32768 + FTPCMD_DELETE (0). The local variants that follow keep the same offset up to
        /// FTPCMD_GETFILES_LOCAL.
        /// </summary>
        FTPCMD_DELETE_LOCAL = 32768,
        
        FTPCMD_CD_LOCAL = 32769,
        
        FTPCMD_INFO_LOCAL = 32770,
        
        FTPCMD_MKDIR_LOCAL = 32771,
        
        FTPCMD_RMDIR_LOCAL = 32772,
        
        FTPCMD_RENAME_LOCAL = 32773,
        
        FTPCMD_GETDIR_LOCAL = 32774,
        
        FTPCMD_GETSUBDIRS_LOCAL = 32775,
        
        /// <summary>
        /// 32768 + FTPCMD_GETFILES (8). The next value, 32777, has no name, and the list resumes at
        /// 32778.
        /// </summary>
        FTPCMD_GETFILES_LOCAL = 32776,
        
        /// <summary>
        ///setup, login control and status functions
        /// </summary>
        FTPCMD_USER = 32778,
        
        /// <summary>
        /// Part of the run from 32778 to 32792. Unlike the _LOCAL pairs, these members have no
        /// counterpart below 32768.
        /// </summary>
        FTPCMD_PASSWORD = 32779,
        
        FTPCMD_ACCOUNT = 32780,
        
        FTPCMD_ANON = 32781,
        
        FTPCMD_HOST = 32782,
        
        FTPCMD_TYPE = 32783,
        
        /// <summary>
        /// FTPCMD_DIR and FTPCMD_DIR_LOCAL (32785) differ by 1, not by 32768. The same holds for
        /// FTPCMD_FILTER (32786) and FTPCMD_FILTER_LOCAL (32787), so the plus-32768 rule only
        /// covers the commands from 0 to 8 and SITE.
        /// </summary>
        FTPCMD_DIR = 32784,
        
        FTPCMD_DIR_LOCAL = 32785,
        
        FTPCMD_FILTER = 32786,
        
        FTPCMD_FILTER_LOCAL = 32787,
        
        /// <summary>
        ///local site function
        /// </summary>
        FTPCMD_SITE_LOCAL = 32788,
        
        FTPCMD_MVSFULLNAME = 32789,
        
        FTPCMD_SOFTLINK = 32790,
        
        FTPCMD_PASSIVE = 32791,
        
        FTPCMD_SERVER = 32792,
    }
    
    /// <summary>
    /// Event codes from 0 to 8, with 1 unused. Casting 1 to this type gives a value with no name.
    /// </summary>
    public enum enumFTPEvents {
        
        FTPN_START = 0,
        
        /// <summary>
        /// Follows FTPN_START (0) directly; no member has the value 1.
        /// </summary>
        FTPN_PROCESSED = 2,
        
        FTPN_RETRIES = 3,
        
        FTPN_END = 4,
        
        FTPN_FINISH = 5,
        
        FTPN_CMDDONE = 6,
        
        FTPN_ERROR = 7,
        
        FTPN_EXEDONE = 8,
    }
    
    /// <summary>
    /// Actions from 0 to 3 are consecutive, and FTPEXE_ABORT jumps to 10. Values 4 to 9 have no
    /// names.
    /// </summary>
    public enum enumFTPExecute {
        
        FTPEXE_TRANSFER = 0,
        
        FTPEXE_DONE = 1,
        
        FTPEXE_SKIP = 2,
        
        FTPEXE_CANCEL = 3,
        
        FTPEXE_ABORT = 10,
    }
    
    /// <summary>
    /// The values from ALL upward are distinct powers of two (1, 2, 8, 16, 32, 64, 128), so a
    /// bitwise OR of several keeps each one recognizable; 4 is skipped. The enum has no Flags
    /// attribute, so ToString does not spell out combined values by name. HAPI_ERRTYPE_NONE is -1,
    /// which in two's complement has every bit set, so OR-ing it with any other member still gives
    /// -1.
    /// </summary>
    public enum enumHapiErrType {
        
        HAPI_ERRTYPE_NONE = -1,
        
        /// <summary>
        /// 1 is the lowest bit, so it can't be told apart from another member's bit once combined
        /// with it.
        /// </summary>
        HAPI_ERRTYPE_ALL = 1,
        
        HAPI_ERRTYPE_LEVEL = 2,
        
        HAPI_ERRTYPE_BYWHO = 8,
        
        HAPI_ERRTYPE_CONFIG = 16,
        
        HAPI_ERRTYPE_SESSION = 32,
        
        HAPI_ERRTYPE_VERSION = 64,
        
        HAPI_ERRTYPE_MESSAGE = 128,
    }
    
    /// <summary>
    ///Enumerates return codes/error codes from API function calls.
    /// </summary>
    public enum enumHapiReturn {
        
        /// <summary>
        ///HAPI_OK indicates the successful completion of the method.
        /// </summary>
        HAPI_OK = 0,
        
        /// <summary>
        ///general start for API error codes  built on top of DRIFT
        /// </summary>
        HAPI_BADPARAM = 32000,
        
        /// <summary>
        /// Follows HAPI_BADPARAM. All error codes start at 32000, well away from HAPI_OK at 0.
        /// </summary>
        HAPI_ERROR = 32001,
        
        /// <summary>
        ///HAPI_NOINSTANCE can be return if the session object no 
        ///                         longer have a valid representation of a running
        ///                         DRIFT instance.
        /// </summary>
        HAPI_NOINSTANCE = 32002,
        
        HAPI_BADCFG = 32003,
        
        HAPI_BADCONNECT = 32004,
        
        HAPI_BADSESSION = 32005,
        
        HAPI_TOOMANYINSTANCES = 32006,
        
        HAPI_ATTACHFAIL = 32007,
        
        HAPI_BADDISCONNECT = 32008,
        
        HAPI_DETACHFAIL = 32009,
        
        HAPI_NOTSUPPORTED = 32010,
        
        HAPI_BADXY = 32011,
        
        HAPI_STRTRUNCATED = 32012,
        
        HAPI_FALSE = 32013,
        
        HAPI_BADEVENT = 32014,
        
        HAPI_BADFIELDID = 32015,
        
        HAPI_BADJUSTIFYMODE = 32016,
        
        HAPI_NOTAPPLICABLE = 32017,
        
        HAPI_INVALIDCONTROL = 32018,
        
        HAPI_INVALIDWINDOW = 32019,
        
        HAPI_MEMORYEXHAUSTED = 32020,
        
        HAPI_COMMANDBUSY = 32021,
        
        HAPI_DRIFTLOADERROR = 32022,
        
        HAPI_BADMONITORSPEC = 32023,
        
        HAPI_INVALIDMONITORTYPE = 32024,
        
        HAPI_LOCKFAILED = 32025,
        
        HAPI_NOTRAPKEYMGR = 32026,
        
        HAPI_INSTALLTRAPKEYMGRFAIL = 32027,
        
        HAPI_BADTRAPKEY = 32028,
        
        HAPI_BADTRAPKEYOPTIONS = 32029,
        
        HAPI_BADTRAPKEYMGROPS = 32030,
        
        HAPI_WRITETOPROTECTED = 32031,
        
        HAPI_NUMERICFIELD = 32032,
        
        HAPI_COMMANDIGNORED = 32033,
        
        HAPI_BUSY = 32034,
        
        HAPI_INITFAIL = 32035,
        
        HAPI_NOTRESPONDING = 32036,
        
        HAPI_INVALIDSENDKEY = 32037,
        
        HAPI_BADTRAPFUNCTION = 32038,
        
        HAPI_TRAPFUNC_TBLNOTFOUND = 32039,
        
        HAPI_TRAPFUNC_NOTSUPPORTED = 32040,
        
        HAPI_INVALID_SENDFUNCTION = 32041,
        
        HAPI_FTP_ALREADYINSTALLED = 32042,
        
        HAPI_FTP_NOTINSTALLED = 32043,
        
        HAPI_FTP_INVALIDNAME = 32044,
        
        HAPI_FTP_LOADFAILED = 32045,
        
        HAPI_FTP_UNLOADFAILED = 32046,
        
        HAPI_FTP_INVALIDVALUE = 32047,
        
        HAPI_FTP_INVALIDOPERATION = 32048,
        
        HAPI_FTP_INVALIDFILE = 32049,
        
        /// <summary>
        /// Jumps from 32049 to 32059, so codes 32050 to 32058 have no names. Casting one of them to
        /// this type prints a number, not a name.
        /// </summary>
        HAPI_FTP_INVALIDPARAMETER = 32059,
        
        /// <summary>
        /// Resumes with consecutive codes after the gap, up to HAPI_NORUNNINGDRIFT at 32071.
        /// </summary>
        HAPI_UNKNOWN_ERRORMESSAGE = 32060,
        
        HAPI_LISTENFAILED = 32061,
        
        HAPI_INVALIDTRIGGERFUNC = 32062,
        
        HAPI_ALPHAFIELD = 32063,
        
        HAPI_ALPHANUMFIELD = 32064,
        
        HAPI_SESSIONINUSE = 32065,
        
        HAPI_POOLEND = 32066,
        
        HAPI_ALREADYATTACHED = 32067,
        
        HAPI_CANNOTCHANGELISTEN = 32068,
        
        HAPI_OTHERAPPSATTACHED = 32069,
        
        HAPI_NOMOREINSTANCES = 32070,
        
        HAPI_NORUNNINGDRIFT = 32071,
        
        /// <summary>
        /// Starts a second block at 32300 after 32071, so the codes from 32072 to 32299 have no
        /// names.
        /// </summary>
        HAPI_INVALIDCOMMAND = 32300,
        
        HAPI_LAUNCH_FAIL = 32301,
        
        /// <summary>
        /// The highest code is 32302, below the short maximum of 32767, so every member fits in the
        /// short result the session methods return.
        /// </summary>
        HAPI_APP_ALREADY_OPEN = 32302,
    }
}
