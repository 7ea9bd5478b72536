using System;
using System.Linq;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Deployment;
using Torrovio.Deployment.Services;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Resolves the context id for a given run package based on the command line options.
    /// </summary>
    [Service(typeof(IRuntimeContextIdResolver), ServiceType.Singleton, SupportedContainers.RunnerHost)]
    public class RuntimeContextIdResolver : IRuntimeContextIdResolver
    {
        #region Declarations & Constructor

        private readonly IFileService mFileService;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeContextIdResolver"/> class.
        /// </summary>
        /// <param name="fileService">The file service.</param>
        /// <param name="runtimeOptionsService">The runtime options service.</param>
        /// <param name="logger">The logger.</param>
        public RuntimeContextIdResolver(IFileService fileService, IRuntimeOptionsService runtimeOptionsService, ILogger logger)
        {
            mFileService = fileService;
            mRuntimeOptionsService = runtimeOptionsService;
            mLogger = logger;
        }

        #endregion

        #region IRuntimeContextIdResolver implementation

        /// <summary>
        /// Gets the context id.
        /// </summary>
        /// <param name="runtimePackage">The run package.</param>
        /// <returns>The context id.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <c>runtimePackage</c> is <c>null</c></exception>
        public string GetContextId(IRuntimePackage runtimePackage)
        {
            if (runtimePackage == null)
            {
                throw new ArgumentNullException(nameof(runtimePackage));
            }
            var options = mRuntimeOptionsService.GetOptions();

            //returns the context id if the command line was set
            if (!String.IsNullOrWhiteSpace(options.ContextId))
            {
                return options.ContextId;
            }

            //Return null if context wasn't set on the command line
            if (String.IsNullOrWhiteSpace(options.ContextName))
            {
                return null;
            }
            // try and find a context that matches the context name, ignoring case.
            var manifest = runtimePackage.GetManifest(true);
            var contextFile = manifest.Files.FirstOrDefault(f => f.FileType == PackageFileType.Context
                    && mFileService.GetFileNameWithoutExtension(f.File).Equals(options.ContextName, StringComparison.OrdinalIgnoreCase));

            if (contextFile == null)
            {
                mLogger.LogError<RuntimeContextIdResolver>(RuntimeLoggerConsts.RUNTIME, $"Command line arg: '{nameof(RuntimeOptions.ContextName)}' was specified, but could not find context named '{options.ContextName}'");
                return null;
            }
            return contextFile.Id;
        }

        #endregion

    }
}
