/*
 * Holds a single UndoOnly flag for tagging members whose stored values are meant only for undo
 * state.
 */
using System;

namespace RaltaRix.Serialization
{
    /// <summary>
    /// This attribute should be used at runtime code to instruct serializer the properties that only should be serialized
    /// for the undo and does not need to be serialized for the final serialization. 
    /// For example take BackColor property of TextBox,
    /// at runtime BackColor is serialized by its RGBA values while at undo we need to store  actual color so that on undo
    /// we restore exactly what has been stored. Adding attribute on such property will force the serializer to use special codes.
    /// </summary>
    public class SerializeForUndoOnlyAttribute : Attribute
    {
        /// <summary>
        /// Gets the UndoOnly value for this Attribute
        /// </summary>
        public bool UndoOnly
        {
            // The private setter fixes the flag once the constructor has run. With no
            // AttributeUsage declared, the attribute may go on any target, once per member, and is
            // inherited.
            get;
            private set;
        }
        
        /// <summary>
        /// Constructor with parameter
        /// </summary>
        /// <param name="undoOnly">the flag</param>
        public SerializeForUndoOnlyAttribute(bool undoOnly)
        {
            UndoOnly = undoOnly;
        }
    }
}
