using System;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Serialization binder that only binds the types legacy data may hold; its implementation is a
    /// <see cref="System.Runtime.Serialization.SerializationBinder"/>.
    /// </summary>
    public interface ILegacySafeSerializationBinder
    {
        Type BindToType(string assemblyName, string typeName);
    }
}
