/*
 * Maps a connection mode to one of two injected response generators. No instance is created per
 * call; the same held object comes back for each mode.
 */
namespace Torrovio.AI.Design.Services
{
    using Torrovio.RaltaRix;

    [Service(typeof(IBuddyConnectionFactory), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class BuddyConnectionFactory : IBuddyConnectionFactory
    {
        private IBuddyDemoModeService mBuddyDemoModeService;
        private IBuddyResponseGenerationService mBuddyResponseGenerationService;

        public BuddyConnectionFactory(IBuddyDemoModeService buddyDemoModeService, IBuddyResponseGenerationService buddyResponseGenerationService)
        {
            this.mBuddyDemoModeService = buddyDemoModeService;
            this.mBuddyResponseGenerationService = buddyResponseGenerationService;
        }

        public IBuddyResponseGenerationService CreateResponseInstance(BuddyConnectionMode mode)
        {
            switch (mode)
            {
                // Demonstration mode answers from recorded history instead of the server.
                case BuddyConnectionMode.Demonstration:
                    return this.mBuddyDemoModeService;
                // RMServer and any unlisted enum value both fall through to the server-backed
                // generator.
                case BuddyConnectionMode.RMServer:
                default:
                    return this.mBuddyResponseGenerationService;
            }
        }
    }
}
