/*
 * Bundles the adapter settings into one mutable object. The constructor copies each argument into
 * a settable property and turns a missing property-consideration flag into false.
 */
namespace RaltaRix.Adapters.Web.Universal.Common
{
    public class AdapterInfoProperties
    {
        public string ProjectPath { get; set; }
        public bool InDesignMode { get; set; }
        public bool RecordingEnabled{get;set;}
        public bool IdentifyContainers { get; set; }
        public bool EnableXrayVision { get; set; }
        public bool ShouldSelfHealingBeEnabled { get; set; }
        public bool EnableXrayPropertyConsideration { get; set; }
        public int XrayWebIdleTimeout { get; set; }
        /// <summary>
        /// The constructor never sets this, so it stays 0 until a caller assigns it.
        /// </summary>
        public int AdapterFeatureVersion { get; set; }
        public string AdapterFeatureFlagsJson { get; set; }
        public AdapterInfoProperties(string projectPath,bool inDesignMode,bool recordingEnabled,bool identifyContainers, bool enableXrayVision, bool shouldSelfHealingBeEnabled, bool? enableXrayPropertyConsideration, int xrayWebIdleTimeout, string adapterFeatureFlagsJson)
        {
            ProjectPath = projectPath;
            InDesignMode = inDesignMode;
            RecordingEnabled=recordingEnabled;
            IdentifyContainers = identifyContainers;
            EnableXrayVision = enableXrayVision;
            ShouldSelfHealingBeEnabled = shouldSelfHealingBeEnabled;
            // A null argument becomes false, so the property always holds a definite value. For
            // example, passing null leaves EnableXrayPropertyConsideration false.
            EnableXrayPropertyConsideration = enableXrayPropertyConsideration ?? false;
            XrayWebIdleTimeout = xrayWebIdleTimeout;
            AdapterFeatureFlagsJson = adapterFeatureFlagsJson;
        }
    }
}
