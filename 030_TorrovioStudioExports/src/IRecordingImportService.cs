namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Imports a recording (task model) into the open project.
    /// </summary>
    public interface IRecordingImportService
    {
        void ImportRecording();
    }
}
