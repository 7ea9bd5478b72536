/*
 * Handler signature: any sender plus a _DSessionEvents_FileTransferErrorEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_FileTransferErrorEventHandler(object sender, _DSessionEvents_FileTransferErrorEvent e);
}
