/*
 * Small string helpers that join two URL parts and copy a string into a SecureString.
 */
using System.Security;

namespace Torrovio.Authentication.Utils
{
    internal static class StringExtensions
    {
        internal static string UrlCombine(this string url1, string url2)
        {
            if (string.IsNullOrEmpty(url1))
            {
                return url2 ?? string.Empty;
            }
            if (string.IsNullOrEmpty(url2))
            {
                return url1;
            }
            // Exactly one slash joins the parts: "a/" and "/b" give "a/b". If either part is
            // empty, the other is returned unchanged.
            return url1.TrimEnd('/') + "/" + url2.TrimStart('/');
        }

        internal static SecureString ToSecureString(this string thisString)
        {
            if (thisString is null)
            {
                return null;
            }

            // An empty string gives an empty SecureString, not null.
            var secStrPassword = new SecureString();
            foreach (var value in thisString)
            {
                secStrPassword.AppendChar(value);
            }

            return secStrPassword;
        }
    }
}
