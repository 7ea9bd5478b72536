/*
 * Holds Condition objects in a CollectionBase. Its typed Add rejects null, and Capacity is hidden
 * from designer serialization.
 */
using System.Collections;
using System.ComponentModel;

namespace Torrovio.RaltaRix.Query
{
    /// <summary>
    /// Represents the collection of conditions.
    /// </summary>
    public class ConditionCollection : CollectionBase
    {
        /// <summary>
        /// Gets or sets the maximum capacity.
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
                // Delegates to the inner list; a value below the current count makes the base
                // throw ArgumentOutOfRangeException.
                base.Capacity = value;
            }
        }
        /// <summary>
        /// Adds the specified condition to the collection.
        /// </summary>
        /// <param name="condition">The condition to add.</param>
        public void Add(Condition condition)
        {
            // Null is rejected with ArgumentNullException before it reaches the inner list, which
            // goes through CollectionBase's insert hooks.
            if (condition == null)
                throw new System.ArgumentNullException(nameof(condition));
            List.Add(condition);
        }
    }
}
