/*
 * Attribute that stores a non-empty runtime context type name given as a string; it may be applied
 * once to any target and is inherited.
 */
using System;

namespace RaltaRix.Runtime
{
    /// <summary>
    /// Indicates that the associated type is a runnable type
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public class RuntimeContextAttribute : Attribute
    {
        public readonly string RuntimeContextType;

        public RuntimeContextAttribute(string runtimeContextType)
        {
            // An empty string is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(runtimeContextType))
            {
                throw new ArgumentNullException("runtimeContextType");
            }

            this.RuntimeContextType = runtimeContextType;
        }
    }
}
