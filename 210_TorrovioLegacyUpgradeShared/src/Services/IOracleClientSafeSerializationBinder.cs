namespace Torrovio.LegacyUpgrade.Shared.Services
{
    /// <summary>
    /// The serialization binder the Oracle client deserializer binds types with; its implementation is a
    /// <see cref="System.Runtime.Serialization.SerializationBinder"/>.
    /// </summary>
    public interface IOracleClientSafeSerializationBinder
    {
    }
}
