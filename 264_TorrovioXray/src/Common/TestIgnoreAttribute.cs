using System;

namespace Torrovio.Xray.Common
{
    /// <summary>
    /// Marks a method that the tests leave out when they run through the methods of an interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class TestIgnoreAttribute : Attribute
    {
    }
}
