using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RaltaRix.Adapters.ExpressTranslators;

namespace RaltaRix.Adapters.Design.ExpressTranslators
{
    /// <summary>
    /// Checks the Authenticode signature of an express translator's file and names the result for the update dialog.
    /// </summary>
    public static class SignatureHelper
    {
        /// <summary>
        /// Gets whether the file carries a signature and whether its certificate chain is trusted; a file that is not
        /// there is not checked.
        /// </summary>
        public static SignatureStatus GetSignatureStatus(string fileLocation, IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(fileLocation) || !File.Exists(fileLocation))
            {
                return SignatureStatus.NotChecked;
            }

            X509Certificate certificate;
            try
            {
                certificate = X509Certificate.CreateFromSignedFile(fileLocation);
            }
            catch (CryptographicException)
            {
                return SignatureStatus.NotSigned;
            }

            using (var chain = new X509Chain())
            {
                return chain.Build(new X509Certificate2(certificate)) ? SignatureStatus.Valid : SignatureStatus.Invalid;
            }
        }

        /// <summary>
        /// Gets the text the dialog shows for a status.
        /// </summary>
        public static string GetSignatureStatusText(SignatureStatus status)
        {
            switch (status)
            {
                case SignatureStatus.Valid:
                    return "Valid";
                case SignatureStatus.NotSigned:
                    return "Not signed";
                case SignatureStatus.Invalid:
                    return "Invalid";
                case SignatureStatus.UnsignedBuild:
                    return "Unsigned build";
                default:
                    return "Not checked";
            }
        }
    }
}
