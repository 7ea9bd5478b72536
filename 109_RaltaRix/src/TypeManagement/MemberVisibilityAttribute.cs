/*
 * Declares an attribute that tags a method, property or event, at most once, with a single
 * visibility level.
 */
using System;

namespace RaltaRix.TypeManagement
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
    public class MemberVisibilityAttribute : Attribute
    {
        public readonly MemberVisibilityLevel Level;

        public MemberVisibilityAttribute(MemberVisibilityLevel level)
        {
            Level = level;
        }
    }
}
