namespace SessionLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass interface of the DRIFT session control (as the type library importer names it):
    /// the session's dispatch interface with its event interface; creating it creates a SessionClass.
    /// </summary>
    [ComImport(), Guid("0446B53B-4C03-11D0-9178-02608C6A12EF"), CoClass(typeof(SessionClass))]
    public interface Session : _DSession, _DSessionEvents_Event {
    }

    /// <summary>
    /// The event interface of the session's _DSessionEvents source interface. Handlers are added and
    /// removed through the connection point that _DSessionEvents_EventProvider advises
    /// (add_GotData, remove_GotData ...); no caller reaches the events through this interface.
    /// </summary>
    [ComEventInterface(typeof(_DSessionEvents), typeof(_DSessionEvents_EventProvider)), TypeLibType((short)16), ComVisible(false)]
    public interface _DSessionEvents_Event {
    }

    /// <summary>
    /// The coclass interface of the DRIFT notify sink: DRIFT calls it when it closes down or when
    /// the session is deleted; creating it creates a DriftSinkClass.
    /// </summary>
    [ComImport(), Guid("1CFA4CF0-5CF2-11D4-8033-006097CEB7E0"), CoClass(typeof(DriftSinkClass))]
    public interface DriftSink : IHapiNotifyClient {
    }
}
