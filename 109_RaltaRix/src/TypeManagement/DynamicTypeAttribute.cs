/*
 * Declares a marker attribute for classes, allowed once per class and inherited by subclasses.
 */
using System;

namespace RaltaRix.TypeManagement
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DynamicTypeAttribute : Attribute
    {
        public DynamicTypeAttribute()
        {
        }
    }
}
