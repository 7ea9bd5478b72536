namespace Torrovio.Core.Environments
{
    using global::RaltaRix.Design;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Services;
    using Torrovio.Shared;
    using System.ComponentModel;
    using System.Linq;

    [Torrovio.RaltaRix.Service(typeof(IDesignComponentOverrideLoader))]
    public class DesignComponentOverrideLoader : IDesignComponentOverrideLoader
    {
        private readonly IActiveEnvironmentService mActiveEnvironmentService;
        private readonly IProjectContentService mProjectContentService;
        private readonly ISerializerService mSerializerService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly ITypeConversionService mTypeConversionService;
        private readonly ILogger mLogger;

        public DesignComponentOverrideLoader(IActiveEnvironmentService activeEnvironmentService, IProjectContentService projectContentService,
            ISerializerService serializerService, IComponentDictionaryService componentDictionaryService,
            ITypeConversionService typeConversionService, ILogger logger)
        {
            mActiveEnvironmentService = activeEnvironmentService;
            mProjectContentService = projectContentService;
            mSerializerService = serializerService;
            mComponentDictionaryService = componentDictionaryService;
            mTypeConversionService = typeConversionService;
            mLogger = logger;
        }

        /// <summary>
        /// Sets each property the active environment overrides on the components of the design component
        /// that are loaded. With no active environment, or no environments file, nothing is changed.
        /// </summary>
        public void Load(ComponentIdentity designComponentId)
        {
            var environmentId = mActiveEnvironmentService.GetActiveEnvironment();
            if (ComponentIdentity.IsNullOrEmpty(environmentId))
            {
                return;
            }

            if (!mProjectContentService.TryGetContent(EnvironmentConsts.ENVIRONMENTS_FILE, out string content))
            {
                return;
            }

            var model = mSerializerService.Deserialize<EnvironmentOverrideModel>(content);
            var environment = model?.Environments.FirstOrDefault(e => e.Id == environmentId);
            if (environment == null)
            {
                mLogger.LogError<DesignComponentOverrideLoader>(RuntimeLoggerConsts.ENVIRONMENT_OVERRIDES, $"Environment with id {environmentId} not found.");
                return;
            }

            var designComponent = mComponentDictionaryService.GetDesignComponentNoStart(designComponentId, false);
            if (designComponent == null)
            {
                return;
            }

            foreach (var environmentOverride in environment.Overrides.Where(o => o.DesignComponentName == designComponent.Name))
            {
                if (!mComponentDictionaryService.TryGet(environmentOverride.ComponentId, out IComponent component))
                {
                    continue;
                }

                var property = TypeDescriptor.GetProperties(component)[environmentOverride.PropertyName];
                if (property == null || property.IsReadOnly)
                {
                    mLogger.LogError<DesignComponentOverrideLoader>(RuntimeLoggerConsts.ENVIRONMENT_OVERRIDES,
                        $"Property {environmentOverride.PropertyName} of {environmentOverride.ComponentName} cannot be overridden.");
                    continue;
                }

                property.SetValue(component, mTypeConversionService.ConvertTo(environmentOverride.ValueText, property.PropertyType));
            }
        }
    }
}
