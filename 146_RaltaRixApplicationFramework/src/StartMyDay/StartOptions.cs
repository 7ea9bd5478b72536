namespace RaltaRix.ApplicationFramework.StartMyDay
{
    /// <summary>
    /// How StartMyDay treats the application of an adapter.
    /// </summary>
    public enum StartOptions
    {
        /// <summary>StartMyDay leaves the application alone; the adapter starts as its StartOnProjectStart says.</summary>
        None,

        /// <summary>StartMyDay starts the application; StartOnProjectStart does not apply.</summary>
        Start
    }
}
