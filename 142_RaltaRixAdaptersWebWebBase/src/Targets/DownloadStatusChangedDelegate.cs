using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// A DownloadingStateChanged delegate.
    /// </summary>
	public delegate void DownloadStatusChangedDelegate(int downloadId, DownloadItem downloadItem, string filePath, DownloadStatus oldStatus, DownloadStatus newStatus);
}
