// Stands in for Syncfusion.Licensing.dll: licence registration. This stand-in validates no key, so the controls
// stay unlicensed whatever key is registered.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;

        /// <summary>Always false: no key is valid for this stand-in.</summary>
        public static bool ValidateLicense() => false;
    }
}
