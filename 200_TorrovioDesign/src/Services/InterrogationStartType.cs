namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines the start task type.
    /// </summary>
    public enum InterrogationStartType
    {
        /// <summary>
        /// Interrogation has already started.
        /// </summary>
        AlreadyStarted,

        /// <summary>
        /// Interrogation just started.
        /// </summary>
        Started,

        /// <summary>
        /// Agent isn't running and needs to be opened and then started.
        /// </summary>
        OpenedAndStarted,

        /// <summary>
        /// Agent is unresponsive and needs to be shut down and restarted.
        /// </summary>
        StartedAndFailed
    }
}
