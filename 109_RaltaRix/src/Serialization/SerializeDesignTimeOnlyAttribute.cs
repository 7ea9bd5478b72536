/*
 * Attaches one read-only DesignTimeOnly flag to a property, fixed in the constructor; it is
 * inherited, and at most one is allowed.
 */
using System;

namespace RaltaRix.Serialization
{
    [AttributeUsage( AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public sealed class SerializeDesignTimeOnlyAttribute : Attribute
    {
        public readonly bool DesignTimeOnly;
        public SerializeDesignTimeOnlyAttribute( bool designTimeOnly )
        {
            DesignTimeOnly = designTimeOnly;
        }
    }
}
