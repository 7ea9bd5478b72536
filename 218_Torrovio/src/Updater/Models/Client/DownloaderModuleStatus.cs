namespace Torrovio.Updater.Models.Client
{
    /// <summary>
    /// The answer of the DownloaderModule service to an action request.
    /// </summary>
    public class DownloaderModuleStatus
    {
        public bool Result { get; set; }
    }

    /// <summary>
    /// The actions the DownloaderModule service runs for a product version (action/run/&lt;type&gt;/&lt;product&gt;/&lt;version&gt;).
    /// </summary>
    public enum DownloaderModuleActionType
    {
        ActionPreLoad
    }
}
