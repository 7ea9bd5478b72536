namespace RaltaRix.Utils
{
    /// <summary>
    /// Constants shared by control implementations.
    /// </summary>
    public class ControlBaseConstants
    {
        /// <summary>
        /// Default wait timeout in milliseconds.
        /// </summary>
        public const int DEFAULT_WAIT_TIMEOUT_MILLISECONDS = 30000;
    }
}
