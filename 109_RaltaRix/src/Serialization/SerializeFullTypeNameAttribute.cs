/*
 * Attaches one read-only FullTypeName flag to a class; derived classes inherit it, and only one
 * may be applied.
 */
using System;

namespace RaltaRix.Serialization
{
    [AttributeUsage( AttributeTargets.Class, Inherited = true, AllowMultiple = false )]
    public class SerializeFullTypeNameAttribute : Attribute
    {
        public readonly bool FullTypeName;
        public SerializeFullTypeNameAttribute( bool fullTypeName )
        {
            FullTypeName = fullTypeName;
        }
    }
}
