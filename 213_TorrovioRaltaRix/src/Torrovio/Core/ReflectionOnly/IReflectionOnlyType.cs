/*
 * A type view that links back to its assembly view, exposes the System.Type, and lists its
 * attributes, either all of them or only those of type T.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Core.ReflectionOnly
{
    public interface IReflectionOnlyType
    {
        IReflectionOnlyAssembly Assembly { get; }
        Type Type { get; }
        string FullName { get; }

        bool HasAttribute<T>();
        IEnumerable<IReflectionOnlyAttribute> GetAttributes();
        IEnumerable<IReflectionOnlyAttribute> GetAttributes<T>();
    }
}
