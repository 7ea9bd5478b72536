/*
 * Declares an attribute that marks a class, at most once, with a show flag.
 */
using System;

namespace RaltaRix.TypeManagement
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ObjectExplorerAttribute : Attribute
    {
        public readonly bool Show;

        public ObjectExplorerAttribute(bool show)
        {
            Show = show;
        }
    }
}
