/*
 * Handler signature: any sender plus a _DSessionEvents_GotResponseEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotResponseEventHandler(object sender, _DSessionEvents_GotResponseEvent e);
}
