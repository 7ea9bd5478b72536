using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// A DownloadRequested delegate.
    /// </summary>
    /// <param name="downloadId">The downloadId.</param>
    /// <param name="downloadItem">The DownloadItem.</param>
    /// <param name="filePath">The source path of the downloaded file. For file URI scheme downloads, the file is not copied (to prevent multiple copies
    /// of potentially large files saved to temp locations that aren't cleaned up by the system), and instead, the source path is provided.</param>
    public delegate void DownloadEventDelegate(int downloadId, DownloadItem downloadItem, string filePath);
}
