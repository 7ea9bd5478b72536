namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    // The WinHLLAPI function numbers and return codes under the names the session and screen use. The values are
    // those of the WinHLLAPI interface (Constants.Functions and Constants.ReturnCodes); a return code means what the
    // function that gave it says, so several names share one value.

    /// <summary>The WinHLLAPI functions the session calls.</summary>
    public enum WinHllapiFunction : short
    {
        ConnectPresentationSpace = Constants.Functions.CONNECTPS,
        DisconnectPresentationspace = Constants.Functions.DISCONNECTPS,
        SendKey = Constants.Functions.SENDKEY,
        SetSessionParameters = Constants.Functions.SETSESSIONPARAMETERS,
        ResetSystem = Constants.Functions.RESETSYSTEM,
        StartHostNotification = Constants.Functions.STARTHOSTNOTIFICATION,
        QueryHostUpdate = Constants.Functions.QUERYHOSTUPDATE,
        StopHostNotification = Constants.Functions.STOPHOSTNOTIFICATION,
        StartCloseIntercept = Constants.Functions.STARTCLOSEINTERCEPT,
        StopCloseIntercept = Constants.Functions.STOPCLOSEINTERCEPT,
        StartKeystrokeIntercept = Constants.Functions.STARTKSINTERCEPT,
        GetKey = Constants.Functions.GETKEY,
        StopKeystrokeIntercept = Constants.Functions.STOPKSINTERCEPT,
        ConnectWindowServices = Constants.Functions.CONNECTWINDOWSERVICES,
        DisconnectWindowServices = Constants.Functions.DISCONNECTWINDOWSERVICES,
    }

    /// <summary>The return codes of the functions the session calls.</summary>
    public enum WinHllapiReturnCode : short
    {
        Success = Constants.ReturnCodes.WHLLOK,
        InvalidSessionId = Constants.ReturnCodes.WHLLNOTCONNECTED,
        InvalidPresentationSpace = Constants.ReturnCodes.WHLLNOTCONNECTED,
        InvalidParameter = Constants.ReturnCodes.WHLLPARAMETERERROR,
        HostSessionIsBusy = Constants.ReturnCodes.WHLLPSBUSY,
        // Connect Presentation Space: connected, to a busy (minimized) or input-inhibited PS
        MinimizedOrZeroSize = Constants.ReturnCodes.WHLLPSBUSY,
        SessionIsNotASCII = Constants.ReturnCodes.WHLLINHIBITED,
        KeystrokesSomeRejected = Constants.ReturnCodes.WHLLINHIBITED,
        // Get Key: the intercept was started for AID keys only
        QueueNotEmptyOrFKWithEscape = Constants.ReturnCodes.WHLLINHIBITED,
        InterceptNotStarted = Constants.ReturnCodes.WHLLNOTAVAILABLE,
        HostNotificationNotRegistered = Constants.ReturnCodes.WHLLNOTAVAILABLE,
        CloseInterceptNotStarted = Constants.ReturnCodes.WHLLNOTAVAILABLE,
        KeystrokeInterceptNotYetStarted = Constants.ReturnCodes.WHLLNOTAVAILABLE,
        SystemError = Constants.ReturnCodes.WHLLSYSERROR,
        FunctionNotSupportedByDLL = Constants.ReturnCodes.WHLLNOTSUPPORTED,
        SessionIsUnavailable = Constants.ReturnCodes.WHLLUNAVAILABLE,
        PresentationSpaceIsBeingUsed = Constants.ReturnCodes.WHLLUNAVAILABLE,
        Cancelled = Constants.ReturnCodes.WHLLPSENDED,
        InvalidKeyCombination = Constants.ReturnCodes.WHLLUNDEFINEDKEY,
        // Query Host Update: OIA only, PS, both
        NoHostUpdate = Constants.ReturnCodes.WHLLOIAUPDATE,
        KeystrokeQueueIsNotEmpty = Constants.ReturnCodes.WHLLPSUPDATE,
        PresentationSpaceAndOiaUpdated = Constants.ReturnCodes.WHLLBOTHUPDATE,
        KeystrokeQueueEmpty = Constants.ReturnCodes.WHLLNOKEYSTROKES,
        KeystrokeBufferOverflow = Constants.ReturnCodes.WHLLKEYOVERFLOW,
    }

    /// <summary>The function numbers and return codes the screen uses.</summary>
    public class WinHllapiDefinitions
    {
        public enum Functions : short
        {
            WinHLLAPI_WAIT = Constants.Functions.WAIT,
            WinHLLAPI_QUERYCURSORLOC = Constants.Functions.QUERYCURSORLOC,
            WinHLLAPI_QUERYFIELDATTR = Constants.Functions.QUERYFIELDATTRIBUTE,
            WinHLLAPI_COPYSTRTOPS = Constants.Functions.COPYSTRTOPS,
            WinHLLAPI_QUERYSESSIONSTATUS = Constants.Functions.QUERYSESSIONSTATUS,
            WinHLLAPI_SETCURSORLOC = Constants.Functions.SETCURSOR,
        }

        public enum ReturnCodes : short
        {
            WinHLLAPI_NO_ERROR = Constants.ReturnCodes.WHLLOK,
            WinHLLAPI_SESSIONID_ERROR = Constants.ReturnCodes.WHLLNOTCONNECTED,
            WinHLLAPI_INVALID_PARAM = Constants.ReturnCodes.WHLLPARAMETERERROR,
            WinHLLAPI_DATALENGTHERR = Constants.ReturnCodes.WHLLPARAMETERERROR,
            WinHLLAPI_BUSY = Constants.ReturnCodes.WHLLPSBUSY,
            WinHLLAPI_KEYBOARDLOCKED = Constants.ReturnCodes.WHLLINHIBITED,
            WinHLLAPI_DATASTRINVALID = Constants.ReturnCodes.WHLLINHIBITED,
            WinHLLAPI_DATATRUNCATED_ERROR = Constants.ReturnCodes.WHLLTRUNCATED,
            WinHLLAPI_TIMEOUT = Constants.ReturnCodes.WHLLTRUNCATED,
            WinHLLAPI_POSN_ERROR = Constants.ReturnCodes.WHLLPOSITIONERROR,
            WinHLLAPI_SYSTEM_ERROR = Constants.ReturnCodes.WHLLSYSERROR,
            WinHLLAPI_NOT_SUPPORTED = Constants.ReturnCodes.WHLLNOTSUPPORTED,
            WinHLLAPI_FIELD_NOT_FOUND = Constants.ReturnCodes.WHLLNOFIELD,
            WinHLLAPI_ZERO_FIELD_LENGTH = Constants.ReturnCodes.WHLLZEROLENFIELD,
        }
    }

    /// <summary>The function numbers the THllapi (Milavia Ctt) screen uses.</summary>
    public enum WinHllapiFunctions : short
    {
        QueryFieldAttribute = Constants.Functions.QUERYFIELDATTRIBUTE,
    }

    /// <summary>The return codes the THllapi (Milavia Ctt) screen reads.</summary>
    public enum WinHllapiReturnCodes : short
    {
        Successful = Constants.ReturnCodes.WHLLOK,
        NotConnected = Constants.ReturnCodes.WHLLNOTCONNECTED,
        InvalidPSPositionValue = Constants.ReturnCodes.WHLLPOSITIONERROR,
        SystemError = Constants.ReturnCodes.WHLLSYSERROR,
        UnformattedPresentationSpace = Constants.ReturnCodes.WHLLNOFIELD,
    }
}
