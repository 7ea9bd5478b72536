/*
 * A reflection-only view of an assembly: its name, its types as IReflectionOnlyType, attribute
 * checks by type argument, and an initializer that takes the underlying Assembly.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Core.ReflectionOnly
{
    public interface IReflectionOnlyAssembly
    {
        string FullName { get; }
        AssemblyName GetName();
        IEnumerable<IReflectionOnlyType> GetTypes();
        IEnumerable<IReflectionOnlyType> GetTypesWithAttribute<T>();
        bool HasAttribute<T>();
    }

    public interface IReflectionOnlyAssemblyInitialize
    {
        void Initialize(Assembly assembly);
    }
}
