namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// How a deployment of the project from the studio ended: its status and, when it failed, the stage and the error.
    /// </summary>
    public class DeploymentResult
    {
        public DeploymentStatus Status { get; set; }

        public string FailedStage { get; set; }

        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The status of a deployment. The deploy dialog names them Ok, Failed and Cancelled; the Autopilot's
    /// deploy capability names the same states DeploymentSuccessful, DeploymentFailed and OperationCancelled.
    /// </summary>
    public enum DeploymentStatus
    {
        Ok,
        Failed,
        Cancelled,
        DeploymentSuccessful = Ok,
        DeploymentFailed = Failed,
        OperationCancelled = Cancelled
    }
}
