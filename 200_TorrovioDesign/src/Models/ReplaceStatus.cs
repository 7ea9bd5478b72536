namespace Torrovio.Design.Models
{
    /// <summary>
    /// The replace status of a part of an AutoFixAction.
    /// </summary>
    public enum  ReplaceStatus
    {
        /// <summary>
        /// No status.
        /// </summary>
        None = 0,

        /// <summary>
        /// The replace was successful.
        /// </summary>
        Success = 1,

        /// <summary>
        /// The replace failed.
        /// </summary>
        Fail = 2
    }
}
