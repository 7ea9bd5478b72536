/*
 * Decides whether a given assembly may be used by checking that it carries the same public key
 * token as the assembly running this code and that its strong-name signature on disk verifies.
 * Both public VerifyAssembly overloads lead to the private check. The overload with a message
 * turns any exception, including the null-argument error, into false plus that exception's text.
 */
namespace Torrovio.ClientCredentialProvider
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides helper methods to verify the assembly is trusted or not.
    /// </summary>
    ///
    public static class VerifyAssemblyHelper
    {
        /// <summary>
        /// Verify assembly for malicious content
        /// True = ready for use, has no malicious content
        /// False = not ready, has malicious content.
        /// </summary>
        ///
        /// <param name="assembly">Assembly to be verified.</param>
        /// <returns>Returns true or false based on the verification performed.</returns>

        public static bool VerifyAssembly(Assembly assembly)
        {
            // No exception handling here, so a null assembly surfaces as ArgumentNullException to
            // the caller.
            return ValidateAssembly(assembly);
        }

        /// <summary>
        /// Verify assembly for malicious content
        /// True = ready for use, has no malicious content
        /// False = not ready, has malicious content.
        /// </summary>
        ///
        /// <param name="assembly">Assembly to be verified.</param>
        /// <param name="message">message generated while verification of assembly.</param>
        /// <returns>Returns true or false based on the verification performed.</returns>

        public static bool VerifyAssembly(Assembly assembly, out string message)
        {
            // Message stays empty whenever no exception is thrown, even when the check returns
            // false.
            message = string.Empty;
            try
            {
                return VerifyAssembly(assembly);
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks the assembly for malicious content. Return true if content is not malicious and can be trusted.
        /// </summary>
        ///
        /// <param name="assembly">Assembly to be checked.</param>
        /// <returns>Returns true or false based on the check</returns>

        private static bool ValidateAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // An unsigned assembly yields a null or empty token and is rejected at the next check.
            var sourceAssemblyPublicKeyToken = assembly.GetName().GetPublicKeyToken();

            // do not proceed further if public key token of assembly is null or empty.
            if (sourceAssemblyPublicKeyToken == null || sourceAssemblyPublicKeyToken.Length == 0)
            {
                return false;
            }

            // The reference is this library's own token, so only assemblies signed with the same
            // key can pass.
            var executingAssemblyPublicKeyToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

            // do not proceed further if public key token of executing assembly is null or empty.
            if (executingAssemblyPublicKeyToken == null || executingAssemblyPublicKeyToken.Length == 0)
            {
                return false;
            }

            // if length of both public key tokens are not equal, return false
            if (sourceAssemblyPublicKeyToken.Length != executingAssemblyPublicKeyToken.Length)
            {
                return false;
            }

            // Lengths already match, so indexing both arrays is in range; the first differing byte
            // ends the check with false.
            for (int i = 0; i < executingAssemblyPublicKeyToken.Length; i++)
            {
                if (executingAssemblyPublicKeyToken[i] != sourceAssemblyPublicKeyToken[i])
                {
                    return false;
                }
            }

            // the strong name signature itself must be valid, not only the token.
            bool wasVerified = false;
            // Assemblies with no file path, such as those loaded from a byte array, fail here.
            // Passing true for fForceVerification asks for the signature check to run even where
            // verification skipping is configured for that assembly.
            if (string.IsNullOrEmpty(assembly.Location)
                || !StrongNameSignatureVerificationEx(assembly.Location, true, ref wasVerified))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The U1 attributes marshal each bool as a single byte to match the native signature.
        /// </summary>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StrongNameSignatureVerificationEx(
            [MarshalAs(UnmanagedType.LPWStr)] string wszFilePath,
            [MarshalAs(UnmanagedType.U1)] bool fForceVerification,
            [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);
    }
}
