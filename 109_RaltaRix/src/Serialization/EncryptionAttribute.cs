/*
 * Tags a property with the EncryptionMethod to apply to it, held in the read-only Method field.
 */
using System;

namespace RaltaRix.Serialization;

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public sealed class EncryptionAttribute : Attribute
{
    public readonly EncryptionMethod Method;
    // Encryption without a method: the Serializer's own default, Simple.
    public EncryptionAttribute() : this(EncryptionMethod.Simple)
    {
    }

    public EncryptionAttribute(EncryptionMethod method)
    {
        Method = method;
    }
}
