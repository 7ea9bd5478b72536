/*
 * Reads feature switches from the application's appSettings once and serves them as a
 * case-insensitive map from name to status. GetAllSettings runs the one-time load on its first
 * call. Later calls return the same cached dictionary without reading the configuration again, so
 * changes made after the first call are not seen.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Shared.FeatureSwitch
{
    [ExcludeFromCodeCoverage]
    public class FeatureSwitchAppSettingsConfigurationProvider : IFeatureSwitchConfigurationProvider
    {
        private readonly ILogger mLogger;
        private readonly object mLock = new object();
        /// <summary>
        /// Case-insensitive, so "NewUI" and "newui" resolve to the same entry.
        /// </summary>
        private readonly Dictionary<string, bool> mNameToStatus = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private bool mInitialized;

        private const string FEATURE_PREFIX = "FeatureSwitch.";

        public FeatureSwitchAppSettingsConfigurationProvider(ILogger logger)
        {
            mLogger = logger;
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
        /// Double-checked. The unlocked test skips the lock once loading is done. The test inside
        /// the lock stops a thread that waited on the lock from loading a second time.
        /// </summary>
        private void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            lock (mLock)
            {
                if (mInitialized)
                {
                    return;
                }

                foreach (var key in ConfigurationManager.AppSettings.AllKeys)
                {
                    // A key counts only if it starts with the prefix, in any case, and
                    // bool.TryParse accepts its value. A value such as "yes" makes the key drop
                    // out silently.
                    if (key.StartsWith(FEATURE_PREFIX, StringComparison.OrdinalIgnoreCase) &&
                        bool.TryParse(ConfigurationManager.AppSettings[key], out var status))
                    {
                        // "FeatureSwitch.NewUI" becomes "NewUI". A bare "FeatureSwitch." gives an
                        // empty name and is skipped. A name already stored keeps its first status.
                        var name = key.Substring(FEATURE_PREFIX.Length);
                        if (!string.IsNullOrEmpty(name) && !mNameToStatus.ContainsKey(name))
                        {
                            mNameToStatus.Add(name, status);
                            mLogger.LogDebug(SharedLoggerConsts.FEATURE_SWITCH, "Feature " + name + ": " + (status ? "enabled" : "disabled"));
                        }
                    }
                }

                // Set only after the loop. If reading fails partway, this stays false and the next
                // call retries, and ContainsKey skips the names already added.
                mInitialized = true;
            }
        }
    }
}
