/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferProcessedEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferProcessedEventHandler(object sender, AxSessionLib._DSessionEvents_FileTransferProcessedEvent e);
}
