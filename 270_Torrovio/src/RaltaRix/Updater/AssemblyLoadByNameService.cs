/*
 * Loads an assembly from its display name through Assembly.Load, throwing ArgumentNullException
 * for a null, empty or whitespace-only name before any load is tried; NoInlining keeps the method
 * from being inlined into callers.
 */
using Torrovio.Core.Shared.Services;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RaltaRix.Updater
{
    internal class AssemblyLoadByNameService : IAssemblyLoadByNameService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Assembly Load(string assemblyName)
        {
            // Ensure the assemblyName is valid
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }
            return Assembly.Load(assemblyName);
        }
    }
}
