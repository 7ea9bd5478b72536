/*
 * Declares encryption and decryption of byte arrays, each taking a password.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IEncryptorService
    {
        byte[] SimpleEncrypt(byte[] data, string password);
        byte[] SimpleDecrypt(byte[] data, string password);
    }
}
