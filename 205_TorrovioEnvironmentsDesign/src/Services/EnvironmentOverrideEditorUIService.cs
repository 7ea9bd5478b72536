using System;
using System.ComponentModel;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Models;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// The environment override editor of the property viewers: a property that can be written and whose value
    /// converts from text (as the override's value text is put back on the component when its environment is active)
    /// can be overridden. The editor (<see cref="EditEnvironmentOverrideWindow"/>) is shown for the component's
    /// property; what it gives back goes to the environments designer, whose view model takes it into the overrides.
    /// </summary>
    [Service(typeof(IEnvironmentOverrideEditorUIService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class EnvironmentOverrideEditorUIService : IEnvironmentOverrideEditorUIService
    {
        private readonly IDialogService mDialogService;
        private readonly IEnvironmentOverrideService mEnvironmentOverrideService;
        private readonly ITypeConversionService mTypeConversionService;

        public EnvironmentOverrideEditorUIService(IDialogService dialogService, IEnvironmentOverrideService environmentOverrideService,
            ITypeConversionService typeConversionService)
        {
            mDialogService = dialogService;
            mEnvironmentOverrideService = environmentOverrideService;
            mTypeConversionService = typeConversionService;
        }

        public void ShowOverrideEditor(IComponent component, PropertyDescriptor propertyDescriptor)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            if (propertyDescriptor == null)
            {
                throw new ArgumentNullException(nameof(propertyDescriptor));
            }

            var item = new OverrideInstancePropertyItemModel { Component = component, PropertyDescriptor = propertyDescriptor };
            var result = mDialogService.ShowDialog<EditEnvironmentOverrideWindow, EditEnvironmentOverrideResult>(item);
            if (result == null)
            {
                return;
            }

            mEnvironmentOverrideService.NotifyEnvironmentEdited(result);
        }

        public bool CanOverride(PropertyDescriptor descriptor)
        {
            return descriptor != null && !descriptor.IsReadOnly && mTypeConversionService.CanConvert(typeof(string), descriptor.PropertyType);
        }
    }
}
