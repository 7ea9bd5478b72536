/*
 * Loads feature switches from a JSON file in the user's application data folder; the file name
 * comes from the FeatureSwitchAttribute on the entry assembly. The first GetAllSettings call runs
 * Initialize, which builds the path, loads the text through the persistence service, deserializes
 * it and caches a case-insensitive map from name to status. Later calls return that same
 * dictionary. A missing attribute throws on the first call, while an empty file, or a deserialize
 * that returns null, just yields no features.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using Torrovio.Shared.FeatureSwitch.Models;

namespace Torrovio.Shared.FeatureSwitch
{
    public class FeatureSwitchJsonConfigurationProvider : IFeatureSwitchConfigurationProvider
    {
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly object mLock = new object();
        private readonly ILogger mLogger;
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private bool mInitialized;
        /// <summary>
        /// Null until Initialize completes; GetAllSettings always runs Initialize before returning
        /// it.
        /// </summary>
        private Dictionary<string, bool> mNameToStatus;
        /// <summary>
        /// Passed to the serializer as the section under which the feature list is read.
        /// </summary>
        public const string FEATURE_SECTION = "FeatureSwitch";

        public FeatureSwitchJsonConfigurationProvider(ILogger logger, IConfigurationLocationService configurationLocationService,
            IPersistenceService persistenceService, ISerializerService serializerService)
        {
            mLogger = logger;
            mConfigurationLocationService = configurationLocationService;
            mPersistenceService = persistenceService;
            mSerializerService = serializerService;
        }

        /// <summary>
        /// Get all settings of all features.
        /// </summary>
        /// <returns>A dictionary of all settings.</returns>
        public IDictionary<string, bool> GetAllSettings()
        {
            Initialize();
            return mNameToStatus;
        }

        /// <summary>
        /// Getsthe FeatureSwitch assembly attribute that was defined for the target system.
        /// </summary>
        /// <returns>
        /// The FeatureSwitch assembly attribute that was defined for the target system.
        /// Returns <c>null</c> if no attribute was defined.
        /// </returns>        
        [ExcludeFromCodeCoverage]
        protected virtual FeatureSwitchAttribute GetAssemblyAttribute()
        {
            var assembly = Assembly.GetEntryAssembly();
            return assembly.GetCustomAttributes(typeof(FeatureSwitchAttribute), false).Cast<FeatureSwitchAttribute>().FirstOrDefault();
        }

        private void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            lock (mLock)
            {
                // This second check stops a thread that waited on the lock from loading the file
                // again.
                if (mInitialized)
                {
                    return;
                }

                var featureSwitchAttribute = GetAssemblyAttribute();

                if (featureSwitchAttribute == null)
                {
                    throw new ApplicationException(string.Format("Missing {0} assembly attribute", typeof(FeatureSwitchAttribute)));
                }

                var configFilePath = Path.Combine(mConfigurationLocationService.GetUserLocation(ConfigurationLocation.ApplicationData),
                    featureSwitchAttribute.ConfigFileName);

                var json = mPersistenceService.Load(configFilePath);

                // Empty file content gives an empty model without calling the serializer. A null
                // result from the serializer is replaced the same way, so the code below can rely
                // on Features.
                var featureSwitchConfiguration = string.IsNullOrEmpty(json)
                    ? new FeatureSwitchModel()
                    : mSerializerService.Deserialize<FeatureSwitchModel>(json, FEATURE_SECTION);

                if (featureSwitchConfiguration == null)
                {
                    featureSwitchConfiguration = new FeatureSwitchModel();
                }

                // ToDictionary throws if two features share a name in any case, such as "NewUI"
                // and "newui", or if a name is null. mInitialized then stays false and the next
                // call tries again.
                mNameToStatus =  featureSwitchConfiguration.Features.ToDictionary(f => f.Name, f => f.Enabled, StringComparer.OrdinalIgnoreCase);

                foreach (var feature in featureSwitchConfiguration.Features)
                {
                    mLogger.LogDebug(SharedLoggerConsts.FEATURE_SWITCH,
                        "Feature " + feature.Name + ": " + (feature.Enabled ? "enabled" : "disabled"));
                }

                mInitialized = true;
            }
        }
    }
}
