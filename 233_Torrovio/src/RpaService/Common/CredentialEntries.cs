/*
 * Holds the names of the entries kept in the secure store.
 */
namespace Torrovio.RpaService.Common
{
    /// <summary>
    /// Secure store entry names
    /// </summary>
    public static class CredentialEntries
    {
        public const string RUNTIME_USER = "RuntimeUser";
        public const string WINDOWS_USER = "WindowsUser";
        public const string REGISTRATION_OPERATOR = "RegistrationOperator";
        public const string BEYOND_TRUST_API_GROUP = "Beyond Trust API Group";
        public const string BEYOND_TRUST_RUNAS_USER = "Beyond Trust Runas User";

        /// <summary>
        /// Lists all five entry names for code that needs every entry at once.
        /// </summary>
        public static readonly string[] EntryNames = { REGISTRATION_OPERATOR, WINDOWS_USER, RUNTIME_USER, BEYOND_TRUST_API_GROUP, BEYOND_TRUST_RUNAS_USER };
    }
}
