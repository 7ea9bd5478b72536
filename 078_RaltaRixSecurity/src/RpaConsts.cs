/*
 * Holds internal key and file-name strings for RPA setup, visible only within this assembly.
 */
namespace RaltaRix.Security
{
    internal static class RpaConsts
    {
        /*key name*/
        internal const string REGISTRATION_OPERATOR = "RegistrationOperator";
        internal const string WINDOWS_USER = "WindowsUser";
        internal const string RUNTIME_USER = "RuntimeUser";
        internal const string RPA_STARTUP_FILE_NAME = "RPAStartup.info";
    }
}
