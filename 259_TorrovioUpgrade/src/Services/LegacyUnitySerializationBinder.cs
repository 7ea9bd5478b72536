/*
 * Lets BinaryFormatter read legacy System.UnitySerializationHolder records. The binder maps only
 * that exact type name to LegacyUnitySerializationHolder and returns null for all others. The
 * formatter builds the holder through its serialization constructor. Because the holder is an
 * IObjectReference, the formatter then replaces it with whatever GetRealObject returns:
 * DBNull.Value for the null kind, or a resolved Type for the runtime-type kind.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Torrovio.Upgrade.Services
{
    /// <summary>
    /// Maps legacy Unity serialization envelopes to a safe marker type.
    /// The returned type does not instantiate the original Unity container; it is only
    /// used as a placeholder until BinaryFormatter can finish deserializing the stream.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class LegacyUnitySerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The comparison is ordinal, so casing must match exactly. The assembly name is
            // ignored, so the record matches whatever assembly the stream names.
            if (!string.Equals(typeName, LegacyUnitySerializationHolder.LEGACY_TYPE_NAME, StringComparison.Ordinal))
                return null;

            return typeof(LegacyUnitySerializationHolder);
        }
    }

    /// <summary>
    /// Represents the legacy .NET Unity serialization container found in old binary streams.
    /// It exists only so old byte streams can be recognized and resolved into their contained type.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public sealed class LegacyUnitySerializationHolder : ISerializable, IObjectReference
    {
        internal const string LEGACY_TYPE_NAME = "System.UnitySerializationHolder";
        private const int NULL_UNITY = 2;
        private const int RUNTIME_TYPE_UNITY = 4;

        private readonly int mUnityType;
        private readonly string mData;
        private readonly string mAssemblyName;

        /// <summary>
        /// Called by the formatter; GetInt32 and GetString throw SerializationException when an
        /// entry is missing, so a record without UnityType, Data or AssemblyName fails here.
        /// </summary>
        private LegacyUnitySerializationHolder(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            mUnityType = info.GetInt32("UnityType");
            mData = info.GetString("Data");
            mAssemblyName = info.GetString("AssemblyName");
        }

        public object GetRealObject(StreamingContext context)
        {
            switch (mUnityType)
            {
                case NULL_UNITY:
                    return DBNull.Value;
                case RUNTIME_TYPE_UNITY:
                    return ResolveType();
                default:
                    // Any other kind stops deserialization, and all three read values appear in
                    // the message.
                    throw new SerializationException(
                        $"Unsupported legacy '{LEGACY_TYPE_NAME}' value. UnityType: {mUnityType}, Data: '{mData}', AssemblyName: '{mAssemblyName}'.");
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only reading is supported; writing this type out always throws.
            throw new NotSupportedException($"'{nameof(LegacyUnitySerializationHolder)}' cannot be serialized.");
        }

        private Type ResolveType()
        {
            Type resolvedType = string.IsNullOrWhiteSpace(mAssemblyName)
                ? null
                : Type.GetType($"{mData}, {mAssemblyName}", false);

            // Three lookups are tried in turn: the assembly-qualified name, then the bare name,
            // then each loaded assembly, keeping the first hit. For example, Data "Ns.Widget" with
            // an unloadable assembly falls through to any loaded assembly that defines Ns.Widget.
            return resolvedType
                ?? Type.GetType(mData, false)
                ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(mData, false))
                    .FirstOrDefault(candidate => candidate != null)
                ?? throw new SerializationException($"Unable to resolve legacy serialized type '{mData}' from assembly '{mAssemblyName}'.");
        }
    }
}
