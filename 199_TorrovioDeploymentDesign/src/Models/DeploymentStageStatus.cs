namespace Torrovio.Deployment.Design.Models
{
    /// <summary>
    /// Defines the possible deployment stage statuses.
    /// </summary>
    public enum DeploymentStageStatus
    {
        /// <summary>
        /// The deployment stage is pending.
        /// </summary>
        Pending = 0,

        /// <summary>
        /// The deployment stage is in progress.
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// The deployment stage has succeeded.
        /// </summary>
        Succeeded = 2,

        /// <summary>
        /// The deployment stage has failed.
        /// </summary>
        Failed = 3,
    }
}
