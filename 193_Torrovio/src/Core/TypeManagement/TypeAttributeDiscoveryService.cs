/*
 * Finds concrete classes that carry a given attribute, among the assemblies whose files are in a
 * directory. Each file path from the directory service is reduced to its name without extension,
 * and that name is passed to the assembly loader; files that fail to load are skipped without
 * error. Every non-abstract class in a loaded assembly is kept if reflection reports at least one
 * attribute of the requested type. The shorter overloads default to a non-recursive search with
 * inherit true.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;

namespace Torrovio.Core.TypeManagement
{
    /// <summary>
    ///     Provides a service to discover types contains custom attributes.
    /// </summary>
    [Service(typeof(ITypeAttributeDiscoveryService), ServiceType.Singleton)]
    public class TypeAttributeDiscoveryService : ITypeAttributeDiscoveryService
    {
        private readonly IDirectoryService mDirectoryService;
        private readonly IAssemblyLoaderService mAssemblyLoader;

        public TypeAttributeDiscoveryService(IDirectoryService directoryService, IAssemblyLoaderService assemblyLoader)
        {
            mDirectoryService = directoryService;
            mAssemblyLoader = assemblyLoader;
        }

        /// <inheritdoc />
        public IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType)
        {
            // Defaults to searching only the top directory.
            return GetAttributedTypes(directory, searchPattern, attributeType, false);
        }

        /// <inheritdoc />
        public IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType, bool recursive)
        {
            // Defaults to also matching attributes inherited from base classes.
            return GetAttributedTypes(directory, searchPattern, attributeType, recursive, true);
        }

        /// <inheritdoc />
        public IEnumerable<Type> GetAttributedTypes(string directory, string searchPattern, Type attributeType,
            bool recursive, bool inherit)
        {
            // An empty or whitespace directory name is rejected with ArgumentNullException, just
            // like null.
            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException(nameof(directory));
            if (attributeType == null)
                throw new ArgumentNullException(nameof(attributeType));
            List<Type> attributedTypes = new List<Type>();
            // searchPattern is passed on unchecked, and recursive decides whether subdirectories
            // are included.
            IEnumerable<string> files = mDirectoryService.GetFiles(directory, searchPattern, recursive);
            foreach (string file in files)
            {
                // For example, "plugins\Foo.Bar.dll" becomes "Foo.Bar", which is loaded by name
                // rather than by path.
                string fileName = Path.GetFileNameWithoutExtension(file);
                if (mAssemblyLoader.TryLoadByName(fileName, out Torrovio.RaltaRix.Services.IAssembly assembly))
                {
                    // Interfaces, structs, abstract classes and static classes are excluded;
                    // static classes count as abstract under reflection.
                    IEnumerable<Type> types = from t in assembly.GetTypes()
                                              where t.IsClass && !t.IsAbstract
                                              select t;
                    foreach (Type type in types)
                    {
                        // Uses plain reflection, so attributes added only through the attribute
                        // dictionary are not seen. Subclasses of attributeType also match.
                        if (type.GetCustomAttributes(attributeType, inherit).Length != 0)
                            attributedTypes.Add(type);
                    }
                }
            }
            // Types are listed in file order and then in the order the assembly returns them; a
            // type is never added twice from the same assembly.
            return attributedTypes;
        }
    }
}
