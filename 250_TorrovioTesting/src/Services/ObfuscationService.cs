using Torrovio.RaltaRix;
using RaltaRix.Serialization;
using RaltaRix.Utils;
using System;

namespace Torrovio.Testing.Services
{
    [Service(typeof(IObfuscationService), ServiceType.SingleInstance, Containers = SupportedContainers.Desktop | SupportedContainers.Network)]
    public class ObfuscationService : IObfuscationService
    {
        public String Obfuscate(String plain, String password)
        {
            // Null plain text is rejected here, but a null password is passed straight to the
            // encryptor.
            if (plain == null)
                throw new ArgumentNullException(nameof(plain));

            var encrypted = Encryptor.Encrypt(plain, password, EncryptionMethod.Aes);

            return encrypted;
        }

        public String Unobfuscate(String encoded, String password)
        {
            var bytes = Convert.FromBase64String(encoded);

            var decrypted = Encryptor.Decrypt(encoded, password, EncryptionMethod.Aes);

            return decrypted;
        }
    }
}
