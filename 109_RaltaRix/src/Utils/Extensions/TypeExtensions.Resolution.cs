using System;
using RaltaRix.TypeManagement;

namespace RaltaRix.Utils.Extensions
{
    public static partial class TypeExtensions
    {
        /// <summary>
        /// The type's full name, followed by its assembly's name unless that is a core assembly.
        /// </summary>
        public static string GetTypeResolutionFriendlyName(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return TypeResolutionHelper.GetTypeResolutionFriendlyName(type.FullName ?? type.Name, type.Assembly.GetName().Name);
        }

        public static Type GetArrayElementType(this Type arrayType, IServiceProvider serviceProvider)
        {
            return TypeHelper.GetArrayElementType(arrayType, serviceProvider);
        }
    }
}
