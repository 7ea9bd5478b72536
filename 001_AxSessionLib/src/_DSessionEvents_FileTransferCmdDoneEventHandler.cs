/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferCmdDoneEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferCmdDoneEventHandler(object sender, AxSessionLib._DSessionEvents_FileTransferCmdDoneEvent e);
}
