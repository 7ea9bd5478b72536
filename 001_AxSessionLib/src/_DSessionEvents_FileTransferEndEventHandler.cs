/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferEndEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferEndEventHandler(object sender, AxSessionLib._DSessionEvents_FileTransferEndEvent e);
}
