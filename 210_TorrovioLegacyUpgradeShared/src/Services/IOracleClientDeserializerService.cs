/*
 * Contract that turns a stored byte array back into a value; the result is typed as object, so
 * callers convert it themselves.
 */
namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IOracleClientDeserializerService
    {
        /// <summary>
        /// Historically, the strings stored in the Oracle Client provider DataContainer were stored in binary format.  This method will convert the binary format into a readable string value.
        /// </summary>
        /// <param name="array">The OracleClient DataContainer byte[].</param>
        /// <returns>The recreated object as a string.</returns>
        object Deserialize(byte[] array);
    }
}
