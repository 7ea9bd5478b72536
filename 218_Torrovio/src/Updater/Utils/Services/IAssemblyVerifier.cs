namespace Torrovio.Updater.Utils.Services
{
    public interface IAssemblyVerifier
    {
        /// <summary>
        /// Whether the file is signed with the public key the updater itself is signed with.
        /// </summary>
        bool VerifySignedAssembly(string fileName);
    }
}
