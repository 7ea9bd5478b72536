/*
 * Finds a type by its full name in whatever DevExpress assembly is loaded in the current app
 * domain, without binding to a fixed assembly version. GetInstance creates an instance of that
 * type and GetAssemblyVersion reports the version of the assembly that holds it. Both try
 * Type.GetType first, then scan the loaded assemblies, trace an error and throw
 * DllNotFoundException when nothing matches.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Provides convenience utility methods for manipulating DevExpress versions.
    /// </summary>
    public class DevExpressUtilities
    {
        /// <summary>
        /// Determines the version of DevExpress assemblies within the appdomain
        /// and returns and instance of the requested class.
        /// </summary>
        public static object GetInstance(string fullyQualifiedClassName, bool nonPublic = false)
        {
            // Try to see if the current app domain contains a version of the grid. 
            Type newType = Type.GetType(fullyQualifiedClassName);
            // Type.GetType with a name that is not assembly-qualified only searches the calling
            // assembly and the core library. A DevExpress type is therefore usually found by the
            // assembly scan below.
            if (newType != null)
            {
                return Activator.CreateInstance(newType);
            }
            else
            {
                // Else find which version is present in the current app domain and create an instance of it.
                // NOTE: All other versions are ignored.
                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                // Assemblies are checked in the order GetAssemblies returns them, and the first
                // one that defines the name wins. If two DevExpress versions are loaded, which one
                // is used depends on that order.
                foreach (Assembly currentAssembly in loadedAssemblies)
                {
                    newType = currentAssembly.GetType(fullyQualifiedClassName);
                    if (newType != null)
                    {
                        return Activator.CreateInstance(newType, nonPublic);
                    }
                }
            }
            // This point is reached only when neither lookup found the type. The error is traced
            // before throwing so the missing class name is recorded.
            ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, "DevExpressUtilities.GetInstance: Failed to create a instance of " + fullyQualifiedClassName);
            throw new DllNotFoundException();
        }

        /// <summary>
        /// Resolves the type the same way as GetInstance but returns its assembly's version as a
        /// four-part Major.Minor.Build.Revision string instead of creating an object.
        /// </summary>
        public static string GetAssemblyVersion(string fullyQualifiedClassName)
        {
            // Try to see if the current app domain contains a version of the grid. 
            Type newType = Type.GetType(fullyQualifiedClassName);
            if (newType != null)
            {
                return newType.Assembly.GetName().Version.ToString();
            }
            else
            {
                // Else find which version is present in the current app domain and return its version.
                // NOTE: All other versions are ignored.
                Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly currentAssembly in loadedAssemblies)
                {
                    newType = currentAssembly.GetType(fullyQualifiedClassName);
                    if (newType != null)
                    {
                        return currentAssembly.GetName().Version.ToString();
                    }
                }
            }
            ScoutInterop.Trace(TraceSource.External, TraceLevel.Error, "DevExpressUtilities.GetInstance: Failed to get Assembly Version " + fullyQualifiedClassName);
            throw new DllNotFoundException();
        }
    }
}
