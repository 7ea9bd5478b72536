/*
 * Turns ProtectedUserDataStore into a machine-wide store. All inherited logic is reused; only the
 * protection scope, file location and reported scope are overridden to LocalMachine, the config's
 * all-users path and DataStoreType.Machine.
 */
using Newtonsoft.Json;
using J = Newtonsoft.Json.JsonPropertyAttribute;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography;
using RaltaRix.Security;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
    [DebuggerDisplay("{SecureDataStoreNames.PROTECTED_DATA_MACHINE_STORE}")]
    [SecureDataStore("Protected Machine Data Store", DataStoreType.Machine, Default = true)]
    internal class ProtectedMachineDataStore : ProtectedUserDataStore
    {
        public ProtectedMachineDataStore(ISecureDataStoreService service, SourceComponent sourceComponent) : base(service, sourceComponent)
        {
        }

        protected override DataProtectionScope ProtectionScope
        {
            get
            {
                // DataProtectionScope.LocalMachine ties protected data to the computer rather than
                // to the current user.
                return DataProtectionScope.LocalMachine;
            }
        }

        protected override string FilePath
        {
            get
            {
                return CredentialManagerConfigHelper.GetCommonSingleton().AllUsersPath;
            }
        }

        public override DataStoreType Scope => DataStoreType.Machine;
    }
}
