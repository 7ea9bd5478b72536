using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Universal.Service
{
    /// <summary>
    /// Enumeration of method to use for starting the Universal Web adapter
    /// </summary>
    public enum UniversalWebAdapterStartMethod
    {
        /// <summary>
        /// Starting with a call to the UWA in a running, edit mode RaltaRix instance.
        /// </summary>
        [TargetEnvironment(TargetEnvironment.Design)]
        Start = 0,
        /// <summary>
        /// Starting with a call to the UWA in a running runtime RaltaRix instance.
        /// </summary>
        [TargetEnvironment(TargetEnvironment.Runtime)]
        MonitorAll = 2
    }
}
