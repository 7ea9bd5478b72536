/*
 * Serves service lookups for the studio runtime by forwarding them to whatever container the
 * runtime service currently holds, and gathers instances across the tree of runtimes. Single
 * lookups use the current container; the multi-instance methods first climb to the root runtime,
 * then walk the child runtimes depth-first and ask each runtime for the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.Services;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    public class StudioRuntimeServiceProvider : IRuntimeServiceProvider
    {
        private readonly IRuntimeService mRuntimeService;

        public StudioRuntimeServiceProvider(IRuntimeService runtimeService)
        {
            this.mRuntimeService = runtimeService;
        }

        /// <summary>
        /// Each lookup reads RuntimeContainer afresh, so results follow the runtime service's
        /// current container.
        /// </summary>
        public IEnumerable<ServiceInformation> GetRegisteredServices()
        {
            return mRuntimeService.RuntimeContainer.GetRegisteredServices();
        }

        public object GetService(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return mRuntimeService.RuntimeContainer.GetService(type);
        }

        public T GetInstance<T>()
        {
            return mRuntimeService.RuntimeContainer.GetInstance<T>();
        }

        public object GetInstance(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return mRuntimeService.RuntimeContainer.GetInstance(type);
        }

        /// <summary>
        /// Covers the root and every descendant. For a root R with children A (which has child A1)
        /// and B, this yields R, A, A1, B. The runtime list is fixed now, but Select is lazy, so
        /// GetInstance runs for each runtime only as the result is enumerated.
        /// </summary>
        public IEnumerable<T> GetInstances<T>()
        {
            var allRuntimes = new List<IRuntime>();
            GetAllChildRuntimes(RootRuntime, allRuntimes);
            return allRuntimes.Select(runtime => runtime.GetInstance<T>());
        }

        /// <summary>
        /// Same walk without the root: for the tree above the keys are A, A1 and B, each runtime
        /// used as its own IDIProvider key. ToDictionary resolves every instance immediately.
        /// </summary>
        public IDictionary<IDIProvider, T> GetChildInstances<T>()
        {
            var allRuntimes = new List<IRuntime>();
            GetChildRuntimes(RootRuntime, allRuntimes);

            return allRuntimes.ToDictionary(runtime => (IDIProvider)runtime,
                runtime => runtime.GetInstance<T>());
        }

        public T TryGetInstance<T>()
        {
            return mRuntimeService.RuntimeContainer.TryGetInstance<T>();
        }

        public object TryGetInstance(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return mRuntimeService.RuntimeContainer.TryGetInstance(type);
        }

        /// <summary>
        /// Starts from the IRuntime registered in the current container and follows ParentRuntime
        /// until it reaches a runtime with no parent.
        /// </summary>
        private IRuntime RootRuntime
        {
            get
            {
                var parent = mRuntimeService.RuntimeContainer.GetInstance<IRuntime>();
                while (parent.ParentRuntime != null)
                    parent = parent.ParentRuntime;

                return parent;
            }
        }

        private void GetAllChildRuntimes(IRuntime runtime, List<IRuntime> allRuntimes)
        {
            // Adds the runtime before its children, giving a depth-first order with parents ahead
            // of their descendants.
            allRuntimes.Add(runtime);
            runtime.ChildRuntimes.ForEach(child => GetAllChildRuntimes(child, allRuntimes), false);
        }

        private void GetChildRuntimes(IRuntime runtime, List<IRuntime> allRuntimes)
        {
            // Skips the given runtime itself but still collects each child's whole subtree through
            // GetAllChildRuntimes.
            runtime.ChildRuntimes.ForEach(child => GetAllChildRuntimes(child, allRuntimes), false);
        }
    }
}
