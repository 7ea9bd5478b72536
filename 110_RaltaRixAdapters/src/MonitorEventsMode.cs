/*
 * Which controls have their events monitored: none, only interrogated controls, or all controls;
 * None is zero.
 */
namespace RaltaRix.Adapters
{
    public enum MonitorEventsMode
    {
        None = 0,
        InterrogatedControls,
        AllControls
    }
}
