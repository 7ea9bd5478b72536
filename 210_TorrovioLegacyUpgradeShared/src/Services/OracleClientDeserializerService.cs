/*
 * Turns a byte array back into an object with BinaryFormatter, sending every type lookup through
 * the injected binder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IOracleClientDeserializerService), ServiceType.Singleton, supportedContainers: SupportedContainers.StudioWindowsApp)]
    [ExcludeFromCodeCoverage]
    public class OracleClientDeserializerService : IOracleClientDeserializerService
    {
        private readonly SerializationBinder mOracleClientSafeSerializationBinder;

        /// <summary>
        /// The binder arrives as an interface but must also derive from SerializationBinder. Any
        /// other implementation fails here with ArgumentException, so the service cannot be built
        /// without a usable binder.
        /// </summary>
        public OracleClientDeserializerService(IOracleClientSafeSerializationBinder oracleClientSafeSerializationBinder)
        {
            if (oracleClientSafeSerializationBinder is SerializationBinder isSerializationBinder)
            {
                mOracleClientSafeSerializationBinder = isSerializationBinder;
            }
            else
            {
                throw new ArgumentException("oracleClientSafeSerializationBinder is not of type SerializationBinder.");
            }
        }
        public object Deserialize(byte[] array)
        {
#pragma warning disable S5773
            var binaryFormatter = new BinaryFormatter() { Binder = mOracleClientSafeSerializationBinder };
#pragma warning restore S5773
            // The stream wraps the caller's array and is disposed once Deserialize returns or
            // throws.
            using (var stream = new MemoryStream(array))
            {
                return binaryFormatter.Deserialize(stream);
            }
        }
    }
}
