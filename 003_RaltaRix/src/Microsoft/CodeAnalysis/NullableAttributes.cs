/*
 * Declares the attribute types that the C# compiler looks up by namespace and name to record
 * nullable reference annotations in metadata, plus the marker attribute it uses for types embedded
 * in an assembly. NullableContextAttribute gives the default flag for a type or method, and
 * NullableAttribute overrides it for a member or type position.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {

    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The C# compiler emits references to this type into the metadata. 
    /// When the Nullable flag set to 0, it means oblivious, 1 means not annotated, and 2 means annotated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One flag per type position; the single-byte constructor stores a one-element array.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte value)
        {
            NullableFlags = new byte[] {value};
        }

        public NullableAttribute(byte[] value)
        {
            // The array reference is stored as given, so later changes by the caller show through
            // this field.
            NullableFlags = value;
        }
    }

    /// <summary>
    /// The C# compiler emits references to this type into the metadata. 
    /// Individual methods are not annotated with NullableAttribute to indicate that
    /// they are oblivious to nullability because the context is the same as elsewhere in the module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default flag, with the same 0/1/2 meaning, for members inside the target that carry no
        /// NullableAttribute of their own.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte value)
        {
            Flag = value;
        }
    }
}
