/*
 * Base for runtime configuration processors: startup initialization registers each instance with
 * the loader service, and subclasses implement Load against the model and settings.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;

namespace Torrovio.Core.Configuration.Processors
{
    public abstract class RuntimeConfigProcessor : IRuntimeConfigProcessor, IStartupInitialization
    {
        protected readonly ILogger mLogger;
        private readonly IRuntimeConfigLoaderService mRuntimeConfigLoaderService;

        public RuntimeConfigProcessor(ILogger logger, IRuntimeConfigLoaderService runtimeConfigLoaderService)
        {
            mLogger = logger;
            mRuntimeConfigLoaderService = runtimeConfigLoaderService;
        }

        /// <summary>
        /// Registration happens here rather than in the constructor, so an instance reaches the
        /// loader only when startup initialization runs.
        /// </summary>
        public void Initialize()
        {
            mRuntimeConfigLoaderService.RegisterProcessor(this);
        }

        public abstract void Load(RuntimeConfigModel model, Torrovio.Core.Configuration.Models.RuntimeConfigSettings settings);
    }
}
