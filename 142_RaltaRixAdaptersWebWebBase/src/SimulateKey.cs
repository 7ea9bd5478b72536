namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Specifies the keys that are used for simulating events.
    /// </summary>
    public enum SimulateKey
    {
        /// <summary>
        /// Alt key.
        /// </summary>
        AltKey,

        /// <summary>
        /// Control key.
        /// </summary>
        ControlKey,

        /// <summary>
        /// Meta key.
        /// </summary>
        MetaKey,

        /// <summary>
        /// Shift key
        /// </summary>
        ShiftKey
    }
}
