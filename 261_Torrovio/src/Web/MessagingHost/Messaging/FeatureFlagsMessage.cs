/*
 * Wraps a FeatureFlags instance as a message and stamps MessageType.FeatureFlags; the instance is
 * stored as given, and null is not rejected.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public class FeatureFlagsMessage : MessageBase
    {
        public FeatureFlags FeatureFlags { get; set; }

        public FeatureFlagsMessage(FeatureFlags featureFlags)
        {
            MessageType = MessageType.FeatureFlags;
            FeatureFlags = featureFlags;
        }
    }
}
