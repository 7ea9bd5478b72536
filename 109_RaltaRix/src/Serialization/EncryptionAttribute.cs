using System;

namespace RaltaRix.Serialization;

[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public sealed class EncryptionAttribute : Attribute
{
    public readonly EncryptionMethod Method;
    public EncryptionAttribute(EncryptionMethod method)
    {
        Method = method;
    }
}
