/*
 * Reads the redirected properties, redirected events and fabricated event names of a component
 * from a resource file stored next to it in the project. One container model is cached per
 * component identity. All three getters go through GetMemberContainer, which does the lookup under
 * a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.ScopedMembers;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IScopedMemberService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RuntimeScopedMemberService : IScopedMemberService
    {
        private readonly IResourceHelper mResourceHelper;
        private readonly ILogger mLogger;
        private readonly IProjectContentService mProjectContentService;
        /// <summary>
        /// Also holds null for owners with no file or no resource file, so each miss is looked up
        /// only once.
        /// </summary>
        private readonly Dictionary<ComponentIdentity, ScopedMemberContainerModel> mMemberContainers = new();

        public RuntimeScopedMemberService(IResourceHelper resourceHelper, ILogger logger, IProjectContentService projectContentService)
        {
            mResourceHelper = resourceHelper;
            mLogger = logger;
            mProjectContentService = projectContentService;
        }

        /// <summary>
        /// A null or empty owner throws, and an owner without a container yields an empty sequence
        /// rather than null; the other two getters behave the same.
        /// </summary>
        public IEnumerable<RedirectedPropertyModel> GetRedirectedProperties(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId))
                throw new ArgumentNullException(nameof(ownerId));

            var container = GetMemberContainer(ownerId);
            if (container == null)
                return Enumerable.Empty<RedirectedPropertyModel>();

            return container.RedirectedProperties;
        }

        public IEnumerable<RedirectedEventModel> GetRedirectedEvents(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId))
                throw new ArgumentNullException(nameof(ownerId));

            var container = GetMemberContainer(ownerId);
            if (container == null)
                return Enumerable.Empty<RedirectedEventModel>();

            return container.RedirectedEvents;
        }

        public IEnumerable<string> GetFabricatedEventNames(ComponentIdentity ownerId)
        {
            if (ComponentIdentity.IsNullOrEmpty(ownerId))
                throw new ArgumentNullException(nameof(ownerId));

            var container = GetMemberContainer(ownerId);
            if (container == null)
                return Enumerable.Empty<string>();

            return container.FabricatedEvents;
        }

        /// <summary>
        /// Resolves the owner id to its path, reads the file named path + "." + RESOURCE_FILE +
        /// ".pResources", and takes the model stored under RESOURCE_NAME. For example, the path
        /// "Forms\\Main.x" leads to "Forms\\Main.x.&lt;RESOURCE_FILE&gt;.pResources".
        /// </summary>
        ScopedMemberContainerModel GetMemberContainer(ComponentIdentity ownerId)
        {
            // The shared resource helper is reinitialized with each file's content before it is
            // read, so both steps must stay inside this lock.
            lock (mMemberContainers)
            {
                if (mMemberContainers.TryGetValue(ownerId, out var container))
                    return container;

                if (!mProjectContentService.TryGetPathById(ownerId.ToString(), out var path))
                {
                    mLogger.LogWarning<RuntimeScopedMemberService>(RuntimeLoggerConsts.SCOPED_MEMBERS, $"Did not find file with id: {ownerId}");
                }
                else
                {
                    var resourceFilePath = path + "." + ScopedMemberConsts.RESOURCE_FILE + ".pResources";
                    if (mProjectContentService.TryGetContent(resourceFilePath, out string resourceFileContent))
                    {
                        mResourceHelper.Initialize(resourceFileContent);
                        container = mResourceHelper.Get<ScopedMemberContainerModel>(ScopedMemberConsts.RESOURCE_NAME);
                    }
                }

                // A cache hit has already returned, so Add never meets an existing key while the
                // lock is held.
                mMemberContainers.Add(ownerId, container);
                return container;
            }
        }
    }
}
