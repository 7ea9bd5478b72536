using System.ComponentModel;
using Torrovio.Design.DynamicItems;

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// Service for providing an Asset Object with Override options configured for a specific UI Component
    /// </summary>
    public interface IEnvironmentObjectProviderService
    {
        /// <summary>
        /// Method for getting the Override Item for a specific UI Component
        /// </summary>
        /// <param name="component">UI Component to fetch the override item for</param>
        /// <param name="propertyDescriptor">Property to fetch the override item for</param>
        /// <returns>Environment Asset Object with override options</returns>
        /// <remarks>
        /// We must have Component and property descriptor in the signature, because using this externally, the PropertyModel is not available, so if we pass these in seperately as
        /// an optional argument, we need complex attribute checking within the service to exhust all possible public interfaces of objects containing UI Components
        /// </remarks>
        DynamicItemObject GetOverrideItem(IComponent component, PropertyDescriptor propertyDescriptor);
    }
}
