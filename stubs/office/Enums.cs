// Stands in for office.dll: the enums of the Microsoft Office shared library that the product's Office
// connectors pass to and read from the Office applications.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0,
        msoTriStateMixed = -2
    }

    public enum MsoSyncEventType
    {
        msoSyncEventDownloadInitiated = 0,
        msoSyncEventDownloadSucceeded = 1,
        msoSyncEventDownloadFailed = 2,
        msoSyncEventUploadInitiated = 3,
        msoSyncEventUploadSucceeded = 4,
        msoSyncEventUploadFailed = 5
    }
}
