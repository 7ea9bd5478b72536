/*
 * Answers context questions for the runner from the run package manifest and the runtime options.
 * Context ids are the ids of manifest entries typed as contexts, and a design component's context
 * id is read from its own manifest entry. Whether this runtime is itself a context instance is
 * decided by the ContextId option alone.
 */
using Torrovio.Deployment;
using Torrovio.Deployment.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Exposes functionality related to run package context.
    /// </summary>
    [Service(typeof(IContextHelperService), ServiceType.Default, SupportedContainers.Runner)]
    public class RuntimeContextHelperService : IContextHelperService
    {
        #region Declarations
        private readonly IRuntimePackage mRuntimePackage;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeContextHelperService"/> class.
        /// </summary>
        /// <param name="runtimePackage">The run package.</param>
        /// <param name="runtimeOptionsService">The runtime options service.</param>
        public RuntimeContextHelperService(IRuntimePackage runtimePackage, IRuntimeOptionsService runtimeOptionsService)
        {
            mRuntimePackage = runtimePackage;
            mRuntimeOptionsService = runtimeOptionsService;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the context ids in the run package.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetContextIds()
        {
            // The filter is enumerated lazily, but the manifest is fetched when this method runs.
            var manifest = mRuntimePackage.GetManifest(true);
            return manifest.Files
                    .Where(f => f.FileType == PackageFileType.Context)
                    .Select(f => f.Id);
        }

        /// <summary>
        /// Gets the context id for the spcified design component id.
        /// </summary>
        /// <param name="designCompId">The design component id.</param>
        /// <returns></returns>        
        public string GetContextId(string designCompId)
        {
            // Null and empty ids are rejected; a whitespace id passes through to the manifest
            // search.
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var manifest = mRuntimePackage.GetManifest(true);

            // The id must match exactly, including case. First throws InvalidOperationException
            // when no entry has that id, and a missing ContextId yields null rather than an empty
            // string.
            return manifest.Files.First(f => f.Id == designCompId).ContextId?.ToString();
        }
        /// <summary>
        /// Determines whether the design component id corresponds to a context.
        /// </summary>
        /// <param name="designCompId">The design component id.</param>
        /// <returns>
        ///   <c>true</c> if it corresponds to a context; otherwise, <c>false</c>.
        /// </returns>
        public bool IsContext(string designCompId)
        {
            if (string.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            var contextIds = GetContextIds();

            // This uses ordinal string equality, so an id that differs only in case is not a
            // context, unlike the case-insensitive check in the alternative design component
            // provider.
            return contextIds.Contains(designCompId);
        }

        /// <summary>
        /// Determines whether the active package corresponds to a context.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if it corresponds to a context; otherwise, <c>false</c>.
        /// </returns>
        public bool IsContextInstance()
        {
            var options = mRuntimeOptionsService.GetOptions();
            // Only the id option counts: a context chosen by name alone, with no id, makes this
            // return false.
            return !String.IsNullOrEmpty(options.ContextId);
        }
        #endregion
    }
}
