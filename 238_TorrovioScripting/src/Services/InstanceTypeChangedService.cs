/*
 * Relays notices that the type behind an instance id has changed. OnInstanceTypeChanged checks the
 * id and then raises InstanceTypeChanged synchronously on the calling thread, with this service as
 * sender. As a singleton, every subscriber in the container hears every change. Blank ids throw
 * ArgumentNullException.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Scripting.Services
{
    /// <summary>
    /// Keeps track of whether or not an instance type has changed
    /// </summary>
    [RaltaRix.Service(typeof(IInstanceTypeChangedService), RaltaRix.ServiceType.Singleton, SupportedContainers.All)]
    public class InstanceTypeChangedService : Torrovio.RaltaRix.Services.IInstanceTypeChangedService
    {
        /// <summary>
        /// Event that is raised when an instance type changes
        /// </summary>
        public event EventHandler<InstanceTypeChangedArgs> InstanceTypeChanged;

        /// <summary>
        /// Let anyone who cares, know that the instance type changed for the given Id.
        /// </summary>
        /// <param name="instanceId"></param>
        public void OnInstanceTypeChanged(string instanceId)
        {
            if (String.IsNullOrWhiteSpace(instanceId))
            {
                throw new ArgumentNullException("instanceId");
            }

            // The event is null when no handler is attached, and invoking it then would throw, so
            // with no subscribers the call does nothing.
            if (InstanceTypeChanged != null)
            {
                InstanceTypeChanged(this, new InstanceTypeChangedArgs(instanceId));
            }
        }
    }
}
