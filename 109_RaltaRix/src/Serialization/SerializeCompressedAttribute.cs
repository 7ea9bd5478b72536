/*
 * Attaches one read-only Compress flag to a property; derived classes inherit it, and only one may
 * be applied.
 */
using System;

namespace RaltaRix.Serialization
{
    [AttributeUsage( AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public sealed class SerializeCompressedAttribute : Attribute
    {
        public readonly bool Compress;
        public SerializeCompressedAttribute( bool compress )
        {
            Compress = compress;
        }
    }
}
