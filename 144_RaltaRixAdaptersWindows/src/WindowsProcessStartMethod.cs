/*
 * Ways to start a process, each tagged with a target environment attribute and converted for
 * display through WindowsProcessStartMethodConverter.
 */
using RaltaRix.Design;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows
{
    [TypeConverter(typeof(WindowsProcessStartMethodConverter))]
    public enum WindowsProcessStartMethod
    {
        [TargetEnvironment( TargetEnvironment.Web)]
        Start,

        [TargetEnvironment(TargetEnvironment.Server)]
        StartAndWait,

        [TargetEnvironment(TargetEnvironment.Server)]
        MonitorAll 
    }
}
