namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// Whether an update is available for the workspace item at <see cref="Uri"/>.
    /// </summary>
    public class FileUpdateInfo
    {
        public string Uri { get; set; }

        public bool UpdateAvailable { get; set; }
    }
}
