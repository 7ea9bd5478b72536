using System;

namespace RaltaRix.Design
{
    /// <summary>
    /// An attribute to mark a class with where the class is constructable, has properties that are pickable but has instances that cannot be shared amongst other class instances of the same type, i.e., UniqueName.
    /// </summary>
    public class RequiresUniqueNameAttribute : Attribute
    {
        /// <summary>
        /// True if the class marked with this requires a unique name.
        /// </summary>
        public bool RequiresUniqueName { get; }

        /// <summary>
        /// Initializes a new instance of RequiresUniqueNameAttribute.
        /// </summary>
        /// <param name="requiresUniqueName">The bool value.</param>
        public RequiresUniqueNameAttribute(bool requiresUniqueName)
        {
            // No AttributeUsage is declared, so the defaults apply: any target, inherited, one per
            // element.
            this.RequiresUniqueName = requiresUniqueName;
        }
    }
}
