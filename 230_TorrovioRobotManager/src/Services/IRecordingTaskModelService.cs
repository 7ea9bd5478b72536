namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Gets the task models of process recordings from the robot manager.
    /// </summary>
    public interface IRecordingTaskModelService
    {
        /// <summary>
        /// Downloads the task model of the recording; true if successful.
        /// </summary>
        bool DownloadTaskModel(string recordingId, string recordingName, out string taskModelJson);

        /// <summary>
        /// Gets the list of task models on the server as JSON; true if successful.
        /// </summary>
        bool GetTaskModelList(out string taskModelsJson);
    }
}
