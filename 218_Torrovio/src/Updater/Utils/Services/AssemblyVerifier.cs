using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torrovio.Updater.Utils.Services
{
    public class AssemblyVerifier : IAssemblyVerifier
    {
        /// <summary>
        /// Compares the file's public key token with the updater's own. As in the product assembly
        /// resolver's check, an updater built without a strong name has no key to compare with, and
        /// then every file passes; a signed updater accepts only assemblies signed with its key.
        /// </summary>
        public bool VerifySignedAssembly(string fileName)
        {
            byte[] expected = typeof(AssemblyVerifier).Assembly.GetName().GetPublicKeyToken();
            if (expected == null || expected.Length == 0)
            {
                return true;
            }

            try
            {
                byte[] actual = AssemblyName.GetAssemblyName(fileName).GetPublicKeyToken();
                return actual != null && actual.SequenceEqual(expected);
            }
            catch (Exception ex) when (ex is BadImageFormatException || ex is FileLoadException || ex is FileNotFoundException)
            {
                Logger.Error($"Unable to read the assembly name of '{fileName}': {ex.Message}");
                return false;
            }
        }
    }
}
