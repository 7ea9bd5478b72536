using System;

namespace RaltaRix.Design
{
    /// <summary>
    /// Marks an interface whose implementers the component index service keeps track of.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ComponentIndexServiceAttribute : Attribute
    {
    }
}
