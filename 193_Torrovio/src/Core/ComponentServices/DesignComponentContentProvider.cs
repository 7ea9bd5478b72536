/*
 * Gives the text content of a design component, found either by its id or by its path, through the
 * project content service. Both methods reject a null, empty or whitespace key with
 * ArgumentNullException before making any call. Otherwise they return the project content
 * service's success flag and content unchanged.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Core.Services;
using System;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// A service for connecting the content of design components by id.
    /// </summary>
    [Service(typeof(IDesignComponentContentProvider), ServiceType.Singleton, SupportedContainers.ComponentContainer | SupportedContainers.ServiceContainer)]
    public class DesignComponentContentProvider : IDesignComponentContentProvider
    {

        /// <summary>
        /// The only data source; this class keeps no content or cache of its own.
        /// </summary>
        private readonly IProjectContentService mProjectContentService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignComponentContentProvider"/> class.
        /// </summary>
        /// <param name="projectContentService">The project content service.</param>
        public DesignComponentContentProvider(IProjectContentService projectContentService)
        {
            mProjectContentService = projectContentService;
        }

        /// <summary>
        /// Tries to get content of the design component.
        /// </summary>
        /// <param name="designCompId">The design component id.</param>
        /// <param name="data">The fetched content.</param>
        /// <returns><c>true</c> if design component has been found; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when parameter designCompId is null or empty.</exception>
        public bool TryGetContent(string designCompId, out string data)
        {
            // A key made only of whitespace is rejected as well, not only a null or empty one.
            if (string.IsNullOrWhiteSpace(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            // The id goes to TryGetContentById; what data holds after a failed lookup is decided
            // by the project content service.
            return mProjectContentService.TryGetContentById(designCompId, out data);
        }

        /// <summary>
        /// Tries to get content of the design component.
        /// </summary>
        /// <param name="path">The path of the design component.</param>
        /// <param name="data">The fetched content.</param>
        /// <returns><c>true</c> if design component has been found; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentNullException">Thrown when parameter path is null or empty.</exception>
        public bool TryGetContentByPath(string path, out string data)
        {
            // Uses the same whitespace rule as the id lookup.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // The path goes to the project content service's TryGetContent, which takes a path.
            return mProjectContentService.TryGetContent(path, out data);
        }
    }
}
