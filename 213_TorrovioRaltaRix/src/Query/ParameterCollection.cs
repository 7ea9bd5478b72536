/*
 * Holds Parameter objects in a CollectionBase. It adds a null-checking typed Add and re-declares
 * Capacity so it is hidden from designer serialization.
 */
using System.Collections;
using System.ComponentModel;

namespace Torrovio.RaltaRix.Query
{
    /// <summary>
    /// Represents a collection of <see cref="Parameter"/> instances.
    /// </summary>
    public class ParameterCollection : CollectionBase
    {
        /// <summary>
        /// Gets or sets the maximum capacity of the collection.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new int Capacity
        {
            get
            {
                return base.Capacity;
            }
            set
            {
                // Delegates to the base list; a value below the current count throws
                // ArgumentOutOfRangeException.
                base.Capacity = value;
            }
        }
        /// <summary>
        /// Adds the specified parameter to the collection.
        /// </summary>
        /// <param name="parameter">The parameter to add.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the parameter is null.</exception>
        public void Add(Parameter parameter)
        {
            if (parameter == null)
                throw new System.ArgumentNullException(nameof(parameter));
            // Items are added through List, so CollectionBase's insert and validation hooks run
            // for each one.
            List.Add(parameter);
        }
    }
}
