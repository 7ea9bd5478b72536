using Torrovio.RaltaRix.Configuration;

namespace Torrovio.Core.Shared.Model.Interfaces
{
    public interface IRuntimeConfigAgileDesktopProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigAppSettingsProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigAssistedSignOnProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigCitrixProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigEventConsumersProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigNotificationProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigPlatformProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigRobotManagerProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigStartMyDayProcessor : IRuntimeConfigProcessor
    {
    }

    public interface IRuntimeConfigTrayIconProcessor : IRuntimeConfigProcessor
    {
    }

}
