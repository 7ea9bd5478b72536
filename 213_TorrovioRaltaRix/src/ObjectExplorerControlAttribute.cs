/*
 * Lets a class be tagged, at most once, with a ControlType and an optional description, both read
 * back through read-only properties.
 */
using System;

namespace Torrovio.RaltaRix
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ObjectExplorerControlAttribute : Attribute
    {
        public ObjectExplorerControlAttribute(ControlType type, string description)
        {
            Type = type;
            Description = description;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so Description is empty rather than null when no
        /// text is given.
        /// </summary>
        public ObjectExplorerControlAttribute(ControlType type) : this(type, string.Empty)
        {
        }

        public ControlType Type { get; }
        public string Description { get; }
    }
}
