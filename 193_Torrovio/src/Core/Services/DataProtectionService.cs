using System;
using System.Security.Cryptography;
using System.Text;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Protects a text with <see cref="ProtectedData"/> (machine or current user scope) and returns it as base64.
    /// </summary>
    [Service(typeof(IDataProtectionService), ServiceType.Singleton, SupportedContainers.All)]
    public class DataProtectionService : IDataProtectionService
    {
        /// <inheritdoc/>
        public string Protect(string value, bool isMachine)
        {
            if (value == null)
            {
                return null;
            }

            var bytes = Encoding.Unicode.GetBytes(value);
            var protectedBytes = ProtectedData.Protect(bytes, null, GetScope(isMachine));
            Array.Clear(bytes, 0, bytes.Length);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <inheritdoc/>
        public string Unprotect(string value, bool isMachine)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var bytes = ProtectedData.Unprotect(Convert.FromBase64String(value), null, GetScope(isMachine));
            return Encoding.Unicode.GetString(bytes);
        }

        private static DataProtectionScope GetScope(bool isMachine)
        {
            return isMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }
    }
}
