using System;
using System.Reflection;
using RaltaRix.TypeManagement;

namespace RaltaRix.Utils.Extensions
{
    public static partial class TypeExtensions
    {
        /// <summary>
        /// The type's full name, followed by its assembly's name unless that is a core assembly
        /// (mscorlib, System or the RaltaRix core, as RuntimeHelper.IsCoreAssembly names them).
        /// </summary>
        public static string GetTypeResolutionFriendlyName(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            string typeName = type.FullName ?? type.Name;
            AssemblyName assemblyName = type.Assembly.GetName();
            if (typeName.IndexOf(",", StringComparison.OrdinalIgnoreCase) >= 0 || IsCoreAssemblyName(assemblyName.Name))
                return typeName;
            return typeName + ", " + assemblyName.Name;
        }

        private static bool IsCoreAssemblyName(string name)
        {
            return string.Equals(name, "mscorlib", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "System", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(name, "RaltaRix", StringComparison.OrdinalIgnoreCase);
        }

        public static Type GetArrayElementType(this Type arrayType, IServiceProvider serviceProvider)
        {
            return TypeHelper.GetArrayElementType(arrayType, serviceProvider);
        }
    }
}
