namespace RaltaRix.Adapters.Web.Universal.MultiProfile
{
    /// <summary>
    /// Enumeration of connection match types.
    /// </summary>
    /// <remarks>
    /// These values reference the destination profile's registered endpoint id
    /// that will eventually be used to connect the recording source and the control to drive.
    /// The endpoint types must have the same ProfilePath and BrowserInstanceId in order to match,
    /// but varying degrees of plausibility exist depending on the remaining values.</remarks>
    public  enum ConnectionMatchType
    {
        /// <summary>
        /// Destination profile is not suitable for a connection between the recording source
        /// and the control to drive.
        /// </summary>
        Unmatched,
        /// <summary>
        /// Destination profile is one in which the binding information matches the source profile,
        /// but the endpoint information doesn't. Typically this is where WindowsTabIndex is the
        /// sole differentiator.
        /// </summary>
        Plausible,
        /// <summary>
        /// Destination profile is the one in which the binding and endpoint information matches
        /// identically.
        /// </summary>
        Confirmed
    }
}
