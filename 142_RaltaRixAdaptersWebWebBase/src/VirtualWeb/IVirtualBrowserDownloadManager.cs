using System;
using System.Runtime.InteropServices;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// The downloads of the browser, by download id; a change of a download's status is raised through DownloadStatusChanged.
    /// </summary>
    [ComVisible(true)]
    public interface IVirtualBrowserDownloadManager : IVirtualControl
    {
        bool IsDownloading(ref ObjectUri o);
        int[] GetLatestDownloadItemIDs(ref ObjectUri o, int limit, int offset);
        string[] GetLatestDownloadItems(ref ObjectUri o, int limit);
        string GetFileName(ref ObjectUri o, int downloadId);
        string GetURL(ref ObjectUri o, int downloadId);
        string GetFinalURL(ref ObjectUri o, int downloadId);
        long GetBytesReceived(ref ObjectUri o, int downloadId);
        long GetTotalFileSize(ref ObjectUri o, int downloadId);
        string GetEstimatedEndTime(ref ObjectUri o, int downloadId);
        string GetStatusAndDate(ref ObjectUri o, int downloadId);
        string GetInterruptReason(ref ObjectUri o, int downloadId);
        void PauseDownload(ref ObjectUri o, int downloadId);
        void ResumeDownload(ref ObjectUri o, int downloadId);
        void CancelDownload(ref ObjectUri o, int downloadId);
        void EraseSingleDownload(ref ObjectUri o, int downloadId);
        void EraseDownloadsInRange(ref ObjectUri o, string startTime, string endTime);
        void EraseAllDownloads(ref ObjectUri o);
        [IpcAsync]
        event VirtualDownloadStatusEventDelegate DownloadStatusChanged;
    }
}
