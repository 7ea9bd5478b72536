using System;

namespace Torrovio.Xray
{
    /// <summary>
    /// Gives the category of a method parameter ("Input", ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class ParameterCategoryAttribute : Attribute
    {
        public ParameterCategoryAttribute(string category)
        {
            Category = category;
        }

        /// <summary>
        /// Gets the category of the parameter.
        /// </summary>
        public string Category { get; }
    }
}
