using System;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Obfuscates and unobfuscates values with a password.
    /// </summary>
    public interface IObfuscationService
    {
        String Obfuscate(String plain, String password);

        String Unobfuscate(String encoded, String password);
    }
}
