/*
 * Pairs a parameter name with the assembly-qualified name of its type, both plain strings with no
 * validation; Serializable permits formatter-based serialization.
 */
using System;

namespace Torrovio.RaltaRix.Query
{
    /// <summary>
    /// Represents a parameter for query conditions.
    /// </summary>
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// Gets or sets the parameter name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the assembly qualified name of the parameter type.
        /// </summary>
        public string TypeName
        {
            get;
            set;
        }
    }
}
