/*
 * Records where a browser's user data folder location came from: the default profile folder, the
 * policy registry, the command line or the app's local data.
 */
namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Default is 0, so an uninitialized value reads as Default.
    /// </summary>
    public enum UserDataLocationInfo
    {
        /// <summary>
        ///  Found by reading the Default profile folder location
        /// </summary>
        Default,
        /// <summary>
        /// Found in the the registry:
        /// HKEY_LOCAL_MACHINE \SOFTWARE\Policies\%Product%
        /// </summary>
        Registry,
        /// <summary>
        /// Passed in via command line arguments
        /// </summary>
        CommandLine,
        /// <summary>
        /// The application's own data under %LOCALAPPDATA% (Electron, which has no browser profiles)
        /// </summary>
        LocalAppData
    }
}
