namespace RaltaRix.Virtual.Interfaces
{
    /// <summary>
    /// Custom Event Handler for RaltaRixXRay.
    /// </summary>
    public delegate void XrayContainerEventDelegate(object sender, XrayEventArgs args);
}
