using System;
using System.Reflection;
using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods over the reflection helpers: extension types and parameters.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        /// The extension types that add members to the instance.
        /// </summary>
        public static Type[] GetExtensionTypes(this object instance)
        {
            return ExtensionHelper.GetExtensionTypes(instance);
        }

        public static bool CanRead(this ParameterInfo paramInfo)
        {
            return ParamInfoHelper.CanRead(paramInfo);
        }

        public static bool CanWrite(this ParameterInfo paramInfo)
        {
            return ParamInfoHelper.CanWrite(paramInfo);
        }

        public static bool IsThis(this ParameterInfo paramInfo)
        {
            return ParamInfoHelper.IsThis(paramInfo);
        }
    }
}
