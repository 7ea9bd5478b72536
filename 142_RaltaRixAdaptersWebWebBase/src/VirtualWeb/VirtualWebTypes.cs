using System;

namespace RaltaRix.Virtual.Web.Interfaces
{
    /// <summary>
    /// The status of a browser download, as the download manager reports it.
    /// </summary>
    public enum DownloadStatus
    {
        UnknownDownloadState = 0,
        Started,
        InProgress,
        DownloadInterrupted,
        Completed,
        ReceiptConfirmed,
        DownloadCancelled,
        Allow,
        Stop,
        ForcedStop,
        Resume,
        Done
    }

    /// <summary>
    /// The kind of a blocking dialog of a page, as the browser queues it.
    /// </summary>
    public enum BlockingDialogType
    {
        None = 0,
        Alert,
        Confirm,
        Prompt,
        Print
    }

    /// <summary>Raised with the property values (JSON) a collection gathered for the interrogation cache.</summary>
    public delegate bool VirtualPropertyValuesEventDelegate(string propertyValues);

    /// <summary>Raised when a download changed its status; erased tells the download was taken off the list.</summary>
    public delegate bool VirtualDownloadStatusEventDelegate(int downloadId, string filePath, DownloadStatus newStatus, bool erased, string rawEvent);
}

namespace RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces
{
    /// <summary>
    /// How a Siebel Open UI navigation element navigates.
    /// </summary>
    public enum SiebelNavStyle
    {
        ViewTab,
        NavControlBar
    }

    /// <summary>Raised before a cell of a list is clicked, focused, left or shows its popup; true cancels it.</summary>
    public delegate bool SiebelListCellCancelEventHandler(int row, int column);

    /// <summary>Raised before the active row of a list changes; true cancels it.</summary>
    public delegate bool SiebelListRowCancelEventHandler(int row);

    /// <summary>Raised before a list is sorted by a column; true cancels it.</summary>
    public delegate bool SiebelListColumnSortCancelEventHandler(int column, bool ascending);

    /// <summary>Raised before a navigation element navigates; true cancels it.</summary>
    public delegate bool SiebelNavEventDelegate(string data, string caption);

    /// <summary>Raised when a view was loaded.</summary>
    public delegate bool SiebelViewLoadedEventDelegate(string viewName);
}
