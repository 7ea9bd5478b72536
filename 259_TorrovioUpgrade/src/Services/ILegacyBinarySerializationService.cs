/*
 * Declares the contract that turns a byte array back into an untyped object.
 */
namespace Torrovio.Upgrade.Services
{
    public interface ILegacyBinarySerializationService
    {
        object Deserialize(byte[] array);
    }
}
