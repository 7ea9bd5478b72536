/*
 * Handler signature: any sender plus a _DSessionEvents_GotDRIFTMessageEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotDRIFTMessageEventHandler(object sender, _DSessionEvents_GotDRIFTMessageEvent e);
}
