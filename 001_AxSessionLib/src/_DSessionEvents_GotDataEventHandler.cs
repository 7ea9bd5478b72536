/*
 * Handler signature: any sender plus a _DSessionEvents_GotDataEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotDataEventHandler(object sender, AxSessionLib._DSessionEvents_GotDataEvent e);
}
