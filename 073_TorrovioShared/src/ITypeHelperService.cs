/*
 * Contract for questions about a Type: its default value, its fundamental or built-in type, its
 * inheritance depth, and whether it is simple, complex, a struct or passed by reference. Array
 * resolution is off unless requested.
 */
using System;

namespace Torrovio.Shared
{
    public interface ITypeHelperService
    {
        object GetDefaultValue(Type type);
        Type GetFundamentalType(Type type, bool resolveArrayType = false);
        bool IsByRefParameterType(Type type);
        bool IsComplex(Type type);
        bool IsSimple(Type type);
        bool IsStruct(Type type);
        bool IsSimpleStruct(Type type);
        Type GetBuiltinType(string typeName);
        int GetInheritanceDepth(Type type);
        bool ShouldMarshalAsValue(Type type);
        bool IsSimpleIEnumerable(Type type);
    }
}
