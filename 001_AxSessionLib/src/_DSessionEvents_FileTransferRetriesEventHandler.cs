/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferRetriesEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferRetriesEventHandler(object sender, _DSessionEvents_FileTransferRetriesEvent e);
}
