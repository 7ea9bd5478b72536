using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Plugin.Imports.Data;

namespace Torrovio.Studio.Plugin.Imports
{
    /// <summary>
    /// The project properties grid shows a <see cref="ProjectPropertiesObject"/> whose properties are the open workspace's
    /// settings of the same names; a setting not set leaves the property's default. An edited property is written back
    /// to its setting and the settings are saved. The read-only properties (references, message definitions) and the
    /// hidden ones are kept by their own editors and services.
    /// </summary>
    [Service(typeof(IProjectPropertiesService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ProjectPropertiesService : IProjectPropertiesService
    {
        private static readonly MethodInfo GET_SETTING_VALUE = typeof(IWorkspaceSettingsService).GetMethods()
            .First(m => m.Name == nameof(IWorkspaceSettingsService.GetSettingValue) && m.IsGenericMethodDefinition && m.GetParameters().Length == 2);

        private readonly IWorkspaceSettingsService mWorkspaceSettingsService;

        public ProjectPropertiesService(IWorkspaceSettingsService workspaceSettingsService)
        {
            mWorkspaceSettingsService = workspaceSettingsService;
        }

        /// <inheritdoc />
        public object GetPropertiesObject()
        {
            var propertiesObject = new ProjectPropertiesObject();
            foreach (var property in GetSettingProperties(propertiesObject))
            {
                var value = GET_SETTING_VALUE.MakeGenericMethod(property.PropertyType)
                    .Invoke(mWorkspaceSettingsService, new[] { property.Name, property.GetValue(propertiesObject) });
                property.SetValue(propertiesObject, value);
            }

            return propertiesObject;
        }

        /// <inheritdoc />
        public void OnPropertyChange(object propertiesObject, string propertyName)
        {
            if (propertiesObject == null)
            {
                throw new ArgumentNullException(nameof(propertiesObject));
            }

            var property = GetSettingProperties(propertiesObject).FirstOrDefault(p => p.Name == propertyName);
            if (property == null)
            {
                throw new ArgumentException($"'{propertyName}' is no project setting of {propertiesObject.GetType()}.", nameof(propertyName));
            }

            mWorkspaceSettingsService.SetSettingValue(propertyName, property.GetValue(propertiesObject));
            mWorkspaceSettingsService.Save();
        }

        private static IEnumerable<PropertyInfo> GetSettingProperties(object propertiesObject)
        {
            return propertiesObject.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite
                            && p.GetCustomAttribute<ReadOnlyAttribute>()?.IsReadOnly != true
                            && p.GetCustomAttribute<BrowsableAttribute>()?.Browsable != false);
        }
    }
}
