/*
 * Implements ITypeResolutionService with only assembly loading supported: the two-argument
 * GetAssembly loads by name through Assembly.Load, and every other member throws
 * NotSupportedException.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;

namespace Torrovio.TlbImp
{
    class LocalTypeResolutionService : ITypeResolutionService
    {
        /// <summary>
        /// This overload does not delegate to the two-argument one; it throws.
        /// </summary>
        public Assembly GetAssembly(AssemblyName name)
        {
            throw new NotSupportedException();
        }

        public Assembly GetAssembly(AssemblyName name, bool throwOnError)
        {
            Assembly assembly = null;
            // Any exception from Assembly.Load is caught and discarded, so a failed load returns
            // null whatever throwOnError says.
            try
            {
                assembly = Assembly.Load(name);
            }
            catch
            {

            }

            return assembly;
        }

        public string GetPathOfAssembly(AssemblyName name)
        {
            throw new NotSupportedException();
        }

        public Type GetType(string name)
        {
            throw new NotSupportedException();
        }

        public Type GetType(string name, bool throwOnError)
        {
            throw new NotSupportedException();
        }

        public Type GetType(string name, bool throwOnError, bool ignoreCase)
        {
            throw new NotSupportedException();
        }

        public void ReferenceAssembly(AssemblyName name)
        {
            throw new NotSupportedException();
        }
    }
}
