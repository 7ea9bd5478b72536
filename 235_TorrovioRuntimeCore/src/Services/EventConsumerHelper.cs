using RaltaRix.Events;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Creates, from the EventConsumers section of the runtime configuration, each enabled consumer
    /// (with its cache provider, if one is enabled) and stops them again.
    /// </summary>
    [Service(typeof(IEventConsumerHelper), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class EventConsumerHelper : IEventConsumerHelper
    {
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly IDIProvider mDiProvider;
        private readonly ILogger mLogger;
        private readonly List<BaseEventConsumer> mConsumers = new List<BaseEventConsumer>();

        public EventConsumerHelper(IRuntimeConfigService runtimeConfigService, IDIProvider diProvider, ILogger logger)
        {
            mRuntimeConfigService = runtimeConfigService;
            mDiProvider = diProvider;
            mLogger = logger;
        }

        public void LoadConsumers()
        {
            var consumers = mRuntimeConfigService.GetRuntimeConfigModel().EventConsumers?.Consumers;
            if (consumers == null)
            {
                return;
            }

            foreach (ConsumerModel settings in consumers)
            {
                if (!settings.Enabled)
                {
                    continue;
                }

                try
                {
                    BaseCacheProvider cacheProvider = null;
                    if (settings.CacheProvider != null && settings.CacheProvider.Enabled)
                    {
                        cacheProvider = (BaseCacheProvider)CreateInstance(settings.CacheProvider.Assembly, settings.CacheProvider.Type);
                        cacheProvider.Initialize(mDiProvider, settings.CacheProvider);
                    }

                    var consumer = (BaseEventConsumer)CreateInstance(settings.Assembly, settings.Type);
                    consumer.Initialize(mDiProvider, settings, cacheProvider);
                    lock (mConsumers)
                    {
                        mConsumers.Add(consumer);
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError<EventConsumerHelper>(RuntimeLoggerConsts.RUNTIME, ex, $"Failed to load event consumer. Type: {settings.Type} Assembly: {settings.Assembly}.");
                }
            }
        }

        public void StopConsumers()
        {
            BaseEventConsumer[] consumers;
            lock (mConsumers)
            {
                consumers = mConsumers.ToArray();
                mConsumers.Clear();
            }

            foreach (var consumer in consumers)
            {
                try
                {
                    consumer.Stop();
                }
                catch (Exception ex)
                {
                    mLogger.LogError<EventConsumerHelper>(RuntimeLoggerConsts.RUNTIME, ex, $"Failed to stop event consumer {consumer.GetType().FullName}.");
                }
            }
        }

        private static object CreateInstance(string assemblyName, string typeName)
        {
            var type = Type.GetType(string.IsNullOrWhiteSpace(assemblyName) ? typeName : typeName + ", " + assemblyName, true);
            return Activator.CreateInstance(type);
        }
    }
}
