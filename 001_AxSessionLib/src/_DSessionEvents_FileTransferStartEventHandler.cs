/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferStartEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferStartEventHandler(object sender, AxSessionLib._DSessionEvents_FileTransferStartEvent e);
}
