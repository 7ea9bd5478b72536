/*
 * Answers questions about assemblies: it wraps a reflection Assembly, lists the assemblies one
 * references, and sorts assemblies by name into product, design or framework ones. Listing
 * references resolves each name through the injected type resolution service, so only names it can
 * resolve are returned. The recursive walk reuses one list as both result and visited set. The
 * name tests are ordinal, case-insensitive prefix and suffix checks against the constants at the
 * end of the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Security;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.AssemblyServices
{
    [Service(typeof(IAssemblyHelperService), ServiceType.Singleton, SupportedContainers.All)]
    public class AssemblyHelperService : IAssemblyHelperService
    {
        private readonly IExtendedTypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;

        public AssemblyHelperService(IExtendedTypeResolutionService typeResolutionService, ILogger logger)
        {
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
        }

        public IAssembly CreateWrapper(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            return new AssemblyWrapper(assembly);
        }

        /// <summary>
        /// Returns a new list on each call. With recursive false it holds only the direct
        /// references that resolve; with true it holds the whole resolvable tree in depth-first
        /// order.
        /// </summary>
        public IEnumerable<AssemblyName> GetReferences(IAssembly assembly, bool recursive = false)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            var referenceAssemblies = new List<AssemblyName>();
            GetReferences(assembly, referenceAssemblies, recursive);

            return referenceAssemblies;
        }

        public bool IsTorrovioAssembly(IAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            var assemblyName = assembly.GetName().Name;
            return IsTorrovioAssembly(assemblyName);
        }

        public bool IsTorrovioAssembly(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            // A rooted path is cut to its file name without extension, so C:\bin\Torrovio.Core.dll
            // becomes Torrovio.Core and matches. A relative path such as bin\Torrovio.Core.dll is
            // left as it is and does not match.
            if (Path.IsPathRooted(name))
            {
                name = Path.GetFileNameWithoutExtension(name);
            }
            return name.StartsWith(TORROVIO_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase) ||
                   name.StartsWith(RALTARIX_ASSEMBLY_PREFIX, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsDesignAssembly(IAssembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            // Only the simple name is tested, so Torrovio.Core.Design and foo.design both count,
            // while Torrovio.Design.Core does not.
            return assembly.GetName().Name.EndsWith(DESIGN_ASSEMBLY_SUFFIX, StringComparison.OrdinalIgnoreCase);
        }

        [ExcludeFromCodeCoverage]
        public bool IsFrameworkAssembly(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }
            return RuntimeHelper.IsFrameworkAssembly(assembly);
        }

        [ExcludeFromCodeCoverage]
        public bool IsFrameworkAssembly(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }
            return RuntimeHelper.IsFrameworkAssembly(name);
        }

        [ExcludeFromCodeCoverage]
        public string GetEntryAssemblyName()
        {
            // Null when the process has no managed entry assembly, as when it is hosted from
            // unmanaged code.
            return Assembly.GetEntryAssembly()?.GetName().Name;
        }

        /// <summary>
        /// Each name is checked against the list before it is resolved, so an assembly already
        /// added is never walked twice and cycles end. Names that fail to resolve are logged and
        /// not added, so a later branch that reaches the same name tries to resolve it again.
        /// </summary>
        private void GetReferences(IAssembly assembly, List<AssemblyName> referenceList, bool recursive)
        {
            foreach (var assemblyName in assembly.GetReferencedAssemblies())
            {
                // FullName equality is ordinal and case-sensitive, so names that differ only in
                // case count as distinct references.
                var refExists = referenceList.Any(a => a.FullName == assemblyName.FullName);
                if (refExists) continue;

                var resolvedAssembly = mTypeResolutionService.GetAssemblyWrapper(assemblyName);
                if (resolvedAssembly == null)
                {
                    mLogger.LogDebug<AssemblyHelperService>(RuntimeLoggerConsts.RUNTIME, $"Unable to resolve assembly {assemblyName.FullName} while processing while getting references.  Assembly: '{assembly.Location}'");
                    continue;
                }
                referenceList.Add(assemblyName);
                
                if (recursive)
                {
                    GetReferences(resolvedAssembly, referenceList, true);
                }
            }
        }

        /// <summary>
        /// The prefixes include the trailing dot, so a segment must follow it: RaltaRix.Utils
        /// matches, but RaltaRixUtils and a bare RaltaRix do not.
        /// </summary>
        private const string RALTARIX_ASSEMBLY_PREFIX = "RaltaRix.";
        private const string TORROVIO_ASSEMBLY_PREFIX = "Torrovio.";
        private const string DESIGN_ASSEMBLY_SUFFIX = ".Design";
    }
}
