/*
 * Gathers every runtime configuration section and gives each one a fresh default instance, so a
 * new object has no null top-level section. PublishToRobotManager and EventConsumers also fill
 * nested sections that their own classes leave null. The PublishToRobotManager initializer
 * replaces the RobotActivityLog default that PublishToRobotManagerSettings already creates. Nested
 * parts below that level, such as Consumer.CacheProvider, still start null.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class RuntimeConfigurationSettings
    {
        public RuntimeAppSettings AppSettings { get; set; } = new RuntimeAppSettings();
        public RuntimeShutdown Shutdown { get; set; } = new RuntimeShutdown();
        public PlatformInvocationsSettings PlatformInvocations { get; set; } = new PlatformInvocationsSettings();
        public PublishToRobotManagerSettings PublishToRobotManager { get; set; } = new PublishToRobotManagerSettings
        {
            RobotActivityLog = new RobotActivityLogSettings(),
            HealthStatistics = new HealthStatisticsSettings(),
            UsageStatistics = new UsageStatisticsSettings()
        };
        public EventConsumersSettings EventConsumers { get; set; } = new EventConsumersSettings
        {
            Consumer = new ConsumerSettings()
        };
        public AssistedSignOnSettings AssistedSignOn { get; set; } = new AssistedSignOnSettings();
        public TrayIconSettings TrayIcon { get; set; } = new TrayIconSettings();
        public StartMyDaySettings StartMyDay { get; set; } = new StartMyDaySettings();
        public AgileDesktopSettings AgileDesktop { get; set; } = new AgileDesktopSettings();
        public CitrixSettings Citrix { get; set; } = new CitrixSettings();
        public NotificationSettings Notification { get; set; } = new NotificationSettings();
    }
}
