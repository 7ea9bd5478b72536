/*
 * Derives a managed assembly name from a COM type library by asking the library for its own
 * documentation name. GetAssemblyNameForTypeLibrary wraps the string from
 * GetBaseNameForTypeLibrary in an AssemblyName, so both methods share the same source for the name
 * and the same null check.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Adapters.Interop
{
    /// <summary>
    /// Encapsulates methods for naming the managed assembly converted from
    /// a type library.
    /// </summary>
    ///
    public class TypeLibraryImporter
    {
        /// <summary>
        /// Gets the default AssemblyName for the library type assembly.
        /// </summary>
        /// <param name="lib">The library.</param>
        /// <returns>The library type assembly name.</returns>
        static internal AssemblyName GetAssemblyNameForTypeLibrary(ITypeLib lib)
        {
            if (lib == null)
            {
                throw new ArgumentNullException(nameof(lib));
            }
            return new AssemblyName(GetBaseNameForTypeLibrary(lib));
        }

        /// <summary>
        /// Gets the base file name for the library type assembly.
        /// </summary>
        /// <param name="lib">The library.</param>
        /// <returns>The library type assembly filename base name.</returns>
        static internal string GetBaseNameForTypeLibrary(ITypeLib lib)
        {
            if (lib == null)
            {
                throw new ArgumentNullException(nameof(lib));
            }
            string name, docString, file;
            int helpId;
            // An index of -1 asks GetDocumentation about the library itself rather than one of its
            // types; only the name is kept, and the doc string, help context and help file are
            // discarded.
            lib.GetDocumentation(-1,
                out name, out docString, out helpId, out file);
            return name;
        }
    }
}
