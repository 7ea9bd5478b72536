/*
 * Contract for turning objects into strings and back, optionally with custom converters,
 * SerializationType flags or content stored under a name.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface ISerializerService
    {
        string Serialize(object instance);
        string Serialize(object instance, IEnumerable<ISerializerConverter> converters);
        string Serialize(object instance, SerializationType serializationType);
        string Serialize(object instance, SerializationType serializationType, IEnumerable<ISerializerConverter> converters);
        /// <summary>
        /// Besides the instance, this takes existing data and a name, matching the name argument of
        /// Deserialize&lt;T&gt; and DeserializeContent.
        /// </summary>
        string Serialize(object instance, string data, string name);
        string Serialize(object instance, string data, string name, SerializationType serializationType);

        object Deserialize(string data, Type type);
        object Deserialize(string data, Type type, IEnumerable<ISerializerConverter> converters);
        T Deserialize<T>(string data);
        T Deserialize<T>(string data, IEnumerable<ISerializerConverter> converters);
        T Deserialize<T>(string data, string name);
        string DeserializeContent(string data, string name);
    }

    /// <summary>
    /// The values are powers of two, so they combine. For example, Instance | Formatted is 1 + 4 =
    /// 5, and None (0) means no option is set.
    /// </summary>
    [Flags]
    public enum SerializationType
    {
        None = 0,
        Instance = 1,
        Properties = 2,
        Formatted = 4,
        DefaultValue = 8
    }
}
