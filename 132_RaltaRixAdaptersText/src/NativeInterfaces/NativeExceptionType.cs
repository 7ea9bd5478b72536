namespace RaltaRix.Adapters.Text.NativeInterfaces
{
    /// <summary>
    /// What kind of failure a <see cref="NativeException"/> reports; the session shows a different
    /// message for each one the user can act on.
    /// </summary>
    public enum NativeExceptionType
    {
        None,
        Unknown,
        FatalError,
        KeystrokeInhibited,
        InputInhibited,
        PresentationSpaceBusy,
        HostBusy,
        HostNotConnected,
        NoConnection,
        MiscellaneousError,
        Platform
    }
}
