/*
 * Handler signature: any sender plus a _DSessionEvents_GotTrapKeyEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotTrapKeyEventHandler(object sender, AxSessionLib._DSessionEvents_GotTrapKeyEvent e);
}
