/*
 * Handler signature: any sender plus a _DSessionEvents_GotTrapFunctionEvent argument.
 */
namespace AxSessionLib
{
    public delegate void _DSessionEvents_GotTrapFunctionEventHandler(object sender, _DSessionEvents_GotTrapFunctionEvent e);
}
