/*
 * Feature settings carried by a FeatureFlags message. A new instance turns every Supports flag on,
 * tracing off, and every text value empty, so after construction only the settings that differ
 * need changing.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class FeatureFlags
    {
        public bool SupportsFrames {get;set;}
        public bool SupportsOpenUI { get; set; }

        public string FlashAllowedDomains { get; set; }
        public TraceOptionFlag TraceOptions { get; set; }
        public bool SupportsShadowDOM { get; set; }
        public bool SupportsLightning { get; set; }
        public bool SupportsDownloadManager { get; set; }
        public string MessagingHostId { get; set; }

        #region newer properties
        /// <summary>
        /// These start at 0 and empty, matching the like-named properties of
        /// IVirtualControlExtensionMessageHandler.
        /// </summary>
        public int AdapterFeatureVersion { get; set; }
        public string AdapterFeatureFlagsJson { get; set; }
        #endregion

        public FeatureFlags()
        {
            SupportsFrames = true;
            SupportsOpenUI = true;
            FlashAllowedDomains = "";
            TraceOptions = TraceOptionFlag.None;
            SupportsShadowDOM = true;
            SupportsLightning = true;
            SupportsDownloadManager = true;
            MessagingHostId = "";
            AdapterFeatureVersion = 0;
            AdapterFeatureFlagsJson = string.Empty;
        }
    }
}
