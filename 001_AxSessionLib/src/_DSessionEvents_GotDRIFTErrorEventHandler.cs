/*
 * Handler signature: any sender plus a _DSessionEvents_GotDRIFTErrorEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotDRIFTErrorEventHandler(object sender, _DSessionEvents_GotDRIFTErrorEvent e);
}
