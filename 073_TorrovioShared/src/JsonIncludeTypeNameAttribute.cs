/*
 * A marker attribute with no members, applied at most once to a class or property.
 */
using System;

namespace Torrovio.Shared
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class JsonIncludeTypeNameAttribute : Attribute
    {
    }
}
