namespace Torrovio.Core.Services
{
    /// <summary>
    /// Protects a text with the data protection of the machine or of the current user, and reads it back.
    /// </summary>
    public interface IDataProtectionService
    {
        string Protect(string value, bool isMachine);

        string Unprotect(string value, bool isMachine);
    }
}
