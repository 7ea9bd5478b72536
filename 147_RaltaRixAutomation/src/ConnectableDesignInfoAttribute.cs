/*
 * Attaches to a block class the name of a designer type and the assembly that type lives in. Both
 * values are required and read-only once constructed. Only classes can carry the attribute, and
 * each class at most once, since AllowMultiple stays at its default.
 */
using System;

namespace RaltaRix.Automation
{
    /// <summary>
    /// You can optionally derive a <see cref="ConnectionBlock"/> instance from the <see cref="IDesignBlock"/> interface.
    /// The <see cref="ConnectableDesignInfoAttribute"/> attribute must also then be applied to that <see cref="ConnectionBlock"/>
    /// derived type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConnectableDesignInfoAttribute : Attribute
    {
        /// <summary>
        /// The name of the type that will act as the design connector for the containing block type.
        /// </summary>
        public string DesignerTypeName { get; }

        /// <summary>
        /// The name of the assembly that the design type resides into.
        /// </summary>
        public string AssemblyName { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="designerTypeName">The name of the type the decorated block will become.</param>
        /// <param name="assemblyName">The name of the assembly into which all code generated elements should be persisted.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="designerTypeName"/> or <paramref name="assemblyName"/> are 
        /// either null, empty or consist of only white space.</exception>
        public ConnectableDesignInfoAttribute(string designerTypeName, string assemblyName)
        {
            // Null, empty and all-whitespace names are all rejected, each with
            // ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrWhiteSpace(designerTypeName))
                throw new ArgumentNullException("designerTypeName");
            if (string.IsNullOrWhiteSpace(assemblyName))
                throw new ArgumentNullException("assemblyName");

            // The getter-only properties can be assigned only here, so their values never change
            // after construction.
            this.DesignerTypeName = designerTypeName;
            this.AssemblyName = assemblyName;
        }
    }

}
