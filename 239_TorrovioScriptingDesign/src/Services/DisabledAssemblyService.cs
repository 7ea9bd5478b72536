/*
 * Keeps a set of assemblies marked as disabled and answers whether a given assembly is in it;
 * nothing is ever removed, and repeated Disable calls leave a single entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Scripting.Design.Services
{
    [Service(typeof(IDisabledAssemblyService), ServiceType.Public)]
    public class DisabledAssemblyService : IDisabledAssemblyService
    {
        private ISet<Assembly> mDisabledAssemblies = new HashSet<Assembly>();

        public void Disable(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            if (mDisabledAssemblies.Contains(assembly) == false)
            {
                mDisabledAssemblies.Add(assembly);
            }
        }

        public bool IsDisabled(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            // Null is rejected in both methods rather than reported as not disabled.
            return mDisabledAssemblies.Contains(assembly);
        }
    }
}
