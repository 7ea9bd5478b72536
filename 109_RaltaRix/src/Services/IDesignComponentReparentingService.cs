/*
 * Registers callbacks for design components that take part in reparenting, either by component
 * identity or by type name. The service is told when a component is created, along with its
 * reparenting manager.
 */
using RaltaRix.Design;

namespace RaltaRix.Services
{
    public interface IDesignComponentReparentingService
    {
        /// <summary>
        /// The callback is a DesignComponentDelegate, which receives an IReparentingManager.
        /// </summary>
        void RegisterDesignComponentForReparenting(ComponentIdentity designComponentId, DesignComponentDelegate registrationCompleteCallback);
        void RegisterDesignComponentsByTypeForReparenting(string designComponentTypeName, DesignComponentDelegate registrationCompleteCallback);
        void NotifyDesignComponentCreated(ComponentIdentity designComponentId, IReparentingManager reparentingManager);
    }
}
