/*
 * Stores one query test: a field name, a CompareOperator relationship and the expected value as
 * text, together with an Id and a flag marking the expected value as a parameter. Serializable
 * permits formatter-based serialization of instances. The properties are plain auto-properties
 * with no validation, so any combination of values, including nulls, is accepted.
 */
using System;

namespace Torrovio.RaltaRix.Query
{
    [Serializable]
    /// <summary>
    /// Represents a condition with a name, relationship, and value.
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Gets or sets the unique identifier for the condition.
        /// </summary>
        public int Id
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the name of the condition.
        /// </summary>
        public string Field
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the relationship type for the condition.
        /// </summary>
        public CompareOperator Relationship
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the value associated with the condition.
        /// </summary>
        public string ExpectedValue
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the condition is a parameter.
        /// </summary>
        public bool IsParameter
        {
            get;
            set;
        }
    }
}
