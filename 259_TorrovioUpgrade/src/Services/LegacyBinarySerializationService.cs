/*
 * Turns a byte array back into an object graph with BinaryFormatter, sending every type lookup in
 * the stream through the injected LegacySafeSerializationBinder, which must also derive from
 * SerializationBinder.
 */
using Torrovio.RaltaRix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torrovio.Upgrade.Services
{
    [Service(typeof(ILegacyBinarySerializationService), ServiceType.Transient)]
    [ExcludeFromCodeCoverage]
    public class LegacyBinarySerializationService : ILegacyBinarySerializationService
    {
        private readonly SerializationBinder mLegacySafeSerializationBinder;

        public LegacyBinarySerializationService(ILegacySafeSerializationBinder legacySafeSerializationBinder)
        {
            // The formatter's Binder property takes a SerializationBinder, so an
            // ILegacySafeSerializationBinder that does not derive from it is rejected when the
            // service is built, before any Deserialize call.
            if (legacySafeSerializationBinder is not SerializationBinder binder)
                throw new ArgumentException("legacySafeSerializationBinder is not of type SerializationBinder.");
            mLegacySafeSerializationBinder = binder;
        }

        public object Deserialize(byte[] array)
        {
            BinaryFormatter formatter = new BinaryFormatter
            {
                Binder = mLegacySafeSerializationBinder
            };

            using (MemoryStream stream = new MemoryStream(array))
            {
                return formatter.Deserialize(stream);
            }
        }
    }
}
