/*
 * Hands out reflection-only assembly views by name or by path and lists assembly names. The loader
 * is IDisposable, so callers dispose it once they are done.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Core.ReflectionOnly
{
    public interface IReflectionOnlyAssemblyLoader : IDisposable
    {
        IList<string> Files { get; }
        IReflectionOnlyAssembly LoadByName(string assemblyName);
        IReflectionOnlyAssembly LoadFrom(string assemblyPath);
        IEnumerable<string> GetAssemblyNames();
        IEnumerable<string> GetAssemblyNames(bool systemAssembliesOnly);
    }
}
