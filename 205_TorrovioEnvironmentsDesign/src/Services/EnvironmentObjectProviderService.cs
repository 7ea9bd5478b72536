using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Design.DynamicItems;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// Builds the object the override editors show for one property of one component: a parameter for each
    /// environment (named by the environment's id, described by its name) whose value is the environment's override,
    /// or, where the environment has none, the component's current value of the property (its default, to which a
    /// reset goes back).
    /// </summary>
    [Service(typeof(IEnvironmentObjectProviderService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class EnvironmentObjectProviderService : IEnvironmentObjectProviderService
    {
        private readonly IEnvironmentOverrideService mEnvironmentOverrideService;
        private readonly IComponentInfoService mComponentInfoService;

        public EnvironmentObjectProviderService(IEnvironmentOverrideService environmentOverrideService, IComponentInfoService componentInfoService)
        {
            mEnvironmentOverrideService = environmentOverrideService;
            mComponentInfoService = componentInfoService;
        }

        /// <inheritdoc />
        public DynamicItemObject GetOverrideItem(IComponent component, PropertyDescriptor propertyDescriptor)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (propertyDescriptor == null)
            {
                throw new ArgumentNullException(nameof(propertyDescriptor));
            }

            // A component without a unique id has no overrides: every environment shows the current value.
            bool identified = mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity componentId);
            object currentValue = propertyDescriptor.GetValue(component);

            var parameters = new List<DynamicItemParameter>();
            foreach (EnvironmentInformation environment in mEnvironmentOverrideService.GetEnvironments())
            {
                var parameter = new DynamicItemParameter(propertyDescriptor) { Name = environment.Id.ToString(), Description = environment.Name };
                parameter.DefaultValue = parameter.ConvertToString(currentValue);

                bool overridden = identified && mEnvironmentOverrideService.HasOverride(environment.Id, componentId, propertyDescriptor.Name);
                parameter.Value = overridden ? mEnvironmentOverrideService.GetOverrideValue(environment.Id, componentId, propertyDescriptor.Name) : parameter.DefaultValue;
                parameter.IsDefault = !overridden;
                parameters.Add(parameter);
            }

            return new DynamicItemObject(component, parameters);
        }
    }
}
