namespace Torrovio.Applications.Recording.Models
{
    /// <summary>
    /// A common interface for the storing of data for a target.
    /// </summary>
    public interface ITargetModelData
    {
        /// <summary>
        /// Enabled the recording for this target.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// The name of the recorder to use.
        /// </summary>
        string RecorderName { get; set; }

        /// <summary>
        /// The member name to obtain from the target.
        /// </summary>
        string Member { get; set; }
    }
}
