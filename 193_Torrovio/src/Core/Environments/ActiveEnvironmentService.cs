/*
 * Tracks the active environment as a ComponentIdentity and translates between that identity and
 * the environment's name. Each name lookup deserializes the project's environments file into an
 * EnvironmentOverrideModel. Setting by name resolves the name to an id and funnels into the id
 * overload, which stores the value, logs it and raises ActiveEnvironmentChanged. Reading the name
 * falls back to "Default" when no environment is set, the file cannot be read, or the id has no
 * named entry.
 */
namespace Torrovio.Core.Environments
{
    using global::RaltaRix.Design;
    using Torrovio.Core.Services;
    using Torrovio.Shared;
    using System;
    using System.Linq;

    [Torrovio.RaltaRix.Service(typeof(IActiveEnvironmentService))]
    public class ActiveEnvironmentService : IActiveEnvironmentService
    {
        private readonly ILogger mLogger;
        private readonly IProjectContentService mProjectContentService;
        private readonly ISerializerService mSerializerService;
        const string DEFAULT = "Default";

        public ActiveEnvironmentService(ILogger logger, IProjectContentService projectContentService, ISerializerService serializerService)
        {
            mLogger = logger;
            mProjectContentService = projectContentService;
            mSerializerService = serializerService;
        }

        /// <summary>
        /// Null until first set. The id setter turns null into ComponentIdentity.Empty, and both
        /// getters treat null and empty alike.
        /// </summary>
        protected internal ComponentIdentity mActiveEnvironmentId;

        public event ComponentIdentityEventHandler ActiveEnvironmentChanged;
        public ComponentIdentity GetActiveEnvironment()
        {
            return mActiveEnvironmentId ?? ComponentIdentity.Empty;
        }

        public string GetActiveEnvironmentName()
        {
            if (ComponentIdentity.IsNullOrEmpty(mActiveEnvironmentId))
            {
                return DEFAULT;
            }

            // The file is read and deserialized again on every call, so the name follows the
            // file's current content.
            if (!mProjectContentService.TryGetContent(EnvironmentConsts.ENVIRONMENTS_FILE, out string content))
            {
                return DEFAULT;
            }

            var model =  mSerializerService.Deserialize<EnvironmentOverrideModel>(content);

            // Matches on id equality as ComponentIdentity defines it. An entry with a blank or
            // whitespace name counts as not found and is logged as an error.
            var environmentName = model.Environments.FirstOrDefault(e => e.Id == mActiveEnvironmentId)?.Name;

            if (string.IsNullOrWhiteSpace(environmentName))
            {
                mLogger.LogError<ActiveEnvironmentService>(RuntimeLoggerConsts.ENVIRONMENT_OVERRIDES, $"Environment with id {mActiveEnvironmentId} not found.");
                return DEFAULT;
            }

            return environmentName;
        }

        public void SetActiveEnvironment(ComponentIdentity environmentId)
        {
            // Null becomes ComponentIdentity.Empty so subscribers never receive a null id. The
            // event fires even when the value is unchanged.
            if (environmentId == null)
            {
                environmentId = ComponentIdentity.Empty;
            }
            mActiveEnvironmentId = environmentId;
            mLogger.LogInformation<ActiveEnvironmentService>(RuntimeLoggerConsts.ENVIRONMENT_OVERRIDES, $"Active environment set to {environmentId}");
            ActiveEnvironmentChanged?.Invoke(this, new ComponentIdentityEventArgs(mActiveEnvironmentId));
        }

        public void SetActiveEnvironment(string environmentName)
        {
            // A null or empty name clears the active environment, which the name getter then
            // reports as "Default".
            if (string.IsNullOrEmpty(environmentName))
            {
                SetActiveEnvironment(ComponentIdentity.Empty);
                return;
            }

            // If the environments file cannot be read, the call returns silently. The current
            // environment stays and no event is raised.
            if (!mProjectContentService.TryGetContent(EnvironmentConsts.ENVIRONMENTS_FILE, out string content))
            {
                return;
            }

            var model = mSerializerService.Deserialize<EnvironmentOverrideModel>(content);
            // The name match is exact and case-sensitive. If names repeat, the first entry wins.
            var id = model.Environments.FirstOrDefault(e => e.Name == environmentName)?.Id;

            // An unknown name is logged and otherwise ignored, keeping the previous environment
            // active.
            if (id == null)
            {
                mLogger.LogError<ActiveEnvironmentService>(RuntimeLoggerConsts.ENVIRONMENT_OVERRIDES, "Environment with name " + environmentName + " not found.");
                return;
            }
            SetActiveEnvironment(id);
        }
    }
}
