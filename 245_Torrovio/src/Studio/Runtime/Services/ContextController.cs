/*
 * Starts and stops context runtimes, each in its own DI container, when runtime options say to run
 * locally. Start builds a container through the studio runtime container factory with the shared
 * startup id resolver. It then starts the container's IRuntime with the context id and records the
 * container in mContexts. Stop looks the container up in the runtime container dictionary, stops
 * the runtime, disposes the container and removes the entry. Both methods lock mContexts, so
 * context starts and stops run one at a time. With RunLocal false, both calls do nothing beyond
 * their argument checks.
 */
using System;
using System.Collections.Generic;

using Torrovio.Core.Contexts;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    public class ContextController : IContextController
    {
        private readonly IDIProvider mDIProvider;
        private readonly IStartupIdResolver mStartupIdResolver;
        private readonly IRuntimeContainerDictionary mRuntimeContainerDictionary;
        private readonly IRuntimeOptionsService mRuntimeOptionsService;
        /// <summary>
        /// Started containers keyed by context id. The dictionary is also the lock object for Start
        /// and Stop.
        /// </summary>
        private readonly Dictionary<string, IDIContainer> mContexts = new Dictionary<string, IDIContainer>();

        public ContextController(IDIProvider diProvider, IStartupIdResolver startupIdResolver, IRuntimeContainerDictionary runtimeContainerDictionary, IRuntimeOptionsService runtimeOptionsService)
        {
            mDIProvider = diProvider;
            mStartupIdResolver = startupIdResolver;
            mRuntimeContainerDictionary = runtimeContainerDictionary;
            mRuntimeOptionsService = runtimeOptionsService;
        }

        public void Start(string contextId)
        {
            if (string.IsNullOrEmpty(contextId))
            {
                throw new ArgumentNullException(nameof(contextId));
            }
            lock (mContexts)
            {
                // A second Start for the same id throws instead of replacing the running
                // container.
                if (mContexts.ContainsKey(contextId))
                {
                    throw new ApplicationException("Context is already started. ContextId: " + contextId);
                }

                RuntimeOptions options = mRuntimeOptionsService.GetOptions();
                if (options.RunLocal)
                {
                    // A local context runtime gets no RuntimeInfo and RunLocal set to true.
                    RuntimeStartArguments args = new RuntimeStartArguments {ContextId = contextId, RuntimeInfo = null, RunLocal = true};

                    IStudioRuntimeContainerFactory runtimeContainerFactory = mDIProvider.GetInstance<IStudioRuntimeContainerFactory>();
                    // Every context container receives the same startup id resolver along with its
                    // own context id.
                    IDIContainer container = runtimeContainerFactory.CreateContainer(contextId, mStartupIdResolver, true, null, null);

                    IRuntime runtime = container.GetInstance<IRuntime>();
                    runtime.Start(args);
                    // The container is recorded only after its runtime starts, so a start that
                    // throws leaves no entry and the id can be started again.
                    mContexts.Add(contextId, container);
                }
            }
        }

        public void Stop(string contextId)
        {
            if (string.IsNullOrEmpty(contextId))
            {
                throw new ArgumentNullException(nameof(contextId));
            }
            RuntimeOptions options = mRuntimeOptionsService.GetOptions();
            if (options.RunLocal)
            {
                lock (mContexts)
                {
                    // The container comes from the runtime container dictionary, not mContexts.
                    // Its runtime is stopped before the container is disposed.
                    IDIContainer container = mRuntimeContainerDictionary.Get(contextId);
                    IRuntime runtime = container.GetInstance<IRuntime>();
                    runtime.Stop(true);
                    container?.Dispose();
                    mContexts.Remove(contextId);
                }
            }
        }
    }
}
