/*
 * A class-level attribute with one flag, set once in the constructor and read-only afterwards,
 * that marks whether serialization of the decorated data object is limited to its child control.
 */
using System;
using Torrovio.RaltaRix;

namespace RaltaRix.Serialization
{
    /// <summary>
    /// Attribute to decorate dataobject to specify whether only child control should be serialized
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ChildControlOnlyAttribute : Attribute
    {
        public bool OnlyChildControl { get; private set; }

        /// <summary>
        /// The default constructor
        /// </summary>
        public ChildControlOnlyAttribute(bool onlyChildControl)
        {
            OnlyChildControl = onlyChildControl;
        }
    }
}
