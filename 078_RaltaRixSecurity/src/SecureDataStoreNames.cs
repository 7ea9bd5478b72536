namespace RaltaRix.Security
{

    /// <summary>
    /// Source name constants which indicate a particular protected data store ID.  Note that updating 
    /// these values may result in breaking changes when deploying updates to the host since data protection
    /// code expects these values.
    /// </summary>
    public static class SecureDataStoreNames
    {
        /// <summary>
        /// Source name for an entropy value stored in the 'Protected User Data Store'.
        /// </summary>
        /// <see cref="Protection"/>
        public const string PROTECTED_DATA_USER_STORE = "Protected User Data Store";

        /// <summary>
        /// Source name for an entropy value stored in the 'Protected Machine Data Store'.
        /// </summary>
        /// <see cref="Protection"/>
        public const string PROTECTED_DATA_MACHINE_STORE = "Protected Machine Data Store";

        /// <summary>
        /// Source name for an entropy value stored in the 'Protected CyberArk Data Store'.
        /// </summary>
        /// <see cref="Protection"/>
        public const string PROTECTED_DATA_CYBERARK_STORE = "Protected CyberArk Data Store";


        /// <summary>
        /// Source name for an entropy value stored in the 'Protected DPL Data Store'.
        /// </summary>
        /// <see cref="Protection"/>
        public const string PROTECTED_DATA_DPL_STORE = "Protected DPL Data Store";

        /// <summary>
        /// For use by clients storing secure information
        /// </summary>
        public const string PROTECTED_DATA_CLIENT_STORE = "Protected Client Data Store";

        /// <summary>
        /// Source name for an entropy value stored in the 'Protected BeyondTrust Data Store'.
        /// </summary>
        /// <see cref="Protection"/>
        public const string PROTECTED_DATA_BEYOND_TRUST_STORE = "Protected BeyondTrust Data Store";
    }

    /// <summary>
    /// Source component for a given data protector operation (SecureDataStore).
    /// </summary>
    public enum SourceComponent
    {
        /// <summary>
        /// Registration operator (Quantum performance operator sandbox).
        /// </summary>
        RegistrationOperator,

        /// <summary>
        /// ASO services and controller
        /// </summary>
        AsoManager,

        /// <summary>
        /// RE credential store
        /// </summary>
        CredentialStore,

        /// <summary>
        /// Host user mode recording-level 
        /// </summary>
        WindowsUser,

        /// <summary>
        /// Runtime WPF application mode
        /// </summary>
        RuntimeUser,

        /// <summary>
        /// Group uses Beyond Trust for API authentication
        /// </summary>
        BeyondTrustAPIGroup,

        /// <summary>
        /// User uses Beyond Trust as Runas user
        /// </summary>
        BeyondTrustRunasUser,

        /// <summary>
        /// Unknown component
        /// </summary>
        Unknown,

        /// <summary>
        /// Default option
        /// </summary>
        Default
    }
}
