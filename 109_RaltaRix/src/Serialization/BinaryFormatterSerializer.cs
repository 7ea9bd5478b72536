/*
 * Adapts the injected serializer service, which works on strings, to a byte-based interface.
 * Objects become the UTF-8 bytes of the service's text form, and bytes or streams are decoded from
 * UTF-8 back to text before being handed to the service. The class is registered as the
 * server-side implementation of IBinaryFormatterSerializer. Every method checks its arguments,
 * converts the encoding and delegates.
 */
using System;
using System.IO;
using Torrovio.RaltaRix;
using RaltaRix.Utils.Extensions;
using System.Text;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace RaltaRix.Serialization
{
    [Torrovio.RaltaRix.Service(typeof(IBinaryFormatterSerializer), ServiceType.Server)]
    public class BinaryFormatterSerializer : IBinaryFormatterSerializer
    {
        private readonly ISerializerService mSerializerService;

        public BinaryFormatterSerializer(ISerializerService serializerService)
        {
            mSerializerService = serializerService;
        }

        public byte[] Serialize(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            var serialized = mSerializerService.Serialize(obj);

            // The text is encoded to UTF-8 and copied out of a MemoryStream, so the result equals
            // the encoded bytes; a serialized text "ab" gives the two bytes 0x61 0x62.
            using (Stream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(serialized)))
            {
                return memoryStream.ToArray();
            }
        }

        public object Deserialize<T>(Stream stream)
        {
            if (stream == null) throw new System.ArgumentNullException(nameof(stream));
            // Rewinds first so a stream the caller has just written to is read from its start;
            // setting Position means the stream must support seeking.
            stream.Position = 0;

            var seializedString = Encoding.UTF8.GetString(stream.ToArray());
            return mSerializerService.Deserialize<T>(seializedString);
        }

        public object Deserialize<T>(byte[] array)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            var seializedString = Encoding.UTF8.GetString(array);
            return mSerializerService.Deserialize<T>(seializedString);
        }

        public object Deserialize(byte[] array, Type type)
        {
            if (array == null) throw new ArgumentNullException(nameof(array));
            if (type == null) throw new ArgumentNullException(nameof(type));
            var seializedString = Encoding.UTF8.GetString(array);
            return mSerializerService.Deserialize(seializedString, type);
        }

        public object Deserialize(byte[] array)
        {
            // Passes object as the target type, leaving the concrete result to whatever the
            // serializer service produces.
            return Deserialize<object>(array);
        }
    }
}
