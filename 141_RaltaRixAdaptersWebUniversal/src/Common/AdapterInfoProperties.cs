/*
 * Holds the adapter settings that the sharing service sends to the browser messaging host.
 * BrowserSharingServiceSynchronization.SendAdapterInfo serializes an instance to JSON with
 * Json.NET and passes it through shared memory, and the host then raises AdapterInfoReceived with
 * that JSON. Every property is public and settable, so a sender can adjust values before
 * serializing, as SendAdapterInfo does with RecordingEnabled.
 */
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Adapter member flags
    /// </summary>
    /// <remarks>
    /// All of these flags need to be mutable, therefore public and with set accessors.
    /// </remarks>
    public class AdapterInfoProperties
    {
        /// <summary>
        /// Copies each argument to its property. The nullable enableXrayPropertyConsideration is
        /// assigned only when it has a value, so passing null leaves
        /// EnableXrayPropertyConsideration at false.
        /// </summary>
        public AdapterInfoProperties(string projectPath, bool inDesignMode, bool recordingEnabled, bool identifyContainers, bool enableXrayVision, bool shouldSelfHealingBeEnabled, bool? enableXrayPropertyConsideration, int xrayWebIdleTimeout, string adapterFeatureFlagsJson)
        {
            ProjectPath = projectPath;
            InDesignMode = inDesignMode;
            RecordingEnabled = recordingEnabled;
            IdentifyContainers = identifyContainers;
            EnableXrayVision = enableXrayVision;
            ShouldSelfHealingBeEnabled = shouldSelfHealingBeEnabled;

            if (enableXrayPropertyConsideration.HasValue)
            {
                EnableXrayPropertyConsideration= (bool)enableXrayPropertyConsideration;
            }

            XrayWebIdleTimeout = xrayWebIdleTimeout;
            AdapterFeatureFlagsJson = adapterFeatureFlagsJson;
        }

        public string ProjectPath { get; set; }
        public bool InDesignMode { get; set; }

        public bool RecordingEnabled { get; set; }

        public bool IdentifyContainers { get; set; }

        public bool EnableXrayVision { get; set; }

        public bool ShouldSelfHealingBeEnabled { get; set; }

        /// <summary>
        /// Should web common properties be recorded.
        /// </summary>
        public bool EnableXrayPropertyConsideration { get; set; }

        /// <summary>
        /// Number of time in milliseconds to wait for a web application to become idle prior to performing an XRay spy.
        /// </summary>
        public int XrayWebIdleTimeout { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays 0 unless assigned later, yet it is still
        /// serialized with the other public properties.
        /// </summary>
        public int AdapterFeatureVersion { get; set; }

        /// <summary>
        /// JSON representation of the map being used to control adapter features.
        /// </summary>
        public string AdapterFeatureFlagsJson { get; set; }
    }
}
