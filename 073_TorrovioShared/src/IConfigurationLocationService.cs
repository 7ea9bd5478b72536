/*
 * Contract that turns a ConfigurationLocation into a user folder path or a base user path, or
 * returns the application folder. The enum lists the places a configuration can be kept.
 */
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
        Absolute,

        // The same locations under the names the configuration models and services use for them.
        User = ApplicationData,
        UserProfile = ApplicationData,
        AppData = ApplicationData,
        Roaming = ApplicationData,
        Current = ApplicationData,
        Static = ApplicationData,
        Custom = ApplicationData,
        Both = ApplicationData,
        Default = ApplicationData,
        /// <summary>
        /// An alias compares equal to its target, so a switch cannot have separate cases for
        /// LocalUser and LocalApplicationData; doing so is a duplicate case label. The same holds
        /// for Default and User, which are both ApplicationData, value 0.
        /// </summary>
        LocalUser = LocalApplicationData,
        LocalUserAppData = LocalApplicationData,
        Machine = CommonApplicationData,
        ProgramData = CommonApplicationData,
        /// <summary>
        /// The names from App to None all equal Installation. Converting any of them to a string
        /// may therefore give back a different name that has the same value.
        /// </summary>
        App = Installation,
        Application = Installation,
        ApplicationConfiguration = Installation,
        ProductConfigurationFiles = Installation,
        Internal = Installation,
        None = Installation
    }
}
