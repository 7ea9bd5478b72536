namespace Torrovio.Autopilot.Design.UI.TasksHubUI
{
    /// <summary>
    /// The service key of the control where the user reviews the tasks the autopilot found
    /// (IAutopilotUIService.AddControl, with a <see cref="ReviewTasksData"/> as its arguments).
    /// </summary>
    public interface IReviewTasksControl
    {
    }
}
