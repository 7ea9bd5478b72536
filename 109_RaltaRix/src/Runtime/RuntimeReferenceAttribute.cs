/*
 * Class attribute carrying one non-empty reference string; a class may carry several, and derived
 * classes inherit them.
 */
using System;

namespace RaltaRix.Runtime
{
    /// <summary>
    /// Runtime attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public class RuntimeReferenceAttribute : Attribute
    {
        public RuntimeReferenceAttribute(string reference)
        {
            // Null and empty both throw ArgumentNullException, and the setter is private, so
            // Reference is never null or empty.
            if(string.IsNullOrEmpty(reference))
            {
                throw new ArgumentNullException("reference");
            }

            this.Reference = reference;
        }

        public string Reference { get; private set; }
    }
}
