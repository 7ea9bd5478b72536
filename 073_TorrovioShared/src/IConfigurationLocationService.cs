namespace Torrovio.Shared
{
    public interface IConfigurationLocationService
    {
        string GetUserLocation(ConfigurationLocation configurationLocation);
        string GetBaseUserLocation(ConfigurationLocation configurationLocation);
        string GetApplicationLocation();
    }

    public enum ConfigurationLocation
    {
        ApplicationData,
        LocalApplicationData,
        CommonApplicationData,
        HomeDrive,
        SystemDrive,
        MyDocuments,
        Public,
        Temp,
        Installation,
        Absolute
    }
}
